/*
 * Tests behaviour across launches: subscription checks and the authorized flag, store purchases,
 * payment-account registration, push messages, the sponsor banner and view-stat upload. Relaunch
 * boots a fresh device from the app assembly, can run setup before launch and points the app at a
 * chosen backend. Offline does the same for a single step. Both reset NORDADOR_API_URL to
 * App.Server.Url in finally, so a failing step cannot leave later tests pointed at the closed
 * address.
 */
using Android.Content;
using Nordador.Data;
using Plugin.InAppBilling;
using Xunit;
using Device = Android.Host.Device;

namespace Nordador.Tests
{
    public class SystemTests
    {
        /// <summary>
        /// An address where no backend answers, so calls to it fail at transport level.
        /// </summary>
        const string Closed = "http://127.0.0.1:9";

        static bool Authorized(Device device)
        {
            // Checks for crashes first, so a crashed launch fails here rather than showing up as a
            // wrong flag.
            device.NoCrash();
            return SettingsHelper.GetAuthorized(device.Context);
        }

        // A later run on the same device, with the backend at url and the given state set before the host launches it.
        static Device Relaunch(string url = null, Action<Device> before = null)
        {
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", url ?? App.Server.Url);
            try
            {
                var device = Device.Boot(typeof(SplashActivity).Assembly);
                // before runs after Boot and before Launch, so state such as the SIM country or
                // store purchases is in place when startup reads it.
                before?.Invoke(device);
                device.Launch();
                return device;
            }
            finally { Environment.SetEnvironmentVariable("NORDADOR_API_URL", App.Server.Url); }
        }

        /// <summary>
        /// Runs the check synchronously. A null result stays null; otherwise the Name is returned,
        /// such as Monthly or the Error placeholder.
        /// </summary>
        static string Check(string token) => ServiceHelper.CheckSubscription(token).GetAwaiter().GetResult()?.Name;

        static void Offline(Action step)
        {
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", Closed);
            try { step(); }
            finally { Environment.SetEnvironmentVariable("NORDADOR_API_URL", App.Server.Url); }
        }

        [Fact]
        public void SubscriptionCheckOutcomesSetTheAuthorizedFlag()
        {
            var token = App.SignIn(App.Home(), "check@example.com");
            // Without a subscription the check returns null, and the flag stays false whether the
            // backend answers or is closed.
            Assert.Null(Check(token));
            Assert.False(Authorized(Relaunch()));
            Assert.False(Authorized(Relaunch(Closed)));

            App.Server.GrantSubscription("check@example.com", "Monthly", DateTime.UtcNow.AddDays(30));
            Assert.Equal("Monthly", Check(token));
            Assert.True(Authorized(Relaunch()));
            // A transport failure gives the "Error" placeholder, which keeps the flag as it was.
            Offline(() => Assert.Equal("Error", Check(token)));
            Assert.True(Authorized(Relaunch(Closed)));

            // A subscription that expired a day ago must clear a flag that was true.
            App.Server.GrantSubscription("check@example.com", "Monthly", DateTime.UtcNow.AddDays(-1));
            var device = Relaunch();
            Assert.False(Authorized(device));
            device.NoCrash();
        }

        [Fact]
        public void GooglePlayPurchaseAuthorizes()
        {
            App.SignIn(App.Home(), "store@example.com");
            // Offline, as MainActivity's OnResume check would race the purchase check and unset the flag on a 404.
            Assert.False(Authorized(Relaunch(Closed)));
            // The purchase is put in the billing plugin before launch, so startup finds it and
            // sets the flag without the backend.
            var device = Relaunch(Closed, d => CrossInAppBilling.Current.Purchases.Add(new InAppBillingPurchase { ProductId = "quarterly_subscription" }));
            Assert.True(Authorized(device));
            device.NoCrash();
        }

        [Fact]
        public void PaymentAccountRegisteredOnceTokenEmailAndReferralAreKnown()
        {
            var device = App.Home();
            // The push token is stored on its own, which does not register an account.
            device.NewToken("push-token-7");
            Assert.Equal("push-token-7", SettingsHelper.GetDeviceToken(device.Context));
            App.SignIn(device, "referred@example.com");
            device = Relaunch();
            // Token and email are known but there is no referral yet, so nothing is registered.
            Assert.DoesNotContain(App.Server.Registrations, r => r.Email == "referred@example.com");

            // Once the install-referrer broadcast supplies the referral, the next launch registers
            // with token, referral, platform and language en.
            device.Broadcast(new Intent("com.android.vending.INSTALL_REFERRER").PutExtra("referrer", "utm_source=radio"));
            device = Relaunch();

            Assert.Contains(App.Server.Registrations, r => r.Email == "referred@example.com" && r.DeviceToken == "push-token-7"
                && r.Referral == "utm_source=radio" && r.Platform == "Android" && r.Language == "en");
            device.NoCrash();
        }

