// Stand-in for Plugin.InAppBilling: the store answers unpaid (no purchases, a purchase fails) unless a test's own
// call adds a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { Subscription }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message) { }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingImplementation
    {
        /// <summary>Purchases the stand-in store holds; only a test's own call adds to it.</summary>
        public List<InAppBillingPurchase> Purchases { get; } = new List<InAppBillingPurchase>();

        /// <summary>
        /// This always reports a connection.
        /// </summary>
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            => Task.FromResult<IEnumerable<InAppBillingPurchase>>(Purchases.ToList());

        /// <summary>
        /// Every id asked for comes back as a product with no price; the real store lists only
        /// known products, with localized prices.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
            => Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id }));

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            var purchase = Purchases.FirstOrDefault(p => p.ProductId == productId);
            if (purchase == null)
                throw new InAppBillingPurchaseException("The purchase of " + productId + " was not completed");
            return Task.FromResult(purchase);
        }
    }

    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }
}
