namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Entscheidet, ob für ein Profil eine Offline-Karte vorliegt und welche Netzkarte sie sonst ersetzt.
    /// <para>Reine Logik ohne Abhängigkeit von der Oberfläche.</para>
    /// </summary>
    public static class ProfilKartenErsatz
    {
        /// <summary>
        /// True, wenn die Weltkarte installiert ist oder mindestens eine Region im Ausschnitt liegt.
        /// </summary>
        public static bool HatOfflineKarte(bool weltkarteInstalliert, IReadOnlyCollection<string> regionenImAusschnitt) =>
            weltkarteInstalliert || regionenImAusschnitt.Count > 0;

        /// <summary>
        /// Welcher Netz-Modus für die fehlende Offline-Karte eintritt.
        /// <para>Ohne Pro-Lizenz OpenStreetMap; sonst HereRoadDark für die Nacht-Offline-Karte
        /// und HereStandard für die übrigen.</para>
        /// </summary>
        public static MapModeEnum Ersatzkarte(MapModeEnum offlineKarte, bool proLizenz)
        {
            // Without a Pro licence the fallback is always OpenStreetMap, even for the night
            // offline map.
            if (!proLizenz) return MapModeEnum.OpenStreetMap;
            // Any input other than OfflineMapNight, including non-offline modes, maps to
            // HereStandard.
            return offlineKarte == MapModeEnum.OfflineMapNight ? MapModeEnum.HereRoadDark : MapModeEnum.HereStandard;
        }

        /// <summary>
        /// Welche installierte Region für den Ausschnitt aktiviert wird; null lässt die aktive Region.
        /// <para>Eine Region unter der Ausschnittsmitte geht einer vor, die nur den Rand berührt; die
        /// aktive Region bleibt, solange sie den Ausschnitt noch so gut deckt wie die Auswahl.</para>
        /// </summary>
        public static string? RegionZumAktivieren(IReadOnlyList<string> imAusschnitt, IReadOnlyList<string> amMittelpunkt, string? aktiv)
        {
            if (amMittelpunkt.Count > 0)
                return aktiv != null && amMittelpunkt.Contains(aktiv) ? null : amMittelpunkt[0];
            if (imAusschnitt.Count == 0 || (aktiv != null && imAusschnitt.Contains(aktiv))) return null;
            return imAusschnitt[0];
        }
    }
}
