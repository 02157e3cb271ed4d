/*
 * Stores three base URLs for the licensing service, fixed at construction, and hands back one of
 * them chosen by LicensingUrlType.
 */
namespace RalveZo.Licensing.DotNet.Models
{
    public class LicensingUrl
    {
        private string Production;
        private string LiveTest;
        private string LocalHost;

        public LicensingUrl(string productionUrl, string liveTestUrl, string localHostUrl)
        {
            Production = productionUrl;
            LiveTest = liveTestUrl;
            LocalHost = localHostUrl;
        }

        /// <summary>
        /// Only LocalHostUrls and LiveTestUrls are tested; every other value, including an
        /// undefined enum value, falls through to the production URL.
        /// </summary>
        public string GetUrl(LicensingUrlType type)
        {
            if (type == LicensingUrlType.LocalHostUrls)
            {
                return LocalHost;
            }
            else if (type == LicensingUrlType.LiveTestUrls)
            {
                return LiveTest;
            }
            else return Production;
        }
    }
}
