/*
 * Checks search, how it handles failed requests and answers that arrive out of order, and the
 * genre screen, all on devices started by App.Home. Results are compared by the file names of the
 * cover images. Failing requests come from pointing NORDADOR_API_URL at port 9 on loopback, and
 * every test that changes the variable sets it back to App.Server.Url.
 */
using Android.Views;
using Android.Widget;
using Xunit;

namespace Nordador.Tests
{
    public class BrowseTests
    {
        /// <summary>
        /// Keeps only the last path segment of each coverView image source, so a source ending in
        /// /mvua_p_thumb.jpg gives mvua_p_thumb.jpg.
        /// </summary>
        static string[] Covers(Android.Host.Device device) => device.FindAll("coverView").Select(v => ((ImageView)v).ImageSource.Split('/').Last()).ToArray();

        [Fact]
        public void SearchShowsResultsForEachChangeAndOpensRelease()
        {
            var device = App.Home();
            device.Tap("action_search");

            // Each Type starts a new search: the Mvua results fill the empty list and hide the
            // tvHint view, then the Kicheko results replace them.
            device.Type("searchView", "Mvua");
            Assert.Equal(new[] { "mvua_p_thumb.jpg" }, Covers(device));
            Assert.Empty(device.FindAll("tvHint"));
            device.Type("searchView", "Kicheko");
            Assert.Equal(new[] { "kicheko_p_thumb.jpg" }, Covers(device));
            device.TapRow("recyclerView", 0);
            Assert.Equal("Kicheko cha Mjini", device.Text("release_details_title"));
            device.NoCrash();
        }

        [Fact]
        public void FailedSearchLeavesHintAndOldResults()
        {
            var device = App.Home();
            device.Tap("action_search");
            try
            {
                // With the backend unreachable, the first search leaves the hint visible and shows
                // no covers.
                Environment.SetEnvironmentVariable("NORDADOR_API_URL", "http://127.0.0.1:9");
                device.Type("searchView", "Mvua");
                Assert.Equal(ViewStates.Visible, device.Find("tvHint").Visibility);
                Assert.Empty(Covers(device));

                Environment.SetEnvironmentVariable("NORDADOR_API_URL", App.Server.Url);
                // A successful Mvua search followed by a failing Kicheko search must keep the Mvua
                // covers instead of clearing them.
                device.Type("searchView", "Mvua");
                Environment.SetEnvironmentVariable("NORDADOR_API_URL", "http://127.0.0.1:9");
                device.Type("searchView", "Kicheko");
                Assert.Equal(new[] { "mvua_p_thumb.jpg" }, Covers(device));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORDADOR_API_URL", App.Server.Url);
            }
            device.NoCrash();
        }

        [Fact]
        public void AnEarlierSearchAnsweredLateLeavesTheNewerResults()
        {
            var device = App.Home();
            device.Tap("action_search");
            // The Mvua answer is fetched straight from the backend beforehand and serialised, so
            // it can be handed back later as the late reply.
            var mvua = Newtonsoft.Json.JsonConvert.SerializeObject(Nordador.Data.ServiceHelper.Search("mvua").Result);
            var stall = App.Stall();
            device.Timeout = TimeSpan.FromSeconds(1);
            // The Mvua search is held by the stall and the Kicheko search goes to the live server.
            // Only then is the held Mvua request answered, and Do lets the device process it. The
            // covers must still be Kicheko's.
            device.Type("searchView", "Mvua");
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", App.Server.Url);
            device.Type("searchView", "Kicheko");
            stall.Answer(mvua);
            device.Do();
            Assert.Equal(new[] { "kicheko_p_thumb.jpg" }, Covers(device));
            device.NoCrash();
        }

        [Fact]
        public void GenreScreenShowsReleasesUnderSwahiliTitleAndOpensOne()
        {
            // In Kiswahili the first home title opens the genre screen headed Filamu with two
            // covers; row 1 is the second cover, bahari, and opens Bahari Kimya.
            var device = App.Home("Kiswahili");
            device.Tap("titleview");

            Assert.IsType<GenreActivity>(device.Top);
            Assert.Equal("Filamu", device.Text("tv_release_title"));
            Assert.Equal(new[] { "mvua_p_thumb.jpg", "bahari_p_thumb.jpg" }, Covers(device));
            device.TapRow("rv_releases", 1);
            Assert.Equal("Bahari Kimya", device.Text("release_details_title"));
            device.NoCrash();
        }
    }
}
