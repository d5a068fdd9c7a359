/*
 * Persists the app's session and preference values as Android SharedPreferences entries, with one
 * key constant per value and a matching save and get method. Every pair except the
 * download-network one opens the private file named by prefsFile. That pair uses the default
 * shared preferences, a separate store, so neither side sees the other's keys. Saves call Commit,
 * which writes synchronously on the calling thread, and reads return a fixed default when the key
 * was never saved.
 */
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Newtonsoft.Json;
using Nordador.Models;
using Xamarin.Essentials;

namespace Nordador.Data
{
    public static class SettingsHelper
    {
        /// <summary>
        /// All methods except the download-network pair open this file name; changing it leaves
        /// previously saved values unreadable rather than moving them.
        /// </summary>
        private static string prefsFile = "Preferences";
        /// <summary>
        /// These strings are the stored keys themselves, so changing a constant's value orphans
        /// data already saved under the old key on installed devices.
        /// </summary>
        private const string KEY_TOKEN = "KEY_TOKEN";
        private const string KEY_GOOGLE_TOKEN = "KEY_GOOGLE_TOKEN";
        private const string KEY_FACEBOOK_TOKEN = "KEY_FACEBOOK_TOKEN";
        private const string KEY_DEVICE_TOKEN = "KEY_DEVICE_TOKEN";
        private const string KEY_NAME = "KEY_NAME";
        private const string KEY_EMAIL = "KEY_EMAIL";
        private const string KEY_ACCOUNT = "KEY_ACCOUNT";
        private const string KEY_AUTHORIZED = "KEY_AUTHORIZED";
        private const string KEY_DATA = "KEY_DATA";
        private const string KEY_LEARNING_DATA = "KEY_LEARNING_DATA";
        private const string KEY_REFERRAL = "KEY_REFERRAL";
        private const string KEY_VIDEO_STRETCHED = "KEY_VIDEO_STRETCHED";
        private const string KEY_DOWNLOAD_NETWORK = "KEY_DOWNLOAD_NETWORK";
        /// <summary>
        /// Read by GetDarkMode, which returns false until a value exists under this key.
        /// </summary>
        private const string KEY_DARK_MODE = "KEY_DARK_MODE";

        public static void SaveName(string name, Context context)
        {
            // Every save opens the file, edits one key and commits, so each call is an independent
            // write, and several saves in a row mean several disk writes.
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutString(KEY_NAME, name);

            // Commit blocks until the value is written, so calling a save on the UI thread holds
            // that thread for the duration of the write.
            editor.Commit();
        }

        public static string GetName(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            // Returns null when no name was saved; every string getter in this class except
            // GetDownloadNetwork defaults to null the same way.
            return prefs.GetString(KEY_NAME, null);
        }

        public static void SaveEmail(string email, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutString(KEY_EMAIL, email);

            editor.Commit();
        }

        public static string GetEmail(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            return prefs.GetString(KEY_EMAIL, null);
        }

        public static void SaveAccountId(long accountId, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutLong(KEY_ACCOUNT, accountId);

            editor.Commit();
        }

        public static long GetAccountId(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            // Returns 0 when nothing was saved, so a stored id of 0 cannot be told apart from no
            // account.
            return prefs.GetLong(KEY_ACCOUNT, 0);
        }

        public static void SaveToken(string token, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            // Android's editor treats a null value as removing the key, so saving null makes
            // GetToken return its null default.
            editor.PutString(KEY_TOKEN, token);

            editor.Commit();
        }

        public static string GetToken(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            return prefs.GetString(KEY_TOKEN, null);
        }

        public static void SaveGoogleToken(string token, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutString(KEY_GOOGLE_TOKEN, token);

            editor.Commit();
        }

        public static string GetGoogleToken(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            return prefs.GetString(KEY_GOOGLE_TOKEN, null);
        }

        public static void SaveFacebookToken(string token, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutString(KEY_FACEBOOK_TOKEN, token);

            editor.Commit();
        }

        public static string GetFacebookToken(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            return prefs.GetString(KEY_FACEBOOK_TOKEN, null);
        }

        public static void SaveDeviceToken(string token, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutString(KEY_DEVICE_TOKEN, token);

            editor.Commit();
        }

        public static string GetDeviceToken(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            return prefs.GetString(KEY_DEVICE_TOKEN, null);
        }

        public static bool GetAuthorized(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            // Defaults to false, so a fresh install reads as not authorized until
            // SaveAuthorized(true) is called.
            return prefs.GetBoolean(KEY_AUTHORIZED, false);
        }

        public static void SaveAuthorized(bool authorized, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutBoolean(KEY_AUTHORIZED, authorized);

            editor.Commit();
        }

        public static void SaveReferral(string referral, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutString(KEY_REFERRAL, referral);

            editor.Commit();
        }

        public static string GetReferral(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            return prefs.GetString(KEY_REFERRAL, null);
        }

        public static bool GetVideoStretched(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            // Like every boolean getter here, defaults to false when the key is absent.
            return prefs.GetBoolean(KEY_VIDEO_STRETCHED, false);
        }

        public static bool GetDarkMode(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            return prefs.GetBoolean(KEY_DARK_MODE, false);
        }

        public static void SaveVideoStretched(bool videoStretched, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutBoolean(KEY_VIDEO_STRETCHED, videoStretched);

            editor.Commit();
        }

        /// <summary>
        /// Stores the given text as one string under KEY_DATA; GetData returns it unchanged, or
        /// null if nothing was saved, so callers do any parsing themselves.
        /// </summary>
        public static void SaveData(string data, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutString(KEY_DATA, data);

            editor.Commit();
        }

        public static string GetData(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            return prefs.GetString(KEY_DATA, null);
        }

        /// <summary>
        /// Kept under its own key, so saving learning data never overwrites the value written by
        /// SaveData.
        /// </summary>
        public static void SaveLearningData(string data, Context context)
        {
            var editor = context.GetSharedPreferences(prefsFile, FileCreationMode.Private).Edit();

            editor.PutString(KEY_LEARNING_DATA, data);

            editor.Commit();
        }

        public static string GetLearningData(Context context)
        {
            var prefs = context.GetSharedPreferences(prefsFile, FileCreationMode.Private);

            return prefs.GetString(KEY_LEARNING_DATA, null);
        }

        public static void SaveDownloadNetwork(string data, Context context)
        {
            // Uses the default shared preferences instead of prefsFile, so this value lives in a
            // separate store from every other setting here.
            var editor = PreferenceManager.GetDefaultSharedPreferences(context).Edit();

            editor.PutString(KEY_DOWNLOAD_NETWORK, data);

            editor.Commit();
        }

        public static string GetDownloadNetwork(Context context)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(context);

            // Falls back to "Mobile" when nothing was saved, the only non-null string default in
            // this class.
            return prefs.GetString(KEY_DOWNLOAD_NETWORK, "Mobile");
        }
    }
}
