/*
 * Checks how the home and learn screens use the landing data cached by SettingsHelper alongside
 * the copy fetched from the backend. HomeWithStaleCache plants a cache that differs from the
 * server, with its first genre renamed Cached, so tests can tell which copy is on screen. Failures
 * come from pointing NORDADOR_API_URL at port 9 on loopback. App.Stall holds a request back until
 * Answer is called, so a screen can be left before its reply arrives.
 */
using Android.Widget;
using Newtonsoft.Json;
using Nordador.Data;
using Nordador.Models;
using Xunit;

namespace Nordador.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// Texts of every titleview in on-screen order, which are the genre headings on home and
        /// learn.
        /// </summary>
        static string[] Titles(Android.Host.Device device) => device.FindAll("titleview").Select(v => ((TextView)v).Text).ToArray();

        static Android.Host.Device HomeWithStaleCache()
        {
            var device = App.Home();
            // Edits the saved landing JSON rather than the server copy. It also records a view
            // stat of 5000 for the first video of the first channel of the featured release.
            var data = JsonConvert.DeserializeObject<LandingData>(SettingsHelper.GetData(device.Context));
            data.Genres[0].Name = "Cached";
            SettingsHelper.SaveData(JsonConvert.SerializeObject(data), device.Context);
            Repository.UpdateViewStat(data.Release, data.Release.Channels[0].Videos[0], 5000).GetAwaiter().GetResult();
            return device;
        }

        [Fact]
        public void LaterRunAppliesSavedLocaleAndOpensHome()
        {
            App.Home("Kiswahili");
            var device = App.Relaunch();

            // After a language has been chosen, a relaunch goes straight to MainActivity as the
            // only activity, with the saved sw locale as the Java default.
            Assert.IsType<MainActivity>(Assert.Single(device.Stack));
            Assert.Equal("sw", Java.Util.Locale.Default.Language);
            Assert.Equal("Filamu", device.Text("titleview"));
            Assert.NotNull(device.Find("coverview"));
            device.NoCrash();
        }

        [Fact]
        public void HomeShowsServerCopyOverCacheAndOpensTappedItems()
        {
            HomeWithStaleCache();
            var device = App.Relaunch();

            // The server copy wins over the cache: the genre order is Drama, Recently watched,
            // Comedy, Series, Spiritual, and the saved data is overwritten without the Cached
            // name.
            Assert.Equal(new[] { "Drama", "Recently watched", "Comedy", "Series", "Spiritual" }, Titles(device));
            Assert.Equal("Mvua ya Alfajiri", device.Text("title"));
            Assert.DoesNotContain("Cached", SettingsHelper.GetData(device.Context));

            // Row 0 is the featured release and row 1 is Bahari Kimya; the third titleview,
            // Comedy, opens its genre screen.
            device.TapRow("recyclerView", 0);
            Assert.Equal("Mvua ya Alfajiri", device.Text("release_details_title"));
            device.Back();
            device.TapRow("recyclerview", 1);
            Assert.Equal("Bahari Kimya", device.Text("release_details_title"));
            device.Back();
            device.Tap("titleview", 2);
            Assert.IsType<GenreActivity>(device.Top);
            Assert.Equal("Comedy", device.Text("tv_release_title"));
            device.NoCrash();
        }

        [Fact]
        public void FailedRefreshKeepsCacheAndShowsToast()
        {
            // The cached JSON is read before the API is made unreachable, so it can be compared
            // after the failed refresh.
            var cached = SettingsHelper.GetData(HomeWithStaleCache().Context);
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", "http://127.0.0.1:9");
            try
            {
                var device = App.Relaunch();
                // After the failed refresh, the cached titles stay on screen, the saved data is
                // unchanged and the error_checking_for_updates toast is shown.
                Assert.Equal("Cached", device.Text("titleview"));
                Assert.Equal(cached, SettingsHelper.GetData(device.Context));
                Assert.Equal(device.Context.Resources.GetString(Resource.String.error_checking_for_updates), device.Toasts.Last());
                device.NoCrash();
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORDADOR_API_URL", App.Server.Url);
            }
        }

        [Fact]
        public void LearnAndHomeWithNothingCachedShowTheServerCopy()
        {
            var device = App.NewDevice();
            device.Launch();
            // The language is chosen while the backend is unreachable, so the first landing fetch
            // fails and the screens opened afterwards must load from the server.
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", "http://127.0.0.1:9");
            device.TapRow("rv_languages", 0);
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", App.Server.Url);
            device.Do(() => device.Top.StartActivity(typeof(LearnActivity)));
            Assert.Equal(new[] { "Drama", "Recently watched", "Comedy", "Series", "Spiritual" }, Titles(device));
            device.NoCrash();

            // Clearing the saved data makes the relaunched home screen also start with nothing
            // cached.
            SettingsHelper.SaveData(null, device.Context);
            device = App.Relaunch();
            Assert.Equal(new[] { "Drama", "Recently watched", "Comedy", "Series", "Spiritual" }, Titles(device));
            device.NoCrash();
        }

        [Fact]
        public void LeavingLearnOrHomeBeforeTheRefreshArrivesDoesNotCrash()
        {
            var device = App.Home();
            var json = SettingsHelper.GetData(device.Context);
            var stall = App.Stall();
            device.Timeout = TimeSpan.FromSeconds(1);
            // Learn is opened and left with Back before its held request is answered; Do then lets
            // the late reply be handled.
            device.Do(() => device.Top.StartActivity(typeof(LearnActivity)));
            device.Back();
            stall.Answer(json);
            device.Do();
            device.NoCrash();

            stall = App.Stall();
            // A newly booted device from the app's assembly is launched and backed out of in the
            // same way before the held reply arrives.
            device = Android.Host.Device.Boot(typeof(SplashActivity).Assembly);
            device.Timeout = TimeSpan.FromSeconds(1);
            device.Launch();
            device.Back();
            stall.Answer(json);
            device.Do();
            device.NoCrash();
        }

        [Fact]
        public void LearnShowsLandingScreenAndOpensFeatured()
        {
            var device = App.Home();
            device.Do(() => device.Top.StartActivity(typeof(LearnActivity)));

            // Learn shows the same genre titles as home, and row 0 opens the featured Mvua ya
            // Alfajiri.
            Assert.IsType<LearnActivity>(device.Top);
            Assert.Equal(new[] { "Drama", "Recently watched", "Comedy", "Series", "Spiritual" }, Titles(device));
            device.TapRow("recyclerView", 0);
            Assert.Equal("Mvua ya Alfajiri", device.Text("release_details_title"));
            device.NoCrash();
        }
    }
}
