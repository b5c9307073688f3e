using System;
using System.Diagnostics;
using System.Net;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Sends the application identification with every HTTP request that is created through
    /// <see cref="WebRequest"/>.
    /// </summary>
    public sealed class TileRequestUserAgent : IWebRequestCreate
    {
        private static readonly object gate = new object();
        /// <summary>
        /// Set only after both prefixes are registered. If registration fails, a later call tries
        /// again.
        /// </summary>
        private static bool isRegistered;

        /// <summary>
        /// The identification that is sent.
        /// </summary>
        public static string UserAgent { get; private set; } = "DorsaTia/" +
            VersionHelper.GetDisplayText() + " (+https://www.routeplanner.example)";

        /// <summary>
        /// Registers the identification for all HTTP requests. Takes effect once.
        /// </summary>
        public static void Register()
        {
            // The lock keeps concurrent callers from registering twice.
            lock(gate)
            {
                if(isRegistered)
                {
                    return;
                }
                try
                {
                    var creator = new TileRequestUserAgent();
                    // Replaces the framework's creators for both schemes, for every request made
                    // through WebRequest.Create in this process.
                    WebRequest.RegisterPrefix("http://", creator);
                    WebRequest.RegisterPrefix("https://", creator);
                    isRegistered = true;
                    Trace.WriteLine("TileRequestUserAgent: Kennung gesetzt: " + UserAgent, "Info");
                }
                catch(Exception ex)
                {
                    Trace.WriteLine(string.Format("TileRequestUserAgent.Register failed: {0}", ex), "Error");
                }
            }
        }

        /// <summary>
        /// Creates the request and sets the identification when none is set.
        /// </summary>
        /// <param name="uri">The target.</param>
        /// <returns>The request.</returns>
        public WebRequest Create(Uri uri)
        {
            // CreateHttp does not go through the prefix registry, so this call cannot loop back
            // into Create.
            var request = WebRequest.CreateHttp(uri);
            try
            {
                // A user agent the caller already set is left unchanged.
                if(string.IsNullOrEmpty(request.UserAgent))
                {
                    request.UserAgent = UserAgent;
                }
            }
            catch(Exception ex)
            {
                // If setting the header fails, the request is still returned, just without the
                // identification.
                Trace.WriteLine(string.Format("TileRequestUserAgent.Create failed: {0}", ex), "Warning");
            }
            return request;
        }
    }
}
