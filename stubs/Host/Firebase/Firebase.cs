// Stand-in for Xamarin.Firebase (core, auth, messaging): a driver delivers a push message or a new token to the
// app's FirebaseMessagingService.
using System.Collections.Generic;
using Android.Content;

namespace Firebase
{
    public class FirebaseOptions : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The builder ignores every value given and Build returns empty options; Firebase
            /// keeps them in the options it builds.
            /// </summary>
            public Builder SetApplicationId(string applicationId) => this;
            public Builder SetApiKey(string apiKey) => this;
            public FirebaseOptions Build() => new FirebaseOptions();
        }
    }

    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options) => new FirebaseApp();
    }
}

namespace Firebase.Auth
{
    public class FirebaseAuth : Java.Lang.Object
    {
        public static FirebaseAuth GetInstance(FirebaseApp app) => new FirebaseAuth();
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }
    }
}
