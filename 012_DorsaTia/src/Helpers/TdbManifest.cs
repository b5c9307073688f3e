using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Das Inhaltsverzeichnis des Archivs. Liegt als <c>manifest.json</c> im Wurzelverzeichnis
    /// neben <c>Database/…</c>.
    /// <list type="bullet">
    /// <item><see cref="Components"/> – was sich drin befindet und wie viel es ist,</item>
    /// <item><see cref="AppVersion"/> und <see cref="SchemaVersion"/> – ob es zu dieser Anwendung
    /// passt,</item>
    /// <item><see cref="CreatedUtc"/> – wann das Archiv entstand.</item>
    /// </list>
    /// </summary>
    public sealed class TdbManifest
    {
        /// <summary>
        /// Das Format der aktuellen Programmversion.
        /// </summary>
        public const int CurrentFormatVersion = 2;

        /// <summary>Das Format des Archivs.</summary>
        public int FormatVersion { get; set; } = CurrentFormatVersion;

        /// <summary>
        /// Das Erstellungsdatum und die Uhrzeit in der UTC-Zeitzone.
        /// </summary>
        public DateTime CreatedUtc { get; set; }

        /// <summary>
        /// Versionsnummer des Programms.
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Zeichenfolge, die den Rechner kennzeichnet, auf dem das Archiv erstellt wurde.
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Zeichenfolge mit dem Namen des Anwenders.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Versionsnummer der Datenbank.
        /// </summary>
        public int SchemaVersion { get; set; }

        /// <summary>
        /// Was der Behälter enthält.
        /// </summary>
        public List<TdbComponentInfo> Components { get; set; } = new List<TdbComponentInfo>();

        /// <summary>
        /// Liefert die Informationsdaten zur bestimmten Komponente im Archiv.
        /// </summary>
        public TdbComponentInfo Find(TdbComponent component)
        {
            // Lookup ignores case, but FromJson keeps only keys whose spelling matches exactly, so
            // differently cased keys never reach this point.
            string key = component.ToString();
            return Components.FirstOrDefault(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public bool Contains(TdbComponent component) { return Find(component) != null; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static TdbManifest FromJson(string json)
        {
            TdbManifest manifest = JsonConvert.DeserializeObject<TdbManifest>(json);
            // Input that deserializes to null, or a manifest with "Components": null, is rejected
            // instead of returned half-filled.
            if (manifest == null || manifest.Components == null)
                throw new System.IO.InvalidDataException("manifest.json ist leer oder unlesbar.");

            // Unbekannte Schlüssel weg, siehe TdbComponentInfo.Key.
            manifest.Components = manifest.Components
                .Where(c => c != null && Enum.GetNames(typeof(TdbComponent)).Contains(c.Key))
                .ToList();
            // FormatVersion is not checked here. Callers must compare it with CurrentFormatVersion
            // themselves.
            return manifest;
        }
    }
}
