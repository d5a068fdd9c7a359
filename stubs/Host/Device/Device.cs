// The stand-in Android device: boots the app from its manifest and generated Resource class, keeps the activity
// stack, dialogs, toasts, preferences, receivers and system services, and runs everything on its UiLoop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Host
{
    public sealed partial class Device
    {
        readonly Dictionary<string, Type> types;
        readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();
        readonly Dictionary<string, Java.Lang.Object> services;
        readonly List<(Activity requester, int code, Intent intent)> pendingOutside = new List<(Activity, int, Intent)>();

        Device(Assembly app)
        {
            Current = this;
            App = app;
            DataDir = Environment.GetEnvironmentVariable("HOME");
            // The app's files folder (Environment.SpecialFolder.Personal), which must exist to be found.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            ExternalDir = Path.Combine(DataDir, "external");
            DeviceId = "standin-" + (uint)DataDir.GetHashCode();
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            Package = (string)manifest.Attribute("package");
            VersionName = manifest.Attributes().First(a => a.Name.LocalName == "versionName").Value;
            Res = new ResourceTable(app);
            types = app.GetTypes().Concat(typeof(Device).Assembly.GetTypes()).Where(t => t.IsPublic || t.IsNestedPublic)
                       .GroupBy(t => t.FullName.Replace('+', '.').ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            // The locale is always English here, whereas a device takes its default locale from
            // the system settings.
            Java.Util.Locale.Default = new Java.Util.Locale("en");
            Context = new DeviceContext(new Android.Content.Res.Resources(new Android.Content.Res.Configuration()));
            services = new Dictionary<string, Java.Lang.Object>
            {
                [Android.Content.Context.TelephonyService] = new Android.Telephony.TelephonyManager(),
                [Android.Content.Context.DownloadService] = new DownloadManager(),
                [Android.Content.Context.NotificationService] = new NotificationManager(),
                [Android.Content.Context.ConnectivityService] = new Android.Net.ConnectivityManager(),
            };
            Microsoft.AppCenter.Analytics.Analytics.Events.Clear();
            Plugin.InAppBilling.CrossInAppBilling.Current.Purchases.Clear();
            Android.BillingClient.Api.BillingClient.StoreHistory.Clear();
        }

        public static Device Current { get; private set; }

        /// <summary>A fresh device for the app, with its data in the folder HOME points at.</summary>
        public static Device Boot(Assembly app) => new Device(app);

        public Assembly App { get; }
        public string DataDir { get; }
        public string ExternalDir { get; }
        public string DeviceId { get; }
        public string Package { get; }
        public string VersionName { get; }
        public ResourceTable Res { get; }
        public UiLoop Loop { get; } = new UiLoop();
        public DeviceContext Context { get; }
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

        public List<Activity> Stack { get; } = new List<Activity>();
        public Activity Top => Stack.LastOrDefault();
        public List<Dialog> Dialogs { get; } = new List<Dialog>();
        public List<string> Toasts { get; } = new List<string>();
        /// <summary>Intents with no app class behind them (browser links, shares, the sign-in screen).</summary>
        public List<Intent> OutsideIntents { get; } = new List<Intent>();
        internal List<PendingIntent> PendingIntents { get; } = new List<PendingIntent>();
        public List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers { get; } = new List<(BroadcastReceiver, IntentFilter, Context)>();

        public string SimCountry { get; set; }
        /// <summary>Free bytes the storage reports when set; else the real free space of the data folder's disk.</summary>
        public long? FreeBytes { get; set; }
        public Android.Gms.Auth.Api.SignIn.GoogleSignInAccount SignedInAccount { get; private set; }

        public DownloadManager DownloadManager => (DownloadManager)services[Android.Content.Context.DownloadService];
        public NotificationManager NotificationManager => (NotificationManager)services[Android.Content.Context.NotificationService];

        /// <summary>
        /// Only the four services put in the constructor exist, and any other name gives null,
        /// while a device returns its own service for each standard name.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => services.TryGetValue(name, out var service) ? service : null;

        public ISharedPreferences GetPreferences(string name)
        {
            if (!preferences.TryGetValue(name, out var prefs))
                preferences[name] = prefs = new SharedPreferences(Path.Combine(DataDir, "shared_prefs", name + ".json"));
            return prefs;
        }

        public Type FindType(string name, params string[] prefixes)
        {
            var keys = name.Contains('.') ? new[] { name, name.StartsWith("com.") ? name.Substring(4) : name } : prefixes.Select(p => p + name);
            foreach (var key in keys)
                if (types.TryGetValue(key.ToLowerInvariant(), out var type))
                    return type;
            throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
        }

        public Type ViewType(string tag) => FindType(tag, "Android.Widget.", "Android.Views.", "Android.Webkit.");

        public void ShowToast(string text) => Toasts.Add(text);

        public void ShowDialog(Dialog dialog)
        {
            if (!Dialogs.Contains(dialog))
                Dialogs.Add(dialog);
        }

        public void StartActivity(Context from, Intent intent, int requestCode)
        {
            if (intent.Component == null || !typeof(Activity).IsAssignableFrom(intent.Component))
            {
                // An intent naming no activity of the app is only recorded and never goes to
                // another app as on Android; a result for it comes back only through SignInResult.
                OutsideIntents.Add(intent);
                if (requestCode >= 0 && from is Activity requester)
                    pendingOutside.Add((requester, requestCode, intent));
                return;
            }
            Loop.Post(() => Launch(intent, from as Activity, requestCode));
        }

        void Launch(Intent intent, Activity caller, int requestCode)
        {
            if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
            {
                var existing = Stack.FindIndex(a => a.GetType() == intent.Component);
                if (existing >= 0)
                    foreach (var above in Stack.Skip(existing).Reverse().ToList())
                        Remove(above, false);
            }
            var previous = Top;
            var activity = New(intent.Component, intent, requestCode >= 0 ? caller : null, requestCode);
            if (previous != null && previous.resumed)
                previous.PerformPause();
            Stack.Add(activity);
            CreateAndStart(activity);
            activity.PerformResume();
            if (previous != null && Stack.Contains(previous))
            {
                previous.PerformStop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    Remove(previous, false);
            }
        }

        public void Finish(Activity activity)
        {
            if (activity.finishing)
                return;
            activity.finishing = true;
            Loop.Post(() => Remove(activity, true));
        }

        void Remove(Activity activity, bool deliverResult)
        {
            if (!Stack.Contains(activity))
                return;
            var wasTop = Top == activity;
            // The finished activity is torn down before the one beneath it restarts and resumes,
            // whereas on Android its stop and destroy come after that resume.
            TearDown(activity);
            Stack.Remove(activity);
            if (deliverResult && activity.caller != null && Stack.Contains(activity.caller))
                activity.caller.PerformActivityResult(activity.requestCode, activity.resultCode, activity.resultData);
            if (wasTop && Top != null && !Top.resumed && !Top.finishing)
            {
                Top.PerformStart();
                Top.PerformResume();
            }
        }

        public void Recreate(Activity activity) => Loop.Post(() =>
        {
            TearDown(activity);
            var fresh = New(activity.GetType(), activity.Intent, activity.caller, activity.requestCode);
            Stack[Stack.IndexOf(activity)] = fresh;
            CreateAndStart(fresh);
            if (fresh == Top)
                fresh.PerformResume();
        });

        static Activity New(Type type, Intent intent, Activity caller, int requestCode)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.caller = caller;
            activity.requestCode = requestCode;
            return activity;
        }

        void CreateAndStart(Activity activity)
        {
            activity.Attach(Context);
            activity.PerformCreate();
            activity.PerformStart();
        }

        /// <summary>Pauses (when resumed), stops and destroys the activity, closing its dialogs.</summary>
        void TearDown(Activity activity)
        {
            if (activity.resumed)
                activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
            Dialogs.RemoveAll(d => d.Owner == activity);
        }

        public void SendBroadcast(Intent intent) => Loop.Post(() =>
        {
            foreach (var type in App.GetTypes().Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                         && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Context, intent);
            foreach (var registered in Receivers.Where(r => r.Filter.Action == intent.Action).ToList())
                registered.Receiver.OnReceive(registered.Context, intent);
        });

        /// <summary>Delivers the result of the sign-in screen that was started outside the app.</summary>
        void SignInResult(Android.Gms.Auth.Api.SignIn.GoogleSignInAccount account)
        {
            var pending = pendingOutside.Last(p => p.intent.Action == Android.Gms.Auth.Api.SignIn.GoogleSignInApi.SignInAction);
            pendingOutside.Remove(pending);
            Intent data = null;
            if (account != null)
            {
                SignedInAccount = account;
                data = new Intent();
                data.Extras["account"] = account;
            }
            pending.requester.PerformActivityResult(pending.code, account != null ? Result.Ok : Result.Canceled, data);
        }

        Firebase.Messaging.FirebaseMessagingService MessagingService()
        {
            var type = App.GetTypes().Single(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t));
            var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type);
            service.Attach(Context);
            service.OnCreate();
            return service;
        }
    }
}
