/*
 * Covers downloading from the release details screen and from the downloads tab on a device signed
 * in as a subscriber. Details signs in, relaunches and taps coverview. DownloadsTab goes on to
 * queue the SD quality, back out to home and open the downloads tab. Each test then drives the
 * device's DownloadManager through CompleteDownload, ProgressDownload and FailDownload. It checks
 * the dialogs, toasts and notifications that follow, and the rows kept by Repository.
 */
using Android.App;
using Android.Host;
using Android.Widget;
using Com.Google.Android.Exoplayer2.UI;
using Nordador.Data;
using Xunit;

namespace Nordador.Tests
{
    public class DownloadTests
    {
        static Device Details()
        {
            App.SignIn(App.Home(), "saver@example.com", subscribed: true);
            var device = App.Relaunch();
            device.Tap("coverview");
            return device;
        }

        static Device DownloadsTab()
        {
            var device = Details();
            device.Tap("downloadButton");
            // Item 1 is SD, the second entry of the quality dialog.
            device.ChooseItem(1);
            device.Back();
            device.Back();
            device.Timeout = TimeSpan.FromSeconds(2.5);
            device.Tap("action_downloads");
            return device;
        }

        [Fact]
        public void DownloadOffersQualitiesWithSizesEnqueuesAndSavesTheRow()
        {
            var device = Details();
            device.Tap("downloadButton");
            Assert.Equal("Select quality", device.Dialog.Title);
            Assert.Equal(new[] { "HD (380MB)", "SD (130MB)" }, new[] { device.Dialog.Items.ItemText(0), device.Dialog.Items.ItemText(1) });
            device.ChooseItem(1);

            Assert.Equal("The download has started", device.Dialog.Message);
            Assert.Equal("Download", device.Toasts.Last());
            // Choosing SD must enqueue exactly one request, for the 360p file, allowed over both
            // Wi-Fi and mobile networks.
            var request = Assert.Single(device.DownloadManager.Requests);
            Assert.Equal("https://cdn.videoservice.example/media/published/mvua_1/video_360p.mp4", request.Uri.ToString());
            Assert.Equal(DownloadNetwork.Wifi | DownloadNetwork.Mobile, request.AllowedNetworks);
            var row = Assert.Single(Repository.GetDownloads().Result);
            // The saved row takes the DownloadManager id, video 101 and a total of 130 << 20 =
            // 136314880 bytes, which matches the SD (130MB) label, and it starts out incomplete.
            Assert.Equal((request.Id, 101L, 136314880L, false), (row.Id, row.VideoId, row.TotalBytes, row.Completed));
            device.NoCrash();
        }

        [Fact]
        public void DownloadRefusesWithoutSpaceHonoursWifiSettingAndRefusesAFinishedDuplicate()
        {
            var device = Details();
            device.Back();
            device.Tap("action_settings");
            device.Tap("KEY_DOWNLOAD_NETWORK");
            // The second item of the download network setting limits downloads to Wi-Fi, as the
            // later request shows.
            device.ChooseItem(1);
            device.Tap("action_home");
            device.Tap("coverview");

            // 400L << 20 is 400 MiB, or 419430400 bytes free; with that much space the HD choice
            // must be refused with a warning and nothing enqueued.
            device.FreeBytes = 400L << 20;
            device.Tap("downloadButton");
            device.ChooseItem(0);
            Assert.Equal(("Warning", "There isn't enough space for this download"), (device.Dialog.Title, device.Dialog.Message));
            Assert.Empty(device.DownloadManager.Requests);
            device.Back();

            // SD then goes ahead, but under the Wi-Fi setting only as a Wi-Fi request, with a
            // message saying it waits for Wi-Fi.
            device.Tap("downloadButton");
            device.ChooseItem(1);
            Assert.Equal("The download will start once you're on Wi-Fi", device.Dialog.Message);
            Assert.Equal(DownloadNetwork.Wifi, Assert.Single(device.DownloadManager.Requests).AllowedNetworks);
            device.Back();

            // Only a finished download counts as existing (Repository.GetDownloadForVideo).
            device.Tap("downloadButton");
            Assert.Equal("Select quality", device.Dialog.Title);
            device.Back();
            // Once download 1 completes, the button gives a toast and opens no quality dialog.
            device.CompleteDownload(1);
            device.Tap("downloadButton");
            Assert.Equal("You've already downloaded this video", device.Toasts.Last());
            Assert.Null(device.Dialog);
            device.NoCrash();
        }

