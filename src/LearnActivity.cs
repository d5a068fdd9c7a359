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

            fragment = new LearnFragment();

            // A new LearnFragment is added on every OnCreate, including when the activity is
            // recreated from savedInstanceState.
            FragmentTransaction transaction = this.SupportFragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.frame_container, fragment);
            transaction.Commit();
        }
    }
}
