/*
 * Shows the releases of one genre, received as JSON under the "genre" extra, in a three-column
 * grid titled with the genre's name. Tapping a release serializes it and opens
 * ReleaseDetailsActivity with it under the "release" extra.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Nordador.Adapters;
using Nordador.Models;

namespace Nordador
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class GenreActivity : AppCompatActivity
    {
        private RecyclerView recyclerView;
        private TextView titleView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.genre);

            FindViewById<ImageView>(Resource.Id.btn_back).Click += delegate { OnBackPressed(); };

            titleView = FindViewById<TextView>(Resource.Id.tv_release_title);

            recyclerView = FindViewById<RecyclerView>(Resource.Id.rv_releases);
            var layoutManager = new GridLayoutManager(this, 3);
            recyclerView.SetLayoutManager(layoutManager);

            var genreJson = Intent.GetStringExtra("genre");
            var genre = JsonConvert.DeserializeObject<Genre>(genreJson);

            var adapter = new ReleasesAdapter(this, genre.Releases.ToArray());
            recyclerView.SetAdapter(adapter);

            var preferences = PreferenceManager.GetDefaultSharedPreferences(this);
            // The "locale" preference defaults to "en"; any other stored value, not only a Swahili
            // code, selects SwahiliName for the title.
            string langCode = preferences.GetString("locale", "en");

            if (langCode == "en")
                titleView.Text = genre.Name;
            else
                titleView.Text = genre.SwahiliName;

            adapter.ItemClick += (sender, e) => {

                // The tapped position indexes genre.Releases, so that collection must keep the
                // order of the array given to the adapter for the right release to be sent.
                var json = JsonConvert.SerializeObject(genre.Releases[e.Position]);
                var intent = new Intent(this, typeof(ReleaseDetailsActivity));
                intent.PutExtra("release", json);
                StartActivity(intent);
            };
        }
    }
}
