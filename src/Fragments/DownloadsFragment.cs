/*
 * Lists the stored downloads and polls the system DownloadManager every two seconds for each
 * unfinished one, copying its byte counts into the shared Download objects and redrawing the list.
 * A tap on a completed row opens PlayActivity with the stored release JSON and the matching video,
 * but only when the user is authorized. The nested receiver is registered while the fragment is
 * resumed and unregistered on pause. When a download succeeds, the receiver marks it complete in
 * the Repository, posts a notification that may carry a cover image, and reloads the list if it is
 * linked to a fragment; when a download fails or has no row, it deletes the record.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Content;
using Android.App;
using Nordador.Data;
using Android.Widget;
using Android.Database;
using Newtonsoft.Json;
using Nordador.Models;
using System.Threading.Tasks;
using AndroidX.Core.App;
using Android.Graphics;
using RestSharp;
using System.Linq;
using Nordador.Adapters;

namespace Nordador.Fragments
{
    public class DownloadsFragment : Fragment
    {
        /// <summary>
        /// Set in OnCreateView; the nested receiver reads it through its Fragment property to reach
        /// the list's adapter.
        /// </summary>
        private RecyclerView recyclerView;

        /// <summary>
        /// One instance per fragment; the same object must be passed to both RegisterReceiver and
        /// UnregisterReceiver.
        /// </summary>
        private BroadcastReceiver receiver;

        /// <summary>
        /// Gate for the polling loops in UpdateDownloads. The catch there sets it to false, which
        /// ends polling for every remaining download in that pass, and OnResume sets it back to
        /// true before starting a new pass.
        /// </summary>
        private bool allowUpdating = true;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The back reference lets OnReceive refresh this fragment's list. An instance the
            // system creates from the class attributes has Fragment null, so it skips that
            // refresh.
            receiver = new DownloadsReceiver { Fragment = this };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_favorites, container, false);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

            return view;
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The view already exists here, because OnCreateView runs before this method.
            var downloads = await Repository.GetDownloads();

            var layoutManager = new LinearLayoutManager(Activity);
            recyclerView.SetLayoutManager(layoutManager);

            var adapter = new DownloadsAdapter(downloads, Activity);
            recyclerView.SetAdapter(adapter);

            // Taps do nothing unless the user is authorized and the tapped download has completed.
            adapter.ItemClick += (sender, e) =>
            {
                if (SettingsHelper.GetAuthorized(Activity))
                {
                    // Reads adapter.items rather than the captured list, so after OnResume or the
                    // receiver swaps the list, the row on screen is the one picked.
                    var download = adapter.items[e.Position];
                    if (download.Completed)
                    {
                        var release = JsonConvert.DeserializeObject<Release>(download.ReleaseData);
                        // Searches the videos of all channels. SingleOrDefault gives null when no
                        // video has the id, which serializes as JSON null, and it throws if two
                        // videos share the id.
                        var videoData = release.Channels.SelectMany(x => x.Videos).SingleOrDefault(x => x.Id == download.VideoId);
                        var finalVideoData = JsonConvert.SerializeObject(videoData);

                        var intent = new Intent(this.Activity, typeof(PlayActivity));
                        intent.PutExtra("release", download.ReleaseData);
                        intent.PutExtra("video", finalVideoData);

                        StartActivity(intent);
                    }
                }
            };

            // Awaited last, after the tap handler is attached, because polling can run until every
            // download finishes.
            await UpdateDownloads(downloads, adapter);
        }

        public override async void OnResume()
        {
            base.OnResume();

            // Listens for DOWNLOAD_COMPLETE only while resumed; OnPause removes the same instance.
            if (receiver != null)
            {
                Activity.RegisterReceiver(receiver, new IntentFilter("android.intent.action.DOWNLOAD_COMPLETE"));
            }

            // Skipped when no adapter is attached yet, as on a first resume while
            // OnActivityCreated is still loading; that method starts its own polling.
            if (recyclerView != null && recyclerView.GetAdapter() != null)
            {
                var downloads = await Repository.GetDownloads();
                var existingAdapter = recyclerView.GetAdapter() as DownloadsAdapter;
                existingAdapter.items = downloads;
                existingAdapter.NotifyDataSetChanged();

                allowUpdating = false;
                allowUpdating = true;

                // Starts a new polling pass over the freshly loaded records, which are now also
                // the adapter's items.
                await UpdateDownloads(downloads, existingAdapter);
            }
        }

        /// <summary>
        /// Works through the downloads one at a time in list order: the loop for one download ends
        /// only when it completes or allowUpdating turns false, so later downloads wait behind
        /// earlier ones. Each pass queries by id, stores the counts and redraws. For example,
        /// 5,000,000 of 20,000,000 bytes leaves the download incomplete; 20,000,000 of 20,000,000
        /// marks it complete.
        /// </summary>
        private async Task UpdateDownloads(List<Download> downloads, DownloadsAdapter adapter)
        {
            foreach (var download in downloads) 
            {
                try
                {
                    // Downloads already marked complete are skipped at once.
                    while (!download.Completed && allowUpdating)
                    {
                        var dm = (DownloadManager)Activity.GetSystemService(Android.Content.Context.DownloadService);
                        var q = new DownloadManager.Query();
                        // The Download's Id is used directly as the DownloadManager id.
                        q.SetFilterById(new long[] { download.Id });
                        var cur = dm.InvokeQuery(q);
                        // If no row is found, the cursor is closed here, the read below throws
                        // and the catch stops all polling.
                        if (!cur.MoveToFirst())
                            cur.Close();
                        var bytes_downloaded = cur.GetLong(cur.GetColumnIndex(DownloadManager.ColumnBytesDownloadedSoFar));
                        var bytes_total = cur.GetLong(cur.GetColumnIndex(DownloadManager.ColumnTotalSizeBytes));
                        cur.Close();

                        download.BytesDownloaded = bytes_downloaded;
                        download.TotalBytes = bytes_total;

                        // Reports completion when the byte counts match, whatever the status
                        // column says; 0 of 0 bytes before the size is known does not count.
                        if (bytes_total > 0 && bytes_total == bytes_downloaded)
                        { 
                            download.Completed = true;
                        }
                        // Redraws the whole list, since every row's progress may have changed.
                        adapter.NotifyDataSetChanged();
                        await Task.Delay(2000);
                    }
                }
                catch (Exception)
                {
                    // Any exception, such as the read on a missing row, ends polling for this
                    // download and, through the shared flag, for all the downloads after it.
                    allowUpdating = false;
                }
            }
        }

        public override void OnPause()
        {
            if (receiver != null)
            {
                // Unregisters before base.OnPause, mirroring the registration done after
                // base.OnResume.
                Activity.UnregisterReceiver(receiver);
            }

            base.OnPause();
        }

        /// <summary>
        /// These attributes also declare the receiver for the download-complete action at the app
        /// level, so the system can deliver the broadcast to an instance it creates itself.
        /// </summary>
        [BroadcastReceiver(Enabled = true, Exported = true)]
        [IntentFilter(new[] { DownloadManager.ActionDownloadComplete })]
        public class DownloadsReceiver : BroadcastReceiver
        {
            // Set only by the owning fragment in OnCreate.
            public DownloadsFragment Fragment { get; set; }

            public override async void OnReceive(Context context, Intent intent)
            {
                // Falls back to -1 when the extra is absent. No row then matches, so the else
                // branch deletes and shows a toast.
                var receivedID = intent.GetLongExtra(DownloadManager.ExtraDownloadId, -1);
                var downloadManager = (DownloadManager)context.GetSystemService(Android.Content.Context.DownloadService);
                var query = new DownloadManager.Query();
                query.SetFilterById(receivedID);
                var cur = downloadManager.InvokeQuery(query);
                // The column index depends only on the cursor's columns, so it can be read before
                // moving to a row.
                int columnIndex = cur.GetColumnIndex(DownloadManager.ColumnStatus);

                if (cur.MoveToFirst())
                {
                    var status = cur.GetInt(columnIndex);

                    // Statuses other than Successful and Failed, such as pending, running or
                    // paused, leave the record untouched.
                    if (status == (int)DownloadStatus.Successful)
                    {
                        // Marks the download complete before reading it back, so the notification
                        // and the reloaded list both see it as completed.
                        await Repository.ChangeDownloadStatus(receivedID, true);
                        var download = await Repository.GetDownload(receivedID);
                        await ShowNotification(context, download);

                        if (Fragment != null)
                        {
                            var downloads = await Repository.GetDownloads();
                            var existingAdapter = Fragment.recyclerView.GetAdapter() as DownloadsAdapter;
                            // Null when the fragment has not attached an adapter yet; the list
                            // refresh is then skipped.
                            if (existingAdapter != null)
                            {
                                existingAdapter.items = downloads;
                                existingAdapter.NotifyDataSetChanged();

                                var landingData = JsonConvert.DeserializeObject<LandingData>(SettingsHelper.GetData(Fragment.Activity));

                                // Adds a tap handler to the existing adapter that opens
                                // PlayActivity for completed rows, built the same way as the
                                // fragment's own intent.
                                existingAdapter.ItemClick += (sender, e) =>
                                {
                                    var download = existingAdapter.items[e.Position];
                                    if (download.Completed)
                                    {
                                        var release = JsonConvert.DeserializeObject<Release>(download.ReleaseData);
                                        var videoData = release.Channels.SelectMany(x => x.Videos).SingleOrDefault(x => x.Id == download.VideoId);
                                        var finalVideoData = JsonConvert.SerializeObject(videoData);

                                        var intent = new Intent(Fragment.Activity, typeof(PlayActivity));
                                        intent.PutExtra("release", download.ReleaseData);
                                        intent.PutExtra("video", finalVideoData);

                                        Fragment.StartActivity(intent);
                                    }
                                };
                            }
                        }
                    }
                    else if (status == (int)DownloadStatus.Failed)
                    {
                        await Repository.DeleteDownload(receivedID);
                    }
                }
                else 
                {
                    // No row exists for the id, so the stored record is removed and a short error
                    // is shown.
                    await Repository.DeleteDownload(receivedID);
                    Toast.MakeText(context, Resource.String.error_downloading_single_file, ToastLength.Short).Show();
                }

                // Reached on every path once the cursor has been read.
                cur.Close();
            }

            // Builds a tap target for PlayActivity from the stored release JSON and its video,
            // makes sure the channel exists, then posts the notification, after waiting for the
            // cover image when the release has covers.
            private async Task ShowNotification(Context context, Download download)
            {
                var release = JsonConvert.DeserializeObject<Release>(download.ReleaseData);
                var videoData = release.Channels.SelectMany(x => x.Videos).SingleOrDefault(x => x.Id == download.VideoId);
                var finalVideoData = JsonConvert.SerializeObject(videoData);

                var resultIntent = new Intent(context, typeof(PlayActivity));
                resultIntent.PutExtra("release", download.ReleaseData);
                resultIntent.PutExtra("video", finalVideoData);
                // ClearTop reuses an existing PlayActivity at the top of the task instead of
                // stacking another copy.
                resultIntent.AddFlags(ActivityFlags.ClearTop);

                // OneShot makes the pending intent usable only once; UpdateCurrent gives a live one
                // this download's extras.
                var resultPendingIntent = PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

                var channelId = "Downloads";
                var channelName = context.Resources.GetString(Resource.String.notification_downloads);
                
                var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

                // Notification channels exist only from Android 8.0. Creating an existing channel
                // again does not duplicate it, and earlier versions ignore the channel id.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var notificationChannel = new NotificationChannel(channelId, channelName, NotificationImportance.Default);
                    notificationManager.CreateNotificationChannel(notificationChannel);
                }

                var notificationBuilder = new NotificationCompat.Builder(context, channelId)
                   .SetSmallIcon(Resource.Drawable.ic_download)
                   .SetContentTitle(context.Resources.GetString(Resource.String.notification_downloadcomplete))
                   .SetContentText(release.Title)
                   .SetAutoCancel(true)
                   .SetContentIntent(resultPendingIntent)
                   .SetDefaults((int)NotificationDefaults.All);

                // Prefers the first square cover and falls back to the first cover; for example,
                // covers [Portrait, Square] yield the Square one.
                if (release.Covers.Count > 0)
                {
                    var cover = release.Covers.FirstOrDefault(x => x.Orientation == Nordador.Models.Orientation.Square);
                    if (cover == null)
                    {
                        cover = release.Covers[0];
                    }

                    var bitmap = await DownloadImage(cover.Image);
                    // A failed image fetch only leaves out the large icon.
                    if (bitmap != null)
                    {
                        notificationBuilder.SetLargeIcon(bitmap);
                    }
                }

                // The fixed id 1 means each new completion notification replaces the previous one.
                notificationManager.Notify(1, notificationBuilder.Build());
            }

            // Fetches a cover by file name under the covers path and decodes it. Any status other
            // than 200 returns null.
            private async Task<Bitmap> DownloadImage(string filename)
            {
                var client = new RestClient("https://cdn.media-host.example/media");
                var request = new RestRequest($"/covers/{filename}");
                var response = await client.ExecuteAsync(request);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // DecodeByteArray also returns null for data it cannot decode, which the
                    // caller treats the same as a failed fetch.
                    return BitmapFactory.DecodeByteArray(response.RawBytes, 0, response.RawBytes.Length);
                }
                return null;
            }
        }
    }
}
