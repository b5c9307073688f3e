using Avalonia.Controls;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Such-Box der kompakten Datenbank-Werkzeugleiste: ein Textfeld (Watermark, Text) im Aussehen
/// des normalen <see cref="TextBox"/>.
/// </summary>
public class DatabaseViewSearchTextbox : TextBox
{
    protected override Type StyleKeyOverride => typeof(TextBox);
}
