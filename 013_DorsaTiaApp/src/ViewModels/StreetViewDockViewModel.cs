using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Gespeicherte Einstellungen des Street-View-Docks: Höhe (auf einen gültigen
/// Bereich begrenzt) und ob das Dock aktiv ist.
/// </summary>
public static class StreetViewDockSettings
{
    public const string KeyHeight = "StreetViewDockHeight";
    public const string KeyActive = "StreetViewDockActive";
    public const double DefaultHeight = 640;
    public const double MinHeight = 120;
    public const double MaxHeight = 2400;

    /// <summary>
    /// Ungültige Werte (NaN, unendlich, ≤ 0) ergeben die Standardhöhe, sonst
    /// wird auf <see cref="MinHeight"/>..<see cref="MaxHeight"/> begrenzt.
    /// </summary>
    public static double ClampHeight(double height)
    {
        // NaN, infinity and non-positive heights give the default 640. Otherwise the value is
        // clamped, e.g. 50 → 120, 3000 → 2400 and 800 → 800.
        if (double.IsNaN(height) || double.IsInfinity(height) || height <= 0) return DefaultHeight;
        if (height < MinHeight) return MinHeight;
        if (height > MaxHeight) return MaxHeight;
        return height;
    }

    /// <summary>
    /// Stored values are clamped on load as well, so a hand-edited or out-of-range entry still
    /// yields a usable height.
    /// </summary>
    public static double LoadHeight(ISettingsService s) => ClampHeight(s.Get(KeyHeight, DefaultHeight));

    public static void SaveHeight(ISettingsService s, double height)
    {
        // The height is clamped before it is stored, so the settings never hold a height outside
        // 120..2400.
        s.Set(KeyHeight, ClampHeight(height));
        s.Save();
    }

    public static bool LoadActive(ISettingsService s) => s.Get(KeyActive, false);

    public static void SaveActive(ISettingsService s, bool active)
    {
        s.Set(KeyActive, active);
        s.Save();
    }
}

/// <summary>
/// ViewModel des Street-View-Docks: aktueller Standort, Blickrichtung und die
/// daraus gebaute Street-View-URL.
/// </summary>
public sealed partial class StreetViewDockViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasLocation))]
    private GeoLocation? _location;

    [ObservableProperty]
    private int _heading;

    [ObservableProperty]
    private string _currentUrl = "";

    [ObservableProperty]
    private bool _hasOpenRoute;

    [ObservableProperty]
    private bool _canInsertViaPoint;

    [ObservableProperty]
    private bool _isDatabaseAvailable;

    public bool HasLocation => StreetViewUrlBuilder.IsValid(Location);

    /// <summary>
    /// Hinweistext anzeigen, solange kein gültiger Standort gesetzt ist.
    /// </summary>
    public bool ShowHint => !HasLocation;

    /// <summary>
    /// ShowHint is derived from Location, so its change has to be raised here alongside
    /// HasLocation.
    /// </summary>
    partial void OnLocationChanged(GeoLocation? value) => OnPropertyChanged(nameof(ShowHint));

    /// <summary>
    /// Legt eine neue Position und Blickrichtung fest und lädt die Ansicht neu.
    /// </summary>
    /// <returns><c>true</c> bei gültigem Standort, sonst <c>false</c> (die
    /// bisherige URL bleibt).</returns>
    public bool NavigateTo(GeoLocation location, double heading = 0)
    {
        // Location and Heading are updated even when the location turns out invalid. Only
        // CurrentUrl keeps its previous value in that case.
        Location = location;
        Heading = StreetViewUrlBuilder.NormalizeHeading(heading);
        // The URL is built from the normalized heading stored in the property, not from the raw
        // argument.
        var url = StreetViewUrlBuilder.Build(location, Heading);
        // Returns false when either the builder gives no URL or the location is not valid.
        if (url == null || !HasLocation) return false;
        CurrentUrl = url;
        return true;
    }
}
