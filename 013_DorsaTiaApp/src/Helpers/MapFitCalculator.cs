using System;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Berechnet, wie groß ein Kartenausschnitt mindestens sein muss, damit ein
/// <c>fitContent</c> ihn einhalten kann.
/// </summary>
public static class MapFitCalculator
{
    /// <summary>Seitlicher und oberer Rand in Bildschirmpixeln, je Seite.</summary>
    public const double EdgePadPixels = 28.0;

    /// <summary>
    /// Rand, solange die Karte noch nicht ausgemessen ist: ein Anteil der Ausdehnung
    /// je Achse, mindestens <see cref="FallbackPadMinMeters"/>.
    /// </summary>
    public const double FallbackPadFraction = 0.10;
    public const double FallbackPadMinMeters = 200.0;

    /// <summary>
    /// Erweitert einen Einschlußkasten so weit, dass ein EPSG:3857-<c>fitContent</c>
    /// mit den angegebenen Kartenmaßen den ganzen Kasten einhält.
    /// </summary>
    public static (double west, double south, double east, double north) Expand(
        double minX,
        double minY,
        double maxX,
        double maxY,
        double mapWidthPx,
        double mapHeightPx,
        double overlayHeightPx)
    {
        // An inverted box is clamped to zero extent instead of a negative one.
        var breiteKoordinate = Math.Max(maxX - minX, 0.0);
        var hoeheKoordinate = Math.Max(maxY - minY, 0.0);

        var verfuegbareBreite = mapWidthPx - 2.0 * EdgePadPixels;
        // The overlay covers only the bottom, so only the height loses it. A negative overlay
        // counts as 0.
        var verfuegbareHoehe = mapHeightPx - Math.Max(overlayHeightPx, 0.0) - 2.0 * EdgePadPixels;

        // This also covers maps too small to fit the 28 px margins, not only maps that have not
        // been measured yet.
        if (mapWidthPx <= 0 || mapHeightPx <= 0 || verfuegbareBreite <= 0 || verfuegbareHoehe <= 0)
        {
            // Die Karte ist noch nicht ausgemessen: fester Anteil als Rand.
            var padX = Math.Max(breiteKoordinate * FallbackPadFraction, FallbackPadMinMeters);
            // For example, a 500 m tall box gets max(50, 200) = 200 m on each side.
            var padY = Math.Max(hoeheKoordinate * FallbackPadFraction, FallbackPadMinMeters);
            return (minX - padX, minY - padY, maxX + padX, maxY + padY);
        }

        // Ein gemeinsamer Maßstab für beide Achsen, damit der ganze Kasten
        // in die verfügbare Fläche passt.
        var maszstab = Math.Max(breiteKoordinate / verfuegbareBreite, hoeheKoordinate / verfuegbareHoehe);
        // Reached only when both extents are 0, such as a single point.
        if (maszstab <= 0)
        {
            // Eine Geometrie ohne Ausdehnung: ein fester Maßstab hält den Rand
            // größer als null.
            maszstab = FallbackPadMinMeters / Math.Max(EdgePadPixels, 1.0);
        }

        // For example, a 400×300 px map with a 100 px overlay leaves 344×144 px. A 3440×1440 m box
        // then gives 10 m/px, a margin of 280 m, and 1280 m on the south side.
        var rand = EdgePadPixels * maszstab;
        // This margin is subtracted only from minY, so the extra room for the overlay goes on the
        // south side.
        var suedrand = (Math.Max(overlayHeightPx, 0.0) + EdgePadPixels) * maszstab;

        return (
            minX - rand,
            minY - suedrand,
            maxX + rand,
            maxY + rand);
    }
}
