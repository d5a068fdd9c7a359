/*
 * Hosts the app's main screen: a bottom navigation bar switches between four tagged fragments, and
 * the activity decides whether the user is authorized to use paid features. On create and on every
 * resume it asks the server about the stored token's subscription and writes the authorized flag
 * through SettingsHelper. On create it also checks Play subscriptions, shows any announcement
 * passed in the launching intent and registers the device for payments. On resume it sends pending
 * view statistics. A second billing path runs through the listener callbacks: once the billing
 * connection is set up, each subscription history record is verified with the server and can also
 * set the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Nordador.Data;
using Nordador.Fragments;
using Nordador.Models;
using Settings = Android.Provider.Settings;

namespace Nordador
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, IPurchasesUpdatedListener, IBillingClientStateListener, IPurchaseHistoryResponseListener
    {
        RecyclerView recyclerView;
        /// <summary>
        /// Built and connected at the end of OnCreate with this activity as its listener, so the
        /// billing callbacks below only run after that point.
        /// </summary>
        BillingClient billingClient;
        /// <summary>
        /// Because this is async void, everything after the first await runs after the framework's
        /// call has already returned, and the billing connection at the end starts only once the
        /// earlier server calls finish.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.activity_main);

            var bottomNavigationBar = FindViewById<Google.Android.Material.BottomNavigation.BottomNavigationView>(Resource.Id.bottom_navigation);
            // Each selection hides whatever fragment is primary, then shows the tapped one or
            // creates it under its tag. Fragments are kept alive and reused, so their state
            // survives switching tabs.
            bottomNavigationBar.NavigationItemSelected += (sender, e) =>
            {
                var fragmentTransaction = SupportFragmentManager.BeginTransaction();
                var activeFragment = SupportFragmentManager.PrimaryNavigationFragment;
                if (activeFragment != null)
                {
                    fragmentTransaction.Hide(activeFragment);
                }
                AndroidX.Fragment.App.Fragment newFragment;
                // Any id other than home, search or downloads falls through to the Settings
                // fragment.
                if (e.Item.ItemId == Resource.Id.action_home)
                {
                    newFragment = SupportFragmentManager.FindFragmentByTag("Home");
                    if (newFragment == null)
                    {
                        newFragment = new HomeFragment();
                        fragmentTransaction.Add(Resource.Id.fragmentControler, newFragment, "Home");
                    }
                    else
                    {
                        fragmentTransaction.Show(newFragment);
                    }
                }
                else if (e.Item.ItemId == Resource.Id.action_search)
                {
                    newFragment = SupportFragmentManager.FindFragmentByTag("Search");
                    if (newFragment == null)
                    {
                        newFragment = new SearchFragment();
                        fragmentTransaction.Add(Resource.Id.fragmentControler, newFragment, "Search");
                    }
                    else
                    {
                        fragmentTransaction.Show(newFragment);
                    }
                }
                else if (e.Item.ItemId == Resource.Id.action_downloads)
                {
                    newFragment = SupportFragmentManager.FindFragmentByTag("Downloads");
                    if (newFragment == null)
                    {
                        newFragment = new DownloadsFragment();
                        fragmentTransaction.Add(Resource.Id.fragmentControler, newFragment, "Downloads");
                    }
                    else
                    {
                        fragmentTransaction.Show(newFragment);
                    }
                }
                else
                {
                    newFragment = SupportFragmentManager.FindFragmentByTag("Settings");
                    if (newFragment == null)
                    {
                        newFragment = new SettingsFragment();
                        fragmentTransaction.Add(Resource.Id.fragmentControler, newFragment, "Settings");
                    }
                    else
                    {
                        fragmentTransaction.Show(newFragment);
                    }
                }
                // Marking the shown fragment as primary is what lets the next selection find it
                // and hide it.
                fragmentTransaction.SetPrimaryNavigationFragment(newFragment);
                fragmentTransaction.SetReorderingAllowed(true);
                fragmentTransaction.Commit();
            };
            // The start tab is set after the handler is attached, so the first fragment is added
            // by the same code as any later tap.
            if (Intent.GetBooleanExtra("fromSettings", false))
            {
                bottomNavigationBar.SelectedItemId = Resource.Id.action_downloads;
            }
            else
            {
                bottomNavigationBar.SelectedItemId = Resource.Id.action_home;
            }

            // May be null when no two-letter code is available. The same value is later sent with
            // the payment registration.
            string countryIso = GetUserCountry(this);
            if (countryIso == "tz")
            {
                BottomAdFragment bottomAdFragment = new BottomAdFragment();
                bottomAdFragment.Show(SupportFragmentManager, "ad");
            }

            if (Intent.GetBooleanExtra("paid", false))
            {
                // A launch with the "paid" extra sets the flag at once and skips the server and
                // Play checks below.
                SettingsHelper.SaveAuthorized(true, this);
                string title = Resources.GetString(Resource.String.payment);
                string message = Resources.GetString(Resource.String.payment_success_text);
                AlertUser(title, message);
            }
            else
            {
                var authorized = SettingsHelper.GetAuthorized(this);
                var token = SettingsHelper.GetToken(this);
                if (token != null)
                {
                    // Result handling: a name other than "Error" sets the flag to true. "Error"
                    // writes true only if the flag was already true, so a stored false stays
                    // false. A null result clears it.
                    var subscription = await ServiceHelper.CheckSubscription(token);
                    if (subscription != null)
                    {
                        if (subscription.Name != "Error")
                        {
                            SettingsHelper.SaveAuthorized(true, this);
                        }
                        else if (subscription.Name == "Error")
                        {
                            if (authorized)
                            {
                                SettingsHelper.SaveAuthorized(true, this);
                            }
                        }
                    }
                    else
                    {
                        SettingsHelper.SaveAuthorized(false, this);
                    }
                    // Both Play subscription products are checked in turn, each with its own
                    // connect and disconnect. A match in either sets the flag even if the server
                    // check above cleared it.
                    var subscribedMonth = await WasItemPurchased("tv.uscreen.nordador.offer21646");
                    var subscribedQuater = await WasItemPurchased("quarterly_subscription");
                    if (subscribedMonth || subscribedQuater)
                    {
                        SettingsHelper.SaveAuthorized(true, this);
                    }
                }
            }
            // Defaults to "en" when no locale was saved, the same key and default that
            // AttachBaseContext uses.
            string defaultLocale = PreferenceManager.GetDefaultSharedPreferences(this).GetString("locale", "en");
            string announcement = Intent.GetStringExtra("announcement");
            if (announcement != null)
            {
                // The extra holds the announcement as JSON. Only "en" and "sw" pick a text to
                // show, but the analytics event is logged for any locale.
                Announcement announcementObject = JsonConvert.DeserializeObject<Announcement>(announcement);
                if (defaultLocale == "en")
                {
                    AlertUser(announcementObject.EnglishTitle, announcementObject.EnglishMessage);
                }
                else if (defaultLocale == "sw")
                {
                    AlertUser(announcementObject.SwahiliTitle, announcementObject.SwahiliMessage);
                }
                Analytics.TrackEvent($"Opened announcement notification");
            }
            var email = SettingsHelper.GetEmail(this);
            var name = SettingsHelper.GetName(this);
            var deviceToken = SettingsHelper.GetDeviceToken(this);

            var androidId = Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);
            var deviceModel = Android.OS.Build.Model;
            var deviceName = Android.OS.Build.Product;
            var osVersion = Android.OS.Build.VERSION.Release;
            var referral = SettingsHelper.GetReferral(this);
            // Registration needs device token, email and referral. The name may be null and is
            // passed as stored.
            if (deviceToken != null && email != null && referral != null)
            {
                await ServiceHelper.RegisterPaymentAccount(email, name, deviceToken, androidId, "Android", countryIso, defaultLocale, deviceModel, deviceName, osVersion, referral);
            }

            // Pending purchases must be enabled on the builder. StartConnection reports back
            // through OnBillingSetupFinished or OnBillingServiceDisconnected.
            billingClient = BillingClient.NewBuilder(this).SetListener(this).EnablePendingPurchases().Build();
            billingClient.StartConnection(this);
        }
        /// <summary>
        /// Runs on every return to the foreground, repeating the server subscription check from
        /// OnCreate but without the Play checks. The stats upload needs the same token, so nothing
        /// happens without one.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            var authorized = SettingsHelper.GetAuthorized(this);
            var token = SettingsHelper.GetToken(this);
            if (token != null)
            {
                var subscription = await ServiceHelper.CheckSubscription(token);
                if (subscription != null)
                {
                    if (subscription.Name != "Error")
                    {
                        SettingsHelper.SaveAuthorized(true, this);
                    }
                    else if (subscription.Name == "Error")
                    {
                        if (authorized)
                        {
                            SettingsHelper.SaveAuthorized(true, this);
                        }
                    }
                }
                else
                {
                    SettingsHelper.SaveAuthorized(false, this);
                }

                var deviceModel = Android.OS.Build.Model;
                var deviceName = Android.OS.Build.Product;
                var osVersion = Android.OS.Build.VERSION.Release;
                var countryIso = GetUserCountry(this);
                var stats = await Repository.GetUnsynchronizedViewStats();
                if (stats != null && stats.Count > 0)
                {
                    foreach (var stat in stats)
                    {
                        // Only missing fields are filled from the current device, so values a
                        // record already holds are kept.
                        if (stat.Country == null)
                        {
                            stat.Country = countryIso;
                        }
                        if (stat.Model == null)
                        {
                            stat.Model = deviceModel;
                        }
                        if (stat.Product == null)
                        {
                            stat.Product = deviceName;
                        }
                        if (stat.OsVersion == null)
                        {
                            stat.OsVersion = osVersion;
                        }
                        if (stat.Platform == null)
                        {
                            stat.Platform = "Android";
                        }
                        // The flag is set in memory before sending. The local store is updated
                        // only when SendViewStats reports success, so a failed send leaves the
                        // stored records unsynchronized for the next resume.
                        stat.Synchronized = true;

                    }
                    var sendViewStats = await ServiceHelper.SendViewStats(stats, token);
                    if (sendViewStats)
                    {
                        await Repository.UpdateViewStats(stats);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when a connected billing client lists a subscription whose product id
        /// matches. A failed connection, no purchases, a null list or any exception all give false.
        /// </summary>
        public async Task<bool> WasItemPurchased(string productId)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    return false;
                }
                //check if you already purchased this product
                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                if (purchases?.Any(p => p.ProductId == productId) ?? false)
                    return true;
                return false;
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every exit path, including the early returns, so each call leaves the
                // billing client disconnected.
                await billing.DisconnectAsync();
            }
            return false;
        }
        /// <summary>
        /// Prefers the SIM country and falls back to the network country unless the phone type is
        /// CDMA. For example, a SIM code of "TZ" returns "tz". Only two-letter codes are accepted,
        /// and any exception gives null.
        /// </summary>
        public static string GetUserCountry(Context context)
        {
            try
            {
                var manager = (TelephonyManager)context.GetSystemService(Context.TelephonyService);
                var simCountry = manager.SimCountryIso;
                if (simCountry != null && simCountry.Length == 2)
                {
                    return simCountry.ToLower();
                }
                else if (manager.PhoneType != PhoneType.Cdma)
                {
                    var networkCountry = manager.NetworkCountryIso;
                    if (networkCountry != null && networkCountry.Length == 2)
                    {
                        return networkCountry.ToLower();
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Runs before OnCreate. It wraps the base context with the saved locale, default "en", so
        /// resources loaded by the activity use the chosen language.
        /// </summary>
        protected override void AttachBaseContext(Context newBase)
        {
            string sharedLocale = PreferenceManager.GetDefaultSharedPreferences(newBase).GetString("locale", "en");
            newBase = LanguageContext.NewLanguageAwareContext(sharedLocale, newBase);
            Context context = new LanguageContext(newBase);
            base.AttachBaseContext(context);
        }
        /// <summary>
        /// Shows a dialog with a single OK button. When finish is true, pressing OK also closes
        /// this activity. Otherwise it only dismisses the dialog.
        /// </summary>
        public void AlertUser(string title, string message, bool finish = false)
        {
            AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this, Resource.Style.Theme_MaterialComponents_Dialog_Alert);
            alert.SetTitle(title);
            alert.SetMessage(message);
            if (finish)
            {
                alert.SetPositiveButton("OK", (senderAlert, args) =>
                {
                    Finish();
                });
            }
            else
            {
                alert.SetPositiveButton("OK", (senderAlert, args) =>
                {
                });
            }
            Dialog dialog = alert.Create();
            dialog.Show();
        }

        public void OnBillingServiceDisconnected()
        {
        }

        /// <summary>
        /// Subscription history is queried only after a successful setup. The results arrive in
        /// OnPurchaseHistoryResponse.
        /// </summary>
        public void OnBillingSetupFinished(BillingResult result)
        {
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                billingClient.QueryPurchaseHistoryAsync(BillingClient.SkuType.Subs, this);
            }
        }

        public void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases)
        {

        }

        /// <summary>
        /// Each record's raw JSON is sent to the server with the stored token, one at a time. Any
        /// non-null verification sets the flag, and this path never clears it.
        /// </summary>
        public async void OnPurchaseHistoryResponse(BillingResult result, IList<PurchaseHistoryRecord> records)
        {
            if (records != null && records.Count > 0)
            {
                var token = SettingsHelper.GetToken(this);
                foreach (var purchase in records)
                {
                    var verify = await ServiceHelper.VerifyTransactions(purchase.OriginalJson, token);
                    if (verify != null)
                    {
                        SettingsHelper.SaveAuthorized(true, this);
                    }
                }
            }
        }
    }
}