        [Fact]
        public void DownloadsTabShowsProgressCompletionPlaysNotifiesAndDeletes()
        {
            var device = DownloadsTab();
            Assert.Equal("Mvua ya Alfajiri - Mvua ya Alfajiri - Part 1", device.Text("titleview"));
            // Progress of 65 out of 130 MiB gives the progress bar 50/100 and the size text 65MB /
            // 130MB.
            device.ProgressDownload(1, 65L << 20, 130L << 20);
            Assert.Equal("50/100", device.Find("progressbar").Describe());
            Assert.Equal("65MB / 130MB", device.Text("sizeview"));

            // Completion marks the row completed, swaps the progress bar for a play icon and posts
            // notification 1.
            device.CompleteDownload(1);
            Assert.True(Repository.GetDownload(1).Result.Completed);
            Assert.Single(device.FindAll("playicon"));
            Assert.Empty(device.FindAll("progressbar"));
            Assert.Equal("Download complete: Mvua ya Alfajiri", device.NotificationManager.Posted[1].ToString());

            var file = device.DownloadManager.Requests[0].Destination;
            string Playing() => device.Find<PlayerView>("playerView").Player.MediaSource.Uri.ToString();
            device.TapRow("recyclerView", 0);
            Assert.Equal("file://" + file, Playing());
            device.Back();
            device.TapNotification(1);
            Assert.Equal("file://" + file, Playing());
            device.Back();

            // A row bound again (as the list refreshes or recycles it) asks once on delete.
            var list = device.Find<AndroidX.RecyclerView.Widget.RecyclerView>("recyclerView");
            device.Do(() =>
            {
                var row = (Nordador.Adapters.DownloadsAdapterViewHolder)list.GetAdapter().OnCreateViewHolder(list, 0);
                list.GetAdapter().OnBindViewHolder(row, 0);
                list.GetAdapter().OnBindViewHolder(row, 0);
                row.DeleteButton.PerformClick();
            });
            // Device.Dialogs must hold exactly one dialog, which Back dismisses before the real
            // delete below.
            Assert.Single(device.Dialogs);
            device.Back();

            // Confirming the delete removes the file from disk, the Repository row and the row
            // from the list.
            device.Tap("deletebutton");
            Assert.Equal(("Are you sure?", "Remove Mvua ya Alfajiri - Mvua ya Alfajiri - Part 1?"), (device.Dialog.Title, device.Dialog.Message));
            device.Press("positive");
            Assert.False(File.Exists(file));
            Assert.Empty(Repository.GetDownloads().Result);
            Assert.Empty(device.FindAll("titleview"));
            device.NoCrash();
        }

        [Fact]
        public void FailedDownloadIsRemoved()
        {
            var device = DownloadsTab();
            // A failed download leaves no row behind.
            device.FailDownload(1);
            Assert.Empty(Repository.GetDownloads().Result);
            device.NoCrash();
        }

        [Fact]
        public void NotificationOfTheLaterOfTwoCompletionsPlaysThatVideo()
        {
            var device = Details();
            // Two SD downloads are queued from the first and second download buttons, backing out
            // of each confirmation dialog.
            for (int i = 0; i < 2; i++)
            {
                device.Tap("downloadButton", i);
                device.ChooseItem(1);
                device.Back();
            }
            device.CompleteDownload(1);
            device.CompleteDownload(2);
            // Notification 1 is tapped after both downloads complete and must play the second
            // request's file, Requests[1].
            device.TapNotification(1);
            Assert.Equal("file://" + device.DownloadManager.Requests[1].Destination, device.Find<PlayerView>("playerView").Player.MediaSource.Uri.ToString());
            device.NoCrash();
        }
    }
}
