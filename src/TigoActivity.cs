/*
 * Runs a Tigo payment inside a WebView. The caller's product id is turned into a duration string,
 * which is sent with the saved email through ServiceHelper to get a payment URL, and that page is
 * loaded. TigoWebViewClient watches every navigation and ends the activity on success or error. On
 * success the caller receives Result.Ok.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Microsoft.AppCenter.Analytics;
using Nordador.Data;
using System;

namespace Nordador
{
    [Activity(Theme = "@style/AppTheme", Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TigoActivity : AppCompatActivity
    {
        WebView webView;
        ProgressBar progressBar;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_tigo);

            webView = FindViewById<WebView>(Resource.Id.webView);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            var backButton = FindViewById<ImageView>(Resource.Id.backImage);
            backButton.Click += delegate { OnBackPressed(); };

            // JavaScript is enabled for the payment pages, and the custom client is given this
            // activity so it can finish it.
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(new TigoWebViewClient { Activity = this });

            var productId = Intent.GetStringExtra("productId");
            // An unknown or missing product id falls back to "month"; "6_month_subscription" maps
            // to "6 months" and "1_year_subscription" maps to "year".
            var duration = "month";
            if (productId == "6_month_subscription")
                duration = "6 months";
            else if (productId == "1_year_subscription")
                duration = "year";

            var email = SettingsHelper.GetEmail(this);

            var url = await ServiceHelper.GetPaymentUrl(duration, email);
            // The spinner is hidden whether or not a URL came back; if the URL is null, the
            // WebView stays empty.
            progressBar.Visibility = Android.Views.ViewStates.Gone;

            if (url != null)
            {
                // Every double-quote character is removed before the URL is loaded.
                url = url.Replace("\"", string.Empty);
                webView.LoadUrl(url);

                Analytics.TrackEvent("Launched Tigo Secure");
            }
        }

        class TigoWebViewClient : WebViewClient
        {
            const string baseUrl = "https://Nordador.example";

            public Activity Activity { get; set; }

            /// <summary>
            /// "tigosuccess" is matched regardless of case, but "error=true" only in that exact
            /// case. Success shows a toast, sets Result.Ok with the launching intent and finishes.
            /// Error shows a toast and finishes without setting a result, so the caller gets the
            /// default canceled result. The base return value still lets the WebView load the URL.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                Android.Util.Log.Info("Nordador", url);

                if (url.ToLower().Contains("tigosuccess"))
                {
                    Analytics.TrackEvent("Purchased by Tigo Secure");

                    Toast.MakeText(Activity, Resource.String.payment_success, ToastLength.Short).Show();

                    Activity.SetResult(Result.Ok, Activity.Intent);
                    Activity.Finish();
                }
                else if (url.Contains("error=true"))
                {
                    Toast.MakeText(Activity, Resource.String.payment_error, ToastLength.Short).Show();

                    Activity.Finish();
                }

                return base.ShouldOverrideUrlLoading(view, url);
            }

            private string GetQueryParameter(string url, string parameterName)
            {
                try
                {
                    var parameter = url.Substring(url.IndexOf(parameterName + "="));
                    var index = parameter.IndexOf("&");

                    return parameter.Substring(0, index);
                }
                catch
                {
                }

                return null;
            }
        }
    }
}
