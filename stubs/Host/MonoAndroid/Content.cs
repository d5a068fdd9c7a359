// Stand-in for Mono.Android's Android.Content, Android.Content.Res and Android.Content.PM: contexts, intents,
// broadcasts and shared preferences, backed by the stand-in device (Android.Host.Device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Host;
using Newtonsoft.Json;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string TelephonyService = "phone";
        public const string DownloadService = "download";
        public const string NotificationService = "notification";
        public const string ConnectivityService = "connectivity";

        public abstract Android.Content.Res.Resources Resources { get; }

        public virtual string PackageName => Device.Current.Package;
        public virtual Android.Content.PM.PackageManager PackageManager => Device.Current.PackageManager;
        public virtual ContentResolver ContentResolver => Device.Current.ContentResolver;

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.Current.GetPreferences(name);

        public virtual Java.Lang.Object GetSystemService(string name) => Device.Current.GetSystemService(name);

        public virtual Context CreateConfigurationContext(Android.Content.Res.Configuration configuration)
            => new DeviceContext(new Android.Content.Res.Resources(new Android.Content.Res.Configuration(configuration)));

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Device.Current.ExternalDir, "Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual void StartActivity(Intent intent) => Device.Current.StartActivity(this, intent, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual void SendBroadcast(Intent intent) => Device.Current.SendBroadcast(intent);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.Current.Receivers.Add((receiver, filter, this));
            // This is always null here, because no sticky broadcast is kept; Android returns the
            // last sticky broadcast that matches the filter.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (Device.Current.Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                throw new ArgumentException("Receiver not registered: " + receiver);
        }
    }

    public class ContextWrapper : Context
    {
        Context baseContext;

        public ContextWrapper() { }

        public ContextWrapper(Context context) { baseContext = context; }

        public Context BaseContext => baseContext;

        protected virtual void AttachBaseContext(Context @base) { baseContext = @base; }

        internal void Attach(Context @base) => AttachBaseContext(@base);

        public override Android.Content.Res.Resources Resources => (baseContext ?? Device.Current.Context).Resources;
    }

    /// <summary>The device's own context: the application's base context, or a configuration context.</summary>
    public class DeviceContext : Context
    {
        readonly Android.Content.Res.Resources resources;

        public DeviceContext(Android.Content.Res.Resources resources) { this.resources = resources; }

        public override Android.Content.Res.Resources Resources => resources;
    }

    public class ContentResolver : Java.Lang.Object { }

    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }
        public Type Component { get; set; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; set; }
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, long value) { Extras[name] = value; return this; }

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        public long GetLongExtra(string name, long defaultValue) => Extras.TryGetValue(name, out var v) && v is long l ? l : defaultValue;

        public override string ToString() => $"Intent {{ {Action ?? Component?.Name} {Data} {string.Join(" ", Extras.Select(e => e.Key + "=" + e.Value))} }}";
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        long GetLong(string key, long defValue);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutLong(string key, long value);
        bool Commit();
        void Apply();
    }

    /// <summary>One preferences file of the device, kept as JSON under the app's data folder.</summary>
    public class SharedPreferences : ISharedPreferences
    {
        readonly string file;
        readonly Dictionary<string, object> values;
        /// <summary>
        /// Listeners are held strongly here; Android holds them only weakly, so there a listener
        /// with no other reference may stop being called.
        /// </summary>
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        public SharedPreferences(string file)
        {
            this.file = file;
            values = System.IO.File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(file))
                : new Dictionary<string, object>();
        }

        /// <summary>
        /// A key that holds another type gives the default in all three getters here; Android's
        /// getters throw ClassCastException for it.
        /// </summary>
        public string GetString(string key, string defValue) => values.TryGetValue(key, out var v) && v is string s ? s : defValue;
        public bool GetBoolean(string key, bool defValue) => values.TryGetValue(key, out var v) && v is bool b ? b : defValue;
        public long GetLong(string key, long defValue) => values.TryGetValue(key, out var v) && v is long l ? l : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            if (!listeners.Contains(listener))
                listeners.Add(listener);
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) => listeners.Remove(listener);

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutLong(string key, long value) { changes[key] = value; return this; }

            public bool Commit()
            {
                foreach (var change in changes)
                    prefs.values[change.Key] = change.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
                System.IO.File.WriteAllText(prefs.file, JsonConvert.SerializeObject(prefs.values));
                // Listeners hear of every key that was put, even one set to the value it already
                // had; Android calls them only for keys whose value changed.
                foreach (var key in changes.Keys)
                    foreach (var listener in prefs.listeners.ToList())
                        listener.OnSharedPreferenceChanged(prefs, key);
                return true;
            }

            /// <summary>
            /// Apply writes the file before it returns here; Android's apply returns at once and
            /// writes in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Configuration() { }
        public Configuration(Configuration other) { Locale = other.Locale; }

        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;

        public Android.OS.LocaleList Locales => new Android.OS.LocaleList(Locale);

        public void SetLocale(Java.Util.Locale locale) { Locale = locale; }
    }

    /// <summary>Strings, colours and arrays of the app's src/Resources/values*, for the configuration's locale.</summary>
    public class Resources : Java.Lang.Object
    {
        public Resources(Configuration configuration) { Configuration = configuration; }

        public Configuration Configuration { get; private set; }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id) => Device.Current.Res.GetString(id, Configuration.Locale?.Language);

        public string[] GetStringArray(int id) => Device.Current.Res.GetArray(id, Configuration.Locale?.Language);

        public Android.Graphics.Color GetColor(int id) => Device.Current.Res.GetColor(id);

        /// <summary>
        /// The display metrics are ignored here; Android updates them too.
        /// </summary>
        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics) { Configuration = config; }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { Signatures = 64 }

    public enum ScreenOrientation { Portrait = 1 }

    public class Signature : Java.Lang.Object
    {
        /// <summary>
        /// This is always an empty array; an Android signature gives its encoded certificate bytes.
        /// </summary>
        public byte[] ToByteArray() => new byte[0];
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public Signature[] Signatures { get; set; } = new Signature[0];
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Java.Lang.Exception { }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Device.Current.Package)
                throw new NameNotFoundException();
            // The flags are ignored and Signatures stays empty; Android fills in the signatures
            // when they are asked for.
            return new PackageInfo { VersionName = Device.Current.VersionName };
        }
    }
}
