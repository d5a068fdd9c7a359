/*
 * Builds a release's detail screen as one RecyclerView. Position 0 is an info row with the
 * synopsis, release year, cover, share button and an optional looping HLS trailer. Every later
 * position is a channel header that holds its own nested list of that channel's videos. Creating
 * the info holder is what sets the trailer, and the later bind reads it, so creation must come
 * before binding, as RecyclerView guarantees. A video tap sends the user to playback, login or the
 * plans screen, depending on the channel type, the stored token, the genre and the authorization
 * flag read once in the constructor.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Nordador.Models;
using Android.Net;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Util;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Hls;
using Android.OS;
using Xamarin.Essentials;
using Square.Picasso;
using Com.Google.Android.Exoplayer2.UI;

namespace Nordador.Adapters
{
    class ReleaseDetailsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// These request codes go to StartActivityForResult so that the host activity's result
        /// handler can tell a login return (200) from a plans return (300).
        /// </summary>
        private const int LOGIN_REQUEST_CODE = 200;
        private const int PAYMENT_REQUEST_CODE = 300;
        public event EventHandler<ReleaseDetailsAdapterClickEventArgs> ItemClick;
        public event EventHandler<ReleaseDetailsAdapterClickEventArgs> ItemLongClick;

        Release release;
        /// <summary>
        /// The channels shown as header rows, where position p maps to channels[p - 1]. This is a
        /// separate list from release.Channels, which the info row and the trailer search use
        /// instead.
        /// </summary>
        List<ReleaseChannel> channels;
        Android.App.Activity context;
        /// <summary>
        /// The player is public, so code outside the adapter can reach it. Once it is set, later
        /// binds of the info row reuse it rather than build another.
        /// </summary>
        public SimpleExoPlayer player;
        /// <summary>
        /// Set in OnCreateViewHolder for viewType 0 to the first video of the channel named
        /// "Trailers". It stays null when there is no such video, and the no-player layout is then
        /// chosen.
        /// </summary>
        Video trailer;
        /// <summary>
        /// Read once from settings when the adapter is built. A later login or purchase is not seen
        /// until a new adapter is created.
        /// </summary>
        bool authorized;
        /// <summary>
        /// Static, so one Picasso with an OkHttp downloader is shared by every instance of this
        /// adapter for the life of the process.
        /// </summary>
        static Picasso picasso;

        public ReleaseDetailsAdapter(Android.App.Activity context, Release release, List<ReleaseChannel> channels)
        {
            this.release = release;
            this.channels = channels;
            this.context = context;
            this.authorized = Data.SettingsHelper.GetAuthorized(context);
        }

        // Create new views (invoked by the layout manager)
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // viewType comes from GetItemViewType, which returns 0 only for position 0.
            switch (viewType)
            {
                case 0:
                    // The channel is matched by the name "Trailers", not by ChannelType, so a
                    // trailer-type channel under another name gives no player.
                    var trailersChannel = release.Channels.FirstOrDefault(x => x.Name == "Trailers");

                    if (trailersChannel != null)
                    {
                        var video = trailersChannel.Videos.FirstOrDefault();
                        if (video != null)
                        {
                            trailer = video;
                            // With a trailer, release_details_item is used; otherwise
                            // release_details_item2 below. Both bind through
                            // ReleaseDetailsAdapterInfoViewHolder, so each must hold the views
                            // that the bind touches without a trailer check (play icon, share and
                            // download buttons).
                            View itemView1 = LayoutInflater.From(parent.Context).
                                                   Inflate(Resource.Layout.release_details_item, parent, false);
                            return new ReleaseDetailsAdapterInfoViewHolder(itemView1, OnClick, OnLongClick);
                        }

                    }

                    View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.release_details_item2, parent, false);
                    return new ReleaseDetailsAdapterInfoViewHolder(itemView, OnClick, OnLongClick);

                default:
                    View itemView2 = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.release_details_item_h, parent, false);
                    return new ReleaseDetailsAdapterHeaderViewHolder(itemView2, OnClick, OnLongClick);
            }
        }

        public override int ItemCount
        {
            // One extra row holds the info item at position 0; with no channels the list shows
            // only the info row.
            get { return channels.Count + 1; }
        }

        /// <summary>
        /// There are only two view types, 0 for the info row and 1 for every channel header, so all
        /// headers share one recycling pool.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        void OnClick(ReleaseDetailsAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
        void OnLongClick(ReleaseDetailsAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);

        // Replace the contents of a view (invoked by the layout manager)
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            if (position == 0)
            {
                //INFO
                var holder = viewHolder as ReleaseDetailsAdapterInfoViewHolder;

                holder.SynopsisView.Text = release.Synopsis;

                // Only the Year part of ReleaseDate is shown, after the localized label and a
                // colon.
                holder.ReleaseDateView.Text = $"{context.Resources.GetString(Resource.String.release_year)}: {release.ReleaseDate.Year}";

                // Trailer and promo videos do not count, so the play area is shown only when the
                // title has at least one real episode.
                if (release.Channels.Where(x => x.ChannelType != ReleaseChannelType.Trailer && x.ChannelType != ReleaseChannelType.Promo).SelectMany(x => x.Videos).FirstOrDefault() == null)
                {
                    // The play area is the direct parent of PlayIcon, so hiding it hides the icon
                    // and anything else in that container.
                    var playArea = holder.PlayIcon.Parent as View;
                    playArea.Visibility = ViewStates.Gone;
                }
                else
                {
                    var playArea = holder.PlayIcon.Parent as View;
                    playArea.Visibility = ViewStates.Visible;
                }

                // The cover is Square by default, Landscape when a trailer exists, and the first
                // cover when the preferred orientation is missing. For example, with a trailer and
                // covers [Portrait, Square], the Landscape lookup finds nothing, Covers[0]
                // (Portrait) is used, and the Square cover is never considered.
                if (release.Covers.Count > 0)
                {
                    var cover = release.Covers.FirstOrDefault(x => x.Orientation == Models.Orientation.Square);

                    if (trailer != null)
                    {
                        cover = release.Covers.FirstOrDefault(x => x.Orientation == Models.Orientation.Landscape);
                    }

                    if (cover == null)
                    {
                        cover = release.Covers[0];
                    }

                    // A Picasso with an OkHttp downloader is built on the first bind of this row
                    // and kept for later binds.
                    if (picasso == null)
                    {
                        var builder = new Picasso.Builder(holder.CoverView.Context);
                        builder.Downloader(new OkHttp3Downloader(holder.CoverView.Context));
                        picasso = builder.Build();
                    }

                    picasso
                    .Load("https://cdn.media.example/media/covers/" + cover.Thumbnail)
                    .Placeholder(Resource.Drawable.placeholder_rectangle)
                    .Into(holder.CoverView);
                }

                // An existing player is reattached and resumed on a rebind instead of being
                // rebuilt, so the trailer keeps its playback position when the row comes back into
                // view.
                if (player != null)
                {
                    holder.PlayerView.Player = player;
                    player.PlayWhenReady = true;
                }
                else if (trailer != null)
                {
                    holder.PlayerView.Visibility = ViewStates.Visible;
                    holder.PlayerView.ResizeMode = AspectRatioFrameLayout.ResizeModeFit;
                    // The trailer address joins the video's Filename folder with its HLS playlist
                    // name.
                    var uri = $"https://cdn.media.example/media/published/{trailer.Filename}/{trailer.HlsPlaylist}";
                    DefaultHttpDataSourceFactory dataSourceFactory = new DefaultHttpDataSourceFactory(Util.GetUserAgent(context, "Nordador"));
                    var contentUri = Android.Net.Uri.Parse(uri);
                    // LoopingMediaSource repeats the HLS stream without end. The adaptive track
                    // selector lets the player switch renditions as measured bandwidth changes.
                    var media = new LoopingMediaSource(new HlsMediaSource.Factory(dataSourceFactory).CreateMediaSource(contentUri));
                    var trackSelectionFactory = new AdaptiveTrackSelection.Factory(new DefaultBandwidthMeter());
                    var trackSelector = new DefaultTrackSelector(trackSelectionFactory);
                    player = ExoPlayerFactory.NewSimpleInstance(context, trackSelector);
                    holder.PlayerView.Player = player;
                    player.PlayWhenReady = true;
                    // PlayWhenReady is set before Prepare, so playback starts as soon as enough of
                    // the stream is buffered.
                    player.Prepare(media);
                }

                // The previous share handler is detached first, so an info row bound several times
                // shares once per tap.
                if (holder.ShareClickHandler != null)
                    holder.ShareButton.Click -= holder.ShareClickHandler;
                // The handler captures release, so the shared text names the title this adapter
                // was built for.
                holder.ShareClickHandler = async (sender, e) =>
                {
                    var message = new ShareTextRequest
                    {
                        Uri = $"https://play.google.com/store/apps/details?id=tv.example.nordador",
                        Title = "Checkout this movie " + release.Title + " on Nordador"
                    };
                    await Share.RequestAsync(message);
                };
                holder.ShareButton.Click += holder.ShareClickHandler;

                holder.DownloadButton.Click += async (sender, e) =>
                {
                };
            }
            else
            {
                //header
                var channel = channels[position - 1];
                var holder = viewHolder as ReleaseDetailsAdapterHeaderViewHolder;

                // Header position p shows channels[p - 1], so position 1 is the first channel.
                holder.TitleView.Text = channel.Name;

                // A new layout manager and VideosAdapter are created on every bind. The old
                // adapter and its ItemClick handler are therefore dropped rather than stacked.
                var layoutManager = new LinearLayoutManager(context);
                holder.RecyclerView.SetLayoutManager(layoutManager);
                var adapter = new VideosAdapter(context, release, channel, authorized);
                holder.RecyclerView.SetAdapter(adapter);

                adapter.ItemClick += (sender, e) =>
                {

                    // e.Position indexes channel.Videos, the same list the nested adapter binds
                    // from.
                    var video = channel.Videos[e.Position];
                    var releaseData = JsonConvert.SerializeObject(release);
                    var videoData = JsonConvert.SerializeObject(video);

                    // A null token means no login is stored.
                    var token = Data.SettingsHelper.GetToken(context);

                    // Promo and trailer videos play with no login or subscription.
                    if (video.ReleaseChannel.ChannelType == ReleaseChannelType.Promo || video.ReleaseChannel.ChannelType == ReleaseChannelType.Trailer)
                    {
                        // PlayActivity receives the release and the video as JSON strings under
                        // the extras "release" and "video".
                        var intent = new Android.Content.Intent(context, typeof(PlayActivity));
                        intent.PutExtra("release", releaseData);
                        intent.PutExtra("video", videoData);
                        context.StartActivity(intent);

                        return;
                    }

                    // Past this point every video needs a stored token. Without one, the login
                    // screen opens for result with LOGIN_REQUEST_CODE and nothing plays here.
                    if (video.ReleaseChannel.ChannelType != ReleaseChannelType.Trailer && token == null)
                    {
                        var intent = new Android.Content.Intent(context, typeof(LoginActivity));
                        context.StartActivityForResult(intent, LOGIN_REQUEST_CODE);
                        return;
                    }

                    // Releases with GenreId 6 play for any logged-in user, skipping the
                    // subscription check below.
                    if (release.GenreId == 6)
                    {
                        if (video != null)
                        {
                            var intent = new Android.Content.Intent(context, typeof(PlayActivity));
                            intent.PutExtra("release", releaseData);
                            intent.PutExtra("video", videoData);
                            context.StartActivity(intent);
                        }

                        return;
                    }

                    // Unauthorized users go to the plans screen with PAYMENT_REQUEST_CODE. The
                    // cached authorized flag decides this, not a fresh read of settings.
                    if (!authorized)
                    {
                        var intent = new Android.Content.Intent(context, typeof(PlansActivity));
                        context.StartActivityForResult(intent, PAYMENT_REQUEST_CODE);
                    }
                    else
                    {
                        var intent = new Android.Content.Intent(context, typeof(PlayActivity));
                        intent.PutExtra("release", releaseData);
                        intent.PutExtra("video", videoData);
                        context.StartActivity(intent);
                    }

                };
            }
        }

        /// <summary>
        /// Reports whether any connected network is Wi-Fi. From Lollipop on, it walks
        /// GetAllNetworks and asks for each network's NetworkInfo; on older versions it scans
        /// GetAllNetworkInfo, which may be null. It returns false when nothing matches.
        /// </summary>
        private bool IsWifiOn()
        {
            var connectivity = (ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                foreach (var network in connectivity.GetAllNetworks())
                {
                    var info = connectivity.GetNetworkInfo(network);
                    if (info.IsConnected && info.Type == ConnectivityType.Wifi)
                    {
                        return true;
                    }
                }
            }
            else
            {
                var info = connectivity.GetAllNetworkInfo();
                if (info != null)
                {
                    foreach (var network in info)
                    {
                        if (network.IsConnected && network.Type == ConnectivityType.Wifi)
                        {
                            return true;
                        }

                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Holds the info row's views for both info layouts. A field is null when the inflated layout
    /// lacks its id, because FindViewById returns null in that case.
    /// </summary>
    public class ReleaseDetailsAdapterInfoViewHolder : RecyclerView.ViewHolder
    {
        public TextView SynopsisView { get; set; }
        public TextView ReleaseDateView { get; set; }
        public ImageView CoverView { get; set; }
        public View DownloadView { get; set; }
        public ImageView DownloadButton { get; set; }
        public ImageView ShareButton { get; set; }
        public PlayerView PlayerView { get; set; }
        public ImageView PlayIcon { get; set; }
        public EventHandler ShareClickHandler { get; set; }

        public ReleaseDetailsAdapterInfoViewHolder(View itemView, Action<ReleaseDetailsAdapterClickEventArgs> clickListener,
                            Action<ReleaseDetailsAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            SynopsisView = itemView.FindViewById<TextView>(Resource.Id.tv_synopsis);
            ReleaseDateView = itemView.FindViewById<TextView>(Resource.Id.tv_release_date);

            CoverView = itemView.FindViewById<ImageView>(Resource.Id.iv_release_details_cover);

            DownloadButton = itemView.FindViewById<ImageView>(Resource.Id.ib_release_details_download);
            ShareButton = itemView.FindViewById<ImageView>(Resource.Id.ib_release_details_share);

            DownloadView = itemView.FindViewById(Resource.Id.rl_release_details_download);

            PlayerView = itemView.FindViewById<PlayerView>(Resource.Id.trailerPlayerView);
            PlayIcon = itemView.FindViewById<ImageView>(Resource.Id.iv_play);

            itemView.Click += (sender, e) => clickListener(new ReleaseDetailsAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new ReleaseDetailsAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
        }
    }

    public class ReleaseDetailsAdapterHeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleView { get; set; }
        public RecyclerView RecyclerView { get; set; }

        public ReleaseDetailsAdapterHeaderViewHolder(View itemView, Action<ReleaseDetailsAdapterClickEventArgs> clickListener,
                            Action<ReleaseDetailsAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            TitleView = itemView.FindViewById<TextView>(Resource.Id.tv_channel_title);
            // The nested list is looked up through base.ItemView, which is the same view passed in
            // as itemView.
            RecyclerView = base.ItemView.FindViewById<RecyclerView>(Resource.Id.recyclerView);

            // Taps on the header row itself raise the outer adapter's ItemClick. Taps on videos go
            // through the nested adapter's handler, set in OnBindViewHolder.
            itemView.Click += (sender, e) => clickListener(new ReleaseDetailsAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new ReleaseDetailsAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
        }
    }

    public class ReleaseDetailsAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
