/*
 * Signs the user in with Google, then passes the account to ServiceHelper.Authenticate and, when
 * that yields a token, to ServiceHelper.RegisterPaymentAccount with device details before
 * returning Result.Ok to the caller. Creation builds a GoogleApiClient and at once launches the
 * interactive sign-in intent, while OnStart also tries a silent sign-in. A cached silent result
 * goes straight to HandleSignInResult, an interactive one arrives through OnActivityResult with
 * RC_SIGN_IN, and a pending silent result is handed to a SignInResultCallback. The progress views
 * and the form container swap visibility while this work runs.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Android.Gms.Auth.Api.SignIn;
using Android.Content;
using Android.Util;
using System;
using Android.Provider;
using Android.Gms.Common.Apis;
using Android.Gms.Auth.Api;
using Android.Gms.Common;

using Firebase;
using Firebase.Auth;
using static Android.Gms.Common.Apis.GoogleApiClient;
using Nordador.Data;
using Nordador.Helpers;
using Android.Telephony;
using Android.Preferences;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Nordador
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : AppCompatActivity,
        IOnConnectionFailedListener
    {
        private const string TAG = "Nordador";
        /// <summary>
        /// Request code for the sign-in intent, so OnActivityResult can tell its result from
        /// others.
        /// </summary>
        private const int RC_SIGN_IN = 9001;
        /// <summary>
        /// Static, so the FirebaseApp is initialized once per process and reused by later instances
        /// of this activity.
        /// </summary>
        public static Firebase.FirebaseApp app;
        private FirebaseAuth auth;

        GoogleApiClient mGoogleApiClient;

        LinearLayout viewsContainer;

        TextView tvProgress;
        ProgressBar progressBar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.login);

            FindViewById<ImageView>(Resource.Id.btn_back).Click += delegate { OnBackPressed(); };

            tvProgress = FindViewById<TextView>(Resource.Id.tv_progress);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            viewsContainer = FindViewById<LinearLayout>(Resource.Id.container);

            // Progress views start hidden; ShowProgressDialog and HideProgressDialog swap them
            // with the container.
            tvProgress.Visibility = ViewStates.Gone;
            progressBar.Visibility = ViewStates.Gone;

            FindViewById<Button>(Resource.Id.btn_google).Click += BtnGoogle_Click;

            // Configure sign-in to request the user's ID, email address, and basic
            // profile. ID and basic profile are included in DEFAULT_SIGN_IN.
            GoogleSignInOptions gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestEmail()
                .Build();

            // Build a GoogleApiClient with access to the Google Sign-In API and the
            // options specified by gso.
            mGoogleApiClient = new GoogleApiClient.Builder(this)
                    .EnableAutoManage(this, this)
                    .AddApi(Auth.GOOGLE_SIGN_IN_API, gso)
                    .Build();

            // Runs on every creation, so the account chooser opens even when OnStart's silent
            // sign-in can succeed from cached credentials.
            SignInGoogle();
        }

        private void InitFirebaseAuth()
        {

            FirebaseOptions options = new FirebaseOptions.Builder()
                .SetApplicationId("YOUR_FIREBASE_APP_ID")
                .SetApiKey("YOUR_FIREBASE_API_KEY")
                .Build();

            // Only the first call in the process initializes the app; every call fetches the
            // FirebaseAuth bound to it.
            if (app == null)
            {
                app = Firebase.FirebaseApp.InitializeApp(this, options);
            }
            auth = Firebase.Auth.FirebaseAuth.GetInstance(app);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Silent Sign in

            OptionalPendingResult opr = Auth.GoogleSignInApi.SilentSignIn(mGoogleApiClient);
            if (opr.IsDone)
            {
                // If the user's cached credentials are valid, the OptionalPendingResult will be "done"
                // and the GoogleSignInResult will be available instantly.
                Log.Debug(TAG, "Got cached sign-in");
                GoogleSignInResult result = opr.Get() as GoogleSignInResult;
                HandleSignInResult(result);
            }
            else
            {
                // If the user has not previously signed in on this device or the sign-in has expired,
                // this asynchronous branch will attempt to sign in the user silently.  Cross-device
                // single sign-on will occur in this branch.
                ShowProgressDialog();

                // The callback object is given this activity; the progress views stay visible
                // until something hides them.
                opr.SetResultCallback(new SignInResultCallback { Activity = this });
            }
        }

        private void BtnGoogle_Click(object sender, EventArgs e)
        {
            SignInGoogle();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // requestCode is checked because this override receives the results of every activity
            // this one starts for a result.
            Log.Debug(TAG, "onActivityResult:" + requestCode + ":" + resultCode + ":" + data);

            if (requestCode == RC_SIGN_IN)
            {
                GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                HandleSignInResult(result);
            }
        }

        private void SignInGoogle()
        {
            Log.Info(TAG, "Launching Google Login intent");
            Intent signInIntent = Auth.GoogleSignInApi.GetSignInIntent(mGoogleApiClient);
            StartActivityForResult(signInIntent, RC_SIGN_IN);
        }

        /// <summary>
        /// async void: callers cannot await it, and the code after each await runs after control
        /// has gone back to them. A result that is not a success is ignored, and the screen stays
        /// as it is.
        /// </summary>
        public async void HandleSignInResult(GoogleSignInResult result)
        {
            Log.Info(TAG, "handleSignInResult:" + result.IsSuccess);
            if (result.IsSuccess)
            {
                GoogleSignInAccount acct = result.SignInAccount;
                var email = acct.Email;
                var name = acct.DisplayName;
                var deviceToken = SettingsHelper.GetDeviceToken(this);
                var deviceId = Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);
                Log.Info(TAG, "email: " + email);
                Log.Info(TAG, "name: " + name);
                Log.Info(TAG, "deviceId: " + deviceId);

                // RunOnUiThread keeps the view changes on the UI thread, whichever thread is
                // running this method.
                RunOnUiThread(() =>
                {
                    ShowProgressDialog();
                });

                // Without a display name, the text before the first '@' of the email stands in.
                if (string.IsNullOrEmpty(name))
                    name = email.Split('@')[0];

                Log.Info(TAG, "Starting registration");
                // A null token from Authenticate skips registration and saving and shows an alert
                // instead.
                var newToken = await ServiceHelper.Authenticate(email, name);

                if (newToken != null)
                {
                    var deviceModel = Build.Model;
                    var deviceName = Build.Product;
                    var osVersion = Build.VERSION.Release;
                    var countryCode = GetUserCountry(this);

                    var referrer = SettingsHelper.GetReferral(this);

                    var preferences = PreferenceManager.GetDefaultSharedPreferences(this);
                    string langCode = preferences.GetString("locale", "en");

                    await ServiceHelper.RegisterPaymentAccount(email, name, deviceToken, deviceId, "Android", countryCode,
                        langCode, deviceModel, deviceName, osVersion, referrer);

                    Log.Info(TAG, "Registration successful");

                    // Settings are saved only after RegisterPaymentAccount has completed, so a
                    // stored token comes with a finished registration.
                    SettingsHelper.SaveToken(newToken, this);
                    SettingsHelper.SaveGoogleToken(acct.IdToken, this);
                    SettingsHelper.SaveName(name, this);
                    SettingsHelper.SaveEmail(email, this);

                    // Result.Ok tells the starting activity that sign-in succeeded before this one
                    // closes.
                    this.SetResult(Android.App.Result.Ok);
                    Finish();
                }
                else
                {
                    Log.Info(TAG, "Registration failed");
                    // The alert text is fixed in Swahili, whatever the locale preference holds.
                    AlertUser("Usajili haujafanikiwa", "Usajili haujafanikiwa kwa sababu ya kimtandao. Tafadhali jaribu tena baadae");

                    RunOnUiThread(() =>
                    {
                        HideProgressDialog();
                    });
                }
            }
        }

        /// <summary>
        /// Returns a lowercase two-letter ISO country code, preferring the SIM's over the
        /// network's; a SIM reporting "TZ" gives "tz". Null comes back when neither gives exactly
        /// two characters, when the phone is CDMA and the SIM gives nothing usable, or when any
        /// exception is thrown.
        /// </summary>
        public static string GetUserCountry(Context context)
        {
            try
            {
                TelephonyManager tm = (TelephonyManager)context.GetSystemService(Context.TelephonyService);
                string simCountry = tm.SimCountryIso;
                if (simCountry != null && simCountry.Length == 2)
                { // SIM country code is available
                    return simCountry.ToLower();
                }

                else if (tm.PhoneType != PhoneType.Cdma)
                { // device is not 3G (would be unreliable)
                    string networkCountry = tm.NetworkCountryIso;
                    if (networkCountry != null && networkCountry.Length == 2)
                    { // network country code is available
                        return networkCountry.ToLower();
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Only logs; no retry or user message follows.
        /// </summary>
        public void OnConnectionFailed(ConnectionResult result)
        {
            // An unresolvable error has occurred and Google APIs (including Sign-In) will not
            // be available.
            Log.Debug(TAG, "onConnectionFailed:" + result);
        }

        /// <summary>
        /// Hides the button container and shows the progress text and bar; because it touches
        /// views, it must run on the UI thread.
        /// </summary>
        public void ShowProgressDialog()
        {
            viewsContainer.Visibility = ViewStates.Gone;
            tvProgress.Visibility = ViewStates.Visible;
            progressBar.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Reverses ShowProgressDialog so the user can try again with the Google button.
        /// </summary>
        public void HideProgressDialog()
        {
            tvProgress.Visibility = ViewStates.Gone;
            progressBar.Visibility = ViewStates.Gone;
            viewsContainer.Visibility = ViewStates.Visible;
        }

        public void AlertUser(string title, string message)
        {
            var builder = new AlertDialog.Builder(this, Resource.Style.AlertDialogStyle);
            builder.SetTitle(title);
            builder.SetMessage(message);
            // The empty handler leaves the positive button only to dismiss the dialog.
            builder.SetPositiveButton("OK", (sender, e) =>
            {

            });
            var dialog = builder.Create();
            dialog.Show();
        }
    }
}
