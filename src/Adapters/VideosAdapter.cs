/*
 * Lists the videos of one release channel. Each row shows a title, a thumbnail and, for authorized
 * users on non-live videos, a download button. That button opens a quality picker, which checks
 * for an existing download, reads the HD and SD file sizes and checks free external storage. It
 * then queues the file with the system DownloadManager and records it through Repository under the
 * DownloadManager id. Row taps are forwarded as ItemClick and ItemLongClick with the tapped
 * position in channel.Videos.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Square.Picasso;
using Nordador.Data;
using Nordador.Helpers;
using Nordador.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nordador.Adapters
{
    public partial class VideosAdapter : RecyclerView.Adapter
    {

        Release release;
        ReleaseChannel channel;
        /// <summary>
        /// Fixed at construction as the caller passed it; it decides whether the download button is
        /// visible.
        /// </summary>
        bool authorized;
        Context context;

        public event EventHandler<VideosAdapterClickEventArgs> ItemClick;
        public event EventHandler<VideosAdapterClickEventArgs> ItemLongClick;

        public VideosAdapter(Context context, Release release, ReleaseChannel channel, bool authorized)
        {
            this.release = release;
            this.channel = channel;
            this.authorized = authorized;
            this.context = context;
        }

        // Create new views (invoked by the layout manager)
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Inflate the cell layout:
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.videos_cell, parent, false);

            // Create a ViewHolder to find and hold these view references, and 
            // register OnClick with the view holder:
            VideosAdapterViewHolder vh = new VideosAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }

        // Replace the contents of a view (invoked by the layout manager)
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            Video video = channel.Videos[position];
            VideosAdapterViewHolder vh = viewHolder as VideosAdapterViewHolder;

            vh.TitleView.Text = video.Title;
            BindDetails(vh, video);

            // Load the thumbnail image:
            if (channel.ChannelType == ReleaseChannelType.Trailer || channel.ChannelType == ReleaseChannelType.Promo)
            {
                Picasso
                   .Get()
                   .Load("https://cdn.videoservice.example/media/thumbnails/" + video.Filename + "/thumb_04.jpg")
                   .Placeholder(Resource.Drawable.background_empty_cell)
                   .Into(vh.CoverView);
            }
            else
            {
                Picasso
                  .Get()
                  .Load("https://cdn.videoservice.example/media/thumbnails/" + video.Filename + "/thumb_18.jpg")
                  .Placeholder(Resource.Drawable.background_empty_cell)
                  .Into(vh.CoverView);
            }

            // Hidden when the cached authorized flag is false or the video is live. For example,
            // an authorized user sees the button on a normal episode but not on a live one.
            if(!authorized || video.VideoType == VideoType.Live)
            {
                vh.DownloadButton.Visibility = ViewStates.Gone;
            } else
            {
                vh.DownloadButton.Visibility = ViewStates.Visible;
            }

            // The handler from the previous bind is removed before a new one capturing this video
            // is added. Without this, a recycled row would open one download dialog per past bind.
            if (vh.DownloadClickHandler != null)
                vh.DownloadButton.Click -= vh.DownloadClickHandler;
            vh.DownloadClickHandler = async delegate (object sender, EventArgs e) {
                await ShowDownloadOptions(video);
            };
            vh.DownloadButton.Click += vh.DownloadClickHandler;
        }

        void OnClick(VideosAdapterClickEventArgs args)
        {
            if (ItemClick != null)
                ItemClick(this, args);
        }

        void OnLongClick(VideosAdapterClickEventArgs args)
        {
            if (ItemLongClick != null)
                ItemLongClick(this, args);
        }

        async Task ShowDownloadOptions(Video video)
        {
            // A video that already has a download record in the repository stops here with a toast
            // instead of showing the picker.
            var download = await Repository.GetDownloadForVideo(video.Id);
            if (download != null)
            {
                Toast.MakeText(context, Resource.String.download_exists, ToastLength.Short).Show();
                return;
            }

            // Labels default to plain "HD" and "SD" with size 0. A matching H.264 file with 720p
            // or 360p in its name adds its formatted size to the label and records the byte count
            // at the same index.
            string[] options = new string[] { "HD", "SD" };
            List<long> fileSizes = new List<long>();
            fileSizes.AddRange(new long[] { 0, 0 });
            if(video.VideoFiles != null)
            {
                // SingleOrDefault throws InvalidOperationException if two files match, for example
                // two H.264 entries whose names both contain "720p".
                var hdFile = video.VideoFiles.SingleOrDefault(x => x.Format == "H.264" && x.Filename.Contains("720p"));
                if(hdFile != null)
                {
                    options[0] = "HD (" + Extensions.FormatFileSize(hdFile.FileSize) + ")";
                    fileSizes[0] = hdFile.FileSize;
                }

                var sdFile = video.VideoFiles.SingleOrDefault(x => x.Format == "H.264" && x.Filename.Contains("360p"));
                if(sdFile != null)
                {
                    options[1] = "SD (" + Extensions.FormatFileSize(sdFile.FileSize) + ")";
                    fileSizes[1] = sdFile.FileSize;
                }
            }

            var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(context);
            alert.SetTitle(Resource.String.select_quality);
            alert.SetNegativeButton(Resource.String.action_cancel, (sender, e) => { });
            // The list items follow options in order, so index 0 is HD and index 1 is SD.
            var adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleListItem1);
            foreach (string quality in options)
            {
                adapter.Add(quality);
            }

            // e.Which is the tapped row, looked up in the same adapter that holds the labels.
            alert.SetAdapter(adapter, async (sender, e) =>
            {
                string filename = video.Filename;

                if(filename.EndsWith(".mp4"))
                {
                    // Drops only the extension, so "show.ep1.mp4" becomes "show.ep1".
                    // Names without the extension are left whole.
                    filename = filename.Substring(0, filename.Length - ".mp4".Length);
                }

                var selected = adapter.GetItem(e.Which);
                // Both URLs use the trimmed filename as the folder name in front of video_720p.mp4
                // or video_360p.mp4.
                string url = "https://cdn.videoservice.example/media/published/" + filename + "/video_720p.mp4";
                long fileSize = 0;

                // Matching on the label prefix works because sizes are only appended after "HD" or
                // "SD".
                if (selected.StartsWith("HD"))
                {
                    url = "https://cdn.videoservice.example/media/published/" + filename + "/video_720p.mp4";
                    fileSize = fileSizes[0];
                } else if (selected.StartsWith("SD"))
                {
                    url = "https://cdn.videoservice.example/media/published/" + filename + "/video_360p.mp4";
                    fileSize = fileSizes[1];
                }

                // Keeps 100 MiB (104857600 bytes) free. With 500 MiB available and a 450 MiB file,
                // 500 − 100 = 400 < 450, so the warning shows. A size of 0, used when no file
                // matched, passes whenever at least 100 MiB is free.
                if (StorageUtility.GetAvailableExternalMemorySize() - 104857600 < fileSize)
                {
                    Analytics.TrackEvent("No space for download", null);
                    AndroidX.AppCompat.App.AlertDialog.Builder alertEmptySpace = new AndroidX.AppCompat.App.AlertDialog.Builder(context, Resource.Style.AppCompatAlertDialogStyle);
                    alertEmptySpace.SetTitle(Resource.String.title_warning);
                    alertEmptySpace.SetMessage(Resource.String.notification_download_noSpace);
                    alertEmptySpace.SetPositiveButton(Resource.String.action_ok, (s2, e2) => { });
                    alertEmptySpace.Create().Show();
                    return;
                }

                // The download is queued through the system DownloadManager with a visible
                // notification titled with the release and video titles.
                var downloadManager = (DownloadManager)context.GetSystemService(Context.DownloadService);
  
                // The file is saved under its filename, without .mp4, in the app's external files
                // "Downloads" folder.
                var request = new DownloadManager.Request(Android.Net.Uri.Parse(url));
                request.SetTitle("Nordador");
                request.SetDescription(release.Title + " - " + video.Title);
                request.SetNotificationVisibility(DownloadVisibility.Visible);
                request.SetDestinationInExternalFilesDir(context, "Downloads", filename);

                // Only the exact setting "Wifi" limits the download to Wi-Fi; any other value also
                // allows mobile data.
                if (SettingsHelper.GetDownloadNetwork(context) == "Wifi")
                {
                    request.SetAllowedNetworkTypes(DownloadNetwork.Wifi);
                    AlertUser(context.Resources.GetString(Resource.String.notification_download), context.Resources.GetString(Resource.String.download_once_connected));
                }
                else
                {
                    AlertUser(context.Resources.GetString(Resource.String.notification_download), context.Resources.GetString(Resource.String.notification_download_by));
                    request.SetAllowedNetworkTypes(DownloadNetwork.Wifi | DownloadNetwork.Mobile);
                }

                // The id returned by Enqueue becomes the saved Download's Id, linking the record
                // to the DownloadManager entry.
                var downloadId = downloadManager.Enqueue(request);
                Analytics.TrackEvent("Initiated Download", null);

                Toast.MakeText(context, Resource.String.notification_download, ToastLength.Short).Show();

                // Save download
                var releaseJson = JsonConvert.SerializeObject(release);

                // Recorded as not completed, with the expected byte count (0 when no size was
                // known) and the whole release serialized as JSON.
                await Repository.SaveDownload(new Download { ReleaseData = releaseJson, Completed = false, Id = downloadId, Filename = filename, VideoId = video.Id, ReleaseId = release.Id, Title = release.Title + " - " + video.Title, TotalBytes = fileSize, Url = url });
            });
            alert.Show();
        }

        /// <summary>
        /// Shows a one-button informational dialog; the OK button only closes it.
        /// </summary>
        public void AlertUser(string title, string message)
        {
            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(context, Resource.Style.AppCompatAlertDialogStyle);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton("OK", (d, which) => { });
            alert.Create().Show();
        }

    }

    public partial class VideosAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleView { get; set; }
        public ImageView CoverView { get; set; }
        public ImageView DownloadButton { get; set; }
        public EventHandler DownloadClickHandler { get; set; }

        /// <summary>
        /// Position is read from AdapterPosition at tap time, so it follows the row currently
        /// bound. The outer adapter uses it to index channel.Videos.
        /// </summary>
        public VideosAdapterViewHolder(View itemView, Action<VideosAdapterClickEventArgs> clickListener, Action<VideosAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            CoverView = itemView.FindViewById<ImageView>(Resource.Id.coverView);
            TitleView = itemView.FindViewById<TextView>(Resource.Id.titleView);
            DownloadButton = itemView.FindViewById<ImageView>(Resource.Id.downloadButton);
            DurationView = itemView.FindViewById<TextView>(Resource.Id.tv_video_duration);
            EpisodeView = itemView.FindViewById<TextView>(Resource.Id.tv_video_episode);
            itemView.Click += (sender, e) => clickListener(new VideosAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new VideosAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }

    public class VideosAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
