using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Nordador.Data;

namespace Nordador
{
    /// <summary>
    /// First-run language picker. The choice is saved as the "locale" preference, then the landing
    /// data that the home screen opens with is loaded and cached before the main screen starts.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LanguageActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_language);

            var progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.rv_languages);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));

            var codes = Resources.GetStringArray(Resource.Array.language_values);
            var adapter = new LanguagesAdapter(Resources.GetStringArray(Resource.Array.languages));
            recyclerView.SetAdapter(adapter);

            adapter.ItemClick += async (sender, e) =>
            {
                adapter.SelectedPosition = e.Position;
                adapter.NotifyDataSetChanged();

                PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutString("locale", codes[e.Position]).Commit();

                progressBar.Visibility = ViewStates.Visible;
                var landingData = await ServiceHelper.GetLandingData();
                progressBar.Visibility = ViewStates.Gone;

                // Without the landing data the home screen cannot open, so the choice can be made
                // again.
                if (landingData == null)
                {
                    Toast.MakeText(this, Resource.String.error_checking_for_updates, ToastLength.Short).Show();
                    return;
                }

                SettingsHelper.SaveData(JsonConvert.SerializeObject(landingData), this);
                StartActivity(typeof(MainActivity));
                Finish();
            };
        }
    }
}
