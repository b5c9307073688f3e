using Avalonia.Data.Converters;
using Avalonia.Media;

namespace DorsaTia.App.Localization;

/// <summary>
/// Kleine Konverter, die die Ansichten über <c>{x:Static l:ViewConverters.…}</c> nutzen.
/// </summary>
public static class ViewConverters
{
    /// <summary>
    /// Vordergrund des Auto-Sync-Knopfs: Akzentfarbe (#FFFFA500), solange der automatische Abgleich
    /// läuft, sonst das übliche Weiß der Knopfsymbole.
    /// </summary>
    public static readonly IValueConverter AbSyncConverter =
        new FuncValueConverter<bool, IBrush>(an => an ? Brush.Parse("#FFFFA500") : Brushes.WhiteSmoke);
}
