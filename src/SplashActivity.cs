/*
 * Launch screen that prepares the app and sends the user to the first real screen. It logs the
 * signing key hashes, initializes the local database, then reads the saved "locale" preference.
 * With nothing saved it opens LanguageActivity; otherwise it applies the saved language when it
 * differs from the system one and opens MainActivity. NoHistory keeps this screen out of the back
 * stack.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Java.Util;
using Microsoft.AppCenter.Analytics;
using AndroidX.AppCompat.App;

namespace Nordador
{
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, Icon = "@mipmap/ic_launcher")]
    public class SplashActivity : AppCompatActivity
    {
        /// <summary>
        /// Holds the locale applied from preferences, and is set only when that locale differs from
        /// the system language.
        /// </summary>
        Locale locale;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // On Lollipop and later, the window may draw outside the screen decorations, so the
            // splash fills the whole screen.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.AddFlags(WindowManagerFlags.LayoutNoLimits);
            }

            PrintKeyHash();

            // This is awaited before any navigation, so the next activity finds the database
            // ready.
            await Nordador.Data.Repository.InitializeDatabase();

            try
            {
                var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                var config = this.BaseContext.Resources.Configuration;

                // A null value means no language was ever chosen, which leads to LanguageActivity.
                var language = prefs.GetString("locale", null);
                if (language != null)
                {
                    var systemLanguage = GetSystemLocale(config).Language;

                    // For example, a saved "sw" with a system language of "en" switches the
                    // default locale and the resources to Swahili. An empty value, or one equal to
                    // the system language, changes nothing.
                    if (!"".Equals(language) && !systemLanguage.Equals(language))
                    {
                        locale = new Locale(language);
                        Locale.Default = locale;
                        SetSystemLocale(config, locale);
                        UpdateConfiguration(config);
                    }

                    StartActivity(typeof(MainActivity));
                }
                else
                {
                    StartActivity(typeof(LanguageActivity));
                }
            }
            catch { }
        }

        /// <summary>
        /// Android 7 and later keep a list of locales, so the first entry is taken; older versions
        /// expose a single Locale.
        /// </summary>
        private static Locale GetSystemLocale(Configuration config)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                return config.Locales.Get(0);
            }
            else
            {
                return config.Locale;
            }
        }

        private static void SetSystemLocale(Configuration config, Locale locale)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                config.SetLocale(locale);
            }
            else
            {
                config.Locale = locale;
            }
        }

        /// <summary>
        /// Pushes the changed configuration into the base context's resources, so later string
        /// lookups use the new language.
        /// </summary>
        private void UpdateConfiguration(Configuration config)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
            {
                BaseContext.Resources.UpdateConfiguration(config, BaseContext.Resources.DisplayMetrics);
            }
            else
            {
                BaseContext.Resources.UpdateConfiguration(config, BaseContext.Resources.DisplayMetrics);
            }
        }

        /// <summary>
        /// Logs a Base64 SHA digest of each signing certificate under the "GP KeyHash:" tag. Every
        /// failure is logged and swallowed, so startup continues.
        /// </summary>
        void PrintKeyHash()
        {
            try
            {
                foreach (var signature in PackageManager.GetPackageInfo(PackageName, PackageInfoFlags.Signatures).Signatures)
                {
                    var md = Java.Security.MessageDigest.GetInstance("SHA");
                    md.Update(signature.ToByteArray());
                    Android.Util.Log.Info("GP KeyHash:", Android.Util.Base64.EncodeToString(md.Digest(), Android.Util.Base64Flags.Default));
                }
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException e)
            {
                Android.Util.Log.Error("GP Keyhash", "Exception(NameNotFoundException) : " + e);
            }
            catch (Java.Security.NoSuchAlgorithmException e)
            {
                Android.Util.Log.Error("GP Keyhash", "Exception(NoSuchAlgorithmException) : " + e);
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("GP Keyhash", "Exception : " + e);
            }
        }
    }
}
