using System.Globalization;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Ein einzelnes FontAwesome-Symbol — mit Zeichen, Namen, Beschreibung,
/// Kategorie und Id.
/// </summary>
public sealed class FontAwesomeSymbol
{
    /// <summary>
    /// Values are stored as given, with no null or empty checks.
    /// </summary>
    public FontAwesomeSymbol(
        string name,
        char zeichen,
        string description,
        string category,
        string id)
    {
        Name = name;
        Zeichen = zeichen;
        Description = description;
        Category = category;
        Id = id;
    }

    /// <summary>FontAwesome-Name des Symbols.</summary>
    public string Name { get; }

    public char Zeichen { get; }

    /// <summary>Zeichen als Zeichenkette.</summary>
    public string Glyph => Zeichen.ToString(CultureInfo.InvariantCulture);

    public string Description { get; }

    /// <summary>Kategorie des Symbols.</summary>
    public string Category { get; }

    /// <summary>Id des Symbols.</summary>
    public string Id { get; }

    /// <summary>
    /// Only Name and Category appear here, and Id is left out.
    /// </summary>
    public override string ToString() => $"{Name} ({Category})";
}
