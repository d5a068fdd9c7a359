/*
 * Shows a bottom sheet built from the ad_view_bottom layout and opens a fixed sponsor web page
 * when its banner image is tapped. The layout is inflated first, and the click handler is attached
 * in OnViewCreated, once the views exist.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomSheet;
using Xamarin.Essentials;

namespace Nordador.Fragments
{
    public class BottomAdFragment : BottomSheetDialogFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.ad_view_bottom, container);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            view.FindViewById<ImageView>(Resource.Id.bannerImageView).Click += async (sender, e) =>
            {
                await Browser.OpenAsync("https://sponsor.example/mobile/?utm_campaign=banner&utm_medium=app&utm_source=app#/casino", BrowserLaunchMode.SystemPreferred);
            };
        }
    }
}
