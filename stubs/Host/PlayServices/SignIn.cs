// Stand-in for Google Play services sign-in (Android.Gms.*): the sign-in screen is outside the app; a driver picks
// an account or cancels, and the result comes back through the caller's OnActivityResult.
using System;
using Android.Content;
using Android.Host;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object { }
}

namespace Android.Gms.Common.Util
{
    public static class CollectionUtils { }
}

namespace Android.Gms.Common.Apis
{
    public interface IResultCallback
    {
        void OnResult(Java.Lang.Object result);
    }

    public class OptionalPendingResult : Java.Lang.Object
    {
        readonly Java.Lang.Object result;

        internal OptionalPendingResult(Java.Lang.Object result, bool isDone) { this.result = result; IsDone = isDone; }

        public bool IsDone { get; }

        public Java.Lang.Object Get() => result;

        public void SetResultCallback(IResultCallback callback) => Device.Current.Loop.Post(() => callback.OnResult(result));
    }

    public class GoogleApiClient : Java.Lang.Object
    {
        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(Android.Gms.Common.ConnectionResult result);
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            /// <summary>
            /// The activity and the listener are ignored, so OnConnectionFailed is never called
            /// here, unlike Play services, which ties the client to the activity's lifecycle and
            /// reports failures to that listener.
            /// </summary>
            public Builder EnableAutoManage(AndroidX.Fragment.App.FragmentActivity activity, IOnConnectionFailedListener listener) => this;

            public Builder AddApi(object api, object options) => this;

            public GoogleApiClient Build() => new GoogleApiClient();
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public class GoogleSignInAccount : Java.Lang.Object
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string IdToken { get; set; }
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        public GoogleSignInResult(GoogleSignInAccount account) { SignInAccount = account; }

        public bool IsSuccess => SignInAccount != null;
        public GoogleSignInAccount SignInAccount { get; }
    }

    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();

        public class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions options) { }

            /// <summary>
            /// RequestEmail and the options passed to the Builder are ignored, and Build always
            /// returns fresh default options, whereas Play services builds the configuration that
            /// was requested.
            /// </summary>
            public Builder RequestEmail() => this;

            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public class GoogleSignInApi : Java.Lang.Object
    {
        public const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";

        public Intent GetSignInIntent(Android.Gms.Common.Apis.GoogleApiClient client) => new Intent(SignInAction);

        /// <summary>Silent sign-in succeeds only with the account last picked on this device.</summary>
        public Android.Gms.Common.Apis.OptionalPendingResult SilentSignIn(Android.Gms.Common.Apis.GoogleApiClient client)
        {
            var account = Device.Current.SignedInAccount;
            return new Android.Gms.Common.Apis.OptionalPendingResult(new GoogleSignInResult(account), account != null);
        }

        public GoogleSignInResult GetSignInResultFromIntent(Intent data)
            => new GoogleSignInResult(data != null && data.Extras.TryGetValue("account", out var account) ? (GoogleSignInAccount)account : null);
    }
}

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static readonly object GOOGLE_SIGN_IN_API = new object();
        public static readonly Android.Gms.Auth.Api.SignIn.GoogleSignInApi GoogleSignInApi = new Android.Gms.Auth.Api.SignIn.GoogleSignInApi();
    }
}
