/*
 * Shows the app's settings screen from a preferences XML and logs an analytics event when it is
 * created. It wires the profile entry to open ProfileActivity, the contact entry to a choice
 * dialog, and sets the installed version name as the about entry's summary. While the fragment is
 * resumed it listens for default shared preference changes. A change to the "locale" key removes
 * the fragments tagged Home, Search, Downloads and Settings, flags the host intent, and recreates
 * the host activity.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Microsoft.AppCenter.Analytics;
using System;

namespace Nordador.Fragments
{
    public class SettingsFragment : PreferenceFragmentCompat,
        ISharedPreferencesOnSharedPreferenceChangeListener
    {

        #region Override Functions

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Analytics.TrackEvent("Navigated to Settings");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // The preference keys looked up below must exist in this XML, because FindPreference
            // returns null otherwise and attaching a handler or setting Summary would then throw.
            AddPreferencesFromResource(Resource.Xml.preferences);

            Preference profilePreference = FindPreference("keyProfile");
            profilePreference.PreferenceClick += delegate
            {
                Intent intent = new Intent(Activity, typeof(ProfileActivity));
                StartActivity(intent);
            };

            Preference contactPreference = FindPreference("keyContact");
            contactPreference.PreferenceClick += delegate
            {
                DisplayContactOptions();
            };

            // Flags of 0 request only basic package info, and its VersionName becomes the summary
            // text of the about entry.
            var versionName = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0).VersionName;
            FindPreference("keyAbout").Summary = versionName;

            PreferenceManager.GetDefaultSharedPreferences(Activity)
                .RegisterOnSharedPreferenceChangeListener(this);
        }

        /// <summary>
        /// Registering on resume and unregistering on pause means preference changes are handled
        /// only while the fragment is in the foreground.
        /// </summary>
        public override void OnResume()
        {
            PreferenceManager.GetDefaultSharedPreferences(Activity)
                .RegisterOnSharedPreferenceChangeListener(this);
            base.OnResume();
        }

        public override void OnPause()
        {
            PreferenceManager.GetDefaultSharedPreferences(Activity)
                .UnregisterOnSharedPreferenceChangeListener(this);
            base.OnPause();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            if (key == "locale")
            {
                try
                {
                    // A fragment that is no longer added may have no Activity, so the handler
                    // returns before touching Activity.
                    if (!IsAdded)
                        return;

                    // The listener is removed first, so the teardown and recreation below trigger
                    // no further change callbacks in this fragment.
                    PreferenceManager.GetDefaultSharedPreferences(Activity)
                        .UnregisterOnSharedPreferenceChangeListener(this);

                    // The host is cast to AppCompatActivity to reach its support fragment manager;
                    // a different host gives null, and the resulting exception ends in the empty
                    // catch.
                    var fragmentManager = (Activity as AppCompatActivity).SupportFragmentManager;
                    var fragTransaction = fragmentManager.BeginTransaction();
                    // Each tagged fragment is removed only if it is found, and all removals go
                    // into one transaction that is committed together.
                    var home = fragmentManager.FindFragmentByTag("Home");
                    if (home != null)
                        fragTransaction.Remove(home);
                    var search = fragmentManager.FindFragmentByTag("Search");
                    if (search != null)
                        fragTransaction.Remove(search);
                    var downloads = fragmentManager.FindFragmentByTag("Downloads");
                    if (downloads != null)
                        fragTransaction.Remove(downloads);
                    var settings = fragmentManager.FindFragmentByTag("Settings");
                    if (settings != null)
                        fragTransaction.Remove(settings);
                    fragTransaction.Commit();

                    // The host intent is marked with fromSettings = true, and then Recreate
                    // rebuilds the activity.
                    Activity.Intent.PutExtra("fromSettings", true);
                    Activity.Recreate();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Builds a dialog that lists two messaging options, and choosing one opens that service's
        /// web link through a view intent. The cancel button only closes the dialog.
        /// </summary>
        private void DisplayContactOptions()
        {
            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            dialog.SetTitle(Resource.String.labelChooseOption);

            dialog.SetNegativeButton(Resource.String.labelCancel, (sender, e) =>
            {

            });

            var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleListItem1);
            adapter.Add("Whatsapp");
            adapter.Add("Telegram");

            dialog.SetAdapter(adapter, (sender, e) =>
            {
                // e.Which is the index of the tapped row, so the row's text decides the branch;
                // text that matches neither branch starts nothing.
                var option = adapter.GetItem(e.Which);
                var phoneNumber = "255700000000";

                if (option == "Whatsapp")
                {
                    var intent = new Intent(Intent.ActionView);
                    intent.SetData(Android.Net.Uri.Parse("https://api.whatsapp.com/send?phone=" + phoneNumber));
                    StartActivity(intent);
                }
                else if (option == "Telegram")
                {
                    var intent = new Intent(Intent.ActionView);
                    intent.SetData(Android.Net.Uri.Parse("http://telegram.me/nordador"));
                    StartActivity(intent);
                }

            });

            dialog.Show();
        }

        #endregion
    }
}
