// Stand-in for the app's REST backend: an ASP.NET Core minimal API on 127.0.0.1 serving every endpoint ServiceHelper calls, from catalogue.json and in-memory state.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Nordador.Backend
{
    /// <summary>
    /// Serves the catalogue as it is in catalogue.json (PascalCase, the app's model shape) and keeps
    /// accounts, subscriptions, view stats, registrations and payments in memory. It never completes a
    /// payment: only GrantSubscription gives an account a subscription.
    /// </summary>
    public sealed class Backend : IAsyncDisposable
    {
        private const string Pending = "pending";

        private sealed class Account
        {
            public string Id, Email, Name, Token;
        }

        private sealed record LoginBody(string Provider, string Token, string Email, string Name);

        private sealed record LaunchBody(string Currency, string Duration, string Email, string Provider, string Phone);

        private readonly WebApplication app;
        private readonly JsonNode catalogue;
        private readonly List<JsonNode> releases;
        private readonly object gate = new object();
        private readonly Dictionary<string, Account> accounts = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, SubscriptionInfo> subscriptions = new(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentQueue<PaymentRegistration> registrations = new();
        private readonly ConcurrentQueue<ReceivedViewStat> viewStats = new();
        private readonly ConcurrentQueue<PaymentAttempt> payments = new();
        private long lastId = 1000;

        public string Url { get; private set; }

        public IReadOnlyList<PaymentRegistration> Registrations => registrations.ToArray();

        public IReadOnlyList<ReceivedViewStat> ViewStats => viewStats.ToArray();

        public IReadOnlyList<PaymentAttempt> Payments => payments.ToArray();

        /// <summary>Loads the catalogue and listens on http://127.0.0.1:port only (0 picks a free port).</summary>
        public static async Task<Backend> StartAsync(int port = 0)
        {
            var backend = new Backend(port);
            await backend.app.StartAsync();
            var addresses = backend.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            backend.Url = addresses.First().TrimEnd('/');
            return backend;
        }

        private Backend(int port)
        {
            // The file starts with a comment line, so comments are skipped.
            catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")),
                documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            releases = catalogue["Releases"].AsArray().ToList();

            // Upload dates are kept as "days before server start" in the file.
            var now = DateTime.UtcNow;
            now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            foreach (var video in releases.SelectMany(r => r["Channels"].AsArray()).SelectMany(c => c["Videos"].AsArray()))
            {
                var v = video.AsObject();
                if (v.TryGetPropertyValue("UploadDaysAgo", out var days))
                {
                    v.Remove("UploadDaysAgo");
                    v["UploadDate"] = now.AddDays(-(double)days);
                }
            }

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.PropertyNameCaseInsensitive = true;
                // Links are returned as JSON strings that the app reads raw: keep '&' unescaped.
                o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            });
            app = builder.Build();
            MapRoutes();
        }

        private void MapRoutes()
        {
            app.MapPost("/token/create", (LoginBody body) =>
                string.IsNullOrWhiteSpace(body?.Email) ? Results.BadRequest() : Results.Json(AccountFor(body.Email, body.Name).Token));

            app.MapGet("/releases/get5", () => Landing("FeaturedReleaseId", "Genres"));
            app.MapGet("/releases/getlearning2", () => Landing("LearningFeaturedReleaseId", "LearningGenres"));
            app.MapGet("/releases/getrelease", (long? id) =>
                FindRelease(id ?? -1) is JsonNode release ? Results.Json(release) : Results.NotFound());
            app.MapGet("/releases/getmovies", () => Results.Json(releases.Where(r => (int)r["ReleaseType"] == 0).ToList()));
            app.MapGet("/releases/getlearning", () => Results.Json(releases.Where(r => (int)r["ReleaseType"] == 2).ToList()));
            app.MapGet("/releases/search2", (HttpRequest req) =>
            {
                var q = req.Query["q"].ToString();
                return Results.Json(releases.Where(r => ((string)r["Title"]).Contains(q, StringComparison.OrdinalIgnoreCase)).ToList());
            });

            app.MapGet("/subscriptionplans/get", (HttpRequest req) =>
            {
                var name = req.Query["country"].ToString();
                var country = catalogue["Countries"].AsArray().FirstOrDefault(c => string.Equals((string)c["Name"], name, StringComparison.OrdinalIgnoreCase));
                var plans = country == null ? new List<JsonNode>()
                    : catalogue["Plans"].AsArray().Where(p => (long)p["CountryId"] == (long)country["Id"]).ToList();
                return Results.Json(plans);
            });

            app.MapGet("/subscriptions/check", (HttpRequest req) =>
            {
                var account = Caller(req);
                if (account == null) return Results.Unauthorized();
                var subscription = ActiveSubscription(account.Email);
                return subscription == null ? Results.NotFound() : Results.Json(subscription);
            });

            app.MapPost("/viewstats/post", (HttpRequest req, ReceivedViewStat[] stats) =>
            {
                var account = Caller(req);
                if (account == null) return Results.Unauthorized();
                foreach (var stat in stats ?? Array.Empty<ReceivedViewStat>())
                    viewStats.Enqueue(stat with { Email = account.Email });
                return Results.Ok();
            });

            app.MapPost("/payments/register", (PaymentRegistration body) =>
            {
                registrations.Enqueue(body);
                return Results.Ok();
            });

            app.MapGet("/payments/requesttigo", (HttpRequest req) =>
            {
                string duration = req.Query["duration"], email = req.Query["email"];
                var link = $"{Url}/tigo/pay?duration={Uri.EscapeDataString(duration ?? "")}&email={Uri.EscapeDataString(email ?? "")}";
                payments.Enqueue(new PaymentAttempt("tigosecure", email, "tigo", null, null, duration, null, link, Pending));
                return Results.Json(link);
            });

            app.MapPost("/payments/launchselcom", (HttpRequest req, LaunchBody body) => LaunchPush(req, body, "selcom"));
            app.MapPost("/payments/launchtigo", (HttpRequest req, LaunchBody body) => LaunchPush(req, body, "tigo"));

            app.MapPost("/payments/launchdpo", (HttpRequest req, LaunchBody body) =>
            {
                var account = Caller(req);
                if (account == null) return Results.Unauthorized();
                var link = $"{Url}/dpo/pay?ref={NextId()}";
                payments.Enqueue(new PaymentAttempt("dpo", body.Email ?? account.Email, body.Provider, body.Phone, body.Currency, body.Duration, null, link, Pending));
                return Results.Json(link);
            });

            app.MapGet("/payments/createpaypalinvoice", (HttpRequest req, long? planId) =>
            {
                var account = Caller(req);
                if (account == null) return Results.Unauthorized();
                var plan = catalogue["Plans"].AsArray().FirstOrDefault(p => (long)p["Id"] == planId);
                if (plan == null) return Results.NotFound();
                var invoiceId = NextId();
                payments.Enqueue(new PaymentAttempt("paypal", account.Email, "paypal", null, (string)plan["Currency"], (string)plan["Name"], planId, invoiceId.ToString(), Pending));
                return Results.Json(new { id = invoiceId });
            });

            // Nothing is ever paid here, so both succeed only for an account given a subscription by GrantSubscription.
            app.MapPost("/payments/subscribe", (HttpRequest req) =>
            {
                var account = Caller(req);
                if (account == null) return Results.Unauthorized();
                return ActiveSubscription(account.Email) == null ? Results.StatusCode(402) : Results.Ok();
            });

            app.MapPost("/payments/verifyGoogle", (HttpRequest req) =>
            {
                var account = Caller(req);
                if (account == null) return Results.Unauthorized();
                var subscription = ActiveSubscription(account.Email);
                return subscription == null ? Results.StatusCode(402) : Results.Json(subscription);
            });

            foreach (var kind in new[] { "tigo", "dpo" })
                app.MapGet($"/{kind}/pay", () => Results.Content(
                    "<html><body><p>Payment pending. This stand-in never completes a payment.</p></body></html>", "text/html"));
        }

        /// <summary>Gives the account of that e-mail (created if needed) a subscription from now until endDate.</summary>
        public void GrantSubscription(string email, string name, DateTime endDate)
        {
            lock (gate)
            {
                var account = AccountFor(email, null);
                subscriptions[email] = new SubscriptionInfo(NextId(), name, DateTime.UtcNow, endDate, account.Id);
            }
        }

        public string TokenFor(string email)
        {
            lock (gate)
                return email != null && accounts.TryGetValue(email, out var account) ? account.Token : null;
        }

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        private IResult LaunchPush(HttpRequest req, LaunchBody body, string kind)
        {
            var account = Caller(req);
            if (account == null) return Results.Unauthorized();
            payments.Enqueue(new PaymentAttempt(kind, body.Email ?? account.Email, body.Provider, body.Phone, body.Currency, body.Duration, null, null, Pending));
            var text = $"A {body.Currency} payment request for the {body.Duration} subscription has been sent to {body.Phone} ({body.Provider}). Approve it on that phone to finish.";
            return Results.Text(text, "text/plain", statusCode: 201);
        }

        private IResult Landing(string featuredKey, string genresKey) => Results.Json(new
        {
            Release = FindRelease((long)catalogue[featuredKey]),
            Genres = catalogue[genresKey].AsArray().Select(g => new
            {
                Id = (long)g["Id"],
                Name = (string)g["Name"],
                SwahiliName = (string)g["SwahiliName"],
                Releases = g["ReleaseIds"].AsArray().Select(id => FindRelease((long)id)).ToList()
            }).ToList()
        });

        private JsonNode FindRelease(long id) => releases.FirstOrDefault(r => (long)r["Id"] == id);

        private long NextId() => Interlocked.Increment(ref lastId);

        private Account AccountFor(string email, string name)
        {
            lock (gate)
            {
                if (!accounts.TryGetValue(email, out var account))
                {
                    account = new Account { Id = Guid.NewGuid().ToString(), Email = email, Token = Guid.NewGuid().ToString("N") };
                    accounts[email] = account;
                }
                account.Name = name ?? account.Name;
                return account;
            }
        }

        private Account Caller(HttpRequest req)
        {
            var header = req.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            var token = header.Substring(7).Trim();
            lock (gate)
                return accounts.Values.FirstOrDefault(a => a.Token == token);
        }

        private SubscriptionInfo ActiveSubscription(string email)
        {
            lock (gate)
                return subscriptions.TryGetValue(email, out var s) && s.EndDate.ToUniversalTime() > DateTime.UtcNow ? s : null;
        }
    }
}
