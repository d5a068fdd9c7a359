/*
 * Covers the settings screen and the first-run language picker. The first test walks each
 * preference and checks what it shows or stores. The second points the backend at an unreachable
 * address to check that a failed load keeps the picker open for another choice.
 */
using Android.Preferences;
using Android.Widget;
using Nordador.Data;
using Xunit;

namespace Nordador.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsShowVersionStorageContactsNetworkLanguageAndProfile()
        {
            var device = App.Home();
            // 3L << 30 bytes is 3 GiB, which the screen shows as Free: 3GB.
            device.FreeBytes = 3L << 30;
            device.Tap("action_settings");

            var settings = (Fragments.SettingsFragment)device.Activity<MainActivity>().SupportFragmentManager.FindFragmentByTag("Settings");
            Assert.Equal(device.VersionName, settings.FindPreference("keyAbout").Summary);
            Assert.Equal("Free: 3GB", device.Text("freeText"));
            Assert.Equal("Used by Nordador: 0B", device.Text("appAllocatedText"));

            device.Tap("keyContact");
            // ChooseItem picks from the dialog that the contact preference opens. The two choices
            // produce two outside intents, in that order.
            device.ChooseItem(0);
            device.Tap("keyContact");
            device.ChooseItem(1);
            Assert.Equal(new[] { "https://api.whatsapp.com/send?phone=255700000000", "http://telegram.me/nordador" },
                device.OutsideIntents.Select(i => i.Data.ToString()));

            device.Tap("KEY_DOWNLOAD_NETWORK");
            device.ChooseItem(1);
            Assert.Equal("Wifi", SettingsHelper.GetDownloadNetwork(device.Context));

            device.Tap("locale");
            device.ChooseItem(1);
            // Item 1 of the language list stores sw under locale. Returning home then shows the
            // section title in that language.
            Assert.Equal("sw", PreferenceManager.GetDefaultSharedPreferences(device.Context).GetString("locale", null));
            device.Tap("action_home");
            Assert.Equal("Filamu", device.Text("titleview"));

            device.Tap("action_settings");
            device.Tap("keyProfile");
            Assert.NotNull(device.Activity<ProfileActivity>());
            device.NoCrash();
        }

        [Fact]
        public void LanguageListStylesChoiceAndFailedLoadStaysForAnotherChoice()
        {
            var device = App.NewDevice();
            device.Launch();
            // The backend URL is swapped only around the tap and restored in finally, so later
            // tests still reach App.Server.
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", "http://127.0.0.1:9");
            try
            {
                device.TapRow("rv_languages", 1);
            }
            finally
            {
                Environment.SetEnvironmentVariable("NORDADOR_API_URL", App.Server.Url);
            }

            Assert.IsType<LanguageActivity>(device.Top);
            Assert.Equal(device.Context.Resources.GetString(Resource.String.error_checking_for_updates), device.Toasts.Last());
            Assert.Null(SettingsHelper.GetData(device.Context));
            var rows = ((AndroidX.RecyclerView.Widget.RecyclerView)device.Find("rv_languages")).Children;
            // The tapped bottom row keeps its selected background although loading failed and
            // nothing was stored.
            Assert.Equal(new[] { "dynamic_item_top_background", "dynamic_item_bottom_selected_background" }, rows.Select(r => r.BackgroundName));

            // With the backend restored, choosing row 0 loads and opens home.
            device.TapRow("rv_languages", 0);
            Assert.IsType<MainActivity>(device.Top);
            Assert.Equal("Drama", device.Text("titleview"));
            device.NoCrash();
        }
    }
}
