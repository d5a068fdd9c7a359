/*
 * Exercises the release details screen: its header, channel and video lists, trailer player and
 * sharing. It also tests the gating that decides whether a tap plays, asks for sign-in or leads to
 * plans. Releases come either from tapping the home cover or from Open, which serializes a Release
 * fetched from ServiceHelper into the release extra, so a test can alter the model before showing
 * it. Playing reads the stream URI of the player on top to tell which video started.
 */
using Android.Content;
using Android.Host;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Com.Google.Android.Exoplayer2.UI;
using Newtonsoft.Json;
using Nordador.Adapters;
using Nordador.Data;
using Nordador.Models;
using Xunit;

namespace Nordador.Tests
{
    public class ReleaseTests
    {
        static string Playing(Device device) => device.Find<PlayerView>("playerView").Player.MediaSource.Uri.ToString();

        static void Open(Device device, Release release) => device.Do(() => device.StartActivity(device.Context,
            new Intent(device.Context, typeof(ReleaseDetailsActivity)).PutExtra("release", JsonConvert.SerializeObject(release)), -1));

        [Fact]
        public void FeaturedReleaseShowsDetailsChannelsVideosTrailerAndShares()
        {
            var device = App.Home();
            device.Tap("coverview");

            Assert.Equal("Mvua ya Alfajiri", device.Text("release_details_title"));
            Assert.StartsWith("A fisherman's daughter", device.Text("tv_synopsis"));
            Assert.Equal("Year: 2024", device.Text("tv_release_date"));
            Assert.EndsWith("/covers/mvua_l_thumb.jpg", device.Find<Android.Widget.ImageView>("iv_release_details_cover").ImageSource);
            Assert.Equal(new[] { "Movie", "Trailers" }, device.FindAll("tv_channel_title").Select(v => ((Android.Widget.TextView)v).Text));
            Assert.Equal(new[] { "Mvua ya Alfajiri - Part 1", "Mvua ya Alfajiri - Part 2", "Trailer" },
                device.FindAll("titleView").Select(v => ((Android.Widget.TextView)v).Text));
            Assert.Equal("(48:20)", device.Text("tv_video_duration"));
            Assert.Equal("2.", device.Text("tv_video_episode", 1));
            // The row thumbnail is a frame from the first part's thumbnail set, not the release
            // cover.
            Assert.EndsWith("/thumbnails/mvua_1/thumb_18.jpg", device.Find<Android.Widget.ImageView>("coverView").ImageSource);
            // With no subscriber signed in, no video row offers a download.
            Assert.Empty(device.FindAll("downloadButton"));
            var trailer = device.Find<PlayerView>("trailerPlayerView").Player;
            // The trailer player starts on its own when the screen opens.
            Assert.True(trailer.PlayWhenReady);
            Assert.Contains("/mvua_trailer/", trailer.MediaSource.Uri.ToString());

            device.Tap("ib_release_details_share");
            var share = device.OutsideIntents.Single();
            Assert.Equal("android.intent.action.SEND", share.Action);
            // The share title joins a fixed phrase with the release title.
            Assert.Equal("Checkout this movie Mvua ya Alfajiri on Nordador", share.GetStringExtra("android.intent.extra.TITLE"));

            // Holders bound again, as when scrolled back into view or recycled for a later row.
            var release = ServiceHelper.GetRelease(1).Result;
            // The first video's Ranking of -1 is bound into the cell first, and then position 1
            // reuses that cell. The cell must end up Visible showing 2., so whatever the first
            // bind changed is reset on rebinding.
            release.Channels[0].Videos[0].Ranking = -1;
            Open(device, release);
            var (list, videos) = (device.Find<RecyclerView>("release_details_rv_videos"), device.Find<RecyclerView>("recyclerView"));
            VideosAdapterViewHolder cell = null;
            // Holders are created and bound by calling the adapters directly inside Do, instead of
            // scrolling.
            device.Do(() =>
            {
                var info = (ReleaseDetailsAdapterInfoViewHolder)list.GetAdapter().OnCreateViewHolder(list, 0);
                // The info holder is bound twice and share is then clicked once. That must add
                // exactly one outside intent, for two in total, so rebinding must not stack a
                // second click handler.
                list.GetAdapter().OnBindViewHolder(info, 0);
                list.GetAdapter().OnBindViewHolder(info, 0);
                info.ShareButton.PerformClick();
                cell = (VideosAdapterViewHolder)videos.GetAdapter().OnCreateViewHolder(videos, 0);
                videos.GetAdapter().OnBindViewHolder(cell, 0);
                videos.GetAdapter().OnBindViewHolder(cell, 1);
            });
            Assert.Equal(2, device.OutsideIntents.Count);
            Assert.Equal((ViewStates.Visible, "2."), (cell.EpisodeView.Visibility, cell.EpisodeView.Text));
            device.NoCrash();
        }

