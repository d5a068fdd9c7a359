/*
 * Enumerates subscription lengths from Daily to Annual, with values zero to five.
 */
namespace Nordador.Models
{
    public enum SubscriptionDuration
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2,
        Quarterly = 3,
        SemiAnnual = 4,
        Annual = 5
    }
}
