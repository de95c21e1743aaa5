/*
 * Looks up this machine's own host name through DNS and picks an IPv4 address from what comes
 * back, returning "?" when there is none.
 */
using System.Net;

namespace Belsarel.Utilities
{
    public static class Networking
    {
        /// <summary>
        /// Uses DNS to determine the local computer's ip-address.
        /// </summary>
        public static string getLocalIP()
        {
            IPHostEntry host;
            string localIP = "?";
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                // Each IPv4 match overwrites the previous one, so the last IPv4 address in the
                // list is returned.
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    localIP = ip.ToString();
                }
            }
            return localIP;
        }
    }
}
