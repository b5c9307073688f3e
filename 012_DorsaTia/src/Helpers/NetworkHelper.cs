using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Static helper that answers whether the internet is reachable. All state is shared
    /// process-wide and guarded by gate.
    /// </summary>
    public class NetworkHelper
    {
        /// <summary>
        /// Ziele, die parallel geprueft werden. Zuverlaessig ist nur, dass eine Antwort ueberhaupt zurueckkommt -
        /// der Status selbst ist unwichtig.
        /// </summary>
        private static readonly string[] ProbeUrls = new string[]
        {
            "http://www.msftconnecttest.com/connecttest.txt",
            "https://www.google.com/generate_204",
            "https://www.microsoft.com/favicon.ico"
        };

        private static DateTime lastCheckUtc = DateTime.MinValue;
        private static readonly TimeSpan CacheDuration = TimeSpan.FromSeconds(30);
        private static readonly object gate = new object();
        // Pro Probe-Request: Verbindungsaufbau + GET darf zusammen nicht laenger als dieser Wert dauern.
        private const int ProbeTimeoutMs = 3000;
        private static bool? lastResult;

        /// <summary>
        /// isRetry has no effect on the result.
        /// </summary>
        public static bool PingGoogle(bool isRetry = false)
        {
            // Der Parameter wird weiterhin akzeptiert, damit die bestehenden Aufrufer unveraendert bleiben.
            return IsInternetAvailable();
        }

        /// <summary>
        /// Prueft, ob eine Internet-Verbindung besteht.
        /// NetworkInterface.GetIsNetworkAvailable() allein reicht nicht, deshalb laeuft das echte Probing
        /// ueber <see cref="TryReach"/>; Umleitungen werden dabei nicht verfolgt (AllowAutoRedirect ist aus).
        ///
        /// Die letzte Probe-Antwort wird ~<see cref="CacheDuration"/> lang wiedergegeben, damit mehrere
        /// Aktionen in Folge nicht jedes Mal alle Pruefziele befragen. Nach Ablauf des Cache wird neu geprueft.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            lock (gate)
            {
                // A null lastResult means there is no cached answer. Otherwise the answer is
                // reused while it is younger than 30 seconds.
                if (lastResult.HasValue && (DateTime.UtcNow - lastCheckUtc) < CacheDuration)
                {
                    return lastResult.Value;
                }
            }

            // The probe runs outside the lock, so other callers are not blocked for seconds.
            // Callers arriving together may each probe, and the last one to finish overwrites the
            // cached result.
            bool result = CheckConnection();

            lock (gate)
            {
                lastResult = result;
                lastCheckUtc = DateTime.UtcNow;
            }
            return result;
        }

        /// <summary>
        /// Verwirft die gecachte Internet-Erreichbarkeit, damit beim naechsten
        /// IsInternetAvailable() neu geprueft wird.
        /// </summary>
        public static void InvalidateCache()
        {
            lock (gate)
            {
                lastResult = null;
                // MinValue makes the age larger than CacheDuration, in addition to clearing the
                // cached value.
                lastCheckUtc = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Prueft alle <see cref="ProbeUrls"/> PARALLEL und laesst das ERSTE positive Ergebnis gewinnen - sobald
        /// eines Erreichbarkeit bestaetigt, wird NICHT auf die uebrigen gewartet.
        /// </summary>
        private static bool CheckConnection()
        {
            // Schnellcheck zuerst - gibt es kein Netzwerk-Interface mit Verbindung, muessen die Pruefziele
            // gar nicht erst versucht werden.
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    Trace.WriteLine("NetworkHelper: keine Netzwerkverbindung vorhanden.", "Info");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // If the quick check fails, the method does not give up and falls through to the
                // real probes.
                Trace.WriteLine(string.Format("NetworkHelper.GetIsNetworkAvailable failed: {0}", ex), "Error");
            }

            try
            {
                // Parallel starten; reagiert die Gegenseite ueberhaupt (auch ein HTTP-Fehlerstatus zaehlt),
                // gilt die Verbindung.
                Task<bool>[] tasks = new Task<bool>[ProbeUrls.Length];
                for (int i = 0; i < ProbeUrls.Length; i++)
                {
                    string url = ProbeUrls[i];
                    // url is copied per iteration so each lambda gets its own target instead of
                    // sharing the loop variable.
                    tasks[i] = Task.Run(() => TryReach(url));
                }

                // Auf das jeweils naechste fertige Ergebnis warten (hoechstens 4 Sekunden) und sofort den
                // Erfolg zurueckgeben, sobald EINE Antwort positiv ist.
                var remaining = new List<Task<bool>>(tasks);
                while (remaining.Count > 0)
                {
                    Task[] asArray = remaining.ToArray();
                    // The index refers to asArray, which was built from remaining in the same
                    // order, so it also indexes remaining. Each round waits at most 4000 ms and
                    // returns -1 when nothing finishes in that time.
                    int index = Task.WaitAny(asArray, 4000);
                    if (index < 0)
                        break;

                    // Reading Result cannot throw here because TryReach catches every exception
                    // and only returns true or false.
                    if (remaining[index].Result)
                    {
                        // frueher Erfolg - auf die uebrigen Pruefziele wird nicht mehr gewartet.
                        return true;
                    }
                    // Dropping the failed probe keeps it out of the next WaitAny. Once all three
                    // have answered false, the loop ends and the method reports false.
                    remaining.RemoveAt(index);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("NetworkHelper.CheckConnection failed: {0}", ex), "Error");
            }

            Trace.WriteLine("NetworkHelper: keines der Pruefziele war erreichbar.", "Warning");
            return false;
        }

        /// <summary>
        /// Testet, ob ein einzelnes Pruefziel antwortet - wirft KEINE Exception nach aussen. <see cref="WebException.Status"/>
        /// == ProtocolError heisst: der Server hat geantwortet, auch wenn der HTTP-Status ein Fehler ist.
        /// Alle anderen Fehler (z. B. ConnectFailure/Timeout) heissen: nicht erreichbar.
        /// </summary>
        private static bool TryReach(string url)
        {
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = ProbeTimeoutMs;
                request.ReadWriteTimeout = ProbeTimeoutMs;
                // A 3xx reply already proves the server answered, so it counts as reachable
                // without following it.
                request.AllowAutoRedirect = false;
                // Bypasses the local HTTP cache so the answer must come from the network.
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                request.UserAgent = "DorsaTia";
                response = (HttpWebResponse)request.GetResponse();
                return true;
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    // Es gab eine echte HTTP-Antwort (z. B. 404) - der Server ist erreichbar.
                    return true;
                }
                Trace.WriteLine(string.Format("NetworkHelper: {0} nicht erreichbar ({1}).", url, ex.Status), "Info");
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"NetworkHelper: {url} nicht erreichbar ({ex.Message}).", "Info");
                return false;
            }
            finally
            {
                if (response != null)
                {
                    // Closing releases the connection. Otherwise it stays held, and later probes
                    // to the same host can block on the per-host connection limit.
                    response.Close();
                }
            }
        }

        public static async Task<bool> IsInternetAvailableAsync()
        {
            // IsInternetAvailable blocks for up to several seconds, so it is moved to the thread
            // pool.
            return await Task.Run(() => IsInternetAvailable());
        }
    }
}
