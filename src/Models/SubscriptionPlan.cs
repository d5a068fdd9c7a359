/*
 * Describes a plan with its name, amount and currency, duration, and the id of the country it
 * belongs to.
 */
namespace Nordador.Models
{
	public class SubscriptionPlan
	{
		public long Id { get; set; }

		public string Name { get; set; }

		public double Amount { get; set; }

		public SubscriptionDuration Duration { get; set; }

		public string Currency { get; set; }

		public long CountryId { get; set; }
	}
}
