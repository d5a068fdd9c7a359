/*
 * Wraps the app's HTTP calls in static async methods, each building its own RestClient and
 * RestRequest per call, so no connection or header state is shared between them. Most target the
 * server named by baseUrl and report failure by returning null, false or 0 instead of throwing
 * whenever the status is not the one they expect. Authenticated calls take the token as an
 * argument and send it as a Bearer header. LoadData works differently: it pages through an
 * external programs API, maps each program to a Release with ParseReleases, and has BuildData and
 * AssignGenres group the results into fixed genres for the landing screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Gms.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Nordador.Helpers;
using Nordador.Models;
using Xamarin.Essentials;

namespace Nordador.Data
{
    public static class ServiceHelper
    {
        /// <summary>
        /// Expression-bodied, so the environment variable is read again on every access rather than
        /// once; when it is unset, every request goes to the fixed fallback host.
        /// </summary>
        private static string baseUrl => Environment.GetEnvironmentVariable("NORDADOR_API_URL") ?? "https://api.streamhub.example";

        /// <summary>
        /// Posts the email and name to the token endpoint, with the provider always set to Google,
        /// and returns the body deserialized as a string on 200. Any other outcome yields null, so
        /// callers must treat null as a failed sign-in.
        /// </summary>
        public static async Task<string> Authenticate(string email, string name)
        {
            var client = new RestClient(baseUrl);

            var data = new LoginModel()
            {
                Email = email,
                Name = name,
                Provider = "Google"
            };

            var request = new RestRequest("/token/create", Method.POST);

            request.AddJsonBody(data);

            var response = await client.ExecuteAsync<string>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        /// <summary>
        /// Returns the server's landing payload on 200 and null otherwise; LoadData returns the
        /// same type when it builds the payload from the external API instead.
        /// </summary>
        public static async Task<LandingData> GetLandingData()
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/releases/get5");

            var response = await client.ExecuteAsync<LandingData>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        /// <summary>
        /// Same contract as GetLandingData against the learning endpoint: deserialized LandingData
        /// on 200, null for every other status.
        /// </summary>
        public static async Task<LandingData> GetLearningGenres()
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/releases/getlearning2");

            var response = await client.ExecuteAsync<LandingData>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        public static async Task<Release> GetRelease(long id)
        {
            var client = new RestClient(baseUrl);

            // The id is concatenated straight into the path; a long formats as plain digits with
            // at most a leading minus sign, so no escaping is needed.
            var request = new RestRequest("/releases/getrelease?id=" + id);

            var response = await client.ExecuteAsync<Release>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        /// <summary>
        /// Returns the deserialized list on 200 and null otherwise, so null means failure while an
        /// empty list means the server returned none.
        /// </summary>
        public static async Task<List<Release>> GetReleasedMovie()
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/releases/getmovies");

            var response = await client.ExecuteAsync<List<Release>>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        /// <summary>
        /// Same pattern as GetReleasedMovie, against the learning list endpoint.
        /// </summary>
        public static async Task<List<Release>> GetLearning()
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/releases/getlearning");

            var response = await client.ExecuteAsync<List<Release>>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        public static async Task<List<Release>> Search(string query)
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/releases/search2");

            // The query is lowercased with the current culture before sending, so "Hard Price"
            // goes out as "hard price", encoded by AddQueryParameter; a null query throws
            // NullReferenceException before any request is made.
            request.AddQueryParameter("q", query.ToLower());

            var response = await client.ExecuteTaskAsync<List<Release>>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        /// <summary>
        /// The country travels as a query parameter and defaults to Tanzania when the caller passes
        /// none.
        /// </summary>
        public static async Task<List<SubscriptionPlan>> GetPlans(string country = "Tanzania")
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/subscriptionplans/get");

            request.AddQueryParameter("country", country);

            var response = await client.ExecuteTaskAsync<List<SubscriptionPlan>>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        /// <summary>
        /// Has three outcomes: the subscription on 200, a Subscription with Name set to "Error"
        /// when RestSharp recorded an exception for the request, and null for any other non-200
        /// status. Callers must check Name to tell a failed request apart from a real subscription.
        /// </summary>
        public static async Task<Subscription> CheckSubscription(string token)
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/subscriptions/check");

            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync<Subscription>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            if (response.ErrorException != null)
            {
                return new Subscription() { Name = "Error" };
            }

            return null;
        }

        /// <summary>
        /// Sends the whole stats list as one JSON array with the bearer token; the result is true
        /// only for 200, so a 201 or 204 from the server counts as failure here.
        /// </summary>
        public static async Task<bool> SendViewStats(List<ViewStat> stats, string token)
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/viewstats/post", Method.POST);

            request.AddJsonBody(stats);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }

            return false;
        }

        public static async Task<string> GetPaymentUrl(string duration, string email)
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/payments/requesttigo");

            request.AddQueryParameter("duration", duration);
            request.AddQueryParameter("email", email);

            var response = await client.ExecuteAsync<string>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Returns response.Content, the raw body text, rather than the deserialized Data;
                // this call sends no token, only the duration and email as query parameters.
                return response.Content;
            }

            return null;
        }

        public static async Task<bool> Subscribe(SubscribeModel model, string token)
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/payments/subscribe", Method.POST);

            request.AddJsonBody(model);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The json argument is sent verbatim as the request body with an application/json content
        /// type instead of being serialized from an object, so it must already be valid JSON. A 200
        /// response yields the resulting Subscription, and anything else yields null.
        /// </summary>
        public static async Task<Subscription> VerifyTransactions(string json, string token)
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/payments/verifyGoogle", Method.POST);

            request.AddHeader("Authorization", "Bearer " + token);
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            var response = await client.ExecuteAsync<Subscription>(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            return null;
        }

        /// <summary>
        /// Returns the invoice id read from the "id" field of the JSON object sent back on 200, and
        /// 0 for any other status, so 0 is the failure value and must not be treated as an id.
        /// </summary>
        public static async Task<long> CreatePaypalInvoice(string token, long planId)
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/payments/createpaypalinvoice", Method.GET);

            request.AddQueryParameter("planId", $"{planId}");
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // JObject.Parse throws if a 200 body is not a JSON object, and that exception
                // leaves this method instead of becoming 0.
                var invoice = JObject.Parse(response.Content);

                long invoiceId = (long)invoice["id"];

                return invoiceId;
            }

            return 0;
        }

        /// <summary>
        /// Posts the payment details as JSON with the bearer token and accepts both 201 and 200 as
        /// success. For providers whose name ends in "tanzania", the server body is discarded and a
        /// fixed prompt is returned: locale "sw" gets the first message, and any other locale,
        /// including "sw-TZ", gets the English one. Other providers get the raw body, and failure
        /// gives null.
        /// </summary>
        public static async Task<string> GetSelcomInstructions(string token, string currency, string duration, string email, string provider, string phone, string locale)
        {
            // Anonymous-object property names become the JSON keys, so renaming one changes the
            // field the server receives; locale is never sent.
            var parameters = new
            {
                currency = currency,
                duration = duration,
                email = email,
                provider = provider,
                phone = phone
            };

            var client = new RestClient(baseUrl);

            var request = new RestRequest("/payments/launchselcom", Method.POST);

            request.AddJsonBody(parameters);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.OK)
            {
                // EndsWith is case-sensitive here, so a provider ending in "Tanzania" falls
                // through to the raw body; a null provider throws at this point, but only after a
                // successful response.
                if (provider.EndsWith("tanzania"))
                {
                    if (locale == "sw")
                    {
                        return "Tafadhali ingiza PIN kwenye simu yako kukamilisha malipo";
                    }

                    return "Please enter your mobile money PIN to complete the transaction";
                }

                return response.Content;
            }

            return null;
        }

        /// <summary>
        /// Same flow, JSON fields and fixed prompts as GetSelcomInstructions, posting to a
        /// different launch endpoint.
        /// </summary>
        public static async Task<string> GetTigoInstructions(string token, string currency, string duration, string email, string provider, string phone, string locale)
        {
            var parameters = new
            {
                currency = currency,
                duration = duration,
                email = email,
                provider = provider,
                phone = phone
            };

            var client = new RestClient(baseUrl);

            var request = new RestRequest("/payments/launchtigo", Method.POST);

            request.AddJsonBody(parameters);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.OK)
            {
                if (provider.EndsWith("tanzania"))
                {
                    if (locale == "sw")
                    {
                        return "Tafadhali ingiza PIN kwenye simu yako kukamilisha malipo";
                    }

                    return "Please enter your mobile money PIN to complete the transaction";
                }

                return response.Content;
            }

            return null;
        }

        /// <summary>
        /// Sends the same JSON fields as the other launch methods but takes no locale and returns
        /// no fixed prompt; only 200 counts as success, so a 201 yields null.
        /// </summary>
        public static async Task<string> GetDpoInstructions(string token, string currency, string duration, string email, string provider, string phone)
        {
            var parameters = new
            {
                currency = currency,
                duration = duration,
                email = email,
                provider = provider,
                phone = phone
            };

            var client = new RestClient(baseUrl);

            var request = new RestRequest("/payments/launchdpo", Method.POST);

            request.AddJsonBody(parameters);
            request.AddHeader("Authorization", "Bearer " + token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Removes every double-quote character from the body, so a body of "abc" including
                // its quotes comes back as abc; any quotes inside the value are removed too.
                return response.Content.Replace("\"", "");
            }

            return null;
        }

        /// <summary>
        /// Posts device and profile details as JSON without a token and returns true only on 200.
        /// Unlike the other methods, any exception thrown while executing the request is caught and
        /// turned into false.
        /// </summary>
        public static async Task<bool> RegisterPaymentAccount(string email, string name, string deviceToken, string deviceId, string platform, string country, string language, string model, string product, string osVersion, string referral)
        {
            var client = new RestClient(baseUrl);

            var request = new RestRequest("/payments/register", Method.POST);

            // The last member takes its variable's name, so it is sent as "referral", just as the
            // other members are sent under their explicit names.
            var data = new
            {
                name = name,
                email = email,
                deviceToken = deviceToken,
                deviceId = deviceId,
                platform = platform,
                country = country,
                language = language,
                model = model,
                product = product,
                osVersion = osVersion,
                referral
            };

            request.AddJsonBody(data);

            try
            {
                var response = await client.ExecuteAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Sent verbatim as the Authorization header on each programs page request, with no Bearer
        /// prefix, unlike the app's own endpoints.
        /// </summary>
        private const string uscreenApiKey = "YOUR_USCREEN_API_KEY";

        /// <summary>
        /// Builds landing data from the external programs API instead of the app's own server. It
        /// reads pages 1 through 5 only, so titles beyond page five never appear. A failed page is
        /// skipped silently, and the results are still built from whatever pages succeeded; with
        /// none, the result is null.
        /// </summary>
        public static async Task<LandingData> LoadData()
        {
            // This client has its own absolute base address, so baseUrl and NORDADOR_API_URL have
            // no effect on LoadData.
            var client = new RestClient("https://uscreen.io/publisher_api/v1");

            var releases = new List<Release>();

            // Pages are fetched one after another, each awaited before the next request starts, so
            // the total time grows with the page count.
            for (int i = 1; i <= 5; i++)
            {
                var request = new RestRequest("programs", Method.GET);

                // For a GET, RestSharp puts this parameter in the query string, e.g.
                // programs?page=3 on the third pass.
                request.AddParameter("page", i);
                request.AddHeader("Authorization", uscreenApiKey);

                var response = await client.ExecuteTaskAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 body that is not a JSON array makes ParseReleases throw, and that
                    // exception leaves LoadData instead of skipping the page the way non-200
                    // statuses are skipped.
                    var releasesPage = ParseReleases(response.Content);

                    releases.AddRange(releasesPage);
                }
            }

            // If every page fails, the load fails as a whole, as GetLandingData does.
            if (releases.Count == 0)
                return null;
            return BuildData(releases);
        }

        /// <summary>
        /// Maps a JSON array of program objects to Releases, keeping only the id, title,
        /// description and the two poster URLs; an element that is not an object makes the cast
        /// throw.
        /// </summary>
        private static List<Release> ParseReleases(string json)
        {
            var releases = new List<Release>();

            var programs = JArray.Parse(json);

            foreach (var program in programs)
            {
                var obj = (JObject)program;

                // A string cast of a missing key gives null, so a program without a title or
                // description yields a null Title or Synopsis, and a null Title matches nothing in
                // AssignGenres.
                var release = new Release()
                {
                    Id = (int)obj["id"],
                    Title = (string)obj["title"],
                    Synopsis = (string)obj["description"],
                    Covers = new List<Cover>()
                };

                var mainPoster = (string)obj["main_poster_url"];
                var secondaryPoster = (string)obj["secondary_poster_url"];

                // Covers are added main first, then secondary, so a release has zero, one or two
                // covers, all marked landscape and using the same URL for image and thumbnail.
                if (mainPoster != null)
                {
                    release.Covers.Add(new Cover()
                    {
                        Image = mainPoster,
                        Orientation = Orientation.Landscape,
                        Thumbnail = mainPoster,
                        ReleaseId = release.Id
                    });
                }

                if (secondaryPoster != null)
                {
                    release.Covers.Add(new Cover()
                    {
                        Image = secondaryPoster,
                        Orientation = Orientation.Landscape,
                        Thumbnail = secondaryPoster,
                        ReleaseId = release.Id
                    });
                }

                releases.Add(release);
            }

            return releases;
        }

        /// <summary>
        /// Creates nine genre buckets, fills them through AssignGenres, then passes each genre list
        /// and the full list to ListShuffler.Shuffle. The featured Release is whatever is first in
        /// releases after that call, so at least one release is required, which LoadData ensures.
        /// </summary>
        private static LandingData BuildData(List<Release> releases)
        {
            var topRated = new Genre()
            {
                Id = 1,
                Name = "Top rated",
                SwahiliName = "Top rated",
                Releases = new List<Release>()
            };

            var newRelease = new Genre()
            {
                Id = 2,
                Name = "New Release",
                SwahiliName = "Mpya",
                Releases = new List<Release>()
            };

            var popular = new Genre()
            {
                Id = 3,
                Name = "Popular",
                SwahiliName = "Maarufu",
                Releases = new List<Release>()
            };

            var series = new Genre()
            {
                Id = 4,
                Name = "Series",
                SwahiliName = "Tamthilia",
                Releases = new List<Release>()
            };

            var adventure = new Genre()
            {
                Id = 5,
                Name = "Adventure",
                SwahiliName = "Adventure",
                Releases = new List<Release>()
            };

            var spiritual = new Genre()
            {
                Id = 6,
                Name = "Spiritual",
                SwahiliName = "Kiroho",
                Releases = new List<Release>()
            };

            var drama = new Genre()
            {
                Id = 7,
                Name = "Drama",
                SwahiliName = "Filamu",
                Releases = new List<Release>()
            };

            var comedy = new Genre()
            {
                Id = 1,
                Name = "Comedy",
                SwahiliName = "Vichekesho",
                Releases = new List<Release>()
            };

            var old = new Genre()
            {
                Id = 1,
                Name = "Old Movies",
                SwahiliName = "Zilipendwa",
                Releases = new List<Release>()
            };

            // Order matters here: AssignGenres addresses Top rated, New Release and Popular by
            // index 0, 1 and 2, so inserting or moving a genre ahead of them changes where titles
            // land. Only those three receive releases, and the other six stay empty.
            var genres = new List<Genre>() { topRated, newRelease, popular, series, adventure, spiritual, drama, comedy, old };

            foreach (var release in releases)
            {
                AssignGenres(genres, release);
            }

            foreach (var genre in genres)
            {
                ListShuffler.Shuffle(genre.Releases);
            }

            // The full list is shuffled after the genre lists were filled, so it leaves what each
            // genre holds unchanged and only decides which release lands at index 0.
            ListShuffler.Shuffle(releases);

            var data = new LandingData()
            {
                Release = releases[0],
                Genres = genres
            };

            return data;
        }

        /// <summary>
        /// Places a release in genre lists by exact, case-sensitive title match. Each branch is an
        /// independent if, so one title can match several of them. A title that matches no branch
        /// stays out of every genre but can still become the featured release.
        /// </summary>
        private static void AssignGenres(List<Genre> genres, Release release)
        {
            if (release.Title == "Tausi")
            {
                genres[0].Releases.Add(release);
                genres[1].Releases.Add(release);
            }

            if (release.Title == "Mahaba Marhaba")
            {
                genres[0].Releases.Add(release);
                genres[1].Releases.Add(release);
            }
            if (release.Title == "Imevuja")
            {
                genres[0].Releases.Add(release);
                genres[1].Releases.Add(release);
            }
            if (release.Title == "Najifunga Kupanga")
            {
                genres[0].Releases.Add(release);
            }
            if (release.Title == "Siyabonga")
            {
                genres[0].Releases.Add(release);
            }
            // Rebecca also matches the later Rebecca check, so it is added to New Release twice
            // and appears there two times.
            if (release.Title == "Rebecca")
            {
                genres[0].Releases.Add(release);
                genres[1].Releases.Add(release);
                genres[2].Releases.Add(release);
            }

            // The lowercase k must match the program title exactly; "Kiu ya Kisasi" would match
            // nothing.
            if (release.Title == "kiu ya Kisasi")
            {
                genres[0].Releases.Add(release);
            }

            if (release.Title == "Hard Price")
            {
                genres[0].Releases.Add(release);
            }

            if (release.Title == "Mshahara wa Kwanza")
            {
                genres[0].Releases.Add(release);
            }
            if (release.Title == "Rebecca")
            {
                genres[1].Releases.Add(release);
            }

            if (release.Title == "Toba Halisi")
            {
                genres[1].Releases.Add(release);
            }
            if (release.Title == "Malipo ya Mtoto")
            {
                genres[1].Releases.Add(release);
            }
            if (release.Title == "Lost Sons")
            {
                genres[1].Releases.Add(release);
            }
            if (release.Title == "Mwaka wa Tabu")
            {
                genres[1].Releases.Add(release);
            }
            if (release.Title == "Sio wa nchi hii")
            {
                genres[2].Releases.Add(release);
            }
            if (release.Title == "Chicken Head")
            {
                genres[2].Releases.Add(release);
            }
            if (release.Title == "Hukumu ya Ndoa")
            {
                genres[2].Releases.Add(release);
            }
            if (release.Title == "The Gate Keeper")
            {
                genres[2].Releases.Add(release);
            }
        }
    }
}
