namespace DorsaTia.App.ViewModels;

/// <summary>
/// Decision of the pass dialog.
/// </summary>
public enum PassDialogAction
{
    /// <summary>
    /// None has value zero, so by default no action is chosen.
    /// </summary>
    None,
    IntegrateIntoRoute,
    StartNewRoute,

    /// <summary>
    /// Ends the route here.
    /// </summary>
    EndRouteHere,

    /// <summary>
    /// Opens Street View.
    /// </summary>
    OpenStreetView
}
