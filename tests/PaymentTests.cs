/*
 * Drives the plans and payment screens end to end on a simulated device, signing a user in through
 * the shared App helpers and reaching the plans list from the profile. Each test picks a plan row
 * and then a payment-method row, then checks both what the screen shows and what the backend
 * recorded in App.Server.Payments. Success paths grant a subscription on the server before the app
 * checks again, so the profile's package card reads MONTHLY. Failure paths expect a toast with the
 * plans screen still on top, and every test ends with NoCrash.
 */
using Android.Content;
using Android.Widget;
using Xunit;
using Device = Android.Host.Device;

namespace Nordador.Tests
{
    public class PaymentTests
    {
        // From the profile's renew button, so the profile is the caller that gets the result.
        static Device Plans(string email, string sim = null)
        {
            // SimCountry is set before SignIn and before the plans screen opens, so the
            // country-dependent lists are built with it in place.
            var device = App.Home();
            device.SimCountry = sim;
            App.SignIn(device, email);
            device.Tap("action_settings");
            device.Tap("keyProfile");
            device.Tap("activity_profile_btn_renew");
            // Guards the tap chain: if any tap missed its target, the later row taps would land on
            // the wrong screen.
            Assert.IsType<PlansActivity>(device.Top);
            return device;
        }

        // Tanzania methods: 0 vodacom, 1 tigo, 2 halotel, 3 airtel, 4 visa, 5 mastercard, 6 amex, 7 paypal, 8 googleplay.
        static Device Choose(string email, int plan, int method)
        {
            var device = Plans(email);
            // The same rv_plans list shows plans first and then payment methods after a tap, so
            // both indices go to the one id. For example, plan 1 with method 4 picks the second
            // plan and then visa.
            device.TapRow("rv_plans", plan);
            device.TapRow("rv_plans", method);
            return device;
        }

        static void ProfileShowsPackage(Device device)
        {
            Assert.IsType<ProfileActivity>(device.Top);
            // MONTHLY holds for every caller, since each one grants a Monthly subscription before
            // the profile is shown.
            Assert.Equal("MONTHLY", device.Text("profile_card_tv_package_value"));
        }

        [Fact]
        public void PlansForTheCountryThenMethodsForTheirCurrency()
        {
            var device = Plans("kenya@example.com", "ke");
            // With a ke SIM three plans are listed, and the third (index 2) is priced in KES, so
            // plans follow the SIM country.
            Assert.Equal(new[] { "WEEKLY", "MONTHLY", "ANNUAL" }, device.FindAll("package_name").Select(v => ((TextView)v).Text));
            Assert.Equal("KES 2,500", device.Text("package_price", 2));

            device.TapRow("rv_plans", 0);

            Assert.Equal("Choose a payment method", device.Text("tv_title"));
            // Logos are compared by drawable name once the @drawable/ prefix is removed, in the
            // order the list shows them.
            Assert.Equal(new[] { "safaricom", "airtel", "visa", "mastercard", "amx", "paypal", "googleplay" },
                device.FindAll("logo").Select(v => ((ImageView)v).ImageSource.Replace("@drawable/", "")));
            device.NoCrash();
        }

        [Fact]
        public void SelcomMobileMoneyShowsInstructionsForThePhone()
        {
            var device = Choose("selcom@example.com", 1, 0);
            device.Type("et_phone", "0754000111");
            device.Tap("btn_pay");

            Assert.Equal("Please enter your mobile money PIN to complete the transaction", device.Text("tv_instructions"));
            // The backend must receive the typed phone unchanged, in TZS, with the provider string
            // for the method at index 0.
            Assert.Contains(App.Server.Payments, p => p.Kind == "selcom" && p.Provider == "vodacom-tanzania" && p.Phone == "0754000111" && p.Currency == "TZS");
            device.NoCrash();
        }

        [Fact]
        public void EmptyPhoneIsRefused()
        {
            // Method 3 needs a phone number. With et_phone left empty, the pay tap must stop
            // before any server call, so there is no payment for this email and no instructions
            // view.
            var device = Choose("nophone@example.com", 1, 3);
            device.Tap("btn_pay");

            Assert.Equal("Please enter your phone number", device.Toasts.Last());
            Assert.DoesNotContain(App.Server.Payments, p => p.Email == "nophone@example.com");
            Assert.Empty(device.FindAll("tv_instructions"));
            device.NoCrash();
        }

