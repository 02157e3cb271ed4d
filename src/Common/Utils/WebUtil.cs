/*
 * Network helpers: CheckUrlIsValid reports whether a HeadOnlyWebClient request to the URL
 * completes, and GetLocalIPAddress returns the first IPv4 address in the local host's DNS entry.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace RalveZo.Common.Utils
{
    public static partial class WebUtil
    {
        public static bool CheckUrlIsValid(string url)
        {
            bool result = false;
            using (HeadOnlyWebClient hoClient = new HeadOnlyWebClient())
            {
                hoClient.HeadOnly = true;
                try
                {
                    // Any exception from the request is swallowed and leaves the result false; the
                    // returned text is not inspected.
                    string availableData = hoClient.DownloadString(url);
                    result = true;
                }
                catch
                {
                    // Failed to download.
                }
            }
            return result;
        }

        public static string GetLocalIPAddress()
        {
            foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                // Only IPv4 entries qualify, so a host with only IPv6 addresses, or with none,
                // reaches the throw.
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }
    }
}
