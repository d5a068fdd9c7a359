/*
 * Checks that a device with no saved state starts at the language list, and that choosing
 * Kiswahili (row 1, after English) saves the locale sw in the default shared preferences, caches
 * landing data through SettingsHelper and opens a home screen titled in Swahili.
 */
using Nordador.Data;
using Xunit;

namespace Nordador.Tests
{
    public class FirstRunTests
    {
        [Fact]
        public void FreshDeviceStartsAtLanguageListAndKiswahiliOpensHomeInSwahili()
        {
            var device = App.NewDevice();
            device.Launch();

            Assert.IsType<LanguageActivity>(device.Top);
            Assert.Equal(new[] { "English", "Kiswahili" }, device.FindAll("tv_language_name").Select(v => ((Android.Widget.TextView)v).Text));

            device.TapRow("rv_languages", 1);

            Assert.IsType<MainActivity>(device.Top);
            Assert.Equal("sw", Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(device.Context).GetString("locale", null));
            Assert.NotNull(SettingsHelper.GetData(device.Context));
            Assert.Contains("Filamu", device.FindAll("titleview").Select(v => ((Android.Widget.TextView)v).Text));
            device.NoCrash();
        }
    }
}
