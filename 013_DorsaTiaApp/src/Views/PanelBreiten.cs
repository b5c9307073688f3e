namespace DorsaTia.App.Views;

/// <summary>
/// Mindestbreiten der Panels ohne vorhandenen Konfigurationseinstieg.
/// Die Schwellen gelten bei der in der Konfiguration eingestellten
/// Schriftgroesse; bei einem anderen Zoomfaktor werden sie entsprechend
/// skaliert.
/// </summary>
public static class PanelBreiten
{
    /// <summary>Smart-Folder-Suche: Spaltenkoepfe und Kriterienzeile samt Puffer.</summary>
    public const double SmartFolderSuche = 1000;

    /// <summary>Smart-Folder-Hinweiszeile rechts im Panel.</summary>
    public const double SmartFolderHinweis = 350;

    /// <summary>Cache-Panel: Suchbox samt Lupe, Optionen, Verwalten.</summary>
    public const double CacheSuche = 1000;

    /// <summary>Cache-Panel: langer Dateipfad.</summary>
    public const double CachePfad = 1600;

    /// <summary>Cache-Panel: Suchzeilen-Knoepfe plus Statistik.</summary>
    public const double CacheZeilenknoepfe = 700;

    /// <summary>
    /// True, wenn die Breite reicht. Die eingebaute Schwelle ist fuer den Zoom
    /// 1 gemessen; vor dem ersten Zoomwechsel steht der Faktor noch auf 0,
    /// dann gilt zunaechst die eingebaute Schwelle.
    /// </summary>
    public static bool IstBreitGenug(double breite, double schwelle, double zoom)
    {
        // A zoom of 0 or below means no zoom change has happened yet, so the built-in threshold
        // measured at zoom 1 applies unscaled.
        if (zoom <= 0) zoom = 1;
        // The threshold grows with the zoom, e.g. CacheZeilenknoepfe 700 at zoom 1.5 needs a width
        // of at least 1050.
        return breite >= schwelle * zoom;
    }
}
