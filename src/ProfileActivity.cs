/*
 * Shows the signed-in user's name, email, subscription package and expiry, and sends a user with
 * no stored token to log in first. OnCreate hides the card, reads the token through
 * SettingsHelper, and either starts LoginActivity for a result or awaits
 * ServiceHelper.CheckSubscription and fills the card. OnActivityResult picks up after login or
 * payment by checking the subscription again and refilling the card. A successful check sets the
 * authorized field and also saves it through SettingsHelper.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Nordador.Data;

namespace Nordador
{
  [Activity(Label = "@string/app_name", Theme = "@style/AppTheme",
            ScreenOrientation = ScreenOrientation.Portrait)]
  public class ProfileActivity : AppCompatActivity
  {
    /// <summary>
    /// Request codes tell OnActivityResult which child activity is returning: 200 for login and 300
    /// for the plans screen.
    /// </summary>
    const int LOGIN_REQUEST_CODE = 200;
    const int PAYMENT_REQUEST_CODE = 300;

    bool authorized;

    Button btnRenew;
    TextView tvName;
    TextView tvEmail;
    TextView tvPackageName;
    TextView tvExpiry;
    ProgressBar progressBar;
    View container;

    /// <summary>
    /// Because this is async void, Android regains control at the first await, so the renew click
    /// handler below is attached only after the subscription check finishes.
    /// </summary>
    protected override async void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.activity_profile);

      var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.activity_profile_toolbar);
      SetSupportActionBar(toolbar);
      FindViewById<ImageView>(Resource.Id.activity_profile_toolbar_back)
        .Click += (sender, e) => OnBackPressed();

      container = FindViewById(Resource.Id.activity_profile_container);
      btnRenew = FindViewById<Button>(Resource.Id.activity_profile_btn_renew);
      tvName = FindViewById<TextView>(Resource.Id.profile_card_tv_name);
      tvEmail = FindViewById<TextView>(Resource.Id.profile_card_tv_email);
      tvPackageName = FindViewById<TextView>(Resource.Id.profile_card_tv_package_value);
      tvExpiry = FindViewById<TextView>(Resource.Id.profile_card_tv_expiry);
      progressBar = FindViewById<ProgressBar>(Resource.Id.activity_profile_progress);

      // The card stays invisible until its text is filled, so half-filled values are never shown.
      container.Visibility = ViewStates.Invisible;

      string token = SettingsHelper.GetToken(this);

      // A null token means nobody is logged in; the card is then filled in OnActivityResult once
      // login returns.
      if (token == null)
      {
        //Log In
        var loginIntent = new Android.Content.Intent(this, typeof(LoginActivity));
        this.StartActivityForResult(loginIntent, LOGIN_REQUEST_CODE);
      }
      else
      {
        tvName.Text = SettingsHelper.GetName(this);
        tvEmail.Text = SettingsHelper.GetEmail(this);

        var package = await ServiceHelper.CheckSubscription(token);

        // A package whose Name is "Error" counts the same as no package and shows the
        // no-subscription state.
        if (package != null && package.Name != "Error")
        {
          authorized = true;
          SettingsHelper.SaveAuthorized(true, this);

          progressBar.Visibility = ViewStates.Gone;
          tvPackageName.Text = package.Name.ToUpper();
          // The format gives a two-digit day, the full month name in the current culture and the
          // year, all uppercased, e.g. day 5 becomes "05".
          tvExpiry.Text = package.EndDate.ToString("dd MMMM, yyyy").ToUpper();
          container.Visibility = ViewStates.Visible;
        }
        else
        {
          //Package null. Subscribe
          progressBar.Visibility = ViewStates.Gone;
          tvPackageName.Text = "NO SUBSCRIPTION";
          tvExpiry.Text = "";
          container.Visibility = ViewStates.Visible;
        }
      }

      // Payment is started for a result so that OnActivityResult can check the subscription again
      // when it returns Ok.
      btnRenew.Click += (sender, e) =>
      {
        var renewIntent = new Android.Content.Intent(this, typeof(PlansActivity));
        this.StartActivityForResult(renewIntent, PAYMENT_REQUEST_CODE);
      };
    }


    /// <summary>
    /// Each case has its own if, so each request code and result pair is handled on its own.
    /// </summary>
    protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
    {
      //Check to see if user just Logged In
      if (requestCode == LOGIN_REQUEST_CODE && resultCode == Result.Ok)
      {
        // After login only a null package counts as no subscription; the "Error" name check in
        // OnCreate is not applied here.
        var _package = await ServiceHelper.CheckSubscription(SettingsHelper.GetToken(this));
        if (_package != null)
        {
          authorized = true;
          SettingsHelper.SaveAuthorized(true, this);

          progressBar.Visibility = ViewStates.Gone;

          tvName.Text = SettingsHelper.GetName(this);
          tvEmail.Text = SettingsHelper.GetEmail(this);
          tvPackageName.Text = _package.Name.ToUpper();
          tvExpiry.Text = _package.EndDate.ToString("dd MMMM, yyyy").ToUpper();
          container.Visibility = ViewStates.Visible;
        }
        else
        {
          // With no package after login, the plans screen opens; a completed payment comes back
          // under PAYMENT_REQUEST_CODE.
          var plansIntent = new Android.Content.Intent(this, typeof(PlansActivity));
          this.StartActivityForResult(plansIntent, PAYMENT_REQUEST_CODE);
        }
      }

      // A cancelled or failed login closes the profile screen, since there is no user to show.
      if (requestCode == LOGIN_REQUEST_CODE && resultCode != Result.Ok)
      {
        // Failed Login - Finish this
        Finish();
      }

      //Check to see if user is paying for a new subscription
      if (requestCode == PAYMENT_REQUEST_CODE && resultCode == Result.Ok)
      {
        //Loading Container
        container.Visibility = ViewStates.Gone;
        // The card is hidden and the spinner shown while the subscription is checked after
        // payment; only a non-null package updates the card.
        progressBar.Visibility = ViewStates.Visible;

        var _package = await ServiceHelper.CheckSubscription(SettingsHelper.GetToken(this));
        if (_package != null)
        {
          authorized = true;
          SettingsHelper.SaveAuthorized(true, this);

          //Loading Container
          progressBar.Visibility = ViewStates.Gone;

          tvName.Text = SettingsHelper.GetName(this);
          tvEmail.Text = SettingsHelper.GetEmail(this);
          tvPackageName.Text = _package.Name.ToUpper();
          tvExpiry.Text = _package.EndDate.ToString("dd MMMM, yyyy").ToUpper();
          container.Visibility = ViewStates.Visible;
        }
      }

      base.OnActivityResult(requestCode, resultCode, data);
    }
  }
}
