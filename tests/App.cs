using System.Net;
using System.Net.Sockets;
using System.Text;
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

        /// <summary>Points the app at a loopback port that holds its requests until a test answers one.</summary>
        public static TcpListener Stall()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            return listener;
        }

        /// <summary>Answers the oldest held request with this JSON body, late; the app goes back to the server.</summary>
        public static void Answer(this TcpListener listener, string json)
        {
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", Server.Url);
            using (var client = listener.AcceptTcpClient())
            {
                var stream = client.GetStream();
                stream.Read(new byte[65536], 0, 65536);
                var body = Encoding.UTF8.GetBytes(json);
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                stream.Write(body);
            }
            listener.Stop();
        }

        public static string Text(this Device device, string id, int index = 0) => device.Find<Android.Widget.TextView>(id, index).Text;

        public static void NoCrash(this Device device) => Assert.Empty(device.Loop.Crashes);
    }
}
