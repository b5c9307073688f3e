namespace DorsaTia.App.Localization;

/// <summary>
/// Schlüssel der Übersetzungen, die im Code als Konstanten stehen; der Wert ist der Schlüssel selbst.
/// </summary>
public static class LocalizationKeys
{
    public const string Settings_routeconversion_none = nameof(Settings_routeconversion_none);
    public const string Settings_routeconversion_asblock = nameof(Settings_routeconversion_asblock);
    public const string Settings_routeconversion_waypointstoroutepoints = nameof(Settings_routeconversion_waypointstoroutepoints);
}
