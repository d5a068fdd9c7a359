// Part of the stand-in Android device: what a person's taps and the outside world's events do to it (for tests
// and the console start), the printed screen, and the console command reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Host
{
    public sealed partial class Device
    {
        int toastsShown, outsideShown, crashesShown;
        readonly HashSet<Notification> notificationsShown = new HashSet<Notification>();

        /// <summary>Runs the action on the looper, then runs until idle (or the timeout passes).</summary>
        public bool Do(Action action = null, TimeSpan? timeout = null)
        {
            if (action != null)
                Loop.Post(action);
            return Loop.RunUntilIdle(timeout ?? Timeout);
        }

        /// <summary>The host launches the manifest's MainLauncher activity.</summary>
        public void Launch()
        {
            var launcher = App.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Do(() => StartActivity(Context, new Intent(Context, launcher), -1));
        }

        public T Activity<T>() where T : Activity => Stack.OfType<T>().LastOrDefault();

        /// <summary>The visible views with that id name (or preference key), on the top dialog fragment and the top activity.</summary>
        public List<View> FindAll(string name)
        {
            var roots = Dialogs.OfType<AndroidX.Fragment.App.FragmentDialog>().Select(d => d.Fragment.View)
                        .Concat(new[] { Top?.content }).Where(v => v != null);
            return roots.SelectMany(Visible).Where(v => v.DebugName == name || v.Id != 0 && Res.Name(v.Id) == name).ToList();
        }

        public View Find(string name, int index = 0)
        {
            var found = FindAll(name);
            if (index >= found.Count)
                throw new InvalidOperationException($"No visible view '{name}' #{index} on the screen");
            return found[index];
        }

        public T Find<T>(string name, int index = 0) where T : View => (T)Find(name, index);

        static IEnumerable<View> Visible(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            foreach (var child in view.Children.SelectMany(Visible))
                yield return child;
        }

        /// <summary>Taps a view (the tap goes to the nearest view that listens), or selects a bottom-navigation item.</summary>
        public void Tap(string name, int index = 0)
        {
            var navigation = FindAll("bottom_navigation").OfType<Google.Android.Material.BottomNavigation.BottomNavigationView>()
                .FirstOrDefault(n => n.Items.Any(i => Res.Name(i.ItemId) == name));
            if (navigation != null)
                Do(() => navigation.SelectedItemId = Res.Id("id", name));
            else
                TapView(Find(name, index));
        }

        /// <summary>Taps row <paramref name="row"/> of a list.</summary>
        public void TapRow(string list, int row, int index = 0)
            => TapView(((ViewGroup)Find(list, index)).GetChildAt(row));

        void TapView(View view) => Do(() =>
        {
            var target = view;
            while (target != null && !target.HasClickHandlers)
                target = target.Parent as View;
            (target ?? view).PerformClick();
        });

        public void Type(string name, string text, int index = 0)
        {
            var view = Find(name, index);
            Do(() =>
            {
                if (view is AndroidX.AppCompat.Widget.SearchView search)
                    search.SetQuery(text);
                else
                    ((Android.Widget.TextView)view).Text = text;
            });
        }

        public AndroidX.AppCompat.App.AlertDialog Dialog => Dialogs.OfType<AndroidX.AppCompat.App.AlertDialog>().LastOrDefault();

        AndroidX.AppCompat.App.AlertDialog OpenDialog => Dialog ?? throw new InvalidOperationException("No dialog is open");

        public void Press(string button)
        {
            var dialog = OpenDialog;
            if (!dialog.buttons.ContainsKey(button))
                throw new InvalidOperationException($"The dialog has no {button} button");
            Do(() => dialog.Press(button));
        }

        public void ChooseItem(int position)
        {
            var dialog = OpenDialog;
            if (dialog.Items == null || position < 0 || position >= dialog.Items.Count)
                throw new InvalidOperationException($"The dialog has no item {position}");
            Do(() => dialog.Choose(position));
        }

        public void Back() => Do(() =>
        {
            // The top dialog is taken off the list without its cancel or dismiss listeners
            // running, and even when it is not cancelable; Android's back key cancels only a
            // cancelable dialog and fires both.
            if (Dialogs.Count > 0)
                Dialogs.RemoveAt(Dialogs.Count - 1);
            else
                Top?.OnBackPressed();
        });

        public void PickAccount(string email, string name)
            => Do(() => SignInResult(new Android.Gms.Auth.Api.SignIn.GoogleSignInAccount { Email = email, DisplayName = name, IdToken = "id-token-" + email }));

        public void CancelSignIn() => Do(() => SignInResult(null));

        DownloadManager.Request Download(long id) => DownloadManager.Requests.SingleOrDefault(r => r.Id == id)
            ?? throw new InvalidOperationException($"The download manager holds no download {id}");

        public void ProgressDownload(long id, long bytes, long total)
        {
            var request = Download(id);
            Do(() => DownloadManager.Progress(request, bytes, total));
        }

        public void CompleteDownload(long id)
        {
            var request = Download(id);
            Do(() => DownloadManager.Finish(request, true));
        }

        public void FailDownload(long id)
        {
            var request = Download(id);
            Do(() => DownloadManager.Finish(request, false));
        }

        public void Push(IDictionary<string, string> data) => Do(() => MessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(data)));

        public void NewToken(string token) => Do(() => MessagingService().OnNewToken(token));

        public void Broadcast(Intent intent) => Do(() => SendBroadcast(intent));

        /// <summary>Taps a posted notification: it goes away and its pending intent starts, as from outside the app.</summary>
        public void TapNotification(int id)
        {
            if (!NotificationManager.Posted.TryGetValue(id, out var notification))
                throw new InvalidOperationException($"No notification {id} is posted");
            Do(() => Open(id, notification));
        }

        void Open(int id, Notification notification)
        {
            // The notification is always removed when tapped, while Android removes it only when
            // it was built to auto-cancel.
            NotificationManager.Posted.Remove(id);
            if (notification.ContentIntent.Flags.HasFlag(PendingIntentFlags.OneShot))
                PendingIntents.Remove(notification.ContentIntent);
            var intent = notification.ContentIntent.Intent;
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(Context, intent, -1);
        }

        public void Navigate(string url)
        {
            var webView = FindAll("webView").OfType<Android.Webkit.WebView>().SingleOrDefault()
                ?? throw new InvalidOperationException("No web view is on the screen");
            Do(() => webView.Navigate(url));
        }

        /// <summary>The screen as text: each visible view with its id, type and text, then dialogs and what happened since.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            text.AppendLine(Top == null ? "== (no activity: the app is closed) ==" : "== " + Top.GetType().Name + " ==");
            var counts = new Dictionary<string, int>();
            if (Top?.content != null)
                Print(Top.content, 0, text, counts);
            foreach (var dialog in Dialogs)
            {
                if (dialog is AndroidX.Fragment.App.FragmentDialog fragmentDialog)
                {
                    text.AppendLine("[dialog " + fragmentDialog.Fragment.GetType().Name + "]");
                    if (fragmentDialog.Fragment.View != null)
                        Print(fragmentDialog.Fragment.View, 1, text, counts);
                }
                else if (dialog is AndroidX.AppCompat.App.AlertDialog alert)
                {
                    text.AppendLine($"[dialog] \"{alert.Title}\" {alert.Message}");
                    for (int i = 0; alert.Items != null && i < alert.Items.Count; i++)
                        text.AppendLine($"  item {i}: {alert.Items.ItemText(i)}");
                    text.AppendLine("  buttons: " + string.Join(", ", alert.Buttons));
                }
            }
            foreach (var toast in Toasts.Skip(toastsShown))
                text.AppendLine("[toast] " + toast);
            foreach (var intent in OutsideIntents.Skip(outsideShown))
                text.AppendLine("[started outside the app] " + intent);
            foreach (var posted in NotificationManager.Posted.Where(p => notificationsShown.Add(p.Value)))
                text.AppendLine($"[notification {posted.Key}] {posted.Value}");
            foreach (var crash in Loop.Crashes.Skip(crashesShown))
                text.AppendLine("[crash] " + crash.GetType().Name + ": " + crash.Message);
            (toastsShown, outsideShown, crashesShown) = (Toasts.Count, OutsideIntents.Count, Loop.Crashes.Count);
            return text.ToString();
        }

        void Print(View view, int depth, StringBuilder text, Dictionary<string, int> counts)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            var name = view.Id != 0 ? Res.Name(view.Id) : view.DebugName;
            var description = view.Describe();
            var isRow = view.Parent is AndroidX.RecyclerView.Widget.RecyclerView;
            if (name != null || description != "" || isRow)
            {
                var label = isRow ? "[row " + ((ViewGroup)view.Parent).Children.ToList().IndexOf(view) + "] " : "";
                if (name != null)
                {
                    counts.TryGetValue(name, out var count);
                    counts[name] = count + 1;
                    label += count > 0 ? name + "#" + count : name;
                }
                text.AppendLine(new string(' ', depth * 2) + label + " " + view.GetType().Name + " " + description);
                depth++;
            }
            foreach (var child in view.Children)
                Print(child, depth, text, counts);
        }

        /// <summary>
        /// The console start: launches the app, prints the screen, then reads one command a line until the input ends,
        /// printing the screen after each.
        /// </summary>
        public static void RunConsole(Assembly app, TextReader input, TextWriter output)
        {
            var device = Boot(app);
            device.Timeout = TimeSpan.FromSeconds(5);
            device.Launch();
            output.Write(device.Screen());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim() == "")
                    continue;
                output.WriteLine("> " + line);
                try
                {
                    device.Command(line.Trim());
                }
                catch (Exception e)
                {
                    output.WriteLine("! " + e.Message);
                }
                output.Write(device.Screen());
            }
        }

        public const string Commands = @"commands:
  tap <id>[#n] [row]        tap a view (the n-th with that id), a bottom-navigation item, a preference key, or a row of a list
  type <id>[#n] <text>      type into a text field or the search view
  press positive|negative   press a dialog button
  item <n>                  choose item n of the dialog's list
  back                      the back button
  pick <email> [name]       choose this Google account on the sign-in screen;  cancel-signin
  sim <country>             set the SIM country (e.g. tz)
  download-progress <id> <bytes> <total>;  download-complete <id>;  download-fail <id>
  push <key> <value>        deliver a push message with one data entry (release, subscription, announcement)
  token <value>             a new push token
  notification <id>         tap a notification
  navigate <url>            the web view navigates to the url
  broadcast <action> [<key> <value>]
  wait <seconds>            let time pass (downloads are polled every 2 s)";

        void Command(string line)
        {
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : "";
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            (string name, int index) Target(string word) => word.Contains('#') ? (word.Split('#')[0], int.Parse(word.Split('#')[1])) : (word, 0);
            switch (words[0])
            {
                case "tap":
                    var target = Target(args[0]);
                    if (args.Length > 1) TapRow(target.name, int.Parse(args[1]), target.index);
                    else Tap(target.name, target.index);
                    break;
                case "type":
                    var field = Target(args[0]);
                    Type(field.name, rest.Length > args[0].Length ? rest.Substring(args[0].Length + 1) : "", field.index);
                    break;
                case "press": Press(args[0]); break;
                case "item": ChooseItem(int.Parse(args[0])); break;
                case "back": Back(); break;
                case "pick": PickAccount(args[0], args.Length > 1 ? rest.Substring(args[0].Length + 1) : null); break;
                case "cancel-signin": CancelSignIn(); break;
                case "sim": SimCountry = args[0]; break;
                case "download-progress": ProgressDownload(long.Parse(args[0]), long.Parse(args[1]), long.Parse(args[2])); break;
                case "download-complete": CompleteDownload(long.Parse(args[0])); break;
                case "download-fail": FailDownload(long.Parse(args[0])); break;
                case "push": Push(new Dictionary<string, string> { [args[0]] = rest.Substring(args[0].Length + 1) }); break;
                case "token": NewToken(args[0]); break;
                case "notification": TapNotification(int.Parse(args[0])); break;
                case "navigate": Navigate(args[0]); break;
                case "broadcast":
                    var intent = new Intent(args[0]);
                    if (args.Length > 2) intent.PutExtra(args[1], args[2]);
                    Broadcast(intent);
                    break;
                case "wait": Loop.RunUntilIdle(TimeSpan.FromSeconds(double.Parse(args[0])), stopWhenIdle: false); break;
                default: throw new InvalidOperationException("unknown command; " + Commands);
            }
        }
    }
}
