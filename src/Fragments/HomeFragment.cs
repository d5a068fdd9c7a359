/*
 * Shows the landing list in two stages. It first builds an adapter from the landing data cached in
 * settings, if there is any, then fetches fresh data from the service, caches it and replaces the
 * adapter. Both adapters get the dark-mode setting, the release, the genres and the view stats
 * requested with 7. Tapping position 0 opens ReleaseDetailsActivity with the release as JSON.
 * OnResume swaps in stats requested with 6 on the adapter currently shown.
 */
using System;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using AndroidX.Fragment.App;
using Android.Widget;
using Android.Views;
using Nordador.Models;
using Nordador.Adapters;
using Android.Content;
using Nordador.Data;
using RestSharp;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Nordador.Fragments
{
    public class HomeFragment : Fragment
    {
        /// <summary>
        /// Gets the cached-data adapter first; the adapter built from the service response replaces
        /// it.
        /// </summary>
        private RecyclerView recyclerView;
        private ProgressBar progressBar;

        private RecyclerView mRecyclerView;
        private RecyclerView.LayoutManager mLayoutManager;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout must contain both the recyclerView and progressBar ids that are looked up
            // below.
            var view = inflater.Inflate(Resource.Layout.fragment_home, container, false);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            return view;
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Nothing is cached yet when the language choice could not load the landing data; the
            // list then waits for the server copy below.
            var data = SettingsHelper.GetData(Activity);
            var landingData = data == null ? null : JsonConvert.DeserializeObject<LandingData>(data);
            // The first adapter is built with an empty stats list; the real stats are set before
            // it is attached.
            var viewStats = await Repository.GetUniqueViewStats(7);
            // With a cache, the list appears and the spinner hides before the network call starts.
            if (landingData != null)
            {
                var adapter = new MainAdapter(Activity, SettingsHelper.GetDarkMode(Activity),
                                                landingData.Release, 
                                                landingData.Genres,
                                                new List<ViewStat>());
                adapter.ViewStats = viewStats;
                recyclerView.SetAdapter(adapter);

                progressBar.Visibility = ViewStates.Gone;

                // Only position 0, the release row, reacts to taps here.
                adapter.ItemClick += (sender, e) =>
                {
                    if (e.Position == 0)
                    {
                        if (landingData != null)
                        {
                            var data = JsonConvert.SerializeObject(landingData.Release);
                            var intent = new Intent(this.Activity, typeof(ReleaseDetailsActivity));
                            intent.PutExtra("release", data);
                            StartActivity(intent);
                        }
                    }
                };
            }

            mRecyclerView = recyclerView;
            mLayoutManager = new LinearLayoutManager(Activity);
            // Set after the adapter; the RecyclerView lays itself out once it has both.
            recyclerView.SetLayoutManager(mLayoutManager);

            var response = await ServiceHelper.GetLandingData();
            // The screen may have been left while the request ran.
            if (!IsAdded)
                return;
            if (response != null)
            {
                // Round-trips the response through JSON, so the cached string and the displayed
                // object come from the same text.
                data = JsonConvert.SerializeObject(response);

                // Save here
                SettingsHelper.SaveData(data, Activity);

                landingData = JsonConvert.DeserializeObject<LandingData>(data);
                // Reuses the stats loaded earlier instead of requesting them again.
                var adapter = new MainAdapter(Activity, SettingsHelper.GetDarkMode(Activity), landingData.Release, landingData.Genres, viewStats);

                recyclerView.SetAdapter(adapter);
                progressBar.Visibility = ViewStates.Gone;

                // Serializes the fresh release on each tap but uses it only for position 0.
                adapter.ItemClick += (sender, e) =>
                {
                    var data = JsonConvert.SerializeObject(landingData.Release);
                    if (e.Position == 0)
                    {
                        var intent = new Intent(this.Activity, typeof(ReleaseDetailsActivity));
                        intent.PutExtra("release", data);
                        StartActivity(intent);
                    }
                };
            }
            else
            {
                // Any cached list stays on screen. With no cache, the spinner keeps showing behind
                // the toast.
                Toast.MakeText(Activity, Resource.String.error_checking_for_updates, ToastLength.Short).Show();
            }
        }

        public override async void OnResume()
        {
            base.OnResume();

            // On a first resume the adapter may not be attached yet, since OnActivityCreated is
            // still awaiting; nothing is refreshed then.
            if (recyclerView != null && recyclerView.GetAdapter() != null)
            {
                var stats = await Repository.GetUniqueViewStats(6);
                var existingAdapter = recyclerView.GetAdapter() as MainAdapter;

                // An empty result keeps the stats already shown instead of clearing them.
                if (existingAdapter != null && stats.Count > 0)
                {
                    existingAdapter.ViewStats = stats;
                    existingAdapter.NotifyDataSetChanged();
                }
            }
        }

    }
}
