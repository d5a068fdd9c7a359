/*
 * Drives the sign-in and profile screens on an Android.Host.Device against the in-memory backend
 * exposed as App.Server. Each test reaches the profile through the Profile helper and acts through
 * Device calls such as Tap, PickAccount and Back. It then checks the top activity, the values kept
 * by SettingsHelper and what the server recorded. A test that points NORDADOR_API_URL at an
 * unreachable address puts App.Server.Url back in a finally block, because the variable is
 * process-wide and other tests rely on it.
 */
using Nordador.Data;
using Xunit;

namespace Nordador.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Opens the profile from the home screen by way of the settings menu, then returns the
        /// same device so calls can be chained, as in Profile(App.Home()).
        /// </summary>
        static Android.Host.Device Profile(Android.Host.Device device)
        {
            device.Tap("action_settings");
            device.Tap("keyProfile");
            return device;
        }

        [Fact]
        public void SignInFromProfileSavesAccountRegistersAndReturnsOk()
        {
            var device = Profile(App.Home());
            Assert.IsType<LoginActivity>(device.Top);
            // The sign-in flow must hand off to Google sign-in through an outside intent before
            // any account is picked.
            Assert.Contains(device.OutsideIntents, i => i.Action == "com.google.android.gms.auth.GOOGLE_SIGN_IN");

            device.PickAccount("amina@example.com", "Amina");

            // The saved token must be exactly the one the server issued for that e-mail, and
            // signing in must also have posted a payment registration with the same e-mail and
            // name.
            Assert.Equal(App.Server.TokenFor("amina@example.com"), SettingsHelper.GetToken(device.Context));
            Assert.Equal("Amina", SettingsHelper.GetName(device.Context));
            Assert.Equal("amina@example.com", SettingsHelper.GetEmail(device.Context));
            Assert.Contains(App.Server.Registrations, r => r.Email == "amina@example.com" && r.Name == "Amina");
            // The profile got Result.Ok; with no subscription it goes on to the plans.
            Assert.IsType<PlansActivity>(device.Top);
            device.NoCrash();
        }

        [Fact]
        public void RefusedSignInShowsSwahiliAlertAndTheButtonsAgain()
        {
            var device = Profile(App.Home());
            // The login request is sent while the API URL points at port 9 on loopback, so it
            // fails; the finally block restores the real server even if PickAccount throws.
            Environment.SetEnvironmentVariable("NORDADOR_API_URL", "http://127.0.0.1:9");
            try { device.PickAccount("juma@example.com", "Juma"); }
            finally { Environment.SetEnvironmentVariable("NORDADOR_API_URL", App.Server.Url); }

            Assert.Equal("Usajili haujafanikiwa", device.Dialog.Title);
            // After the failure the login screen stays on top with its Google button shown again,
            // and no token is stored.
            Assert.IsType<LoginActivity>(device.Top);
            Assert.Equal("Sign in with Google", device.Text("btn_google"));
            Assert.Null(SettingsHelper.GetToken(device.Context));
            device.NoCrash();
        }

        [Fact]
        public void CancelledSignInThenBackClosesProfile()
        {
            var device = Profile(App.Home());
            device.CancelSignIn();
            Assert.IsType<LoginActivity>(device.Top);

            device.Back();

            // Back from the login screen must return to MainActivity and close ProfileActivity as
            // well, rather than landing on the profile again.
            Assert.IsType<MainActivity>(device.Top);
            Assert.Null(device.Activity<ProfileActivity>());
            device.NoCrash();
        }

        [Fact]
        public void ProfileShowsSubscriptionOrNoneAndRenewOpensPlans()
        {
            var device = App.Home();
            App.SignIn(device, "neema@example.com");
            Profile(device);
            // Signed in without a subscription, the profile card shows the account's name and
            // e-mail and the package value NO SUBSCRIPTION.
            Assert.Equal("Test Viewer", device.Text("profile_card_tv_name"));
            Assert.Equal("neema@example.com", device.Text("profile_card_tv_email"));
            Assert.Equal("NO SUBSCRIPTION", device.Text("profile_card_tv_package_value"));

            device.Back();
            var end = DateTime.UtcNow.AddDays(30);
            // The subscription is granted on the server while the profile is closed; opening it
            // again must fetch it, show the plan name upper-cased and mark the device authorized.
            App.Server.GrantSubscription("neema@example.com", "Monthly", end);
            device.Tap("keyProfile");
            Assert.Equal("MONTHLY", device.Text("profile_card_tv_package_value"));
            // The expiry is the granted end time in local time, formatted as a two-digit day, the
            // full month name and a four-digit year, then upper-cased.
            Assert.Equal(end.ToLocalTime().ToString("dd MMMM, yyyy").ToUpper(), device.Text("profile_card_tv_expiry"));
            Assert.True(SettingsHelper.GetAuthorized(device.Context));

            // Renew leads to the plans screen even while a subscription is active.
            device.Tap("activity_profile_btn_renew");
            Assert.IsType<PlansActivity>(device.Top);
            device.NoCrash();
        }
    }
}
