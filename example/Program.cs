// The start: the backend replacement on loopback, then the app on the stand-in device, which prints the screen and
// reads commands from standard input. The device keeps its data in the folder given as the first argument.
var dataDir = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "nordador-device"));
Directory.CreateDirectory(dataDir);
Environment.SetEnvironmentVariable("HOME", dataDir);

await using var backend = await Nordador.Backend.Backend.StartAsync();
Environment.SetEnvironmentVariable("NORDADOR_API_URL", backend.Url);

Console.WriteLine(Android.Host.Device.Commands);
Android.Host.Device.RunConsole(typeof(Nordador.SplashActivity).Assembly, Console.In, Console.Out);
