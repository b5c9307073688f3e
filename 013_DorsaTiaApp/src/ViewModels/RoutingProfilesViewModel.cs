using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.App.Services.Routing;
using DorsaTia.Valhalla;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// The routing profile manager's display-ready view of one
/// <see cref="RoutingProfile"/>: the display name resolved in the UI culture,
/// the icon, and the labels for every routing setting — the provider plus each
/// editor setting for the profile type that shows it.
/// </summary>
public sealed class RoutingProfileItemViewModel
{
    /// <summary>Gets the underlying profile.</summary>
    public RoutingProfile Profile { get; }

    /// <summary>Gets the display name of the profile.</summary>
    public string DisplayName { get; }

    /// <summary>Gets the description of the profile.</summary>
    public string Description { get; }

    /// <summary>Gets the icon of the profile.</summary>
    public Bitmap? IconSource { get; }

    /// <summary>Gets the localized routing provider label.</summary>
    public string ProviderText { get; }

    /// <summary>Gets the localized optimization label.</summary>
    public string OptimizationText { get; }

    /// <summary>Gets the localized travel mode label.</summary>
    public string TravelModeText { get; }

    /// <summary>Gets the localized route preference label.</summary>
    public string PreferenceText { get; }

    /// <summary>
    /// Gets the average-speed bucket the stored value falls into, as the editor
    /// dropdown labels it — never the raw number.
    /// </summary>
    public string AverageSpeedText { get; }

    /// <summary>
    /// Gets the avoid icons, one per avoided feature — only the avoids of the
    /// profile's provider and travel mode.
    /// </summary>
    public IReadOnlyList<Bitmap> AvoidIcons { get; }

    /// <summary>Gets a value indicating whether the profile avoids anything.</summary>
    public bool HasAvoids => AvoidIcons.Count > 0;

    /// <summary>
    /// Initializes a new instance of the <see cref="RoutingProfileItemViewModel"/> class.
    /// </summary>
    public RoutingProfileItemViewModel(RoutingProfile profile)
    {
        Profile = profile;
        DisplayName = ResolveDisplayName(profile);
        Description = profile.Description ?? "";
        IconSource = RoutingProfileImages.Icon(profile.Icon ?? "");

        // The raw integers are cast without a range check; ProviderKey and Avoids receive them as
        // they are, while the labels below are checked with Enum.IsDefined first.
        var provider = (RoutingTypeEnum)profile.RoutingType;
        var travelMode = (TravelModeEnum)profile.RoutingTravelMode;

        ProviderText = Loc(RoutingProfileCatalog.ProviderKey(provider));

        // An undefined stored value yields an empty label instead of an exception, so one bad
        // profile cannot break the whole list.
        OptimizationText = Enum.IsDefined(typeof(RoutingOptimizationEnum), profile.RoutingOptimizations)
            ? RoutingProfileDisplayText.Optimization((RoutingOptimizationEnum)profile.RoutingOptimizations)
            : "";
        TravelModeText = Enum.IsDefined(typeof(TravelModeEnum), profile.RoutingTravelMode)
            ? RoutingProfileDisplayText.TravelMode(travelMode)
            : "";
        PreferenceText = Enum.IsDefined(typeof(RoutingPreferenceEnum), profile.RoutingPreferenceEnum)
            ? Loc(RoutingProfileCatalog.PreferenceKey((RoutingPreferenceEnum)profile.RoutingPreferenceEnum))
            : "";

        // The bucket the number falls into, as the editor dropdown labels it.
        var speeds = RoutingSpeedCatalog.AverageSpeeds(profile.RoutingDistanceUnit);
        // Naechster may return null, for example for an empty speed list; the row then shows the
        // automatic label instead of a number.
        AverageSpeedText = RoutingSpeedCatalog.Naechster(speeds,
                profile.RoutingAverageDrivingSpeed)?.Display
            ?? Loc("Rt_Text_SpeedAutomatic");

        // Avoids are stored as one comma-separated string; empty entries and padding are dropped,
        // and a null string gives an empty set. The match is case-insensitive, so "Tolls" and
        // "tolls" count as one.
        var stored = new HashSet<string>(
            ValhallaPreferenceRules.Normalize((profile.RoutingAvoids ?? "").Split(
                ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), null),
            StringComparer.OrdinalIgnoreCase);

        // Only avoids that the provider and travel mode offer get an icon, so stored avoids from
        // another mode stay hidden. Avoids whose image resolves to null are dropped by OfType.
        AvoidIcons = RoutingProfileCatalog.Avoids(provider, travelMode)
            .Where(a => stored.Contains(a.Value))
            .Select(a => RoutingProfileImages.Avoid(a.Icon))
            .OfType<Bitmap>()
            .ToList();
    }

    /// <summary>Resolves a UI label from the localization service.</summary>
    private static string Loc(string key) => Localization.Loc.Instance[key];

    /// <summary>
    /// Resolves the display name of a profile for the current UI culture,
    /// falling back to the default display name.
    /// </summary>
    public static string ResolveDisplayName(RoutingProfile p)
    {
        // Only the language part of the culture counts, so every regional variant of a language
        // maps to the same single stored name.
        var culture = Localization.Loc.Instance.Culture.TwoLetterISOLanguageName;
        var loc = culture switch
        {
            "de" => p.DisplayName_de_DE,
            "fr" => p.DisplayName_fr_FR,
            "es" => p.DisplayName_es_ES,
            "it" => p.DisplayName_it_IT,
            "pt" => p.DisplayName_pt_PT,
            "nl" => p.DisplayName_nl_NL,
            "en" => p.DisplayName_en_GB,
            _ => null
        };
        // A blank localized name counts as missing and falls back to the default name; a null
        // default becomes an empty string.
        return !string.IsNullOrWhiteSpace(loc) ? loc : p.DisplayName ?? "";
    }
}

/// <summary>
/// View model for <see cref="Views.RoutingProfilesWindow"/>.
/// </summary>
public partial class RoutingProfilesViewModel : ViewModelBase
{
    /// <summary>Gets the profiles, in display order.</summary>
    public ObservableCollection<RoutingProfileItemViewModel> Items { get; } = [];

    /// <summary>Gets or sets the highlighted profile.</summary>
    [ObservableProperty]
    private RoutingProfileItemViewModel? _selectedItem;

    /// <summary>Gets or sets a value indicating whether the window manages profiles rather than selecting one.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSelectMode))]
    private bool _isManageMode;

    /// <summary>Gets a value indicating whether the window selects a profile.</summary>
    public bool IsSelectMode => !IsManageMode;

    /// <summary>Gets a value indicating whether there is at least one profile.</summary>
    public bool HasItems => Items.Count > 0;

    /// <summary>
    /// Rebuilds the rows from the given profiles.
    /// </summary>
    /// <param name="profiles">The profiles, in display order.</param>
    /// <param name="selectGuid">The profile to highlight, or <c>null</c>.</param>
    public void Reload(IReadOnlyList<RoutingProfile> profiles, string? selectGuid)
    {
        // Rows are always rebuilt from scratch, so labels and names pick up any culture change
        // made since the last load.
        Items.Clear();
        foreach (var p in profiles)
        {
            Items.Add(new RoutingProfileItemViewModel(p));
        }

        // If no GUID matches, including a null selectGuid, the selection is cleared.
        SelectedItem = Items.FirstOrDefault(i => i.Profile.GUID == selectGuid);
        // Items.Count is not observable on its own, so HasItems is raised by hand after the
        // rebuild.
        OnPropertyChanged(nameof(HasItems));
    }
}
