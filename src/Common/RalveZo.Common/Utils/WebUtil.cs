/*
 * WebClient subclass that, while HeadOnly is true, turns outgoing GET requests into HEAD requests
 * so only the response headers are fetched.
 */
using System.Net;

namespace RalveZo.Common.Utils
{
    public static partial class WebUtil
    {
        public class HeadOnlyWebClient : WebClient
        {
            public bool HeadOnly { get; set; }

            protected override WebRequest GetWebRequest(System.Uri address)
            {
                WebRequest webRequest = base.GetWebRequest(address);

                // Requests with any other method, such as POST, pass through unchanged.
                if (this.HeadOnly && webRequest.Method == "GET")
                {
                    webRequest.Method = "HEAD";
                }

                return webRequest;
            }
        }
    }
}
