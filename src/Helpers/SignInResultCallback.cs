/*
 * Passes a sign-in result to the LoginActivity held in Activity, hiding its progress dialog first.
 * The result is cast to GoogleSignInResult, which gives null for any other type.
 */
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Java.Lang;

namespace Nordador.Helpers
{
    public class SignInResultCallback : Object,
        IResultCallback
    {
        public LoginActivity Activity { get; set; }

        public void OnResult(Object result)
        {
            var googleSignInResult = result as GoogleSignInResult;
            Activity.HideProgressDialog();
            Activity.HandleSignInResult(googleSignInResult);
        }
    }
}
