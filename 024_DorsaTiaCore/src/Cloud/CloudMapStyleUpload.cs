namespace DorsaTia.Core.Cloud
{
    /// <summary>
    /// Was der Client zum Speichern in eine Cloud-Sammlung schickt
    /// (siehe api/mapstyles): Stilinhalt, Name, Vorschauen
    /// und die Basisversion gegen optimistische Nebenläufigkeit.
    /// </summary>
    public sealed class CloudMapStyleUpload
    {
        /// <summary>
        /// Id des Cloud-Stils.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// A null Name, Device or Product is sent as an empty form field.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Stilinhalt nach v8 (sources, layers, sprite …).
        /// </summary>
        public string StyleJson { get; set; }

        /// <summary>
        /// Tagansicht als PNG; null oder leer wird nicht mitgeschickt.
        /// </summary>
        public byte[] DayPng { get; set; }

        /// <summary>
        /// Nachtansicht als PNG; optional, gleiche Regel wie bei Tag.
        /// </summary>
        public byte[] NightPng { get; set; }

        public string Device { get; set; }
        public string Product { get; set; }

        /// <summary>
        /// Version, auf der der Client basiert; der Server verweigert
        /// bei Abweichung als Konflikt.
        /// </summary>
        public int BaseVersion { get; set; }

        /// <summary>
        /// Sent as the form field "force" with the text "true" or "false".
        /// </summary>
        public bool Force { get; set; }
    }
}
