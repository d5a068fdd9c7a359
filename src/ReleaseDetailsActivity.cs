/*
 * Shows one release that arrives as JSON in the "release" intent extra: its title and a list of
 * channels and their videos through ReleaseDetailsAdapter. Tapping the release header sends the
 * user to login, to the plans screen, or to PlayActivity with the first playable video, depending
 * on the stored token, the genre and the authorized flag. OnActivityResult carries on after login
 * or payment and opens playback once a subscription is found. OnResume refreshes the saved
 * authorized flag from the server and uploads view statistics that have not been synchronized.
 * OnPause and OnDestroy stop the adapter's player, and OnDestroy also releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Com.Google.Android.Exoplayer2;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Nordador.Adapters;
using Nordador.Data;
using Nordador.Models;


namespace Nordador
{
  [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
  public class ReleaseDetailsActivity : AppCompatActivity
  {
    string token;
    /// <summary>
    /// Read again from settings on every tap, so changes made by OnResume or OnActivityResult take
    /// effect.
    /// </summary>
    bool authorized;

    /// <summary>
    /// Request codes tell OnActivityResult whether login (200) or the plans screen (300) is
    /// returning.
    /// </summary>
    const int LOGIN_REQUEST_CODE = 200;
    const int PAYMENT_REQUEST_CODE = 300;

    RecyclerView recyclerView;
    ImageView cover;
    ImageView trailerButton;
    ImageView downloadButton;
    ImageView shareButton;
    TextView tvSynopsis;
    TextView tvReleaseDate;
    FrameLayout frame;
    ReleaseDetailsAdapter adapter;

    protected override async void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.activity_release_detail);

      recyclerView = FindViewById<RecyclerView>(Resource.Id.release_details_rv_videos);
      
      FindViewById<ImageView>(Resource.Id.release_details_toolbar_back)
        .Click += (sender, e) => OnBackPressed();

      var layoutManager = new LinearLayoutManager(this);
      recyclerView.SetLayoutManager(layoutManager);

      // The same JSON string is passed unchanged to PlayActivity, so the release is never
      // serialized again.
      string json = Intent.GetStringExtra("release");
      Release release = JsonConvert.DeserializeObject<Release>(json);

      FindViewById<TextView>(Resource.Id.release_details_title).Text = release.Title;

      // For series, any channel with at least one video is listed.
      var channels = release.Channels.Where(x => x.Videos.Count > 0).ToList();
      // For other release types, && binds tighter than ||, so a Movie channel needs two or more
      // videos while any other channel needs one; e.g. a movie channel with one video is dropped,
      // but a trailer channel with one video stays.
      if (release.ReleaseType != ReleaseType.Series)
        channels = release.Channels
                          .Where(x => x.ChannelType == ReleaseChannelType.Movie && x.Videos.Count > 1
                              || x.ChannelType != ReleaseChannelType.Movie && x.Videos.Count > 0)
                          .ToList();
      // Each video gets a reference back to its channel before the adapter receives them.
      foreach (var channel in channels)
        foreach (var video in channel.Videos)
          video.ReleaseChannel = channel;

      adapter = new ReleaseDetailsAdapter(this, release, channels);
      recyclerView.SetAdapter(adapter);

      // This flat list puts the release at index 0, then each channel's name followed by its
      // videos; e.g. two channels with 2 and 1 videos give 6 entries. The click handler looks taps
      // up here by e.Position, so it depends on the adapter using the same order.
      List<object> data = new List<object>();
      data.Add(release);

      foreach (var channel in channels)
      {
        data.Add(channel.Name);

        foreach (var video in channel.Videos)
        {
          data.Add(video);
        }
      }

      adapter.ItemClick += (object sender, ReleaseDetailsAdapterClickEventArgs e) =>
      {
        authorized = SettingsHelper.GetAuthorized(this);
        string token = SettingsHelper.GetToken(this);

        var item = data[e.Position];
        // Only the release header starts playback; taps on channel names or videos do nothing in
        // this handler.
        if (item is Release)
        {
          // The video is taken from the unfiltered release.Channels, skipping Trailer and Promo
          // channels, so it can be a movie video whose channel was left out of the list above.
          var video = release.Channels
                           .Where(x => x.ChannelType != ReleaseChannelType.Trailer && x.ChannelType != ReleaseChannelType.Promo)
                           .SelectMany(x => x.Videos)
                           .FirstOrDefault();

          if (video == null)
            return;

          // Without a token the user logs in first, and OnActivityResult continues from there.
          if (token == null)
          {
            var intent = new Intent(this, typeof(LoginActivity));
            StartActivityForResult(intent, LOGIN_REQUEST_CODE);
          }

          else
          {
            // Releases with GenreId 6 play for any logged-in user without checking the authorized
            // flag.
            if (release.GenreId == 6)
            {
              if (video != null)
              {
                var videoJson = JsonConvert.SerializeObject(video);
                var intent = new Intent(this, typeof(PlayActivity));
                // PlayActivity gets both the original release JSON and the chosen video as JSON.
                intent.PutExtra("release", json);
                intent.PutExtra("video", videoJson);
                this.StartActivity(intent);
              }

              return;
            }

            else
            {
              if (!authorized)
              {
                var intent = new Intent(this, typeof(PlansActivity));
                StartActivityForResult(intent, PAYMENT_REQUEST_CODE);
              }
              else
              {
                if (video != null)
                {
                  var videoJson = JsonConvert.SerializeObject(video);
                  var intent = new Intent(this, typeof(PlayActivity));
                  intent.PutExtra("release", json);
                  intent.PutExtra("video", videoJson);
                  this.StartActivity(intent);
                }
              }
            }
          }
        }
      };

      Analytics.TrackEvent("Viewed Release Details");
      // The NewTask flag is taken to mean the screen was opened from a notification, which is
      // logged as a second event.
      if (Intent.Flags.HasFlag(ActivityFlags.NewTask))
        Analytics.TrackEvent("Opened release notification");
    }

    protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
      if (requestCode == LOGIN_REQUEST_CODE && resultCode == Result.Ok)
      {
        var package = await ServiceHelper.CheckSubscription(SettingsHelper.GetToken(this));
        if (package != null)
        {
          authorized = true;
          SettingsHelper.SaveAuthorized(true, this);

          string json = Intent.GetStringExtra("release");
          Release release = JsonConvert.DeserializeObject<Release>(json);

          // This playback path passes only the release extra, with no "video" extra as the tap
          // path sends.
          var intent = new Intent(this, typeof(PlayActivity));
          intent.PutExtra("release", json);
          this.StartActivity(intent);
        }

        else
        {
          var intent = new Intent(this, typeof(PlansActivity));
          StartActivityForResult(intent, PAYMENT_REQUEST_CODE);
        }
      }

      // A completed payment opens playback only if the server now returns a package.
      if (requestCode == PAYMENT_REQUEST_CODE && resultCode == Result.Ok)
      {
        var package = await ServiceHelper.CheckSubscription(SettingsHelper.GetToken(this));
        if (package != null)
        {
          authorized = true;
          SettingsHelper.SaveAuthorized(true, this);

          string json = Intent.GetStringExtra("release");
          Release release = JsonConvert.DeserializeObject<Release>(json);

          var intent = new Intent(this, typeof(PlayActivity));
          intent.PutExtra("release", json);
          this.StartActivity(intent);
        }
      }

      base.OnActivityResult(requestCode, resultCode, data);
    }

    protected override void OnPause()
    {
      // Playback stops when the screen leaves the foreground, but the player is kept until
      // OnDestroy.
      if (adapter != null && adapter.player != null)
      {
        adapter.player.Stop();
      }

      base.OnPause();
    }

    protected override void OnDestroy()
    {
      if (adapter != null && adapter.player != null)
      {
        adapter.player.Stop();
        adapter.player.Release();
        // Clearing the reference makes later null checks skip the released player.
        adapter.player = null;
      }

      base.OnDestroy();
    }

    /// <summary>
    /// Runs each time the screen comes back into view: the server check decides the saved
    /// authorized flag, then pending view stats are uploaded.
    /// </summary>
    protected override async void OnResume()
    {
      base.OnResume();

      string token = SettingsHelper.GetToken(this);
      if (token != null)
      {
        var package = await ServiceHelper.CheckSubscription(token);

        // A null package saves false, so an expired subscription clears the flag the next time the
        // screen resumes.
        if (package != null)
        {
          SettingsHelper.SaveAuthorized(true, this);
        }
        else
        {
          SettingsHelper.SaveAuthorized(false, this);
        }

        string deviceModel = Android.OS.Build.Model;
        string deviceName = Android.OS.Build.Product;
        string osVersion = Android.OS.Build.VERSION.Release;
        string countryIso = GetUserCountry(this);

        var stats = await Repository.GetUnsynchronizedViewStats();

        if (stats != null && stats.Count > 0)
        {
          // Only fields that are still null are filled, so values already recorded are kept; each
          // stat is marked Synchronized before sending.
          foreach (var viewStat in stats)
          {
            if (viewStat.Country == null)
              viewStat.Country = countryIso;

            if (viewStat.Model == null)
              viewStat.Model = deviceModel;

            if (viewStat.Product == null)
              viewStat.Product = deviceName;

            if (viewStat.OsVersion == null)
              viewStat.OsVersion = osVersion;

            if (viewStat.Platform == null)
              viewStat.Platform = "Android";

            viewStat.Synchronized = true;
          }

          // The repository is updated only when SendViewStats returns true.
          var sent = await ServiceHelper.SendViewStats(stats, token);
          if (sent == true)
            await Repository.UpdateViewStats(stats);
        }
      }
    }

    public override void OnBackPressed()
    {
      // When opened in a new task there is no screen to go back to, so back opens MainActivity
      // with ClearTop and NewTask instead.
      if (Intent.Flags.HasFlag(ActivityFlags.NewTask))
      {
        var intent = new Intent(this, typeof(MainActivity));
        intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
        StartActivity(intent);
      }
      else
        base.OnBackPressed();
    }

    /// <summary>
    /// Returns a lowercase two-letter country code from the SIM, or from the network if the phone
    /// type is not CDMA; otherwise, or on any exception, it returns null.
    /// </summary>
    public static string GetUserCountry(Context context)
    {
      try
      {
        var tm = (Android.Telephony.TelephonyManager)context.GetSystemService(Context.TelephonyService);
        var simCountry = tm.SimCountryIso;
        if (simCountry != null && simCountry.Length == 2)
        { // SIM country code is available
          return simCountry.ToLower();
        }
        else if (tm.PhoneType != Android.Telephony.PhoneType.Cdma) // device is not 3G (would be unreliable)
        {
          // The network code is used only when the SIM gives no two-letter code.
          string networkCountry = tm.NetworkCountryIso;
          if (networkCountry != null && networkCountry.Length == 2)
          { // network country code is available
            return networkCountry.ToLower();
          }
        }
      }
      catch (Exception e) { }
      return null;
    }
  }
}
