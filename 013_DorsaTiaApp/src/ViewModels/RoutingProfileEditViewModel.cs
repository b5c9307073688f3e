/*
 * Edits one routing profile by loading its stored values into option lists, keeping dependent
 * lists in step as selections change, and writing the choices back with ApplyTo. Load sets every
 * selection while _suspend is on, so the generated change handlers do not rebuild lists halfway
 * through. A user change then cascades in a fixed order: provider, travel modes, optimizations,
 * preferences, avoids. Jump writes the open profile back into its own object, then loads the next
 * or previous entry of the list given to the constructor, wrapping at either end. Choosing a
 * provider that ProFeatures does not allow is reverted, and PremiumAnbieterAbgelehnt is raised.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.App.Services.Routing;

namespace DorsaTia.App.ViewModels;

public partial class RoutingProfileEditViewModel : ViewModelBase
{
    public ObservableCollection<IconItem> Icons { get; } = new();

    public ObservableCollection<RpItem<RoutingTypeEnum>> ProviderOptions { get; } = new();
    public ObservableCollection<RpItem<TravelModeEnum>> TravelModeOptions { get; } = new();
    public ObservableCollection<RpItem<RoutingOptimizationEnum>> OptimizationOptions { get; } = new();
    public ObservableCollection<RpItem<RoutingPreferenceEnum>> PreferenceOptions { get; } = new();
    public RoutingAvoidsViewModel AvoidsViewModel { get; } = new();
    public ObservableCollection<RpItem<string>> DistanceUnitOptions { get; } = new();
    public ObservableCollection<RpItem<int>> AverageSpeedOptions { get; } = new();
    public ObservableCollection<RpItem<int>> MapModeOptions { get; } = new();

    public RoutingProfileEditViewModel(RoutingProfile profile,
        IReadOnlyList<RoutingProfile>? alleProfile = null,
        string? appDistanceUnit = null)
    {
        Profile = profile;
        _alle = alleProfile ?? Array.Empty<RoutingProfile>();
        // FindIndex returns -1 when the profile is not in the list, and Math.Max clamps that to 0.
        // For example, with a profile that is not in a list of three, _index becomes 0, so a
        // forward Jump loads entry 1.
        _index = Math.Max(0, _alle.ToList().FindIndex(p => ReferenceEquals(p, profile)));
        // This unit drives the average speed list in BuildAverageSpeeds. When the caller passes
        // none, it is read from the settings, with "km" as the fallback.
        _appDistanceUnit = appDistanceUnit ?? AppDistanceUnitAusEinstellungen();

        foreach (var file in IconFiles())
            Icons.Add(new IconItem(file, Path.GetFileNameWithoutExtension(file), RoutingProfileImages.Icon(file)));

        foreach (var p in RoutingProfileCatalog.Providers)
        {
            var name = RoutingProfileDisplayText.RoutingType(p);
            if (!ProFeatures.IsRoutingTypeAllowed(p))
                name += " (PRO)";

            ProviderOptions.Add(new RpItem<RoutingTypeEnum>(p, name));
        }

        foreach (var u in RoutingSpeedCatalog.DistanceUnits())
            DistanceUnitOptions.Add(u);

        foreach (var m in MapModeCatalog.Build("de"))
            MapModeOptions.Add(new RpItem<int>((int)m.Mode, m.DisplayName));

        // These defaults exist before Load runs. Indexing [0] requires the distance unit and
        // provider catalogs to be non-empty, and the Build methods later rely on SelectedProvider
        // being set when they dereference it with !.
        _displayName = "";
        _selectedDistanceUnit = DistanceUnitOptions[0];
        _selectedProvider = ProviderOptions[0];

        Load(profile);
    }

    public RoutingProfile Profile { get; private set; }
    /// <summary>
    /// Set while selections are changed from code. The change handlers skip their cascading
    /// rebuilds while it is on, and they set it themselves around their own rebuilds.
    /// </summary>
    private bool _suspend;
    private readonly IReadOnlyList<RoutingProfile> _alle;
    /// <summary>
    /// Position of Profile within _alle; Jump moves it.
    /// </summary>
    private int _index;

    /// <summary>
    /// The settings view hides the jump buttons, so ShowJumpButtons is raised with it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowJumpButtons))]
    private bool _isSettingsViewActive;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsValid))] private string _displayName;
    [ObservableProperty] private bool _isSnapToRoadEnabled;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsValid))] private IconItem? _selectedIcon;
    [ObservableProperty] private RpItem<RoutingTypeEnum>? _selectedProvider;
    [ObservableProperty] private RpItem<TravelModeEnum>? _selectedTravelMode;
    [ObservableProperty] private RpItem<RoutingOptimizationEnum>? _selectedOptimization;
    [ObservableProperty] private RpItem<RoutingPreferenceEnum>? _selectedPreference;
    [ObservableProperty] private RpItem<string>? _selectedDistanceUnit;
    [ObservableProperty] private RpItem<int>? _selectedAverageSpeed;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsProcessWarningsSupported))]
    private bool _isCreateItineraryEnabled;

    [ObservableProperty] private bool _isProcessWarningsEnabled;
    [ObservableProperty] private bool _isRouterSpecificMapEnabled;

    [ObservableProperty] private RpItem<int>? _selectedMapMode;

    /// <summary>
    /// The order matters. The provider must be selected before travel modes are built, and
    /// BuildOptimizations reads SelectedTravelMode. BuildPreferences reads SelectedOptimization,
    /// and BuildAvoids needs both the provider and the travel mode.
    /// </summary>
    private void Load(RoutingProfile profile)
    {
        // Without this guard, setting SelectedProvider would run the provider handler. That
        // handler rebuilds the lists with null preferences and would discard the stored values.
        // The handler still calls RefreshSupportFlags before it checks the flag.
        _suspend = true;
        Profile = profile;
        DisplayName = profile.DisplayName ?? "";
        IsSnapToRoadEnabled = profile.IsSnapToRoadEnabled;

        SelectedIcon = Icons.FirstOrDefault(i => i.File == profile.Icon)
            ?? Icons.FirstOrDefault();
        // The provider is stored as an int, so each option's enum is cast for the match. An
        // unknown value falls back to the first provider.
        SelectedProvider = ProviderOptions.FirstOrDefault(p => (int)p.Value == profile.RoutingType)
            ?? ProviderOptions[0];

        var travelMode = (TravelModeEnum)profile.RoutingTravelMode;
        var optimization = (RoutingOptimizationEnum)profile.RoutingOptimizations;
        var preference = (RoutingPreferenceEnum)profile.RoutingPreferenceEnum;

        // For Valhalla, the stored values are mapped through catalog helpers before they are
        // matched. The preference mapping receives the already mapped optimization.
        if (SelectedProvider?.Value == RoutingTypeEnum.Valhalla)
        {
            travelMode = RoutingProfileCatalog.ValhallaTravelModeFuerDialog(travelMode);
            optimization = RoutingProfileCatalog.ValhallaOptimizationFuerDialog(optimization);
            preference = RoutingProfileCatalog.ValhallaPreferenceFuerDialog(preference, optimization);
        }

        BuildTravelModes(travelMode);
        BuildOptimizations(optimization);
        BuildPreferences(preference);
        BuildAvoids(profile.RoutingAvoids);

        SelectedDistanceUnit = DistanceUnitOptions.FirstOrDefault(
                u => string.Equals(u.Value, profile.RoutingDistanceUnit, StringComparison.OrdinalIgnoreCase))
            ?? DistanceUnitOptions[0];

        BuildAverageSpeeds(profile.RoutingAverageDrivingSpeed);
        // Remembers the entry chosen at load. If the stored speed is not exactly in the list, the
        // selected entry differs from it. ApplyTo compares against this snapshot, so the stored
        // number is kept unless the user picks another entry.
        _geladenesTempo = SelectedAverageSpeed;

        IsRouterSpecificMapEnabled = profile.IsRouterSpecificMapEnabled.GetValueOrDefault();
        // A null map mode is treated as 0 and then passed through MapModeRetired.Replace before it
        // is matched against the options.
        var profilKarte = MapModeRetired.Replace(profile.MapMode.GetValueOrDefault());
        SelectedMapMode = MapModeOptions.FirstOrDefault(m => m.Value == profilKarte)
            ?? MapModeOptions.FirstOrDefault();

        IsCreateItineraryEnabled = profile.IsCreateItineraryEnabled;
        IsProcessWarningsEnabled = profile.IsProcessWarningsEnabled;

        _suspend = false;
        // The flag is cleared first; the computed support and jump properties are then raised once
        // for the loaded state.
        RefreshSupportFlags();
    }

    /// <summary>
    /// True whenever at least one profile was passed in. With no list, _alle is empty and Jump does
    /// nothing.
    /// </summary>
    public bool CanJump => _alle.Count > 0;
    public bool ShowJumpButtons => !IsSettingsViewActive && CanJump;

    /// <summary>
    /// Shown only when Pro is not valid and the selected map mode is a Pro mode.
    /// OnSelectedMapModeChanged raises it.
    /// </summary>
    public bool IsProMapWatermarkVisible =>
        !ProFeatures.IsProValid
        && SelectedMapMode != null
        && ProFeatures.IsProMapMode((MapModeEnum)SelectedMapMode.Value);

    private readonly string _appDistanceUnit;
    private object? _geladenesTempo;

    public void Jump(bool forward)
    {
        if (!CanJump)
            return;

        // The edits are saved into the current object first, so they are not lost when Load
        // replaces every field.
        ApplyTo(Profile);
        // Adding Count keeps the remainder non-negative, because C# % can return negative results.
        // With Count 3, going back from index 0 gives (0-1+3)%3 = 2, and going forward from 2
        // gives 0.
        _index = forward
            ? (_index + 1) % _alle.Count
            : (_index - 1 + _alle.Count) % _alle.Count;

        Load(_alle[_index]);
    }
    /// <summary>
    /// Writes the dialog values into the currently loaded Profile.
    /// </summary>
    public void ApplyToAll() => ApplyTo(Profile);

    /// <summary>
    /// Schreibt die Dialogwerte in das Profil (Gegenstück zu Load). Die Geschwindigkeit wird nur
    /// übernommen, wenn sie seit dem Laden geändert wurde; sonst bleibt der gespeicherte Wert, auch
    /// wenn die Liste beim Laden nur den nächstliegenden Eintrag fand.
    /// </summary>
    public void ApplyTo(RoutingProfile target)
    {
        target.DisplayName = DisplayName;
        target.IsSnapToRoadEnabled = IsSnapToRoadEnabled;
        if (SelectedIcon != null) target.Icon = SelectedIcon.File;
        if (SelectedProvider != null) target.RoutingType = (int)SelectedProvider.Value;
        if (SelectedTravelMode != null) target.RoutingTravelMode = (int)SelectedTravelMode.Value;
        if (SelectedOptimization != null) target.RoutingOptimizations = (int)SelectedOptimization.Value;
        if (SelectedPreference != null) target.RoutingPreferenceEnum = (int)SelectedPreference.Value;
        // Avoids are always overwritten; a null CSV is stored as an empty string.
        target.RoutingAvoids = GetAvoidsCsv() ?? "";
        if (SelectedDistanceUnit != null) target.RoutingDistanceUnit = SelectedDistanceUnit.Value;
        // The speed is written only if the selection differs, by Equals, from the entry captured
        // in Load.
        if (SelectedAverageSpeed != null && !Equals(SelectedAverageSpeed, _geladenesTempo))
            target.RoutingAverageDrivingSpeed = SelectedAverageSpeed.Value;
        target.IsRouterSpecificMapEnabled = IsRouterSpecificMapEnabled;
        if (SelectedMapMode != null) target.MapMode = SelectedMapMode.Value;
        target.IsCreateItineraryEnabled = IsCreateItineraryEnabled;
        target.IsProcessWarningsEnabled = IsProcessWarningsEnabled;
    }

    /// <summary>
    /// Resolves a localization key through the shared Loc instance indexer.
    /// </summary>
    private static string Loc(string key) => DorsaTia.App.Localization.Loc.Instance[key];

    /// <summary>
    /// Only Bing supports itineraries. When no provider is selected, the value falls back to Bing,
    /// so the flag is true.
    /// </summary>
    public bool IsCreateItinerarySupported =>
        (SelectedProvider?.Value ?? RoutingTypeEnum.Bing)
        == RoutingTypeEnum.Bing;

    /// <summary>
    /// Depends only on the itinerary toggle; the NotifyPropertyChangedFor on that toggle raises it.
    /// </summary>
    public bool IsProcessWarningsSupported =>
        IsCreateItineraryEnabled;

    /// <summary>
    /// These computed properties have no backing field of their own. They are raised explicitly
    /// after provider changes and at the end of Load.
    /// </summary>
    private void RefreshSupportFlags()
    {
        OnPropertyChanged(nameof(IsCreateItinerarySupported));
        OnPropertyChanged(nameof(IsProcessWarningsSupported));
        OnPropertyChanged(nameof(CanJump));
        OnPropertyChanged(nameof(ShowJumpButtons));
    }

    /// <summary>
    /// Raised after a provider that ProFeatures does not allow has been reverted.
    /// </summary>
    public event Action? PremiumAnbieterAbgelehnt;

    /// <summary>
    /// Each Build method refills its list for the current upstream selection. It then selects the
    /// preferred value or else the first entry, or null if the list is empty. A null preference
    /// therefore selects the first entry.
    /// </summary>
    private void BuildTravelModes(TravelModeEnum? preferred)
    {
        var provider = SelectedProvider!.Value;
        TravelModeOptions.Clear();

        foreach (var m in RoutingProfileCatalog.TravelModes(provider))
            TravelModeOptions.Add(new RpItem<TravelModeEnum>(m, RoutingProfileDisplayText.TravelMode(m)));

        SelectedTravelMode =
            TravelModeOptions.FirstOrDefault(o => o.Value == preferred)
            ?? TravelModeOptions.FirstOrDefault();
    }

    private void BuildOptimizations(RoutingOptimizationEnum? preferred)
    {
        var provider = SelectedProvider!.Value;
        // Car is the fallback when no travel mode is selected, for example when the travel mode
        // list came out empty.
        var mode = SelectedTravelMode?.Value ?? TravelModeEnum.Car;

        OptimizationOptions.Clear();

        foreach (var o in RoutingProfileCatalog.Optimizations(provider, mode))
            OptimizationOptions.Add(new RpItem<RoutingOptimizationEnum>(o, RoutingProfileDisplayText.Optimization(o)));

        SelectedOptimization =
            OptimizationOptions.FirstOrDefault(o => o.Value == preferred)
            ?? OptimizationOptions.FirstOrDefault();
    }

    private void BuildPreferences(RoutingPreferenceEnum? preferred)
    {
        var provider = SelectedProvider!.Value;
        // Fastest is the fallback when no optimization is selected.
        var optimization = SelectedOptimization?.Value ?? RoutingOptimizationEnum.Fastest;

        PreferenceOptions.Clear();

        foreach (var p in RoutingProfileCatalog.Preferences(provider, optimization))
            PreferenceOptions.Add(new RpItem<RoutingPreferenceEnum>(p, Loc(RoutingProfileCatalog.PreferenceKey(p))));

        SelectedPreference =
            PreferenceOptions.FirstOrDefault(o => o.Value == preferred)
            ?? PreferenceOptions.FirstOrDefault();
    }

    /// <summary>
    /// The avoid choices depend on provider and travel mode. The csv carries the earlier selection
    /// back in, or null to start fresh.
    /// </summary>
    private void BuildAvoids(string? csv)
    {
        AvoidsViewModel.Load(
            SelectedProvider!.Value,
            SelectedTravelMode?.Value ?? TravelModeEnum.Car,
            csv);
    }

    private string? GetAvoidsCsv() => AvoidsViewModel.ToCsv();

    /// <summary>
    /// A missing service provider, a missing settings service or any exception all yield "km".
    /// </summary>
    private static string AppDistanceUnitAusEinstellungen()
    {
        try
        {
            var s = App.Services?.GetService<ISettingsService>();
            return s?.Get("DistanceUnit", "km") ?? "km";
        }
        catch
        {
            return "km";
        }
    }

    /// <summary>
    /// The speed list follows the app-wide distance unit, not the profile's own unit. The list must
    /// be non-empty for the [0] fallback used when Naechster returns null.
    /// </summary>
    private void BuildAverageSpeeds(int preferred)
    {
        AverageSpeedOptions.Clear();
        foreach (var a in RoutingSpeedCatalog.AverageSpeeds(_appDistanceUnit))
            AverageSpeedOptions.Add(a);

        SelectedAverageSpeed = RoutingSpeedCatalog.Naechster(AverageSpeedOptions, preferred)
            ?? AverageSpeedOptions[0];
    }

    /// <summary>
    /// Raised through NotifyPropertyChangedFor on DisplayName and SelectedIcon.
    /// </summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(DisplayName) && SelectedIcon != null;

    /// <summary>
    /// Does nothing when no custom folder is configured. Otherwise it copies the file, overwriting
    /// an existing file of the same name, and replaces any icon entry whose name matches
    /// case-insensitively, so duplicates do not appear. It then selects the new entry. Exceptions
    /// from the file operations propagate to the caller.
    /// </summary>
    public void AddCustomIcon(string sourcePath)
    {
        var ordner = RoutingProfileImages.CustomIconFolder;
        if (string.IsNullOrEmpty(ordner))
            return;

        Directory.CreateDirectory(ordner);

        var datei = Path.GetFileName(sourcePath);
        File.Copy(sourcePath, Path.Combine(ordner, datei), overwrite: true);

        var alt = Icons.FirstOrDefault(
            i => string.Equals(i.File, datei, StringComparison.OrdinalIgnoreCase));

        if (alt != null)
            Icons.Remove(alt);

        var neu = new IconItem(datei, Path.GetFileNameWithoutExtension(datei), RoutingProfileImages.Icon(datei));
        Icons.Add(neu);
        SelectedIcon = neu;
    }

    private static IEnumerable<string> IconFiles()
    {
        try
        {
            // Asset URIs are percent-encoded, so file names are unescaped before they are filtered
            // to .png.
            var built = Avalonia.Platform.AssetLoader.GetAssets(
                    new Uri("avares://DorsaTia.App/Assets/RoutingProfiles/Icons"), null)
                .Select(u => Uri.UnescapeDataString(Path.GetFileName(u.AbsolutePath)))
                .Where(f => f.EndsWith(".png", StringComparison.OrdinalIgnoreCase));

            // Custom icons are merged with the built-in ones, duplicate names are dropped
            // case-insensitively and the result is sorted. Any exception yields an empty icon
            // list.
            return built
                .Concat(RoutingProfileImages.CustomIconFiles())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(f => f);
        }
        catch
        {
            return Array.Empty<string>();
        }
    }
    partial void OnSelectedProviderChanged(RpItem<RoutingTypeEnum>? value)
    {
        // A disallowed provider picked by the user, not during Load, is reverted. The fallback is
        // the profile's stored provider, or else the first allowed one.
        if (!_suspend && value != null && !ProFeatures.IsRoutingTypeAllowed(value.Value))
        {
            var fallback = ProviderOptions.FirstOrDefault(
                p => (int)p.Value == Profile.RoutingType)
                ?? ProviderOptions.FirstOrDefault(
                    p => ProFeatures.IsRoutingTypeAllowed(p.Value));

            // With the flag on, assigning the fallback re-enters this handler only to refresh the
            // flags. The rebuilds pass the current selections so they are kept where the new lists
            // still contain them.
            _suspend = true;
            try
            {
                SelectedProvider = fallback;
                if (fallback != null)
                {
                    BuildTravelModes(SelectedTravelMode?.Value);
                    BuildOptimizations(SelectedOptimization?.Value);
                    BuildPreferences(SelectedPreference?.Value);
                    BuildAvoids(GetAvoidsCsv());
                }
            }
            finally
            {
                _suspend = false;
            }

            PremiumAnbieterAbgelehnt?.Invoke();
            return;
        }

        // The provider is allowed, or the change came from code; the provider-dependent flags are
        // refreshed either way.
        RefreshSupportFlags();

        if (_suspend || value == null)
            return;

        // A user change of provider resets travel mode and optimization to the first entries of
        // their new lists and clears the avoids. The preference is derived from the previous one
        // through PreferenceAfterChange.
        _suspend = true;
        var pref = RoutingProfileCatalog.PreferenceAfterChange(SelectedPreference?.Value);
        BuildTravelModes(null);       // setzt SelectedTravelMode
        BuildOptimizations(null);     // setzt SelectedOptimization
        BuildPreferences(pref);
        BuildAvoids(null);
        _suspend = false;
    }

    partial void OnSelectedTravelModeChanged(RpItem<TravelModeEnum>? value)
    {
        // The flag also stops this handler from recursing when BuildTravelModes sets
        // SelectedTravelMode from the provider handler or from Load.
        if (_suspend || value == null)
            return;

        _suspend = true;
        var pref = RoutingProfileCatalog.PreferenceAfterChange(SelectedPreference?.Value);
        BuildOptimizations(null);     // Optimierung hängt am Beförderungsmittel

        BuildPreferences(pref);
        // The current avoid selection is passed back in, because the avoid options depend on the
        // travel mode.
        BuildAvoids(GetAvoidsCsv());

        _suspend = false;
    }

    partial void OnSelectedOptimizationChanged(RpItem<RoutingOptimizationEnum>? value)
    {
        // A change of optimization rebuilds only the preferences, which depend on it.
        if (_suspend || value == null)
            return;

        _suspend = true;
        BuildPreferences(RoutingProfileCatalog.PreferenceAfterChange(SelectedPreference?.Value));
        _suspend = false;
    }

    /// <summary>
    /// Only the watermark depends on the map mode, so this raises its change notification.
    /// </summary>
    partial void OnSelectedMapModeChanged(RpItem<int>? _)
    {
        OnPropertyChanged(nameof(IsProMapWatermarkVisible));
    }
}
