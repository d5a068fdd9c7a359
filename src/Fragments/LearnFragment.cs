/*
 * Shows the same landing list as the home screen, using the same layout: it starts with cached
 * landing data from settings, then fetches a fresh copy from the service, saves it and replaces
 * the adapter. The view stats requested with 7 are loaded once and used by both adapters. Position
 * 0 opens ReleaseDetailsActivity with the release JSON. OnResume pushes stats requested with 6
 * into the adapter that is showing.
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
    public class LearnFragment : Fragment
    {
        /// <summary>
        /// Receives the cached-data adapter, and later the one built from the service response.
        /// </summary>
        private RecyclerView recyclerView;
        private ProgressBar progressBar;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Uses the home layout, so the same recyclerView and progressBar ids must exist in it.
            var view = inflater.Inflate(Resource.Layout.fragment_home, container, false);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            return view;
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var data = SettingsHelper.GetData(Activity);
            // Nothing is cached on a first launch or after the app data is cleared; the list then
            // waits for the server copy below.
            var landingData = data == null ? null : JsonConvert.DeserializeObject<LandingData>(data);
            var viewStats = await Repository.GetUniqueViewStats(7);
            // Attached before any adapter, so both the cached and the fresh adapter use this
            // linear layout.
            recyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            // With a cache, the list shows at once and the spinner hides before the service call.
            if (landingData != null)
            {
                var adapter = new MainAdapter(Activity, SettingsHelper.GetDarkMode(Activity), 
                                                landingData.Release,
                                                landingData.Genres,
                                                new List<ViewStat>());
                adapter.ViewStats = viewStats;
            
                recyclerView.SetAdapter(adapter);
                progressBar.Visibility = ViewStates.Gone;

                // Only position 0 reacts; the landingData check repeats the branch condition.
                adapter.ItemClick += (sender, e) =>
                {
                    if (e.Position == 0 && landingData != null)
                    {
                        var data = JsonConvert.SerializeObject(landingData.Release);
                        var intent = new Intent(this.Activity, typeof(ReleaseDetailsActivity));
                        intent.PutExtra("release", data);
                        StartActivity(intent);
                    }
                };
            }

            var response = await ServiceHelper.GetLandingData();
            // The screen may have been left while the request ran.
            if (!IsAdded)
                return;
            if (response != null)
            {
                // Serializes the response so the same text is both parsed for display and written
                // to the cache.
                data = JsonConvert.SerializeObject(response);

                landingData = JsonConvert.DeserializeObject<LandingData>(data);
                var adapter = new MainAdapter(Activity, SettingsHelper.GetDarkMode(Activity), 
                                            landingData.Release, 
                                            landingData.Genres, 
                                            viewStats);

                // Saved after the adapter is built and before it is attached.
                SettingsHelper.SaveData(data, Activity);

                recyclerView.SetAdapter(adapter);
                progressBar.Visibility = ViewStates.Gone;
                // Serializes the fresh release on each tap but opens details only for position 0.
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
                // A cached list, if any, stays visible; without one, the spinner keeps showing.
                Toast.MakeText(Activity, Resource.String.error_checking_for_updates, ToastLength.Short).Show();
            }
        }

        public override async void OnResume()
        {
            base.OnResume();

            // Skipped while no adapter is attached, as on a first resume during loading.
            if (recyclerView != null && recyclerView.GetAdapter() != null)
            {
                var stats = await Repository.GetUniqueViewStats(6);
                var existingAdapter = recyclerView.GetAdapter() as MainAdapter;

                // An empty stats result leaves the stats already shown in place.
                if (existingAdapter != null && stats.Count > 0)
                {
                    existingAdapter.ViewStats = stats;
                    existingAdapter.NotifyDataSetChanged();
                }
            }
        }
    }
}
