/*
 * Builds the licence server's endpoint addresses and sends its OAuth and session requests. Every
 * address is derived per URL type from ServerBaseUrl plus a path, so one LicensingUrlType argument
 * picks production, live-test or local for each call. GetTokenFromCode, GetUserInfo,
 * GetSessionAndEntitlement and SendHeartbeat all go through Send. Send adds the bearer token when
 * one is given. It turns non-success status codes, timeouts, transport errors and unreadable JSON
 * into failed Results.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalveZo.Licensing.DotNet.Models;

namespace RalveZo.Licensing.DotNet.Services
{
    /// <summary>
    /// The calls to the vendor's identity and licence server. Each URL type has a base address: the production and live-test
    /// servers' are fixed; only the local one (GLYPH_LICENSING_LOCALHOST_URL, http://localhost:5137 by default) is a setting, which tests point at.
    /// </summary>
    public static class LicensingService
    {
        /// <summary>
        /// Sent as client_id in the authorization-code exchange.
        /// </summary>
        public const string ClientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// Sent as redirect_uri in the token exchange; OAuth 2.0 requires it to equal the redirect
        /// URI that the login request used.
        /// </summary>
        public const string RedirectUri = "http://localhost:8080";

        /// <summary>
        /// Rebuilt on every access, so the next call sees a change to
        /// GLYPH_LICENSING_LOCALHOST_URL. A trailing slash is trimmed so that appended paths do not
        /// double it. An unset or empty variable falls back to the built-in local default.
        /// </summary>
        public static LicensingUrl ServerBaseUrl => new LicensingUrl(
            "https://licensing.vendor.example",
            "https://licensing-test.vendor.example",
            Environment.GetEnvironmentVariable("GLYPH_LICENSING_LOCALHOST_URL") is string local && local.Length > 0 ? local.TrimEnd('/') : "http://localhost:5137");

        /// <summary>
        /// Appends one path to each of the three base addresses, keeping them in step; an empty
        /// path leaves the bases as they are.
        /// </summary>
        private static LicensingUrl WithPath(string path) => new LicensingUrl(
            ServerBaseUrl.GetUrl(LicensingUrlType.ProductionUrls) + path,
            ServerBaseUrl.GetUrl(LicensingUrlType.LiveTestUrls) + path,
            ServerBaseUrl.GetUrl(LicensingUrlType.LocalHostUrls) + path);

        /// <summary>
        /// Each of these is rebuilt from ServerBaseUrl on every access; callers of ChaosApiBaseUrl
        /// append their own /api/v2/... routes.
        /// </summary>
        public static LicensingUrl ChaosLoginBaseUrl => WithPath("/oauth2/authorize");
        public static LicensingUrl ChaosLogoutBaseUrl => WithPath("/oauth2/logout");
        public static LicensingUrl ChaosTokenUrl => WithPath("/oauth2/token");
        public static LicensingUrl ChaosUserInfoUrl => WithPath("/oauth2/userinfo");
        public static LicensingUrl ChaosApiBaseUrl => WithPath(string.Empty);

        /// <summary>
        /// Trades the authorization code from the login redirect for tokens.
        /// </summary>
        public static async Task<Result<ChaosAuthToken>> GetTokenFromCode(string code, LicensingUrlType urlType)
        {
            // The standard authorization-code grant form.
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["client_id"] = ClientId,
                ["redirect_uri"] = RedirectUri
            });
            // No bearer token here, since the code is the credential; null tells Send to skip the
            // Authorization header.
            return await Send<ChaosAuthToken>(new HttpRequestMessage(HttpMethod.Post, ChaosTokenUrl.GetUrl(urlType)) { Content = form }, null);
        }

        /// <summary>
        /// A GET with the access token; the JSON body is deserialized straight into ChaosUserInfo.
        /// </summary>
        public static Task<Result<ChaosUserInfo>> GetUserInfo(string accessToken, LicensingUrlType urlType) =>
            Send<ChaosUserInfo>(new HttpRequestMessage(HttpMethod.Get, ChaosUserInfoUrl.GetUrl(urlType)), accessToken);

        /// <summary>
        /// Starts a licence session for the product; the server answers the session and the user's entitlement.
        /// </summary>
        public static async Task<Result<(Session, object)>> GetSessionAndEntitlement(LicenseStateManager licenseManager, string accessToken, LicensingUrlType urlType)
        {
            // The product id goes out as the enum's number, e.g. ProductIds.Glyph becomes 1.
            var body = JsonConvert.SerializeObject(new
            {
                product_id = (int)licenseManager.ProductId,
                addin_version = licenseManager.AddinVersion,
                host_version = licenseManager.RevitVersion
            });
            var request = new HttpRequestMessage(HttpMethod.Post, ChaosApiBaseUrl.GetUrl(urlType) + "/api/v2/sessions")
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
            // Read as a raw JObject because the answer is picked apart by key below.
            var answer = await Send<JObject>(request, accessToken);
            if (!answer.Success)
                return Result<(Session, object)>.CreateFailedResult(answer.Error);
            var session = answer.Value["session"]?.ToObject<Session>();
            // The entitlement is read from the "entitlement" key as ChaosEntitlement. When that
            // key is absent, the "license" key is read as LicenseInfo instead, so callers must
            // check the runtime type. With neither key, the entitlement is null.
            object entitlement = answer.Value["entitlement"]?.ToObject<ChaosEntitlement>() ?? (object)answer.Value["license"]?.ToObject<LicenseInfo>();
            // A missing session fails the whole call even when an entitlement came back; a missing
            // entitlement does not.
            return session == null
                ? Result<(Session, object)>.CreateFailedResult("The licence server answered no session.")
                : Result<(Session, object)>.CreateSuccessfulResult((session, entitlement));
        }

        /// <summary>
        /// Tells the server the session is still in use.
        /// </summary>
        public static async Task<Result> SendHeartbeat(Session session, string accessToken, LicensingUrlType urlType)
        {
            // Only success matters here; the response body is not read beyond its status.
            var answer = await Send<JObject>(new HttpRequestMessage(HttpMethod.Post,
                ChaosApiBaseUrl.GetUrl(urlType) + $"/api/v2/sessions/{session.session_id}/heartbeat"), accessToken);
            return answer.Success ? Result.CreateSuccessfulResult() : Result.CreateFailedResult(answer.Error);
        }

        /// <summary>
        /// Sends the request; a refusal comes back as a failed result carrying the server's "error" text.
        /// </summary>
        private static async Task<Result<T>> Send<T>(HttpRequestMessage request, string accessToken)
        {
            // Each call gets its own client with a 30-second timeout; a timeout surfaces as
            // TaskCanceledException and becomes a failed result below.
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                try
                {
                    // A null token means an anonymous request, as in the token exchange.
                    if (accessToken != null)
                        request.Headers.Add("Authorization", "Bearer " + accessToken);
                    using (var response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // On a non-2xx status, the server's own error text is preferred; otherwise
                        // the message reads, e.g., "The licence server answered 401."
                        if (!response.IsSuccessStatusCode)
                            return Result<T>.CreateFailedResult(ReadError(text) ?? $"The licence server answered {(int)response.StatusCode}.");
                        // A body that is not valid JSON for T throws JsonException, which the
                        // catch below turns into a failed result.
                        return Result<T>.CreateSuccessfulResult(JsonConvert.DeserializeObject<T>(text));
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException)
                {
                    // Only these three exception kinds are converted; any other exception
                    // propagates to the caller.
                    return Result<T>.CreateFailedResult(e.Message);
                }
            }
        }

        /// <summary>
        /// Accepts both {"error":"text"} and {"error":{"message":"text"}}; any other shape gives
        /// null, so Send falls back to the status code.
        /// </summary>
        private static string ReadError(string text)
        {
            try
            {
                var error = JObject.Parse(text)["error"];
                return error?.Type == JTokenType.String ? error.ToString() : error?["message"]?.ToString();
            }
            catch (JsonException)
            {
                // The body is not a JSON object, so no error text can be extracted.
                return null;
            }
        }
    }
}
