// Stand-in for the rest of Mono.Android that the app calls: Android.OS, Android.Util, Android.Graphics, Android.Net,
// Android.Telephony, Android.Provider, Android.Webkit, Android.Runtime, Android.Preferences and Android.Resource.
using System;
using System.IO;
using Android.Content;
using Android.Host;

namespace Android
{
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { JellyBeanMr1 = 17, Lollipop = 21, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public static string Model => "Stand-in Device";
        public static string Product => "standin";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Release => "9";
        }
    }

    public class LocaleList : Java.Lang.Object
    {
        readonly Java.Util.Locale[] locales;

        public LocaleList(params Java.Util.Locale[] locales) { this.locales = locales; }

        public static LocaleList Default { get; set; } = new LocaleList(Java.Util.Locale.Default);

        public Java.Util.Locale Get(int index) => locales[index];
    }

    public static class Environment
    {
        public static string ExternalStorageState => "mounted";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.Current.ExternalDir);
    }

    /// <summary>Figures of the real file system that holds the path; a driver may set the free bytes the device reports.</summary>
    public class StatFs : Java.Lang.Object
    {
        readonly DriveInfo drive;

        public StatFs(string path)
        {
            // The constructor creates the directory if it is missing, whereas Android's StatFs
            // throws IllegalArgumentException for a path it cannot read.
            Directory.CreateDirectory(path);
            drive = new DriveInfo(Path.GetFullPath(path));
        }

        /// <summary>
        /// The block size is fixed at 4096 here, and the block counts below are divided by it,
        /// rather than taken from the file system as Android does.
        /// </summary>
        public long BlockSizeLong => 4096;
        public long AvailableBlocksLong => (Device.Current.FreeBytes ?? drive.AvailableFreeSpace) / 4096;
        public long BlockCountLong => drive.TotalSize / 4096;
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// These calls write nothing and always return 0, unlike Android's Log, which writes to
        /// logcat and returns the number of bytes written.
        /// </summary>
        public static int Info(string tag, string message) => 0;
        public static int Debug(string tag, string message) => 0;
        public static int Error(string tag, string message) => 0;
    }

    [Flags]
    public enum Base64Flags { Default = 0 }

    public static class Base64
    {
        /// <summary>
        /// The output is one unbroken line with a single trailing newline, whereas Android's
        /// Default flag also breaks the output into lines of 76 characters.
        /// </summary>
        public static string EncodeToString(byte[] input, Base64Flags flags) => Convert.ToBase64String(input) + "\n";
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
    }

    public enum ComplexUnitType { Dip = 1 }

    public static class TypedValue
    {
        /// <summary>
        /// The unit argument is ignored and every value is treated as dip, whereas Android converts
        /// each unit differently.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
            => value * metrics.Density;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { Argb = argb; }

        public int Argb { get; }

        public override string ToString() => "#" + Argb.ToString("X8");
    }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(byte[] data) { Data = data; }

        public byte[] Data { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// The offset and length are ignored and nothing is decoded, so any bytes give a Bitmap,
        /// whereas Android returns null for data it cannot decode.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => new Bitmap(data);
    }

    public class Outline : Java.Lang.Object
    {
        public void SetRoundRect(int left, int top, int right, int bottom, float radius) { }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;

        Uri(string value) { this.value = value; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public string Path => new System.Uri(value).AbsolutePath;

        public override string ToString() => value;
    }

    public enum ConnectivityType { Wifi = 1 }

    public class Network : Java.Lang.Object { }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
        public ConnectivityType Type => ConnectivityType.Wifi;
    }

    /// <summary>The stand-in device is on one connected Wi-Fi network.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public Network[] GetAllNetworks() => new[] { new Network() };
        public NetworkInfo GetNetworkInfo(Network network) => new NetworkInfo();
        public NetworkInfo[] GetAllNetworkInfo() => new[] { new NetworkInfo() };
    }
}

namespace Android.Telephony
{
    public enum PhoneType { Gsm = 1, Cdma = 2 }

    /// <summary>Answers the SIM country that a driver sets on the device (none by default).</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        public string SimCountryIso => Device.Current.SimCountry ?? "";
        public string NetworkCountryIso => Device.Current.SimCountry ?? "";
        public PhoneType PhoneType => PhoneType.Gsm;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Device.Current.DeviceId : null;
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
            => Device.Current.GetPreferences(Device.Current.Package + "_preferences");
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url) => false;
    }

    /// <summary>Keeps the loaded URL; a driver navigates, which goes through the app's WebViewClient.</summary>
    public class WebView : Android.Views.View
    {
        WebViewClient client = new WebViewClient();

        public WebView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url) => Url = url;

        public void Navigate(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, url))
                Url = url;
        }

        public override string Describe() => "<" + Url + ">";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}
