// Stand-in for ExoPlayer (Com.Google.Android.Exoplayer2.*): no decoding; the player keeps its media source URI,
// its play state and a position that moves with the clock while it plays.
using System.Diagnostics;
using Android.Content;
using Android.Util;

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public interface IDataSourceFactory { }

    public class DefaultHttpDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        public DefaultHttpDataSourceFactory(string userAgent) { }
    }

    public class DefaultDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        public DefaultDataSourceFactory(Context context, string userAgent) { }
    }

    public class DefaultBandwidthMeter : Java.Lang.Object { }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    public static class Util
    {
        /// <summary>
        /// The version and platform parts are fixed here; ExoPlayer puts in the app's version name,
        /// the device's Android release and its own library version.
        /// </summary>
        public static string GetUserAgent(Context context, string applicationName) => applicationName + "/1.0 (Linux) ExoPlayerLib";
    }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public class AdaptiveTrackSelection
    {
        public class Factory : Java.Lang.Object
        {
            public Factory(Com.Google.Android.Exoplayer2.Upstream.DefaultBandwidthMeter bandwidthMeter) { }
        }
    }

    public class DefaultTrackSelector : Java.Lang.Object
    {
        public DefaultTrackSelector(AdaptiveTrackSelection.Factory factory) { }
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    public interface IMediaSource
    {
        global::Android.Net.Uri Uri { get; }
    }

    public class LoopingMediaSource : Java.Lang.Object, IMediaSource
    {
        public LoopingMediaSource(IMediaSource source) { Uri = source.Uri; }

        public global::Android.Net.Uri Uri { get; }
    }

    public class ExtractorMediaSource : Java.Lang.Object, IMediaSource
    {
        ExtractorMediaSource(global::Android.Net.Uri uri) { Uri = uri; }

        public global::Android.Net.Uri Uri { get; }

        public class Factory : Java.Lang.Object
        {
            public Factory(Com.Google.Android.Exoplayer2.Upstream.IDataSourceFactory dataSourceFactory) { }

            public ExtractorMediaSource CreateMediaSource(global::Android.Net.Uri uri) => new ExtractorMediaSource(uri);
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Source.Hls
{
    public class HlsMediaSource : Java.Lang.Object, Com.Google.Android.Exoplayer2.Source.IMediaSource
    {
        HlsMediaSource(global::Android.Net.Uri uri) { Uri = uri; }

        public global::Android.Net.Uri Uri { get; }

        public class Factory : Java.Lang.Object
        {
            public Factory(Com.Google.Android.Exoplayer2.Upstream.IDataSourceFactory dataSourceFactory) { }

            public HlsMediaSource CreateMediaSource(global::Android.Net.Uri uri) => new HlsMediaSource(uri);
        }
    }
}

namespace Com.Google.Android.Exoplayer2
{
    using Com.Google.Android.Exoplayer2.Source;

    public class SimpleExoPlayer : Java.Lang.Object
    {
        readonly Stopwatch clock = new Stopwatch();
        long basePosition;

        public IMediaSource MediaSource { get; private set; }
        public bool Released { get; private set; }

        public bool PlayWhenReady
        {
            // This reads whether the clock runs, so setting true before Prepare or after Release
            // reads back false; in ExoPlayer the flag reads back as it was set.
            get => clock.IsRunning;
            set
            {
                if (value && MediaSource != null && !Released) clock.Start();
                else if (!value) Pause();
            }
        }

        public long CurrentPosition => basePosition + clock.ElapsedMilliseconds;

        public void Prepare(IMediaSource source)
        {
            MediaSource = source;
            basePosition = 0;
            clock.Reset();
            // Prepare starts playback here even when PlayWhenReady was never set, unlike
            // ExoPlayer, which plays only while that flag is true.
            if (!Released) clock.Start();
        }

        public void SeekTo(long positionMs)
        {
            basePosition = positionMs;
            clock.Reset();
            // A seek also resumes a paused player here; ExoPlayer keeps the play state across a
            // seek.
            if (MediaSource != null && !Released) clock.Start();
        }

        public void Stop() => Pause();

        public void Release()
        {
            Pause();
            Released = true;
        }

        void Pause()
        {
            basePosition += clock.ElapsedMilliseconds;
            clock.Reset();
        }

        public override string ToString() => $"{MediaSource?.Uri} {(PlayWhenReady ? "playing" : "paused")} at {CurrentPosition} ms";
    }

    public static class ExoPlayerFactory
    {
        public static SimpleExoPlayer NewSimpleInstance(Context context, Com.Google.Android.Exoplayer2.Trackselection.DefaultTrackSelector trackSelector) => new SimpleExoPlayer();
    }
}

namespace Com.Google.Android.Exoplayer2.UI
{
    public class AspectRatioFrameLayout : global::Android.Widget.FrameLayout
    {
        public const int ResizeModeFit = 0;
        public const int ResizeModeFill = 3;

        public AspectRatioFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class PlayerView : global::Android.Widget.FrameLayout
    {
        public PlayerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public SimpleExoPlayer Player { get; set; }
        public int ResizeMode { get; set; }

        public override string Describe() => $"{Player} {(ResizeMode == AspectRatioFrameLayout.ResizeModeFill ? "fill" : "fit")}";
    }
}
