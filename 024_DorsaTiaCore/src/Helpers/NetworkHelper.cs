/*
 * Tests network reachability with one blocking ping to a public host; only an exception leads to a
 * single retry after five seconds, so the caller's thread can be held for several seconds.
 */
using System.Net.NetworkInformation;

namespace DorsaTia.Core.Helpers
{
    public class NetworkHelper
    {
        public static bool PingGoogle( bool isRetry = false )
        {
            try
            {
                Ping pingSender = new();
                string host = "google.com";
                byte[] buffer = new byte[ 32 ];
                int timeout = 2000;
                PingOptions pingOptions = new();

                PingReply reply = pingSender.Send( host, timeout, buffer, pingOptions );
                // A reply with any status other than Success, such as a timeout, returns false at
                // once without a retry.
                return ( reply.Status == IPStatus.Success );
            }
            catch( System.Exception )
            {
                if( isRetry ) return false;
                System.Threading.Thread.Sleep( 5000 ); // 5 Sekunden pausieren
                return PingGoogle( isRetry: true );// nach 5 Sek. erneut versuchen; schlägt auch das fehl, wird false geliefert.
            }
        }
    }
}
