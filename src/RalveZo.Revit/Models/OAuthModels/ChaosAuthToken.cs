/*
 * Holds an OAuth token reply; RefreshService reads its access token, refresh token and expires_in,
 * then replaces the whole object after each refresh.
 */
namespace RalveZo.Licensing.DotNet.Models
{
    public class ChaosAuthToken
    {
        public string access_token { get; set; }

        public string refresh_token { get; set; }

        public string token_type { get; set; }

        public int expires_in { get; set; }

        public string scope { get; set; }

        public string token_format { get; set; }
    }
}
