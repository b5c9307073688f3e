using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;

namespace DorsaTia.App.Views;

/// <summary>
/// Fenster zur Analyse einer Route (Höhen- und Geschwindigkeitsprofil).
/// </summary>
public partial class AnalysisWindow : Window,IWindowPersistance
{
    /// <summary>Eindeutiger Persistenz-Schlüssel dieses Fensters.</summary>
    public string PersistanceName { get; } = "AnalysisView";
    /// <summary>Initialisiert eine neue Instanz der <see cref="AnalysisWindow"/>-Klasse.</summary>
    public AnalysisWindow()
    {
        // Load the XAML first, so its defaults (900x700, centred on the owner) are already set and
        // the restored position and size applied afterwards can replace them. PersistanceName is
        // already set by its initializer before this constructor body runs.
        InitializeComponent();
        // Position/Größe je nach Persistenz-Modus wiederherstellen.
        WindowPositionManager.Current.Attach(this);
        
    }
    /// <summary>
    /// Initialisiert eine neue Instanz der AnalysisWindow-Klasse.
    /// </summary>
    /// <param name="item">Item.</param>
    public AnalysisWindow(RouteItemViewModel item) : this()
    {
        // ViewModel fest an dieses Fenster gebunden.
        DataContext = new AnalysisViewModel(item);
    }
}
