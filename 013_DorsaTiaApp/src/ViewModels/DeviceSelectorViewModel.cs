/*
 * Lets the user choose which export device types are enabled, as one checkable item per export
 * provider. On construction it ticks the items whose profiles are enabled in the profile store, or
 * only TDNative if none are. Each item's IsChecked change is forwarded as a CanCommit change.
 * Commit writes the ticks back to the store's profiles, derives the shaping point option from them
 * and saves the store and the settings.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Localization;
using DorsaTia.Core.Export;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public partial class DeviceSelectorItemViewModel : ViewModelBase
{
    /// <summary>
    /// One row of the selector; provider, name and description are fixed at construction and only
    /// IsChecked changes.
    /// </summary>
    public DeviceSelectorItemViewModel(ExportRouteProviderType providerType, string displayText, string description)
    {
        ProviderType = providerType;
        DisplayText = displayText;
        Description = description;
    }

    public ExportRouteProviderType ProviderType { get; }
    public string DisplayText { get; }
    public string Description { get; }

    /// <summary>
    /// The generated IsChecked property raises PropertyChanged, which the selector listens to in
    /// order to refresh CanCommit.
    /// </summary>
    [ObservableProperty]
    private bool _isChecked;
}

public partial class DeviceSelectorViewModel : ViewModelBase
{
    /// <summary>
    /// Setting keys: the startup flag is read in the constructor and written on Commit, and the
    /// shaping point option is only written on Commit.
    /// </summary>
    public const string ShowAtStartupKey  = "DisplayDeviceSelectorView";
    public const string ShapingPointOptionKey = "ShapingPointOptionKey";

    /// <summary>Providers whose route exports support shaping points — if any of these are checked,
    /// ShapingPointOption is saved as "AUTO".</summary>
    public static readonly IReadOnlyList<ExportRouteProviderType> ShapingCapableProviders =
    [
        ExportRouteProviderType.TDNative,
        ExportRouteProviderType.GoogleMaps,
    ];

    public ObservableCollection<DeviceSelectorItemViewModel> Devices { get; } = [];

    private readonly ExportProfileStore  _store;
    private readonly ISettingsService    _settings;

    public DeviceSelectorViewModel(ExportProfileStore store, ISettingsService settings)
    {
        _store    = store;
        _settings = settings;
        // A missing setting reads as true. The backing field is assigned directly, so no change
        // notification fires during construction.
        _showAtStartup = settings.Get(ShowAtStartupKey, defaultValue: true);

        // BuildDevices must run first because Initialize looks items up in Devices, and the
        // handlers attached there make the initial ticks raise CanCommit.
        BuildDevices();
        Initialize();
    }

    /// <summary>
    /// False while no item is ticked; it is recomputed on each read, and its change notification
    /// comes from the per-item handlers.
    /// </summary>
    public bool CanCommit => Devices.Any(d => d.IsChecked);

    private void BuildDevices()
    {
        // The call order here is the order of the Devices collection.
        Add(ExportRouteProviderType.TDNative,                   "Ex_DevHint_TDNative");
        Add(ExportRouteProviderType.GoogleMaps,       "Ex_DevHint_GoogleMaps");
        Add(ExportRouteProviderType.Scenic,              "Ex_DevHint_Scenic");
        Add(ExportRouteProviderType.BMWConnectedRideApp,        "Ex_DevHint_BMWConnectedRideApp");
        Add(ExportRouteProviderType.BMWConnectedRideNavigator,  "Ex_DevHint_BMWConnectedRideNavigator");
        Add(ExportRouteProviderType.BoschFlow,                  "Ex_DevHint_BoschFlow");
        Add(ExportRouteProviderType.GarminNavigator,            "Ex_DevHint_GarminNavigator");
        Add(ExportRouteProviderType.GarminXT,                   "Ex_DevHint_GarminXT");
        Add(ExportRouteProviderType.GarminXT2,                  "Ex_DevHint_GarminXT2");
        Add(ExportRouteProviderType.GarminOther,                     "Ex_DevHint_GarminOther");
        Add(ExportRouteProviderType.TomTomGPX,                  "Ex_DevHint_TomTomGPX");
        Add(ExportRouteProviderType.TomTomITN,            "Ex_DevHint_TomTomITN");
        Add(ExportRouteProviderType.BMWBimmer,                     "Ex_DevHint_BMWBimmer");
        Add(ExportRouteProviderType.JSON,                       "Ex_DevHint_JSON");
        Add(ExportRouteProviderType.BaseCamp,                   "Ex_DevHint_BaseCamp");
        Add(ExportRouteProviderType.Application,               "Ex_DevHint_Application");
        Add(ExportRouteProviderType.DMDHub,                     "Ex_DevHint_DMDHub");
        Add(ExportRouteProviderType.MRA,                        "Ex_DevHint_MRA");
        Add(ExportRouteProviderType.DorsaTiaMobile,                   "Ex_DevHint_TDM");

        foreach (var device in Devices)
        {
            // Re-announce CanCommit whenever any item's tick changes, so a bound commit button
            // follows the selection.
            device.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(DeviceSelectorItemViewModel.IsChecked))
                    OnPropertyChanged(nameof(CanCommit));
            };
        }
    }

    private void Initialize()
    {
        // Mirror the currently enabled profiles if there are any; otherwise preselect TDNative as
        // a starting choice.
        var hasEnabled = _store.Profiles.Any(p => p.IsEnabled);

        if (!hasEnabled)
        {
            var defaultItem = Devices.FirstOrDefault(d => d.ProviderType == ExportRouteProviderType.TDNative);
            if (defaultItem is not null) defaultItem.IsChecked = true;
        }
        else
        {
            // Several enabled profiles of one provider tick the same item. A provider type with no
            // item in Devices is skipped because FirstOrDefault returns null.
            foreach (var profile in _store.Profiles.Where(p => p.IsEnabled))
            {
                var item = Devices.FirstOrDefault(d => d.ProviderType == profile.ProviderType);
                if (item is not null) item.IsChecked = true;
            }
        }
    }

    /// <summary>
    /// Disables every profile, then re-enables all profiles whose provider is ticked, so unticked
    /// providers end up disabled. A ticked provider with no profile in the store enables nothing.
    /// For example, with TDNative and GarminXT ticked the option becomes "AUTO"; with only GarminXT
    /// it becomes "OFF".
    /// </summary>
    public void Commit()
    {
        // Disable all existing export profiles first
        foreach (var profile in _store.Profiles)
            profile.IsEnabled = false;

        // Re-enable only checked devices
        var hasShapingCapableDevice = false;
        foreach (var device in Devices.Where(d => d.IsChecked))
        {
            if (ShapingCapableProviders.Contains(device.ProviderType))
                hasShapingCapableDevice = true;

            foreach (var profile in _store.Profiles.Where(p => p.ProviderType == device.ProviderType))
                profile.IsEnabled = true;
        }

        // The store is saved first; the settings values are only persisted by the final Save call.
        _store.Save();
        _settings.Set(ShapingPointOptionKey, hasShapingCapableDevice ? "AUTO" : "OFF");
        _settings.Set(ShowAtStartupKey, ShowAtStartup);
        _settings.Save();
    }

    /// <summary>
    /// Bound to the startup checkbox and persisted only when Commit runs.
    /// </summary>
    [ObservableProperty]
    private bool _showAtStartup;

    /// <summary>
    /// The description is looked up once here and stored in a get-only property, so the item does
    /// not refresh it later.
    /// </summary>
    private void Add(ExportRouteProviderType type, string hintKey)
        => Devices.Add(new DeviceSelectorItemViewModel(
            type,
            DorsaTia.Core.Export.ExportProviderInfo.GetName(type),
            Loc.Instance[hintKey]));
}
