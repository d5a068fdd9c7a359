/*
 * Runs a live release search: each change to the query text logs an analytics event and requests
 * matching releases. A result is shown in a three-column grid only if the query has not changed
 * meanwhile, and the hint is then hidden. Tapping a result opens ReleaseDetailsActivity with that
 * release as JSON.
 */
using System;
using Android.OS;
using Nordador.Adapters;
using AndroidX.RecyclerView.Widget;
using AndroidX.Fragment.App;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Nordador.Data;
using Android.Content;
using Newtonsoft.Json;
using Android.Widget;
using Microsoft.AppCenter.Analytics;

namespace Nordador.Fragments
{
    public class SearchFragment : Fragment
    {
        private RecyclerView recyclerView;
        private SearchView searchView;
        private TextView tvHint;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_search, container, false);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            searchView = view.FindViewById<SearchView>(Resource.Id.searchView);
            tvHint = view.FindViewById<TextView>(Resource.Id.tvHint);

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Three results per row.
            var layoutManager = new GridLayoutManager(Activity, 3);
            recyclerView.SetLayoutManager(layoutManager);

            searchView.Focusable = true;
            // Tapping the collapsed search view expands it, so the user can start typing at once.
            searchView.Click += (sender, e) =>
            {
                searchView.Iconified = false;
            };
            // Each keystroke sends a request, and responses can come back out of order, so a
            // result is shown only while its text is still the query.
            searchView.QueryTextChange += async (sender, e) =>
            {
                // Logged on every text change, including deleting characters.
                Analytics.TrackEvent("Searched for item");

                // Sends the raw text, including an empty string when the field is cleared.
                var releases = await ServiceHelper.Search(e.NewText);
                // A null result leaves the previous results and the hint state as they were.
                if (releases != null && e.NewText == searchView.Query)
                {
                    tvHint.Visibility = ViewStates.Gone;

                    // A fresh adapter for each accepted result set, replacing the one shown
                    // before.
                    var adapter = new ReleasesAdapter(Activity, releases.ToArray());
                    recyclerView.SetAdapter(adapter);

                    adapter.ItemClick += (sender2, e2) =>
                    {
                        // The handler captures this set's releases, so the tapped position indexes
                        // the list this adapter shows.
                        var data = JsonConvert.SerializeObject(releases[e2.Position]);
                        var intent = new Intent(this.Activity, typeof(ReleaseDetailsActivity));
                        intent.PutExtra("release", data);
                        Activity.StartActivity(intent);
                    };
                }
            };
        }
    }
}
