namespace DorsaTia.App.Localization;

/// <summary>
/// Eine wählbare Sprache mit ihrem Code und dem Namen für die Auswahlliste.
/// </summary>
public sealed record Oberflaechensprache(string Code, string Name)
{
    /// <summary>
    /// Die Flaggenschlüssel decken sich mit den Sprachcodes.
    /// </summary>
    public string? FlaggenCode => this.Code;

    public override string ToString() => this.Name;
}
