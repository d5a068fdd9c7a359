// Stand-in for the app's REST backend: the records it keeps of what clients sent, for tests to inspect.
using System;

namespace Nordador.Backend
{
    /// <summary>Body of POST /payments/register (the app sends these names in lower camel case).</summary>
    public sealed record PaymentRegistration(string Name, string Email, string DeviceToken, string DeviceId, string Platform,
        string Country, string Language, string Model, string Product, string OsVersion, string Referral);

    /// <summary>One view stat received on POST /viewstats/post, with the e-mail of the account whose token sent it.</summary>
    public sealed record ReceivedViewStat(string Email, DateTime StartTime, long StartPosition, long EndPosition, long VideoId,
        long ReleaseId, string Platform, string Model, string Product, string OsVersion, string Country);

    /// <summary>
    /// A payment started by a client. Kind is selcom, tigo, dpo, paypal or tigosecure. Reference is the
    /// invoice id (paypal) or the payment link handed out (dpo, tigosecure). Status stays "pending": the
    /// stand-in never completes a payment.
    /// </summary>
    public sealed record PaymentAttempt(string Kind, string Email, string Provider, string Phone, string Currency,
        string Duration, long? PlanId, string Reference, string Status);

    /// <summary>A subscription as GET /subscriptions/check returns it.</summary>
    public sealed record SubscriptionInfo(long Id, string Name, DateTime StartDate, DateTime EndDate, string UserId);
}
