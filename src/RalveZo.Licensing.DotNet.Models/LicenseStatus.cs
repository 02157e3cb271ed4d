using System;
using System.Linq;
using Newtonsoft.Json;

namespace RalveZo.Licensing.DotNet.Models
{
    /// <summary>
    /// Where the licence server puts a user's licence. Only Active and Trialing let the user work.
    /// </summary>
    public enum LicenseStatus
    {
        Unknown,
        Active,
        Trialing,
        Expired,
        PastDue,
        Canceled,
        NoSeatsAvailable,
        TooManySessions
    }

    public enum LicensingUrlType
    {
        ProductionUrls,
        LiveTestUrls,
        LocalHostUrls
    }

    /// <summary>
    /// Reads and writes the licence server's status words ("active", "trialing", "past_due", ...); an unknown word reads as Unknown.
    /// </summary>
    public class LicenseStatusJsonConverter : JsonConverter<LicenseStatus>
    {
        public override void WriteJson(JsonWriter writer, LicenseStatus value, JsonSerializer serializer) => writer.WriteValue(ToWord(value));

        public override LicenseStatus ReadJson(JsonReader reader, Type objectType, LicenseStatus existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var word = reader.Value?.ToString() ?? string.Empty;
            return Enum.GetValues(typeof(LicenseStatus)).Cast<LicenseStatus>().FirstOrDefault(s => ToWord(s) == word.ToLowerInvariant());
        }

        private static string ToWord(LicenseStatus status) =>
            string.Concat(status.ToString().Select((c, i) => i > 0 && char.IsUpper(c) ? "_" + char.ToLowerInvariant(c) : char.ToLowerInvariant(c).ToString()));
    }
}
