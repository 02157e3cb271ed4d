/*
 * Bundles a signed-in user's profile, auth token, entitlement and session in one object;
 * RefreshService assigns a new token to this object in place, so every holder of the same instance
 * sees the refreshed token.
 */
using RalveZo.Licensing.DotNet.Models;

namespace RalveZo.Licensing.DotNet.Models
{
    public class ChaosUser
    {
        public ChaosUserInfo info { get; set; }

        public ChaosAuthToken token { get; set; }

        public ChaosEntitlement entitlement { get; set; }

        public Session session { get; set; }
    }

    public class ChaosUserInfo
    {
        public string email { get; set; }

        public bool email_verified { get; set; }

        public string family_name { get; set; }

        public string given_name { get; set; }

        public string sub { get; set; }
    }
}
