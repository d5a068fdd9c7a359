/*
 * Checks the episode list, the player screen and the recent-viewing list that view statistics
 * feed. Tests open screens either by tapping through home or by starting an activity with a
 * release serialized to JSON in the release extra. They then inspect the SimpleExoPlayer behind
 * playerView. Stats are written through Repository directly, so a later App.Relaunch shows them.
 */
using Android.Content;
using Android.Host;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.UI;
using Newtonsoft.Json;
using Nordador.Data;
using Xunit;

namespace Nordador.Tests
{
    public class PlaybackTests
    {
        static SimpleExoPlayer Player(Device device) => device.Find<PlayerView>("playerView").Player;

        /// <summary>
        /// Signs in with a subscription and relaunches, so the new run starts already authorized.
        /// The returned device is the relaunched one, not the one passed to SignIn.
        /// </summary>
        static Device Subscriber()
        {
            App.SignIn(App.Home(), "viewer@example.com", subscribed: true);
            return App.Relaunch();
        }

        [Fact]
        public void EpisodesScreenListsSeasonOneAndTapPlaysTheEpisode()
        {
            var device = App.Home();
            var json = JsonConvert.SerializeObject(ServiceHelper.GetRelease(5).Result);
            device.Do(() => device.StartActivity(device.Context, new Intent(device.Context, typeof(EpisodesActivity)).PutExtra("release", json), -1));

            Assert.Equal("Jirani Zetu", device.Text("tv_release_title"));
            Assert.Equal(new[] { "Episode 1: Mpangaji Mpya", "Episode 2: Maji Yamekatika", "Episode 3: Harusi" },
                device.FindAll("titleview").Select(v => ((Android.Widget.TextView)v).Text));

            device.TapRow("rv_releases", 2);
            Assert.IsType<PlayActivity>(device.Top);
            // Row 2 is the third episode, so the stream must be the s1e3 playlist.
            Assert.EndsWith("/published/jirani_s1e3/playlist.m3u8", Player(device).MediaSource.Uri.ToString());
            device.NoCrash();
        }

        [Fact]
        public void PlayingAgainResumesWhereItStoppedStretchStaysAndHomeListsTheTitle()
        {
            var device = Subscriber();
            device.Tap("coverview");
            device.TapRow("recyclerView", 0);
            Assert.True(Player(device).PlayWhenReady);
            Assert.Equal(AspectRatioFrameLayout.ResizeModeFit, device.Find<PlayerView>("playerView").ResizeMode);
            device.Tap("btn_stretch");
            Assert.Equal(AspectRatioFrameLayout.ResizeModeFill, device.Find<PlayerView>("playerView").ResizeMode);
            // The seek goes through Do like other direct calls into device objects. Going back
            // then saves the position, so the next open resumes between 60000 and 65000 ms; the
            // margin allows for playback moving on.
            device.Do(() => Player(device).SeekTo(60000));
            device.Back();

            device.TapRow("recyclerView", 0);
            Assert.Contains("/mvua_1/", Player(device).MediaSource.Uri.ToString());
            Assert.InRange(Player(device).CurrentPosition, 60000, 65000);
            // The stretch choice survives closing and reopening the player.
            Assert.Equal(AspectRatioFrameLayout.ResizeModeFill, device.Find<PlayerView>("playerView").ResizeMode);
            device.Back();
            device.Back();

            Assert.IsType<MainActivity>(device.Top);
            Assert.Equal("Mvua ya Alfajiri", device.Text("title"));
            device.NoCrash();
        }

        [Fact]
        public void LaterRunListsRecentTitlesOncePerVideoWithoutLiveAndTapResumes()
        {
            var device = Subscriber();
            var release = ServiceHelper.GetRelease(5).Result;
            var videos = release.Channels[0].Videos;
            // Two stats for the same video must collapse into one recent entry resuming at the
            // later 7000 ms. The stat of the video marked Live, at 9000, must not add an entry.
            Repository.UpdateViewStat(release, videos[1], 3000).Wait();
            Repository.UpdateViewStat(release, videos[1], 7000).Wait();
            videos[0].VideoType = Nordador.Models.VideoType.Live;
            Repository.UpdateViewStat(release, videos[0], 9000).Wait();

            device = App.Relaunch();
            // Single confirms one title despite three stat writes.
            Assert.Equal("Jirani Zetu", Assert.Single(device.FindAll("title").Cast<Android.Widget.TextView>()).Text);
            device.TapRow("recyclerview", 0, 1);
            Assert.IsType<PlayActivity>(device.Top);
            Assert.Contains("/jirani_s1e2/", Player(device).MediaSource.Uri.ToString());
            // Resumes from the saved 7000 ms, with a 5000 ms margin for playback moving on.
            Assert.InRange(Player(device).CurrentPosition, 7000, 12000);
            device.NoCrash();
        }

        [Fact]
        public void PlaybackEndingAnOpenStatKeepsItInTheRecentList()
        {
            App.Home();
            var release = ServiceHelper.GetRelease(5).Result;
            // A stat opened at 0 and then ended at 7000 for the same video leaves one unique
            // entry, and its EndPosition is the later value.
            Repository.UpdateViewStat(release, release.Channels[0].Videos[1], 0).Wait();
            Repository.UpdateViewStat(release, release.Channels[0].Videos[1], 7000).Wait();
            Assert.Equal(7000, Assert.Single(Repository.GetUniqueViewStats(7).Result).EndPosition);
        }
    }
}
