// Stand-in for Xamarin.Essentials (Platform.Init, Browser, Share): links and shares are recorded on the device as
// started outside the app.
using System.Threading.Tasks;
using Android.Content;
using Android.Host;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred = 0 }

    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
    }

    public static class Browser
    {
        /// <summary>
        /// The launch mode is ignored and a plain view intent is always started; Xamarin.Essentials
        /// opens a custom tab under SystemPreferred when it can.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Device.Current.StartActivity(Device.Current.Context, new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri)), -1);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Uri { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            var intent = new Intent("android.intent.action.SEND");
            intent.PutExtra("android.intent.extra.TEXT", request.Uri);
            intent.PutExtra("android.intent.extra.TITLE", request.Title);
            Device.Current.StartActivity(Device.Current.Context, intent, -1);
            return Task.CompletedTask;
        }
    }
}