        [Fact]
        public void CardOpensTheDpoLinkOutsideTheApp()
        {
            var device = Choose("card@example.com", 1, 4);

            // Single fails if the card choice produced zero records of this kind or several. The
            // record's Reference is the link that must go to the outside intent and also be shown
            // as text.
            var link = App.Server.Payments.Single(p => p.Email == "card@example.com" && p.Kind == "dpo" && p.Provider == "visa").Reference;
            Assert.Equal(link, device.OutsideIntents.Last().Data.ToString());
            Assert.Equal(link, device.Text("tv_instructions"));
            // The link opens outside the app, so the plans screen stays on top.
            Assert.IsType<PlansActivity>(device.Top);
            device.NoCrash();
        }

        [Fact]
        public void TigoSecureLoadsTheDurationsUrlAndReturnsItsResult()
        {
            var device = Choose("tigo@example.com", 2, 1);
            Assert.IsType<TigoActivity>(device.Top);
            var url = device.Find<Android.Webkit.WebView>("webView").Url;
            Assert.Equal(App.Server.Payments.Last(p => p.Email == "tigo@example.com").Reference, url);
            // Plan index 2 must send a duration of 6 months, URL-encoded with %20.
            Assert.Contains("duration=6%20months", url);

            // Appending error=true to the loaded URL acts as the failure redirect: the web screen
            // closes back to plans with a toast.
            device.Navigate(url + "&error=true");
            Assert.Equal("Payment failed", device.Toasts.Last());
            Assert.IsType<PlansActivity>(device.Top);

            // Picking method row 1 again reopens the web screen, so the success URL can be
            // navigated in it.
            device.TapRow("rv_plans", 1);
            // The grant comes before the success navigation, so the app's follow-up check finds an
            // active Monthly plan.
            App.Server.GrantSubscription("tigo@example.com", "Monthly", DateTime.UtcNow.AddDays(30));
            device.Navigate("https://nordador.example/tigosuccess");

            Assert.Equal("Payment successful", device.Toasts.Last());
            ProfileShowsPackage(device);
            device.NoCrash();
        }

        [Fact]
        public void PaymentSuccessBroadcastEndsThePlans()
        {
            var device = Plans("broadcast@example.com");
            // A broadcast with paid false must leave the plans screen open. Only paid true, after
            // the grant, closes it and returns to the profile.
            device.Broadcast(new Intent("tv.aldarix.nordador.PAYMENTSUCCESS").PutExtra("paid", false));
            Assert.IsType<PlansActivity>(device.Top);

            App.Server.GrantSubscription("broadcast@example.com", "Monthly", DateTime.UtcNow.AddDays(30));
            device.Broadcast(new Intent("tv.aldarix.nordador.PAYMENTSUCCESS").PutExtra("paid", true));

            ProfileShowsPackage(device);
            device.NoCrash();
        }

        [Fact]
        public void PayPalInvoiceIsSubscribedOnlyOncePaid()
        {
            var device = Choose("paypal@example.com", 1, 7);
            // Before any grant the invoice check fails at once, yet an invoice is already
            // recorded: plan row 1 maps to PlanId 2.
            Assert.Equal("Payment failed", device.Toasts.Last());
            Assert.Contains(App.Server.Payments, p => p.Kind == "paypal" && p.Email == "paypal@example.com" && p.PlanId == 2);
            Assert.IsType<PlansActivity>(device.Top);

            App.Server.GrantSubscription("paypal@example.com", "Monthly", DateTime.UtcNow.AddDays(30));
            // Tapping method 7 again after the grant is treated as paid and returns to the
            // profile.
            device.TapRow("rv_plans", 7);

            ProfileShowsPackage(device);
            device.NoCrash();
        }

        [Fact]
        public void GooglePlayPurchaseFailsUnlessTheStoreHasIt()
        {
            var device = Choose("play@example.com", 1, 8);
            // Choosing the store method replaces the list with three store packages.
            Assert.Equal(3, device.FindAll("package_name").Count);
            device.TapRow("rv_plans", 0);
            Assert.Equal("Payment failed", device.Toasts.Last());
            Assert.IsType<PlansActivity>(device.Top);

            // The second tap succeeds only with both the purchase in the billing plugin's list and
            // the server grant; the first tap had neither.
            Plugin.InAppBilling.CrossInAppBilling.Current.Purchases.Add(new Plugin.InAppBilling.InAppBillingPurchase { ProductId = "monthly_subscription", PurchaseToken = "t" });
            App.Server.GrantSubscription("play@example.com", "Monthly", DateTime.UtcNow.AddDays(30));
            device.TapRow("rv_plans", 0);

            ProfileShowsPackage(device);
            device.NoCrash();
        }
    }
}
