/*
 * Checks whether the internet can be reached by pinging google.com with a 32-byte payload and a
 * 2-second timeout.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Threading;

namespace CalleLin.Core.Helpers
{
    [ExcludeFromCodeCoverage]
    public class NetworkHelper
    {

        public static bool PingGoogle(bool isRetry = false)
        {
            try
            {
                Ping ping = new Ping();

                string hostnameOrAddress = "google.com";
                byte[] buffer = new byte[32];
                int timeout = 2000;
                PingOptions pingOptions = new PingOptions();

                PingReply pingReply = ping.Send(hostnameOrAddress, timeout, buffer, pingOptions);
                return pingReply.Status == IPStatus.Success;
            }
            catch (Exception)
            {
                // Only an exception triggers a retry, and only once, after a 5-second pause on the
                // calling thread; a reply with any non-success status returns false at once.
                if (isRetry)
                    return false;

                Thread.Sleep(5000);
                return PingGoogle(true);
            }
        }
    }
}
