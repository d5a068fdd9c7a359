using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Hls;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Util;
using Newtonsoft.Json;
using Nordador.Data;
using Nordador.Models;

namespace Nordador
{
    /// <summary>
    /// Plays the "video" extra, or the release's first playable video when only "release" is given,
    /// from a finished download when there is one, resuming from the latest view stat.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme")]
    public class PlayActivity : AppCompatActivity
    {
        PlayerView playerView;
        SimpleExoPlayer player;
        Release release;
        Video video;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_play);

            playerView = FindViewById<PlayerView>(Resource.Id.playerView);
            SetResizeMode();
            FindViewById<ImageView>(Resource.Id.btn_stretch).Click += (sender, e) =>
            {
                SettingsHelper.SaveVideoStretched(!SettingsHelper.GetVideoStretched(this), this);
                SetResizeMode();
            };

            release = JsonConvert.DeserializeObject<Release>(Intent.GetStringExtra("release"));
            var videoJson = Intent.GetStringExtra("video");
            // The same rule as the details header: the first video outside trailer and promo
            // channels.
            video = videoJson != null
                ? JsonConvert.DeserializeObject<Video>(videoJson)
                : release.Channels.Where(x => x.ChannelType != ReleaseChannelType.Trailer && x.ChannelType != ReleaseChannelType.Promo)
                                  .SelectMany(x => x.Videos).FirstOrDefault();

            var userAgent = Util.GetUserAgent(this, "Nordador");
            IMediaSource media;
            // A finished download is played from the file VideosAdapter saved it to.
            var download = await Repository.GetDownloadForVideo(video.Id);
            if (download != null)
            {
                var file = new Java.IO.File(GetExternalFilesDir("Downloads").AbsolutePath, download.Filename);
                media = new ExtractorMediaSource.Factory(new DefaultDataSourceFactory(this, userAgent)).CreateMediaSource(Android.Net.Uri.FromFile(file));
            }
            else
            {
                var uri = $"https://cdn.media.example/media/published/{video.Filename}/{video.HlsPlaylist}";
                media = new HlsMediaSource.Factory(new DefaultHttpDataSourceFactory(userAgent)).CreateMediaSource(Android.Net.Uri.Parse(uri));
            }

            var trackSelector = new DefaultTrackSelector(new AdaptiveTrackSelection.Factory(new DefaultBandwidthMeter()));
            player = ExoPlayerFactory.NewSimpleInstance(this, trackSelector);
            playerView.Player = player;
            player.Prepare(media);

            var stat = await Repository.GetLatestViewStat(video.Id);
            if (stat != null)
                player.SeekTo(stat.EndPosition);
            player.PlayWhenReady = true;
        }

        void SetResizeMode()
        {
            playerView.ResizeMode = SettingsHelper.GetVideoStretched(this) ? AspectRatioFrameLayout.ResizeModeFill : AspectRatioFrameLayout.ResizeModeFit;
        }

        /// <summary>
        /// Playback stops when the screen is left, and the position reached is recorded for the
        /// recently watched row and the stats upload.
        /// </summary>
        protected override async void OnPause()
        {
            base.OnPause();

            if (player != null)
            {
                player.PlayWhenReady = false;
                await Repository.UpdateViewStat(release, video, player.CurrentPosition);
            }
        }

        protected override void OnDestroy()
        {
            player?.Release();
            player = null;

            base.OnDestroy();
        }
    }
}
