using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Model;

namespace RalveZo.Glyph.Analytics
{
    public class AnalyticsEventParam
    {
        public AnalyticsEventParam(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    /// <summary>
    /// What a poster sends with every event; the web UI gets it to post its own events the same way.
    /// </summary>
    public class AnalyticsPosterSettings
    {
        public string MeasurementId { get; set; }
        public string ApiSecret { get; set; }
        public string Endpoint { get; set; }
        public string ClientId { get; set; }
        public string UserId { get; set; }
        public Dictionary<string, string> CommonParams { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Posts app events as JSON (the measurement-protocol shape: client id, user id and named events with parameters) to the
    /// endpoint in the setting GLYPH_ANALYTICS_URL. A poster without a real measurement id sends nothing, and nothing is sent
    /// unless analytics are enabled (the user accepted them and the company did not turn them off).
    /// </summary>
    public class RevitAnalyticsPoster
    {
        public const string PlaceholderMeasurementId = "YOUR_ANALYTICS_MEASUREMENT_ID";
        private const int MaxParamLength = 100;
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public RevitAnalyticsPoster(string measurementId, string apiSecret, string product, string appVersion, string clientId, string userId,
            string revitVersion, string revitBuild, string revitLanguage, string licenseStatus)
        {
            AnalyticsPoster = new AnalyticsPosterSettings
            {
                MeasurementId = measurementId,
                ApiSecret = apiSecret,
                Endpoint = Environment.GetEnvironmentVariable("GLYPH_ANALYTICS_URL") is string url && url.Length > 0 ? url : "https://www.google-analytics.com/mp/collect",
                ClientId = clientId,
                UserId = userId,
                CommonParams = new Dictionary<string, string>
                {
                    ["product"] = product,
                    ["app_version"] = appVersion,
                    ["revit_version"] = revitVersion,
                    ["revit_build"] = revitBuild,
                    ["revit_language"] = revitLanguage,
                    ["license_status"] = licenseStatus
                }
            };
        }

        public AnalyticsPosterSettings AnalyticsPoster { get; }

        public bool CanSend => !string.IsNullOrEmpty(AnalyticsPoster.MeasurementId) && AnalyticsPoster.MeasurementId != PlaceholderMeasurementId;

        /// <summary>
        /// Posts one event with its status and parameters (each cut to 100 characters when asked). The send runs in the
        /// background unless <paramref name="waitForResult"/>; failures to send are swallowed, as analytics must never break a task.
        /// </summary>
        public Task PostRevitAnalyticsEvent(string eventName, AnalyticsEventStatus status, IEnumerable<AnalyticsEventParam> eventParams,
            bool capErrorLines = false, bool waitForResult = false)
        {
            if (!CanSend || !GlyphState.Instance.AreAnalyticsEnabled)
                return Task.CompletedTask;
            var parameters = AnalyticsPoster.CommonParams.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value);
            parameters["status"] = status.ToString();
            foreach (var p in eventParams ?? Enumerable.Empty<AnalyticsEventParam>())
                parameters[p.Name] = capErrorLines && p.Value != null && p.Value.Length > MaxParamLength ? p.Value.Substring(0, MaxParamLength) : p.Value;
            var body = JsonConvert.SerializeObject(new
            {
                client_id = AnalyticsPoster.ClientId,
                user_id = AnalyticsPoster.UserId,
                events = new[] { new { name = eventName, @params = parameters } }
            });
            var send = Send(body);
            if (waitForResult) send.Wait();
            return send;
        }

        /// <summary>
        /// An event as the older UI reports it: its category (the event's name), what happened, whether a button did it, and the
        /// kind and number of elements processed.
        /// </summary>
        public Task TriggerAnalyticsEvent(string category, string description, bool isButton, string elemProcessedType = null, int elemProcessedCount = 0) =>
            PostRevitAnalyticsEvent(category.Replace(" ", string.Empty), AnalyticsEventStatus.Success, new[]
            {
                new AnalyticsEventParam(EventProperty.details.ToString(), description),
                new AnalyticsEventParam("button", isButton.ToString()),
                new AnalyticsEventParam("elements", $"{elemProcessedCount} {elemProcessedType}".Trim())
            }, true);

        private async Task Send(string body)
        {
            try
            {
                var url = $"{AnalyticsPoster.Endpoint}?measurement_id={Uri.EscapeDataString(AnalyticsPoster.MeasurementId)}&api_secret={Uri.EscapeDataString(AnalyticsPoster.ApiSecret ?? string.Empty)}";
                using (var response = await Client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")).ConfigureAwait(false))
                {
                }
            }
            catch (Exception)
            {
                // analytics is best effort
            }
        }
    }
}