        [Fact]
        public void GuestSigningInWithSubscriptionFromHeaderPlaysTheRelease()
        {
            var device = App.Home();
            App.Server.GrantSubscription("paid@example.com", "Monthly", DateTime.UtcNow.AddDays(30));
            device.Tap("coverview");
            // A guest pressing play in the header is sent to login first.
            device.Tap("iv_play");
            Assert.IsType<LoginActivity>(device.Top);

            device.Tap("btn_google");
            device.PickAccount("paid@example.com", "Paid Viewer");

            var play = Assert.IsType<PlayActivity>(device.Top);
            // With no video extra, the header's play starts the release's first part.
            Assert.Null(play.Intent.GetStringExtra("video"));
            Assert.Contains("/mvua_1/", Playing(device));
            Assert.True(SettingsHelper.GetAuthorized(device.Context));
            device.NoCrash();
        }

        [Fact]
        public void VideosAndHeaderAreGatedByTokenSubscriptionGenreAndChannelAndPaymentPlays()
        {
            var device = App.Home();
            device.Tap("coverview");
            // This tap lands on the trailer, which plays without sign-in.
            device.TapRow("recyclerView", 0, 1);
            Assert.Contains("/mvua_trailer/", Playing(device));
            device.Back();

            // Row 1 is a paid part: a guest goes to login, and a signed-in account without a
            // subscription goes on to plans.
            device.TapRow("recyclerView", 1);
            Assert.IsType<LoginActivity>(device.Top);
            device.Tap("btn_google");
            device.PickAccount("free@example.com", "Free Viewer");
            Assert.IsType<PlansActivity>(device.Top);
            device.Back();
            device.Back();

            // This release plays for the same unsubscribed account, so not every release is gated.
            device.TapRow("recyclerview", 0, 4);
            device.Tap("iv_play");
            Assert.Contains("/imani_1/", Playing(device));
            device.Back();
            device.Back();

            device.Tap("coverview");
            device.TapRow("recyclerView", 1);
            Assert.IsType<PlansActivity>(device.Top);
            App.Server.GrantSubscription("free@example.com", "Monthly", DateTime.UtcNow.AddDays(30));
            // After the grant, the payment broadcast closes plans and starts the release's first
            // part directly, without a video extra.
            device.Broadcast(new Intent("tv.aldarix.nordador.PAYMENTSUCCESS").PutExtra("paid", true));
            Assert.Null(Assert.IsType<PlayActivity>(device.Top).Intent.GetStringExtra("video"));
            Assert.Contains("/mvua_1/", Playing(device));
            device.NoCrash();
        }

        [Fact]
        public void MovieChannelWithOneVideoIsHiddenExceptForSeriesAndLiveVideosCannotBeDownloaded()
        {
            var device = App.Home();
            App.SignIn(device, "fan@example.com", subscribed: true);
            device = App.Relaunch();
            var release = ServiceHelper.GetRelease(2).Result;
            Open(device, release);
            // Release 2's Movie channel holds one video, so that channel is hidden and only
            // Trailers is listed. One download button appears for the subscriber.
            Assert.Equal(new[] { "Trailers" }, device.FindAll("tv_channel_title").Select(v => ((Android.Widget.TextView)v).Text));
            Assert.Single(device.FindAll("downloadButton"));

            // As a series, the one-video Movie channel is listed again, while the added channel
            // with no videos stays hidden. Making that video Live keeps the download count at one,
            // so the live video gets no button.
            release.ReleaseType = ReleaseType.Series;
            release.Channels[0].Videos[0].VideoType = VideoType.Live;
            release.Channels.Add(new ReleaseChannel { Name = "Empty", Videos = new List<Video>() });
            Open(device, release);
            Assert.Equal(new[] { "Movie", "Trailers" }, device.FindAll("tv_channel_title").Select(v => ((Android.Widget.TextView)v).Text));
            Assert.Single(device.FindAll("downloadButton"));
            device.NoCrash();
        }
    }
}
