namespace DorsaTia.Core.Video;

/// <summary>
/// Grenzen der zielverfolgenden Zeitraffung.
/// </summary>
public static class VideoVerfolgung
{
    /// <summary>Kleinste kurze Bildkante in Kilometern.</summary>
    public const double MinKurzeKanteKm = 25;

    /// <summary>Groesste kurze Bildkante in Kilometern.</summary>
    public const double MaxKurzeKanteKm = 60;

    /// <summary>Laengste Strecke zwischen zwei Bildern als Anteil der kurzen Bildkante.</summary>
    public const double MaxAnteilJeBild = 0.005;

    /// <summary>
    /// Kurze Bildkante in Kilometern aus der Nutzerwahl, begrenzt auf MinKurzeKanteKm bis
    /// MaxKurzeKanteKm; ungueltige Werte ergeben MinKurzeKanteKm.
    /// </summary>
    public static double KurzeKanteKm(double nutzerKurzeKanteKm)
    {
        // NaN is checked explicitly because Math.Clamp would pass NaN through unchanged.
        return double.IsNaN(nutzerKurzeKanteKm) || nutzerKurzeKanteKm <= 0
            ? MinKurzeKanteKm
            : Math.Clamp(nutzerKurzeKanteKm, MinKurzeKanteKm, MaxKurzeKanteKm);
    }
}
