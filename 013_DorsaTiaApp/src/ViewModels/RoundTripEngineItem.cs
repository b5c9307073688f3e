namespace DorsaTia.App.ViewModels;

/// <summary>
/// Represents a routing engine item for the round-trip picker dropdown.
/// </summary>
/// <param name="IsOffline">True for offline option, false for online option</param>
/// <param name="Name">The display name for this option</param>
/// <param name="ShowPro">True to show the Pro badge, false otherwise</param>
public record RoundTripEngineItem(bool IsOffline, string Name, bool ShowPro);
