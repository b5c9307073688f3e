namespace DorsaTia.Core.OfflineMaps;

/// <summary>
/// Ergebnis der Spiegel-Prüfung: "es gibt ein neueres Paket", "du bist
/// aktuell" oder "ich kann nichts sagen, wir haben was wir haben". *Nicht
/// prüfbar* ist kein Fehlerfall, sondern ein eigener Zustand.
/// </summary>
public enum CurvyUpdateState
{
    /// <summary>Der Spiegel liegt gleich auf oder voraus.</summary>
    UpToDate,

    /// <summary>Der Spiegel ist vorn.</summary>
    NewerAvailable,

    /// <summary>
    /// Kein Netz, kein Spiegel antwortet, unlesbare Antwort. Nicht prüfbar ist kein
    /// Fehlerfall.
    /// </summary>
    NotCheckable
}
