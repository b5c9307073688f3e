namespace DorsaTia.Core.Helpers;

/// <summary>Welche Linie unter der Maus liegt, gemessen am Abstand des Punktes zu ihren Teilstrecken.</summary>
public static class LinienTreffer
{
    /// <summary>
    /// In the same units as the coordinates passed to Finde.
    /// </summary>
    public const double StandardSchwelle = 12.0;

    /// <summary>Unter dieser quadrierten Laenge gilt eine Strecke als Punkt.</summary>
    private const double NullSchwelle = 1e-9;

    /// <summary>Abstand des Punktes (px, py) zur Strecke von (ax, ay) nach (bx, by).</summary>
    public static double AbstandZuStrecke(double px, double py, double ax, double ay, double bx, double by)
    {
        var dx = bx - ax;
        var dy = by - ay;
        var laengeQuadrat = dx * dx + dy * dy;

        if (laengeQuadrat < NullSchwelle)
        {
            return Math.Sqrt((px - ax) * (px - ax) + (py - ay) * (py - ay));
        }

        // t is the projection of P onto AB as a fraction of its length; clamping to 0..1 keeps the
        // foot on the segment. Example: A=(0,0), B=(10,0), P=(15,3): t=1.5 -> 1, foot (10,0),
        // distance sqrt(25+9)=5.83.
        var t = ((px - ax) * dx + (py - ay) * dy) / laengeQuadrat;
        if (t < 0)
        {
            t = 0;
        }
        else if (t > 1)
        {
            t = 1;
        }

        var fussX = ax + t * dx;
        var fussY = ay + t * dy;
        return Math.Sqrt((px - fussX) * (px - fussX) + (py - fussY) * (py - fussY));
    }

    /// <summary>Die Kennung der Linie, die dem Punkt am naechsten und naeher als die Schwelle liegt, sonst null.</summary>
    public static string? Finde(double x, double y, IEnumerable<LinienZug>? linien,
        double schwelle = StandardSchwelle)
        => FindeMitAbstand(x, y, linien, schwelle)?.Kennung;

    /// <summary>Wie Finde, liefert zusaetzlich den Abstand.</summary>
    public static (string Kennung, double Abstand)? FindeMitAbstand(double x, double y,
        IEnumerable<LinienZug>? linien,
        double schwelle = StandardSchwelle)
    {
        if (linien is null)
        {
            return null;
        }

        string? beste = null;
        // Starting at the threshold means only segments strictly closer than it can win.
        var kleinste = schwelle;
        foreach (var (kennung, punkte) in linien)
        {
            // Lines with fewer than two points have no segment and are skipped.
            if (punkte is null || punkte.Count < 2)
            {
                continue;
            }

            for (var i = 0; i < punkte.Count - 1; i++)
            {
                var a = punkte[i];
                var b = punkte[i + 1];
                var abstand = AbstandZuStrecke(x, y, a.X, a.Y, b.X, b.Y);
                // Strictly less, so among equally close segments the first one found keeps the
                // hit.
                if (abstand < kleinste)
                {
                    kleinste = abstand;
                    beste = kennung;
                }
            }
        }

        return beste is null ? null : (beste, kleinste);
    }

    public sealed record LinienZug(string Kennung, IReadOnlyList<(double X, double Y)> Punkte);
}
