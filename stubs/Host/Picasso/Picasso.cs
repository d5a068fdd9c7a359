// Stand-in for Square.Picasso and Square.OkHttp3: no image is fetched; the loader records what was loaded into which view.
using Android.Content;
using Android.Host;
using Android.Widget;

namespace Square.OkHttp3
{
    public class OkHttpClient : Java.Lang.Object { }
}

namespace Square.Picasso
{
    public class OkHttp3Downloader : Java.Lang.Object
    {
        public OkHttp3Downloader(Context context) { }
    }

    public class RequestCreator : Java.Lang.Object
    {
        readonly string source;

        internal RequestCreator(string source) { this.source = source; }

        /// <summary>
        /// The placeholder is ignored here, whereas Picasso shows it in the target until the image
        /// has loaded.
        /// </summary>
        public RequestCreator Placeholder(int placeholderResId) => this;

        public void Into(ImageView target) => target.ImageSource = source;
    }

    public class Picasso : Java.Lang.Object
    {
        static readonly Picasso shared = new Picasso();

        public interface IListener
        {
            void OnImageLoadFailed(Picasso picasso, Android.Net.Uri uri, Java.Lang.Exception exception);
        }

        public bool LoggingEnabled { get; set; }

        public static Picasso With(Context context) => shared;

        public static Picasso Get() => shared;

        public RequestCreator Load(string path) => new RequestCreator(path);

        public RequestCreator Load(int resourceId) => new RequestCreator("@drawable/" + Device.Current.Res.Name(resourceId));

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            public Builder Downloader(OkHttp3Downloader downloader) => this;

            public Picasso Build() => new Picasso();
        }
    }
}
