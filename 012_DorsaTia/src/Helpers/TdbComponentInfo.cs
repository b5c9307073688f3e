using System.ComponentModel;
using Newtonsoft.Json;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Inhalt einer Komponente im Archiv – was die Übersicht anzeigt, bevor man
    /// zurückspielt.
    /// </summary>
    public sealed class TdbComponentInfo
    {
        /// <summary>
        /// Name des <see cref="TdbComponent"/>.
        /// </summary>
        /// <remarks>
        /// Bewusst kein Aufzählwert, sondern der Name: Unbekannte Einträge lassen sich
        /// so beim Einlesen aussortieren (<see cref="TdbManifest.FromJson"/>), statt dass
        /// das Einlesen scheitert.
        /// </remarks>
        public string Key { get; set; }

        /// <summary>
        /// Anzahl der Datensätze (Tracks, Routen oder POIs).
        /// </summary>
        public int RowCount { get; set; }

        /// <summary>
        /// Anzahl der mitgeführten Typen.
        /// </summary>
        public int TypeCount { get; set; }

        /// <summary>
        /// Anzahl der mitgeführten Kategorien.
        /// </summary>
        public int CategoryCount { get; set; }

        /// <summary>Anzahl der Dateien im Archiv.</summary>
        public int FileCount { get; set; }

        /// <summary>Größe der enthaltenen Dateien in Byte.</summary>
        public long Bytes { get; set; }

        /// <summary>
        /// Wandelt <see cref="Key"/> in die <see cref="TdbComponent"/> um, die der Zeichenkette entspricht.
        /// </summary>
        [JsonIgnore]
        public TdbComponent Component { get { return (TdbComponent)System.Enum.Parse(typeof(TdbComponent), Key); } }

        public static TdbComponentInfo For(TdbComponent component)
        {
            // Key holds the exact enum name, which is what FromJson's filter and Component expect.
            return new TdbComponentInfo { Key = component.ToString() };
        }
    }
}
