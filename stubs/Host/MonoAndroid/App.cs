// Stand-in for Mono.Android's Android.App: activities, dialogs, services, notifications and the download manager,
// run by the stand-in device (Android.Host.Device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
    }

    public class Activity : ContextWrapper
    {
        Intent intent;
        internal View content;
        internal int requestCode = -1;
        internal Activity caller;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal bool finishing, resumed, destroyed;

        public Intent Intent { get => intent; set => intent = value; }
        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal virtual void PerformCreate() => OnCreate(null);
        internal void PerformStart() => OnStart();
        internal virtual void PerformResume() { OnResume(); resumed = true; }
        internal virtual void PerformPause() { resumed = false; OnPause(); }
        internal void PerformStop() => OnStop();
        internal virtual void PerformDestroy() { destroyed = true; OnDestroy(); }
        internal void PerformActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);

        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResId)
        {
            content = LayoutInflater.From(this).Inflate(layoutResId, null, false);
        }

        public View FindViewById(int id) => content?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivity(this, intent, requestCode);

        public virtual void Finish() => Device.Current.Finish(this);

        public void Recreate() => Device.Current.Recreate(this);

        public void RunOnUiThread(Action action) => Device.Current.Loop.RunOnUiThread(action);
    }

    public class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
    }

    public class Dialog : Java.Lang.Object
    {
        internal Activity Owner { get; private set; }

        public virtual void Show()
        {
            Owner = Device.Current.Top;
            Device.Current.ShowDialog(this);
        }

        public void Dismiss() => Device.Current.Dialogs.Remove(this);
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent) { Intent = intent; }

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x8000000 }

    public enum NotificationImportance { Default = 3 }

    [Flags]
    public enum NotificationDefaults { All = -1 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }

        public string Id { get; }
        public string Name { get; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public PendingIntent ContentIntent { get; set; }

        public override string ToString() => $"{Title}: {Text}";
    }

    /// <summary>Records posted notifications on the device; a driver taps one to start its pending intent.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        public SortedDictionary<int, Notification> Posted { get; } = new SortedDictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;

        public void Notify(int id, Notification notification) => Posted[id] = notification;
    }

    public enum DownloadStatus { Pending = 1, Running = 2, Successful = 8, Failed = 16 }

    public enum DownloadVisibility { Visible = 0 }

    [Flags]
    public enum DownloadNetwork { Mobile = 1, Wifi = 2 }

    /// <summary>
    /// The device's download manager: Enqueue records the request; a driver completes or fails a download, which
    /// sets its bytes and status, writes the destination file and broadcasts DOWNLOAD_COMPLETE with its id.
    /// </summary>
    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ExtraDownloadId = "extra_download_id";
        public const string ColumnStatus = "status";
        public const string ColumnBytesDownloadedSoFar = "bytes_so_far";
        public const string ColumnTotalSizeBytes = "total_size";

        long nextId = 1;

        public List<Request> Requests { get; } = new List<Request>();

        public long Enqueue(Request request)
        {
            request.Id = nextId++;
            Requests.Add(request);
            return request.Id;
        }

        public Android.Database.ICursor InvokeQuery(Query query)
        {
            var rows = Requests.Where(r => query.Ids.Contains(r.Id)).Select(r => new Dictionary<string, object>
            {
                [ColumnStatus] = (int)r.Status,
                [ColumnBytesDownloadedSoFar] = r.BytesSoFar,
                [ColumnTotalSizeBytes] = r.TotalBytes,
            }).ToList();
            return new Android.Database.ListCursor(rows, new[] { ColumnStatus, ColumnBytesDownloadedSoFar, ColumnTotalSizeBytes });
        }

        /// <summary>Driver: moves a download on to the given byte counts.</summary>
        public void Progress(Request request, long bytes, long total)
        {
            request.Status = DownloadStatus.Running;
            request.BytesSoFar = bytes;
            request.TotalBytes = total;
        }

        /// <summary>Driver: finishes a download (writing its file) or fails it, then broadcasts the completion.</summary>
        public void Finish(Request request, bool success)
        {
            if (success)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(request.Destination));
                File.WriteAllText(request.Destination, "video data from " + request.Uri);
                request.TotalBytes = request.BytesSoFar = new FileInfo(request.Destination).Length;
            }
            request.Status = success ? DownloadStatus.Successful : DownloadStatus.Failed;
            var intent = new Intent(ActionDownloadComplete);
            intent.PutExtra(ExtraDownloadId, request.Id);
            Device.Current.SendBroadcast(intent);
        }

        public class Query : Java.Lang.Object
        {
            internal long[] Ids = new long[0];

            public Query SetFilterById(params long[] ids) { Ids = ids; return this; }
        }

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri) { Uri = uri; }

            public long Id { get; internal set; }
            public Android.Net.Uri Uri { get; }
            public string Title { get; private set; }
            public string Description { get; private set; }
            public string Destination { get; private set; }
            public DownloadNetwork AllowedNetworks { get; private set; } = DownloadNetwork.Mobile | DownloadNetwork.Wifi;
            public DownloadStatus Status { get; internal set; } = DownloadStatus.Pending;
            public long BytesSoFar { get; internal set; }
            public long TotalBytes { get; internal set; } = -1;

            public Request SetTitle(string title) { Title = title; return this; }
            public Request SetDescription(string description) { Description = description; return this; }
            public Request SetNotificationVisibility(DownloadVisibility visibility) => this;
            public Request SetAllowedNetworkTypes(DownloadNetwork networks) { AllowedNetworks = networks; return this; }

            public Request SetDestinationInExternalFilesDir(Context context, string dirType, string subPath)
            {
                Destination = Path.Combine(context.GetExternalFilesDir(dirType).Path, subPath);
                return this;
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndex(string name);
        long GetLong(int column);
        int GetInt(int column);
        void Close();
    }

    public class ListCursor : Java.Lang.Object, ICursor
    {
        readonly List<Dictionary<string, object>> rows;
        readonly string[] columns;
        int position = -1;

        public ListCursor(List<Dictionary<string, object>> rows, string[] columns) { this.rows = rows; this.columns = columns; }

        public bool MoveToFirst() { position = 0; return rows.Count > 0; }
        public int GetColumnIndex(string name) => Array.IndexOf(columns, name);
        public long GetLong(int column) => Convert.ToInt64(Row()[columns[column]]);
        public int GetInt(int column) => Convert.ToInt32(Row()[columns[column]]);
        public void Close() { }

        Dictionary<string, object> Row()
        {
            if (position < 0 || position >= rows.Count)
                throw new InvalidOperationException("CursorIndexOutOfBoundsException: index " + position + ", size " + rows.Count);
            return rows[position];
        }
    }
}
