/*
 * Groups the subscription inputs: an optional invoice id, a duration, a payment method, and a
 * Google Play product id and purchase token.
 */
namespace Nordador.Models
{
	public class SubscribeModel
	{
		public long? InvoiceId { get; set; }

		public string Duration { get; set; }

		public string PaymentMethod { get; set; }

		public string GoogleProductId { get; set; }

		public string GooglePurchaseToken { get; set; }
	}
}
