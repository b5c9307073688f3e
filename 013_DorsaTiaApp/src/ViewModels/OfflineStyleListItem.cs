namespace DorsaTia.App.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Maps.Styles;

/// <summary>
///     Ein Listen-Eintrag einer Offline-Karte: Stil + Aktiv-Markierung.
/// </summary>
public partial class OfflineStyleListItem : ObservableObject
{
    /// <summary>
    /// The style reference never changes; only the active mark is observable.
    /// </summary>
    public OfflineStyleListItem(OfflineMapStyle style)
    {
        this.Style = style;
    }

    public OfflineMapStyle Style { get; }

    public string Name => this.Style.Name;

    public bool IsFactory => this.Style.IsFactory;

    [ObservableProperty]
    private bool isActive;

    /// <summary>
    ///     Druckt den Anzeigenamen nach (nach Umbenennung einer Kopie).
    /// </summary>
    public void RaiseName()
    {
        // Name reads through to the style, so a rename of the style is not seen by the binding
        // until this is raised.
        this.OnPropertyChanged(nameof(this.Name));
    }
}
