using Android.App;
using Android.Content;
using Nordador.Data;

namespace Nordador.Services
{
    /// <summary>
    /// Saves the install referrer that the store broadcasts after installation, so the payment
    /// account can be registered with it.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { "com.android.vending.INSTALL_REFERRER" })]
    public class ReferrerReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            SettingsHelper.SaveReferral(intent.GetStringExtra("referrer"), context);
        }
    }
}
