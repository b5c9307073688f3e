namespace DorsaTia.App.ViewModels;

/// <summary>
/// Represents a transport option in the round trip selection dropdown
/// </summary>
/// <param name="Key">The unique key for this option</param>
/// <param name="Display">The display text shown to the user</param>
public record TransportOption(string Key, string Display);
