using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Nordador.Fragments;

namespace Nordador
{
    [Activity(Label = "LearnActivity")]
    public class LearnActivity : AppCompatActivity
    {
        LearnFragment fragment;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SetContentView(Resource.Layout.learn);

            // When the activity is recreated from savedInstanceState, the fragment manager restores
            // the LearnFragment, so a new one is added only on a fresh start.
            if (savedInstanceState != null)
                return;

            fragment = new LearnFragment();

            FragmentTransaction transaction = this.SupportFragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.frame_container, fragment);
            transaction.Commit();
        }
    }
}
