namespace DorsaTia.App.ViewModels;

/// <summary>
/// What the undocked View shows and needs.
/// </summary>
public enum AbgedockterEditor
{
    /// <summary>
    /// Keiner has value zero, so by default nothing is undocked.
    /// </summary>
    Keiner,
    Track,
    Route
}
