using Android.Host;
using Nordador.Backend;
using Nordador.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nordador.Tests
{
    /// <summary>
    /// The backend replacement, in process on a free loopback port, and a fresh stand-in device with
    /// its own data folder for each test.
    /// </summary>
    public static class App
    {
        static readonly Lazy<Backend.Backend> backend = new Lazy<Backend.Backend>(() => Backend.Backend.StartAsync().GetAwaiter().GetResult());

        public static Backend.Backend Server => backend.Value;

        public static Device NewDevice()
        {
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", Server.Url);
            var home = Path.Combine(Path.GetTempPath(), "nordador-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            return Device.Boot(typeof(SplashActivity).Assembly);
        }

        /// <summary>A first run: the host launches SplashActivity and the language is chosen.</summary>
        public static Device Home(string language = "English")
        {
            var device = NewDevice();
            device.Launch();
            var row = device.FindAll("tv_language_name").FindIndex(v => ((Android.Widget.TextView)v).Text == language);
            device.TapRow("rv_languages", row);
            return device;
        }

        /// <summary>A later run on the same device: its data folder stays, the host launches SplashActivity again.</summary>
        public static Device Relaunch()
        {
            var device = Device.Boot(typeof(SplashActivity).Assembly);
            device.Launch();
            return device;
        }

        /// <summary>Signs the account in with the server as LoginActivity does, saving token, name and e-mail.</summary>
        public static string SignIn(Device device, string email, bool subscribed = false)
        {
            var token = ServiceHelper.Authenticate(email, "Test Viewer").GetAwaiter().GetResult();
            SettingsHelper.SaveToken(token, device.Context);
            SettingsHelper.SaveName("Test Viewer", device.Context);
            SettingsHelper.SaveEmail(email, device.Context);
            if (subscribed)
                Server.GrantSubscription(email, "Monthly", DateTime.UtcNow.AddDays(30));
            return token;
        }

        public static string Text(this Device device, string id, int index = 0) => device.Find<Android.Widget.TextView>(id, index).Text;

        public static void NoCrash(this Device device) => Assert.Empty(device.Loop.Crashes);
    }
}
