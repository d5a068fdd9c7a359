/*
 * Shows the episodes of one release, received as JSON under the "release" extra, listing only the
 * videos of its channel named "Season 1" in a vertical list. Tapping an episode starts
 * PlayActivity with the unchanged release JSON plus the tapped video serialized as a second extra.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Nordador.Adapters;
using Nordador.Models;
using System.Linq;

namespace Nordador
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme")]
    public class EpisodesActivity : AppCompatActivity
    {
        private RecyclerView recyclerView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.episodes);

            FindViewById<ImageView>(Resource.Id.btn_back).Click += delegate { OnBackPressed(); };

            recyclerView = FindViewById<RecyclerView>(Resource.Id.rv_releases);
            var layoutManager = new LinearLayoutManager(this);
            recyclerView.SetLayoutManager(layoutManager);

            var json = Intent.GetStringExtra("release");
            var release = JsonConvert.DeserializeObject<Release>(json);

            FindViewById<TextView>(Resource.Id.tv_release_title).Text = release.Title;

            // SingleOrDefault yields null when no channel is named exactly "Season 1", which
            // leaves the list without an adapter; it throws if two channels share that name.
            var season1 = release.Channels.SingleOrDefault(x => x.Name == "Season 1");
            if (season1 != null)
            {
                var episodesAdapter = new EpisodesAdapter(season1.Videos);
                recyclerView.SetAdapter(episodesAdapter);
                episodesAdapter.ItemClick += (sender, e) => {

                    // e.Position indexes the same season1.Videos list the adapter was built from,
                    // so the tapped row and the video sent on match.
                    var videoJson = JsonConvert.SerializeObject(season1.Videos[e.Position]);
                    var intent = new Intent(this, typeof(PlayActivity));
                    intent.PutExtra("release", json);
                    intent.PutExtra("video", videoJson);
                    StartActivity(intent);
                };
            }
        }
    }
}
