/*
 * Lists subscription plans and then carries the chosen plan through one payment path, all in a
 * single RecyclerView whose adapter is swapped at each step. OnCreate fetches the plans, filtered
 * by country when the viewer's code is known. A plan tap stores it in plan and shows the payment
 * methods. A method tap stores it in method and routes to TigoActivity, a PayPal invoice, the
 * in-app billing products, a payment link, or the phone field. StartPayment and the store purchase
 * read plan and method, so they depend on those earlier taps. Every success path ends in Paid;
 * failures show a toast or payment_error text and keep the screen open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Plugin.InAppBilling;
using Nordador.Adapters;
using Nordador.Data;
using Nordador.Models;
using Xamarin.Essentials;

namespace Nordador
{
    /// <summary>
    /// Plans for the viewer's country, then the payment methods for the chosen plan. The screen
    /// ends with Result.Ok once the server confirms the payment, by the payment-success broadcast or
    /// a successful subscribe call; the caller then checks the subscription again.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PlansActivity : AppCompatActivity
    {
        /// <summary>
        /// Ties TigoActivity's result back to OnActivityResult; results with any other request code
        /// are not acted on here.
        /// </summary>
        const int TIGO_REQUEST_CODE = 400;

        /// <summary>
        /// Maps a country code to the name GetPlans is given; a null code or one outside these four
        /// fetches the unfiltered list instead.
        /// </summary>
        static readonly Dictionary<string, string> countries = new Dictionary<string, string>
        {
            ["tz"] = "Tanzania", ["ke"] = "Kenya", ["ug"] = "Uganda", ["rw"] = "Rwanda"
        };

        // Mobile money is offered by the plan's currency; cards, PayPal and Google Play everywhere.
        static readonly Dictionary<string, string[]> mobileMoney = new Dictionary<string, string[]>
        {
            ["TZS"] = new[] { "vodacom-tanzania", "tigo-tanzania", "halotel-tanzania", "airtel-tanzania" },
            ["KES"] = new[] { "safaricom-kenya", "airtel-kenya" },
            ["UGX"] = new[] { "mtn-uganda", "airtel-uganda" },
            ["RWF"] = new[] { "mtn-rwanda", "airtel-rwanda" }
        };
        /// <summary>
        /// Appended after any mobile money entries in ShowPaymentMethods, so these always come
        /// last, in this order.
        /// </summary>
        static readonly string[] otherMethods = { "visa", "mastercard", "amex", "paypal", "googleplay" };
        /// <summary>
        /// Only these keys take the GetSelcomInstructions path; other mobile money, such as
        /// safaricom-kenya, goes to GetDpoInstructions with the typed phone, and tigo-tanzania has
        /// its own activity.
        /// </summary>
        static readonly string[] selcomMethods = { "vodacom-tanzania", "halotel-tanzania", "airtel-tanzania" };
        /// <summary>
        /// Card keys go straight to StartPayment with a null phone, since no phone field is shown
        /// for them.
        /// </summary>
        static readonly string[] cardMethods = { "visa", "mastercard", "amex" };

        RecyclerView recyclerView;
        TextView tvTitle;
        TextView tvInstructions;
        View phoneContainer;
        EditText etPhone;
        ProgressBar progressBar;
        /// <summary>
        /// Registered in OnCreate and unregistered in OnDestroy; it calls back into this activity
        /// through its Activity property.
        /// </summary>
        PaymentReceiver receiver;

        /// <summary>
        /// Set by ShowPaymentMethods; read by every later payment step.
        /// </summary>
        SubscriptionPlan plan;
        /// <summary>
        /// Set by ChooseMethod; StartPayment uses it to choose the backend call.
        /// </summary>
        string method;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_plans);

            FindViewById<ImageView>(Resource.Id.btn_back).Click += (sender, e) => OnBackPressed();
            recyclerView = FindViewById<RecyclerView>(Resource.Id.rv_plans);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            tvTitle = FindViewById<TextView>(Resource.Id.tv_title);
            tvInstructions = FindViewById<TextView>(Resource.Id.tv_instructions);
            phoneContainer = FindViewById(Resource.Id.phone_container);
            etPhone = FindViewById<EditText>(Resource.Id.et_phone);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            FindViewById<Button>(Resource.Id.btn_pay).Click += async (sender, e) =>
            {
                // Blank or whitespace-only text is refused; any other text is passed on unchanged.
                if (string.IsNullOrWhiteSpace(etPhone.Text))
                {
                    Toast.MakeText(this, Resource.String.phone_required, ToastLength.Short).Show();
                    return;
                }

                await StartPayment(etPhone.Text);
            };

            // Registered before the plans load, so a success broadcast that arrives during the
            // fetch still ends the screen.
            receiver = new PaymentReceiver { Activity = this };
            RegisterReceiver(receiver, new IntentFilter("tv.aldarix.nordador.PAYMENTSUCCESS"));

            progressBar.Visibility = ViewStates.Visible;
            // For example, "ke" calls GetPlans("Kenya"), while "us" or null calls GetPlans().
            var countryIso = MainActivity.GetUserCountry(this);
            var plans = countryIso != null && countries.ContainsKey(countryIso)
                ? await ServiceHelper.GetPlans(countries[countryIso])
                : await ServiceHelper.GetPlans();
            progressBar.Visibility = ViewStates.Gone;

            // A null result is treated as a failed fetch; the spinner is already hidden and the
            // list stays empty.
            if (plans == null)
            {
                Toast.MakeText(this, Resource.String.payment_error, ToastLength.Short).Show();
                return;
            }

            var adapter = new PlansAdapter(plans);
            recyclerView.SetAdapter(adapter);
            // e.Position indexes the same plans list that was given to the adapter, so that list
            // must stay in step with the adapter's rows.
            adapter.ItemClick += (sender, e) => ShowPaymentMethods(plans[e.Position]);
        }

        void ShowPaymentMethods(SubscriptionPlan selected)
        {
            plan = selected;
            tvTitle.SetText(Resource.String.choose_payment_method);

            // For example, a KES plan lists safaricom-kenya, airtel-kenya, visa, mastercard, amex,
            // paypal, googleplay; an unmapped currency lists only the five other methods.
            var methods = (mobileMoney.TryGetValue(plan.Currency, out var local) ? local : new string[0]).Concat(otherMethods).ToArray();
            var adapter = new PaymentOptionsAdapter(this, methods);
            recyclerView.SetAdapter(adapter);
            adapter.ItemClick += async (sender, e) => await ChooseMethod(methods[e.Position]);
        }

        async Task ChooseMethod(string key)
        {
            method = key;
            // Hidden on every choice, so a field left from an earlier mobile money pick does not
            // stay visible for a card or PayPal.
            phoneContainer.Visibility = ViewStates.Gone;

            if (key == "tigo-tanzania")
            {
                var intent = new Intent(this, typeof(TigoActivity));
                intent.PutExtra("productId", ProductId(plan.Duration));
                StartActivityForResult(intent, TIGO_REQUEST_CODE);
            }
            else if (key == "paypal")
            {
                var token = SettingsHelper.GetToken(this);
                var invoiceId = await ServiceHelper.CreatePaypalInvoice(token, plan.Id);
                // An invoice id of 0 is the failure signal, and Subscribe is then not called.
                if (invoiceId == 0)
                {
                    Toast.MakeText(this, Resource.String.payment_error, ToastLength.Short).Show();
                    return;
                }

                await Subscribe(new SubscribeModel { InvoiceId = invoiceId, Duration = plan.Duration.ToString(), PaymentMethod = key });
            }
            else if (key == "googleplay")
            {
                await ShowProducts();
            }
            else if (cardMethods.Contains(key))
            {
                await StartPayment(null);
            }
            else
            {
                // Mobile money is charged to a phone number, asked for here.
                phoneContainer.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Selcom pushes the charge to Tanzanian handsets; every other method gets a DPO link that
        /// opens in the browser. The instructions are shown, or payment_error when there are none.
        /// </summary>
        async Task StartPayment(string phone)
        {
            var token = SettingsHelper.GetToken(this);
            var email = SettingsHelper.GetEmail(this);
            // Falls back to "en" when unset; only the GetSelcomInstructions call takes the locale.
            var locale = PreferenceManager.GetDefaultSharedPreferences(this).GetString("locale", "en");

            string instructions;
            if (selcomMethods.Contains(method))
            {
                // No browser is opened on this path; the returned text itself is shown as the
                // instructions.
                instructions = await ServiceHelper.GetSelcomInstructions(token, plan.Currency, plan.Duration.ToString(), email, method, phone, locale);
            }
            else
            {
                instructions = await ServiceHelper.GetDpoInstructions(token, plan.Currency, plan.Duration.ToString(), email, method, phone);
                // The result is opened as a URL and is also shown below as the instruction text.
                if (instructions != null)
                    await Browser.OpenAsync(instructions, BrowserLaunchMode.SystemPreferred);
            }

            // A null result from either call shows payment_error; plan and method stay set, so
            // another method can be chosen.
            tvInstructions.Text = instructions ?? Resources.GetString(Resource.String.payment_error);
            tvInstructions.Visibility = ViewStates.Visible;
        }

        async Task ShowProducts()
        {
            var billing = CrossInAppBilling.Current;
            // If billing cannot connect, the method list stays on screen and nothing further
            // happens.
            if (!await billing.ConnectAsync(true))
                return;

            // These three ids are the same ones ProductId can return.
            var products = (await billing.GetProductInfoAsync(ItemType.Subscription, "monthly_subscription", "6_month_subscription", "1_year_subscription")).ToList();
            var adapter = new ProductsAdapter(products);
            recyclerView.SetAdapter(adapter);
            adapter.ItemClick += async (sender, e) =>
            {
                try
                {
                    // Only InAppBillingPurchaseException is turned into the payment_error toast.
                    var purchase = await billing.PurchaseAsync(products[e.Position].ProductId, ItemType.Subscription);
                    await Subscribe(new SubscribeModel { Duration = plan.Duration.ToString(), PaymentMethod = method, GoogleProductId = purchase.ProductId, GooglePurchaseToken = purchase.PurchaseToken });
                }
                catch (InAppBillingPurchaseException)
                {
                    Toast.MakeText(this, Resource.String.payment_error, ToastLength.Short).Show();
                }
            };
        }

        async Task Subscribe(SubscribeModel model)
        {
            // The token is read at call time; a false result leaves the screen open on the current
            // list.
            if (await ServiceHelper.Subscribe(model, SettingsHelper.GetToken(this)))
                Paid();
            else
                Toast.MakeText(this, Resource.String.payment_error, ToastLength.Short).Show();
        }

        /// <summary>The product ids that TigoActivity and the store use for a plan's duration.</summary>
        static string ProductId(SubscriptionDuration duration)
        {
            // For example, Annual gives "1_year_subscription"; any value other than SemiAnnual and
            // Annual falls through to "monthly_subscription".
            if (duration == SubscriptionDuration.SemiAnnual)
                return "6_month_subscription";
            if (duration == SubscriptionDuration.Annual)
                return "1_year_subscription";
            return "monthly_subscription";
        }

        void Paid()
        {
            // Reached from TigoActivity's result, a successful Subscribe, or the broadcast; the
            // caller sees only Result.Ok.
            SetResult(Result.Ok);
            Finish();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // A cancelled or other result from TigoActivity leaves the method list showing.
            if (requestCode == TIGO_REQUEST_CODE && resultCode == Result.Ok)
                Paid();

            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            // Pairs with the RegisterReceiver call in OnCreate, so the receiver stops calling back
            // into a destroyed activity.
            UnregisterReceiver(receiver);

            base.OnDestroy();
        }

        /// <summary>Receives the payment success that NotificationsService broadcasts.</summary>
        class PaymentReceiver : BroadcastReceiver
        {
            public PlansActivity Activity { get; set; }

            public override void OnReceive(Context context, Intent intent)
            {
                // A broadcast without the "paid" extra counts as false and is ignored.
                if (intent.GetBooleanExtra("paid", false))
                    Activity.Paid();
            }
        }
    }
}
