// Stand-in for Google Play Billing (Android.BillingClient.Api): connects, and answers with the purchases of the
// stand-in store, which holds none unless a test's own call adds one.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode { Ok = 0 }

    public class BillingResult : Java.Lang.Object
    {
        public BillingResponseCode ResponseCode { get; set; }
    }

    public class Purchase : Java.Lang.Object { }

    public class PurchaseHistoryRecord : Java.Lang.Object
    {
        public string OriginalJson { get; set; }
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases);
    }

    public interface IBillingClientStateListener
    {
        void OnBillingSetupFinished(BillingResult result);
        void OnBillingServiceDisconnected();
    }

    public interface IPurchaseHistoryResponseListener
    {
        void OnPurchaseHistoryResponse(BillingResult result, IList<PurchaseHistoryRecord> records);
    }

    public class BillingClient : Java.Lang.Object
    {
        /// <summary>Purchase records the stand-in store holds; only a test's own call adds to it.</summary>
        public static List<PurchaseHistoryRecord> StoreHistory { get; } = new List<PurchaseHistoryRecord>();

        public static class SkuType
        {
            public const string Subs = "subs";
        }

        public static Builder NewBuilder(Context context) => new Builder();

        public void StartConnection(IBillingClientStateListener listener)
            => Device.Current.Loop.Post(() => listener.OnBillingSetupFinished(new BillingResult { ResponseCode = BillingResponseCode.Ok }));

        /// <summary>
        /// The SKU type is ignored and every stored record comes back, where Play Billing returns
        /// only the records of that type.
        /// </summary>
        public void QueryPurchaseHistoryAsync(string skuType, IPurchaseHistoryResponseListener listener)
            => Device.Current.Loop.Post(() => listener.OnPurchaseHistoryResponse(new BillingResult { ResponseCode = BillingResponseCode.Ok }, StoreHistory.ToList()));

        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The listener is dropped, so purchase updates never arrive, unlike Play Billing,
            /// which calls it on each purchase change.
            /// </summary>
            public Builder SetListener(IPurchasesUpdatedListener listener) => this;
            public Builder EnablePendingPurchases() => this;
            public BillingClient Build() => new BillingClient();
        }
    }
}
