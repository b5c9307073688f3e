using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.GarminExport;

/// <summary>
/// Kartenstil fuer den Garmin-TYP: ein Name und die Elemente mit Tag- und Nachtfarben.
/// <see cref="GarminTypWriter"/> liest daraus die Farben je Garmin-Typ.
/// </summary>
public sealed class GarminTypStyle
{
    /// <summary>Name des Stils; steht als Kommentar im TYP-Kopf.</summary>
    public string Name { get; set; } = "";

    public List<GarminStyleElement> Elements { get; set; } = new List<GarminStyleElement>();

    /// <summary>
    /// Exact ordinal match on the element id; with duplicate ids the first entry wins, and null
    /// means the style has no such element.
    /// </summary>
    public GarminStyleElement? Find(string id)
        => Elements.FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.Ordinal));
}

/// <summary>
/// Ein Element des Stils (z. B. "water", "highway") mit Sichtbarkeit, Tag- und Nachtfarbe,
/// Deckkraft, Breite und optionalem Rand.
/// </summary>
public sealed class GarminStyleElement
{
    public string Id { get; set; } = "";

    public bool Visible { get; set; } = true;

    /// <summary>Fuellfarbe bei Tag als <c>#rrggbb</c>.</summary>
    public string DayColor { get; set; } = "#808080";

    /// <summary>Fuellfarbe bei Nacht als <c>#rrggbb</c>.</summary>
    public string NightColor { get; set; } = "#808080";

    /// <summary>Deckkraft bei Tag, 0..1; darunter wird mit dem Hintergrund gemischt.</summary>
    public double DayOpacity { get; set; } = 1.0;

    /// <summary>Deckkraft bei Nacht, 0..1.</summary>
    public double NightOpacity { get; set; } = 1.0;

    /// <summary>Linienbreite in Prozent der Grundbreite.</summary>
    public int WidthPercent { get; set; } = 100;

    /// <summary>Ob Linien einen Rand bekommen.</summary>
    public bool BorderVisible { get; set; }

    /// <summary>Randfarbe bei Tag; null heisst kein Rand.</summary>
    public string? DayBorderColor { get; set; }

    /// <summary>Randfarbe bei Nacht; null nimmt die Tagesfarbe.</summary>
    public string? NightBorderColor { get; set; }
}
