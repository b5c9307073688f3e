namespace DorsaTia.Core.Maps.Styles;

/// <summary>
/// Ein Kartenstil: eine Variante fuer den hellen und eine fuer den dunklen Modus. <see cref="IsFactory"/>
/// markiert die eingebauten Werksvorlagen, die der Benutzer nicht ueberschreibt – er legt eine
/// Kopie an und aendert die.
/// </summary>
public sealed class OfflineMapStyle
{
    /// <summary>Kennung der Standard-Werksvorlage.</summary>
    public const string StandardId = "factory-standard";

    /// <summary>
    /// Each new style gets a fresh 32-digit hex id without dashes, which also serves as its file
    /// name in the store.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = "";

    public bool IsFactory { get; set; }

    public int FormatVersion { get; set; } = 1;

    public OfflineStyleVariant Day { get; set; } = new();

    public OfflineStyleVariant Night { get; set; } = new();

    /// <summary>Die Variante fuer den Nacht- oder Tagmodus.</summary>
    public OfflineStyleVariant GetVariant(bool night) => night ? Night : Day;

    public OfflineMapStyle Clone()
    {
        var copy = new OfflineMapStyle();
        CopyTo(copy);
        return copy;
    }

    public void CopyTo(OfflineMapStyle target)
    {
        ArgumentNullException.ThrowIfNull(target);
        // The id is copied, so a clone stands for the same style, and saving it overwrites the
        // original's file.
        target.Id = Id;
        target.Name = Name;
        target.IsFactory = IsFactory;
        target.FormatVersion = FormatVersion;
        // A null variant, for example from partial JSON, becomes an empty variant, which composing
        // then fills from catalog defaults.
        target.Day = Day?.Clone() ?? new OfflineStyleVariant();
        target.Night = Night?.Clone() ?? new OfflineStyleVariant();
    }

    public bool IsStandard => string.Equals(Id, StandardId, StringComparison.Ordinal);
}

/// <summary>
/// Eine Belegung der Element-Liste – Tag- und Nachtmodus halten je eine. Einen fehlenden
/// Eintrag ersetzt die <see cref="OfflineStyleComposer">Stil-Erzeugung</see> durch den
/// Standard aus dem Element-Katalog.
/// </summary>
public sealed class OfflineStyleVariant
{
    /// <summary>Alle Elemente dieser Modus-Belegung.</summary>
    public List<OfflineStyleElement> Elements { get; set; } = new();

    /// <summary>
    /// Exact ordinal match; with duplicate ids the first entry wins, and null means the catalog
    /// default applies.
    /// </summary>
    public OfflineStyleElement Find(string id)
        => Elements.FirstOrDefault(e => string.Equals(e.Id, id, StringComparison.Ordinal));

    public OfflineStyleVariant Clone()
    {
        var copy = new OfflineStyleVariant();
        CopyTo(copy);
        return copy;
    }

    public void CopyTo(OfflineStyleVariant target)
    {
        // Deep copy: the target gets a new list of cloned elements, so later edits don't reach the
        // source.
        target.Elements = [.. Elements.Select(e => e.Clone())];
    }
}

/// <summary>
/// Ein benanntes Kartenelement mit Sichtbarkeit, Farbe, Deckkraft und Breite; Strassen
/// haben zusaetzlich einen Rand, Beschriftungen eine Halo-Farbe.
/// </summary>
public sealed class OfflineStyleElement
{
    public string Id { get; set; } = "";

    public bool Visible { get; set; } = true;

    /// <summary>Farbe des Elements, bei Strassen die Fuellfarbe, als <c>#rrggbb</c>.</summary>
    public string Color { get; set; } = "#808080";

    /// <summary>Deckkraft des Elements.</summary>
    public double Opacity { get; set; } = 1.0;

    /// <summary>Breite der Linienlayer in Prozent.</summary>
    public int WidthPercent { get; set; } = 100;

    /// <summary>Bei Strassen: ob der Rand gezeichnet wird.</summary>
    public bool CasingVisible { get; set; } = true;

    /// <summary>Bei Strassen: Randfarbe als <c>#rrggbb</c>.</summary>
    public string CasingColor { get; set; } = "#808080";

    /// <summary>Halo-Farbe der Beschriftungen als <c>#rrggbb</c>.</summary>
    public string HaloColor { get; set; } = "#ffffff";

    public OfflineStyleElement Clone()
    {
        var copy = new OfflineStyleElement();
        CopyTo(copy);
        return copy;
    }

    public void CopyTo(OfflineStyleElement target)
    {
        target.Id = Id;
        target.Visible = Visible;
        target.Color = Color;
        target.Opacity = Opacity;
        target.WidthPercent = WidthPercent;
        target.CasingVisible = CasingVisible;
        target.CasingColor = CasingColor;
        target.HaloColor = HaloColor;
    }

    /// <summary>
    /// Opacity is compared with a tolerance, so values that differ only by float rounding count as
    /// equal.
    /// </summary>
    public bool ValueEquals(OfflineStyleElement other)
        => other != null
        && Id == other.Id
        && Visible == other.Visible
        && Color == other.Color
        && Math.Abs(Opacity - other.Opacity) < 1e-9
        && WidthPercent == other.WidthPercent
        && CasingVisible == other.CasingVisible
        && CasingColor == other.CasingColor
        && HaloColor == other.HaloColor;
}
