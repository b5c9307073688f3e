using Avalonia.Controls;

namespace DorsaTia.App.Views;

/// <summary>
/// Wiederverwendbare Wegpunkt-Liste für die Routing-UI-Surfaces.
/// </summary>
public partial class WaypointListView : UserControl
{
    /// <summary>
    /// Has no code-behind logic: columns bind to the Waypoints list of the inherited DataContext.
    /// </summary>
    public WaypointListView()
    {
        InitializeComponent();
    }
}
