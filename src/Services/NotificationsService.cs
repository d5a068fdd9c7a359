/*
 * Receives Firebase Cloud Messaging data messages and turns them into Android notifications.
 * OnMessageReceived checks the release, subscription and announcement keys independently, so one
 * message can raise more than one notification. Each notification gets an id based on the tick
 * count, an activity intent with ClearTop, and a channel that is created on Android 8 and later.
 * Release and announcement notifications can also show a downloaded picture. OnNewToken stores the
 * device's new messaging token through SettingsHelper.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Newtonsoft.Json;
using Firebase.Messaging;
using Microsoft.AppCenter.Analytics;
using RestSharp;
using Nordador.Data;
using Nordador.Models;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AndroidX.Core.App;

namespace Nordador.Services
{
    /// <summary>
    /// The intent filter registers this service for Firebase messaging events, so the library
    /// delivers data messages and token updates here.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class NotificationsService : FirebaseMessagingService
    {
        const string TAG = "NotificationsService";
        // Releases, payments and announcements use separate channel ids, so users can control each
        // kind of notification separately on Android 8 and later.
        const string RELEASES_CHANNEL_ID = "Releases";
        const string PAYMENT_CHANNEL_ID = "Payments";
        const string ANNOUNCEMENTS_CHANNEL_ID = "Announcements";

        // Because this is async void, it returns to the Firebase caller at the first await that
        // has not completed, and the remaining steps run afterwards.
        public override async void OnMessageReceived(RemoteMessage message)
        {
            if (message.Data.ContainsKey("release"))
            {
                // Only the Id of the pushed release is used; the full release is fetched again
                // through ServiceHelper. A null result skips the notification but still records
                // the analytics event.
                var release = JsonConvert.DeserializeObject<Release>(message.Data["release"]);
                release = await ServiceHelper.GetRelease(release.Id);
                if (release != null)
                    await SendNotification(release);

                Analytics.TrackEvent("Received release notification");
            }

            if (message.Data.ContainsKey("subscription"))
            {
                // The authorized flag is saved first, so it is kept even if the notification or
                // the broadcast below fails.
                SettingsHelper.SaveAuthorized(true, this);

                SendPaymentNotification();

                // The broadcast with paid=true tells any registered receiver in the running app
                // that the payment succeeded.
                var broadcast = new Intent("tv.aldarix.nordador.PAYMENTSUCCESS");
                broadcast.PutExtra("paid", true);
                SendBroadcast(broadcast);

                Analytics.TrackEvent("Received payment success notification");
            }

            if (message.Data.ContainsKey("announcement"))
            {
                // The raw JSON string is kept so it can be attached unchanged to the announcement
                // intent.
                var content = message.Data["announcement"];

                await SendAnnouncementNotification(content);

                Analytics.TrackEvent("Received announcement notification");
            }
        }

        // Firebase calls this when the registration token is issued or rotated, and here it is
        // only stored.
        public override void OnNewToken(string token)
        {
            SettingsHelper.SaveDeviceToken(token, this);
        }

        // Builds a notification that opens ReleaseDetailsActivity with the release JSON in the
        // "release" extra.
        async Task SendNotification(Release release)
        {
            var releaseData = JsonConvert.SerializeObject(release);

            var intent = new Intent(this, typeof(ReleaseDetailsActivity));
            intent.PutExtra("release", releaseData);
            intent.AddFlags(ActivityFlags.ClearTop);
            // The id comes from the current tick count, so notifications posted at different
            // moments get different ids and don't replace each other. The same value is the
            // pending intent's request code, which keeps each intent separate.
            var notificationId = (int)DateTime.Now.Ticks;
            // OneShot lets the intent fire only once, UpdateCurrent replaces the extras of a
            // matching intent, and Immutable stops the receiver from changing it.
            var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            // Channels exist only from Android 8. Creating a channel with an existing id does not
            // duplicate it, so this runs on every notification.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(RELEASES_CHANNEL_ID, Resources.GetString(Resource.String.channel_name), NotificationImportance.Default);
                notificationManager.CreateNotificationChannel(channel);
            }

            var notificationBuilder = new NotificationCompat.Builder(this, RELEASES_CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.ic_stat_name)
                    .SetContentTitle(release.Title)
                    .SetContentText(release.Synopsis)
                    .SetTicker(release.Synopsis)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetDefaults((int)NotificationDefaults.All);

            // Picks the first square cover and falls back to the first cover of any orientation.
            // For example, covers [X, Y] where only Y is square pick Y, and with no square cover
            // they pick X.
            if (release.Covers.Count > 0)
            {
                var cover = release.Covers.FirstOrDefault(x => x.Orientation == Orientation.Square);
                if (cover == null)
                    cover = release.Covers[0];

                var notificationImage = await DownloadImage(cover.Image);

                // If the image download fails, the notification is still posted, just without a
                // picture.
                if (notificationImage != null)
                {
                    notificationBuilder.SetLargeIcon(notificationImage);
                    // BigLargeIcon(null) hides the large icon while the picture is expanded, so
                    // the image is not shown twice.
                    notificationBuilder.SetStyle(new NotificationCompat.BigPictureStyle()
                               .BigPicture(notificationImage).BigLargeIcon(null));
                }
            }

            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }

        async Task SendAnnouncementNotification(string content)
        {
            var announcement = JsonConvert.DeserializeObject<Announcement>(content);

            // Only a saved "sw" switches to the Swahili text; any other value, including the "en"
            // default, keeps English.
            var language = PreferenceManager.GetDefaultSharedPreferences(this).GetString("locale", "en");
            var title = announcement.EnglishTitle;
            var message = announcement.EnglishMessage;
            if (language == "sw")
            {
                title = announcement.SwahiliTitle;
                message = announcement.SwahiliMessage;
            }

            // Opens MainActivity with the original announcement JSON in the "announcement" extra.
            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("announcement", content);
            intent.AddFlags(ActivityFlags.ClearTop);
            var notificationId = (int)DateTime.Now.Ticks;
            var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // This channel's visible name is the announcement title, while the other channels
                // take their name from a string resource.
                NotificationChannel channel = new NotificationChannel(ANNOUNCEMENTS_CHANNEL_ID, title, NotificationImportance.Default);
                notificationManager.CreateNotificationChannel(channel);
            }

            var notificationBuilder = new NotificationCompat.Builder(this, ANNOUNCEMENTS_CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.ic_stat_name)
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetTicker(message)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetDefaults((int)NotificationDefaults.All);
           

            // A blank or missing ImagePath skips the download; otherwise the value is fetched as a
            // full URL.
            if (!string.IsNullOrWhiteSpace(announcement.ImagePath))
            {
				var notificationImage = await DownloadImageUrl(announcement.ImagePath);

				if (notificationImage != null)
				{
					notificationBuilder.SetLargeIcon(notificationImage);
					notificationBuilder.SetStyle(new NotificationCompat.BigPictureStyle()
							   .BigPicture(notificationImage).BigLargeIcon(null));
				}
			}

            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }

        // Builds the payment-success notification from string resources. It opens MainActivity
        // with paid=true and has no picture.
        void SendPaymentNotification()
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("paid", true);
            intent.AddFlags(ActivityFlags.ClearTop);
            var notificationId = (int)DateTime.Now.Ticks;
            var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(PAYMENT_CHANNEL_ID, Resources.GetString(Resource.String.channel_name), NotificationImportance.Default);
                notificationManager.CreateNotificationChannel(channel);
            }

            var notificationBuilder = new NotificationCompat.Builder(this, PAYMENT_CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.ic_stat_name)
                    .SetContentTitle(Resources.GetString(Resource.String.notification_title))
                    .SetContentText(Resources.GetString(Resource.String.notification_text))
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetDefaults((int)NotificationDefaults.All);

            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }

        // Fetches a cover by filename from the fixed CDN path /media/covers/ and decodes the bytes
        // into a Bitmap. Any status other than 200 returns null.
        async Task<Bitmap> DownloadImage(string filename)
        {
            var client = new RestClient("https://cdn.nordador.example");
            var request = new RestRequest("/media/covers/" + filename);
            var response = await client.ExecuteTaskAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return BitmapFactory.DecodeByteArray(response.RawBytes, 0, response.RawBytes.Length);
            }

            return null;
        }

        // Works like DownloadImage but takes an absolute URL, which is the form announcement
        // images use.
        async Task<Bitmap> DownloadImageUrl(string url)
        {
            var client = new RestClient();
            var request = new RestRequest(url);
            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return BitmapFactory.DecodeByteArray(response.RawBytes, 0, response.RawBytes.Length);
            }

            return null;
        }
    }
}
