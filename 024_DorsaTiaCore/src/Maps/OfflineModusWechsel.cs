namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Logik des Offline-Wechsels.<br/>
    /// Merkt den letzten normalen Kartenmodus und nennt das Ziel beim Verlassen des Offline-Modus.
    /// </summary>
    public static class OfflineModusWechsel
    {
        /// <summary>True für beide Offline-Karten, normal oder Nacht.</summary>
        public static bool IstOffline(MapModeEnum modus) =>
            modus == MapModeEnum.OfflineMap || modus == MapModeEnum.OfflineMapNight;

        /// <summary>
        /// Was gemerkt wird: der aktuelle Modus, solange er kein Offline-Modus ist;
        /// sonst bleibt die bisherige Erinnerung.
        /// </summary>
        public static MapModeEnum? WasGemerktWird(MapModeEnum aktuellerModus, MapModeEnum? bisherGemerkt) =>
            IstOffline(aktuellerModus) ? bisherGemerkt : aktuellerModus;

        /// <summary>
        /// Zurück aus dem Offline-Modus: erst das Gemerkte, wenn es nicht offline und verfügbar ist,
        /// sonst der erste verfügbare Nicht-Offline-Modus, zuletzt Road.
        /// </summary>
        public static MapModeEnum Rueckkehrziel(MapModeEnum? gemerkt, IReadOnlyList<MapModeEnum> verfuegbar)
        {
            // The remembered mode wins only if it is available and not offline.
            if (gemerkt is { } m && !IstOffline(m) && verfuegbar.Contains(m)) return m;
            // Otherwise the first non-offline mode in list order is used; an empty or all-offline
            // list gives Road.
            foreach (var kandidat in verfuegbar)
                if (!IstOffline(kandidat)) return kandidat;
            return MapModeEnum.Road;
        }
    }
}
