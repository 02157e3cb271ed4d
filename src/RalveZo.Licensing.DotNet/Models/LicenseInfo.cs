/*
 * Maps a license-status JSON reply through Newtonsoft.Json attributes: floating seat availability,
 * a status read by LicenseStatusJsonConverter, and the trial end kept as raw text.
 */
using Newtonsoft.Json;

namespace RalveZo.Licensing.DotNet.Models
{
    public class LicenseInfo
    {
        [JsonProperty("no_floating_seats_available")]
        public bool NoFloatingSeatsAvailable { get; set; }

        [JsonProperty("status")]
        [JsonConverter(typeof(LicenseStatusJsonConverter))]
        public LicenseStatus Status { get; set; }

        [JsonProperty("trial_end")]
        public string TrialEnd { get; set; }

        [JsonConstructor]
        public LicenseInfo()
        { }
    }
}