        [Fact]
        public void SubscriptionPushAuthorizesNotifiesAndEndsThePlansAndItsNotificationShowsTheSuccessAlert()
        {
            var device = App.Home();
            App.SignIn(device, "pushpaid@example.com");
            device.Tap("action_settings");
            device.Tap("keyProfile");
            device.Tap("activity_profile_btn_renew");

            // A subscription push with an empty JSON object is enough to set the flag, post one
            // notification and close plans back to the profile.
            device.Push(new Dictionary<string, string> { ["subscription"] = "{}" });

            Assert.True(Authorized(device));
            Assert.IsType<ProfileActivity>(device.Top);
            var posted = device.NotificationManager.Posted.Single();
            Assert.Equal("Payment: Your payment was received", posted.Value.ToString());

            // Tapping the notification opens home and shows the success dialog.
            device.TapNotification(posted.Key);
            Assert.IsType<MainActivity>(device.Top);
            Assert.Equal("Payment", device.Dialog.Title);
            Assert.Equal("Thank you! Your subscription is active.", device.Dialog.Message);
            device.NoCrash();
        }

        [Fact]
        public void AnnouncementPushIsPostedAndShownInTheUsersLanguage()
        {
            // Home starts in Kiswahili, so both the notification and the dialog use the Swahili
            // title and message.
            var device = App.Home("Kiswahili");
            device.Push(new Dictionary<string, string> { ["announcement"] =
                "{\"Id\":1,\"EnglishTitle\":\"News\",\"EnglishMessage\":\"New films\",\"SwahiliTitle\":\"Habari\",\"SwahiliMessage\":\"Filamu mpya\"}" });
            var posted = device.NotificationManager.Posted.Single();
            Assert.Equal("Habari: Filamu mpya", posted.Value.ToString());

            device.TapNotification(posted.Key);
            Assert.IsType<MainActivity>(device.Top);
            Assert.Equal("Habari", device.Dialog.Title);
            Assert.Equal("Filamu mpya", device.Dialog.Message);
            device.NoCrash();
        }

        [Fact]
        public void ReleasePushPostsANotificationThatOpensTheRelease()
        {
            var device = App.Home();
            device.Push(new Dictionary<string, string> { ["release"] = "{\"Id\":3}" });
            device.Push(new Dictionary<string, string> { ["release"] = "{\"Id\":1}" });
            var posted = device.NotificationManager.Posted;
            // Titles are compared sorted, so the order of posting does not matter.
            Assert.Equal(new[] { "Mvua ya Alfajiri", "Njia ya Imani" }, posted.Values.Select(n => n.Title).OrderBy(t => t));

            // The notification is picked by title, and tapping it opens that release's details.
            device.TapNotification(posted.Single(p => p.Value.Title == "Njia ya Imani").Key);
            Assert.IsType<ReleaseDetailsActivity>(device.Top);
            Assert.Equal("Njia ya Imani", device.Text("release_details_title"));
            device.NoCrash();
        }

        [Fact]
        public void TanzanianSimShowsTheBottomAdWhoseBannerOpensTheBrowser()
        {
            // Without a tz SIM no banner appears. Setting SimCountry before launch makes the
            // bottom ad fragment the only dialog.
            Assert.Empty(App.Home().FindAll("bannerImageView"));
            var device = Relaunch(null, d => d.SimCountry = "tz");
            Assert.IsType<Nordador.Fragments.BottomAdFragment>(device.Dialogs.OfType<AndroidX.Fragment.App.FragmentDialog>().Single().Fragment);

            device.Tap("bannerImageView");

            Assert.StartsWith("https://sponsor.example/", device.OutsideIntents.Last().Data.ToString());
            device.NoCrash();
        }

        [Fact]
        public void ViewStatsAreSentOnResumeAndMarkedSynchronizedOnlyWhenAccepted()
        {
            var device = App.Home();
            App.SignIn(device, "stats@example.com");
            // Counts stats still waiting on the device, and stats the server has received for this
            // user.
            int Unsynchronized() => Repository.GetUnsynchronizedViewStats().Result.Count;
            int Sent() => App.Server.ViewStats.Count(s => s.Email == "stats@example.com");
            // Plays release 3 and comes back to its details while the backend is unreachable.
            void WatchOffline()
            {
                // Playing and going back while offline leaves exactly one stat waiting.
                device.TapRow("recyclerview", 0, 4);
                device.Tap("iv_play");
                Offline(() => device.Back());
                Assert.Equal(1, Unsynchronized());
            }

            WatchOffline();
            Assert.Equal(0, Sent());
            // Going back with the backend reachable sends the stat on resume and marks it
            // synchronized.
            device.Back();
            Assert.Equal((0, 1), (Unsynchronized(), Sent()));
            var stat = App.Server.ViewStats.Single(s => s.Email == "stats@example.com");
            // The sent stat carries the played video's id, the Android platform and a device
            // model.
            Assert.Equal((301L, "Android"), (stat.VideoId, stat.Platform));
            Assert.NotNull(stat.Model);

            WatchOffline();
            // A second offline back makes the resume send fail, so the new stat stays waiting and
            // the server still has one.
            Offline(() => device.Back());
            Assert.Equal((1, 1), (Unsynchronized(), Sent()));
            // The next resume while online sends it.
            device.TapRow("recyclerview", 0, 4);
            Assert.Equal((0, 2), (Unsynchronized(), Sent()));
            device.NoCrash();
        }
    }
}
