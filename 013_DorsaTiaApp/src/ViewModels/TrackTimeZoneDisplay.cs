namespace DorsaTia.App.ViewModels;

/// <summary>
/// Globaler Schalter für die Zeitzonen-Korrektur der Trackzeit.
/// Standard AN.
/// </summary>
public static class TrackTimeZoneDisplay
{
    /// <summary>
    /// Name under which the switch is persisted; changing it drops previously stored values.
    /// </summary>
    public const string SettingKey = "IsTrackTimeZoneCorrectionEnabled";

    public static bool IsEnabled { get; set; } = true;
}
