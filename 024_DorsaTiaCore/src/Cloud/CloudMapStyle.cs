using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorsaTia.Core.Cloud
{
    /// <summary>
    /// Voller Cloud-Stil inklusive des Stilinhalts – was Laden holt
    /// (api/mapstyles/{id}). Der Stilinhalt liegt als Zeichenkette vor.
    /// </summary>
    public sealed class CloudMapStyle
    {
        public CloudMapStyleInfo Info { get; set; }

        /// <summary>
        /// Stilinhalt (MapStyleDocument-JSON) als Zeichenkette.
        /// </summary>
        public string StyleJson { get; set; }

        /// <summary>
        /// Null unless the token is a style head and carries "style" as a JSON object; a style sent
        /// as a string is rejected.
        /// </summary>
        internal static CloudMapStyle From(JToken j)
        {
            CloudMapStyleInfo info = CloudMapStyleInfo.From(j);
            JToken style = j?["style"];
            if (info == null || style == null || style.Type != JTokenType.Object)
                return null;
            // Re-serialised indented, so StyleJson need not match the server's text byte for byte.
            return new CloudMapStyle
            {
                Info = info,
                StyleJson = style.ToString(Formatting.Indented),
            };
        }
    }
}
