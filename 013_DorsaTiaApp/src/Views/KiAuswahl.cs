using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Auswahl-Element für ComboBox/ItemsControl: visueller Text + zugrunde liegender Wert.
/// </summary>
public sealed record KiAuswahl<T>(T Key, string Text)
{
    /// <summary>
    /// Controls without an item template show ToString, so only Text appears.
    /// </summary>
    public override string ToString() => Text;
}
