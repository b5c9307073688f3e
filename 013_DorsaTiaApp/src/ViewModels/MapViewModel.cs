/*
 * Holds the state behind the map view: the selected map mode, centre, zoom, overlay switches and
 * the route being edited. Show and Hide commands write a flag to ISettingsService, and the
 * matching Raise method copies settings back into the observable Is…On properties before firing an
 * event the view listens to. Mode changes all go through OnSelectedModeChanged, which saves the
 * mode unless _lizenzWechsel or _fallbackWechsel is set around the assignment. In route-edit mode,
 * map clicks append points and recompute the distance text. The view sets the Curvy probes; while
 * a probe is null its data counts as installed.
 */
using System.IO;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.App.Helpers;
using DorsaTia.App.Maps;
using DorsaTia.Core.Services;
using System.Linq;

namespace DorsaTia.App.ViewModels;

public partial class MapViewModel : ViewModelBase
{
	/// <summary>
	/// The Enabled properties read this store on every access, while the Is…On fields are copies
	/// refreshed only by the constructor and the Raise methods.
	/// </summary>
	private readonly ISettingsService _settings;

	/// <summary>
	/// Changing the mode re-queries UseOfflineMapCommand, which is disabled while OfflineMap is
	/// selected.
	/// </summary>
	[ObservableProperty]
	[NotifyCanExecuteChangedFor(nameof(UseOfflineMapCommand))]
	private MapModeDescriptor _selectedMode;

	[ObservableProperty] private double _centerLatitude;
	[ObservableProperty] private double _centerLongitude;
	/// <summary>
	/// ZoomIn and ZoomOut step this by 1 and only within 1 to 18.
	/// </summary>
	[ObservableProperty] private double _zoomLevel = 6;
	/// <summary>
	/// Text of the last clicked location in the current CoordinateFormat; it is not reformatted
	/// when the format changes.
	/// </summary>
	[ObservableProperty] private string _cursorPosition = string.Empty;
	[ObservableProperty] private bool _isRouteEditMode;
	[ObservableProperty] private CoordinateFormat _coordinateFormat;
	/// <summary>
	/// Derived from the selected mode on every change, whereas IsOfflineModeActive changes only
	/// through OfflineModusEinschalten and OfflineModusAusschalten.
	/// </summary>
	[ObservableProperty] private bool _isOfflineMapMode;
	[ObservableProperty] private bool _isOfflineModeActive;
	[ObservableProperty] private bool _isOnlineTerrainReliefOn;
	[ObservableProperty] private bool _isCurvyRoadsOverlayOn;
	/// <summary>
	/// Starts true and keeps the probe's answer from the last SyncCurvyTiersFromSettings.
	/// </summary>
	[ObservableProperty] private bool _isCurvyDataInstalled = true;

	[ObservableProperty] private bool _isStreetViewCoverageOn;
	/// <summary>
	/// Tier flags are copies of CurvyTierSettings, overwritten on each sync.
	/// </summary>
	[ObservableProperty] private bool _isCurvyTier1On = true;
	[ObservableProperty] private bool _isCurvyTier2On = true;
	[ObservableProperty] private bool _isCurvyTier3On = true;
	[ObservableProperty] private bool _isScenicRoadsOn;
	/// <summary>
	/// The constructor loads this from settings through the backing field, so the change handler
	/// does not run at startup.
	/// </summary>
	[ObservableProperty] private bool _showCoverageFrames = true;

	/// <summary>
	/// Filled by clicks in edit mode or by SetRoute; Waypoints is filled only by SetRoute.
	/// </summary>
	public RangeObservableCollection<GeoLocation> RoutePoints { get; } = [];
	public RangeObservableCollection<GeoLocation> Waypoints { get; } = [];
	public ObservableCollection<MapModeDescriptor> AvailableModes { get; } = [];
	public ObservableCollection<OfflineQuickRegion> QuickOfflineRegions { get; } = [];
	[ObservableProperty] private OfflineQuickRegion? _selectedQuickOfflineRegion;
	[ObservableProperty] private bool _isQuickOfflineToggleVisible;
	[ObservableProperty] private bool _isQuickOfflineComboVisible;
	[ObservableProperty] private string _quickOfflineToggleText = string.Empty;
	[ObservableProperty] private string _quickOfflineToggleTip = string.Empty;
	[ObservableProperty] private string _editDistanceText = string.Empty;

	public event Action? LayerChanged;
	public event Action<GeoLocation>? MapClicked;

	public bool OnlineTerrainReliefEnabled => _settings.Get<bool>("OnlineTerrainReliefEnabled", false);
	public event Action? TerrainReliefToggled;

	/// <summary>
	/// The flag and HasHillshading are refreshed before the event fires, so handlers read current
	/// values.
	/// </summary>
	public void RaiseTerrainReliefToggled()
	{
		IsOnlineTerrainReliefOn = OnlineTerrainReliefEnabled;
		OnPropertyChanged(nameof(HasHillshading));
		TerrainReliefToggled?.Invoke();
	}

	/// <summary>True when the optional offline hillshade pack is installed.</summary>
	public bool HasHillshading
	{
		get
		{
			try
			{
				// A missing service container, a missing catalog or any exception all yield false.
				return App.Services?.GetService(typeof(DorsaTia.Core.OfflineMaps.DisplayMapCatalog)) is DorsaTia.Core.OfflineMaps.DisplayMapCatalog catalog
					&& Maps.OfflineHillshadeTileSource.InstalledPath(catalog) is not null;
			}
			catch { return false; }
		}
	}

	/// <summary>Re-evaluates HasHillshading — call after the hillshade pack is installed or removed.</summary>
	public void RefreshHasHillshading() => OnPropertyChanged(nameof(HasHillshading));
	/// <summary>
	/// Each of these re-reads settings on every access.
	/// </summary>
	public bool CurvyRoadsOverlayEnabled => CurvyTierSettings.IsCurvyActive(_settings);
	public string? CurvyDataPathOverride => _settings.Get<string>("CurvyDataPath", null);
	public DorsaTia.Core.Maps.CurvyTierSelection CurvyTiers => CurvyTierSettings.Read(_settings);
	public bool StreetViewCoverageEnabled => _settings.Get<bool>("IsStreetViewCoverageActive", false);

	public event Action? CurvyOverlayToggled;
	public bool ScenicRoadsEnabled => CurvyTierSettings.IsScenicActive(_settings);

	public void RaiseCurvyOverlayToggled()
	{
		// Syncing first lets handlers of CurvyOverlayToggled read the updated flags.
		SyncCurvyTiersFromSettings();
		CurvyOverlayToggled?.Invoke();
	}

	public event Action? StreetViewCoverageToggled;

	public void RaiseStreetViewCoverageToggled()
	{
		IsStreetViewCoverageOn = StreetViewCoverageEnabled;
		StreetViewCoverageToggled?.Invoke();
	}

	public IRelayCommand ShowTerrainReliefCommand { get; }
	public IRelayCommand HideTerrainReliefCommand { get; }
	public IRelayCommand ShowCurvyRoadsCommand { get; }
	public IRelayCommand HideCurvyRoadsCommand { get; }
	public IRelayCommand ShowStreetViewCoverageCommand { get; }
	public IRelayCommand HideStreetViewCoverageCommand { get; }

	private void SetTerrainRelief(bool on)
	{
		_settings.Set("OnlineTerrainReliefEnabled", on);
		RaiseTerrainReliefToggled();
	}

	/// <summary>Skips activation when the data package is missing and raises CurvyPackageRequired instead.</summary>
	private void SetCurvyRoads(bool on)
	{
		// Only an explicit false from the probe blocks enabling; a null probe passes, and
		// switching off is never blocked.
		if (on && CurvyDataInstalledProbe?.Invoke() == false)
		{
			CurvyPackageRequired?.Invoke();
			return;
		}
		CurvyTierSettings.WriteCurvyActive(_settings, on);
		RaiseCurvyOverlayToggled();
	}

	private void SetStreetViewCoverage(bool on)
	{
		_settings.Set("IsStreetViewCoverageActive", on);
		RaiseStreetViewCoverageToggled();
	}
	public IRelayCommand<string> ToggleCurvyTierCommand { get; }
	public IRelayCommand ShowScenicRoadsCommand { get; }
	public IRelayCommand HideScenicRoadsCommand { get; }

	private void SetScenicRoads(bool on)
	{
		if (on && CurvyDataInstalledProbe?.Invoke() == false)
		{
			ScenicPackageRequired?.Invoke();
			return;
		}
		CurvyTierSettings.WriteScenicActive(_settings, on);
		RaiseCurvyOverlayToggled();
		// The scenic setting is already stored when the layer probe is checked, so
		// ScenicLayerMissing fires with the setting left on.
		if (on && CurvyScenicLayerProbe?.Invoke() == false)
			ScenicLayerMissing?.Invoke();
	}

	/// <summary>Set by the view: whether the optional Curvy roads data is installed. Null counts as installed.</summary>
	public System.Func<bool>? CurvyDataInstalledProbe { get; set; }

	/// <summary>Set by the view: whether the optional scenic-roads layer ships with the Curvy data package.</summary>
	public System.Func<bool>? CurvyScenicLayerProbe { get; set; }

	public event Action? ScenicLayerMissing;
	public event Action? ScenicPackageRequired;
	public event Action? CurvyPackageRequired;
	public event Action? CurvyOverlayTeardownRequested;
	public void RequestCurvyOverlayTeardown() => CurvyOverlayTeardownRequested?.Invoke();

	/// <summary>
	/// Accepts "1", "2" or "3"; null or anything else is ignored. For "2" with tier 2 on, false is
	/// written for tier 2 and the sync reads it back.
	/// </summary>
	private void ToggleCurvyTier(string? tierText)
	{
		if (!int.TryParse(tierText, out var tier) || tier is < 1 or > 3)
			return;
		// The default arm stands for tier 3, since the range is checked above.
		var current = tier switch { 1 => IsCurvyTier1On, 2 => IsCurvyTier2On, _ => IsCurvyTier3On };
		CurvyTierSettings.Write(_settings, tier, !current);
		RaiseCurvyOverlayToggled();
	}

	public void SyncCurvyTiersFromSettings()
	{
		var tiers = CurvyTierSettings.Read(_settings);
		IsCurvyTier1On = tiers.Tier1;
		IsCurvyTier2On = tiers.Tier2;
		IsCurvyTier3On = tiers.Tier3;
		// Example: with the overlay enabled in settings and the probe returning false,
		// IsCurvyDataInstalled and IsCurvyRoadsOverlayOn become false while the stored setting
		// stays true.
		var dataInstalled = CurvyDataInstalledProbe?.Invoke() ?? true;
		IsCurvyDataInstalled = dataInstalled;
		// On only with the setting, the data and at least one enabled tier.
		IsCurvyRoadsOverlayOn = CurvyRoadsOverlayEnabled && dataInstalled && tiers.IsAnyEnabled;
		var scenicLayerInstalled = CurvyScenicLayerProbe?.Invoke() ?? true;
		// Needs the scenic setting, the data, the scenic layer and at least one of ScenicTop or
		// ScenicGood.
		IsScenicRoadsOn = ScenicRoadsEnabled && dataInstalled && scenicLayerInstalled && (tiers.ScenicTop || tiers.ScenicGood);
	}

	public event Action? CoverageFramesToggled;

	public void RaiseCoverageFramesToggled() => CoverageFramesToggled?.Invoke();

	public event Action? QuickOfflineSelectionChanged;

	public IRelayCommand ShowCoverageFramesCommand { get; }
	public IRelayCommand HideCoverageFramesCommand { get; }

	/// <summary>
	/// Uses a JSON settings file in the temp folder instead of an injected service.
	/// </summary>
	public MapViewModel() : this(new JsonSettingsService(Path.Combine(Path.GetTempPath(), "callelin-settings.json"))) { }

	public MapViewModel(ISettingsService settings)
	{
		_settings = settings;

		// Keys saved in the settings take over as personal map keys.
		var savedHereKey = settings.Get<string>("HereApiKey", null);
		// Missing or empty saved keys leave MapApiKeys unchanged.
		if (!string.IsNullOrEmpty(savedHereKey))
			MapApiKeys.PersonalHereKey = savedHereKey;

		var savedAzureKey = settings.Get<string>("AzureMapsApiKey", null);
		if (!string.IsNullOrEmpty(savedAzureKey))
			MapApiKeys.PersonalAzureKey = savedAzureKey;

		foreach (var descriptor in MapModeCatalog.Build("de"))
			AvailableModes.Add(descriptor);

		CenterLatitude = settings.Get<double>("MapCenterLat", 48.14);
		CenterLongitude = settings.Get<double>("MapCenterLon", 11.58);
		// The saved name goes through MapModeRetired.Replace and is matched against each
		// descriptor's enum name.
		var savedMode = MapModeRetired.Replace(settings.Get<string>("MapMode", null));
		var selectedMode = AvailableModes.FirstOrDefault(m => m.Mode.ToString() == savedMode);
		// A saved pick that the free edition cannot use restarts on the fallback.
		if (selectedMode is not null && !selectedMode.IsAvailableInFreeEdition)
			selectedMode = null;
		// Assigning the backing field skips OnSelectedModeChanged, so nothing is saved and
		// LayerChanged does not fire at startup; with no saved match and no fallback,
		// AvailableModes[0] is used, which throws on an empty catalog.
		_selectedMode = selectedMode ?? MapModeOrder.StartFallback(AvailableModes, static m => m.Mode) ?? AvailableModes[0];

		_showCoverageFrames = settings.Get<bool>("ShowCoverageFrames", true);

		ShowCoverageFramesCommand = new RelayCommand(() => ShowCoverageFrames = true);
		HideCoverageFramesCommand = new RelayCommand(() => ShowCoverageFrames = false);

		ShowTerrainReliefCommand = new RelayCommand(() => SetTerrainRelief(true));
		HideTerrainReliefCommand = new RelayCommand(() => SetTerrainRelief(false));
		ShowCurvyRoadsCommand = new RelayCommand(() => SetCurvyRoads(true));
		HideCurvyRoadsCommand = new RelayCommand(() => SetCurvyRoads(false));
		ToggleCurvyTierCommand = new RelayCommand<string>(ToggleCurvyTier);
		ShowScenicRoadsCommand = new RelayCommand(() => SetScenicRoads(true));
		HideScenicRoadsCommand = new RelayCommand(() => SetScenicRoads(false));
		ShowStreetViewCoverageCommand = new RelayCommand(() => SetStreetViewCoverage(true));
		HideStreetViewCoverageCommand = new RelayCommand(() => SetStreetViewCoverage(false));

		// Backing fields are set so no change handlers run during construction.
		_isOnlineTerrainReliefOn = OnlineTerrainReliefEnabled;
		_isCurvyRoadsOverlayOn = CurvyRoadsOverlayEnabled;
		_isStreetViewCoverageOn = StreetViewCoverageEnabled;
		// Recomputes the Curvy flags through their properties, adding the probe and tier checks to
		// the value set just above.
		SyncCurvyTiersFromSettings();
		// Set once here because OnSelectedModeChanged did not run for the starting mode.
		_isOfflineMapMode = OfflineMapStyle.IsOffline(_selectedMode.Mode);
	}

	/// <summary>Rebuilds AvailableModes from the catalog. The current mode survives if it is still listed and usable; otherwise the fallback is selected.</summary>
	public void RefreshModes()
	{
		// The enum value is kept, so the match below works against the new descriptor instances.
		var currentMode = SelectedMode?.Mode;
		AvailableModes.Clear();
		foreach (var descriptor in MapModeCatalog.Build("de"))
			AvailableModes.Add(descriptor);
		// A mode that is no longer in the rebuilt list matches nothing here, and then the
		// fallback is selected.
		var reSelected = AvailableModes.FirstOrDefault(m => m.Mode == currentMode);
		// A listed, usable mode is selected again; a listed mode the free edition cannot use is
		// replaced; an unlisted one falls back.
		if (reSelected is not null && reSelected.IsAvailableInFreeEdition)
			SelectedMode = reSelected;
		else if (reSelected is not null)
			KarteOhneLizenzErsetzen();
		else
			SelectedMode = MapModeOrder.StartFallback(AvailableModes, static m => m.Mode) ?? AvailableModes[0];
		// Listeners get the coverage event again after the list is rebuilt, only when coverage is
		// on.
		if (IsStreetViewCoverageOn)
			RaiseStreetViewCoverageToggled();
	}

	/// <summary>
	/// Selects the fallback while _lizenzWechsel stops OnSelectedModeChanged from saving it, so the
	/// stored MapMode keeps the user's pick; finally resets the flag even if a handler throws.
	/// </summary>
	private void KarteOhneLizenzErsetzen()
	{
		var ausgewahlteKarte = SelectedMode;
		_lizenzWechsel = true;
		try
		{
			SelectedMode = MapModeOrder.StartFallback(AvailableModes, static m => m.Mode) ?? AvailableModes[0];
		}
		finally
		{
			_lizenzWechsel = false;
		}
		// The notice is sent only when the mode actually changed, with the old and new display
		// names.
		if (ausgewahlteKarte is not null && SelectedMode is not null && ausgewahlteKarte.Mode != SelectedMode.Mode)
			FreeMapNotice?.Invoke(string.Format(Localization.Loc.Instance["Map_ProMapReplacedByFree"], ausgewahlteKarte.DisplayName, SelectedMode.DisplayName));
	}

	/// <summary>Raised with a message when a map the free edition cannot use was replaced by the fallback during RefreshModes().</summary>
	public event Action<string>? FreeMapNotice;

	/// <summary>
	/// Free-edition availability is the only check.
	/// </summary>
	public static bool CanUse(MapModeDescriptor mode) => mode.IsAvailableInFreeEdition;

	public bool TrySelectMode(MapModeDescriptor mode)
	{
		if (!CanUse(mode))
			return false;
		SelectedMode = mode;
		return true;
	}

	/// <summary>Selects a mode as a fallback; a Pro map chosen this way is not remembered as the default.</summary>
	public void SelectModeAsFallback(MapModeDescriptor mode)
	{
		// OnSelectedModeChanged reads this flag: a Pro mode chosen here is not saved, while any
		// other mode still is.
		_fallbackWechsel = true;
		try
		{
			SelectedMode = mode;
		}
		finally
		{
			_fallbackWechsel = false;
		}
	}

	private bool _lizenzWechsel;
	private bool _fallbackWechsel;

	private MapModeEnum? LetzterOnlineModus
	{
		// A missing, empty or unparsable value gives null; a parsed one passes through
		// MapModeRetired.Replace, and setting null stores an empty string.
		get => Enum.TryParse<MapModeEnum>(_settings.Get<string>("LastOnlineMapMode", ""), out var mode) ? MapModeRetired.Replace(mode) : null;
		set => _settings.Set("LastOnlineMapMode", value?.ToString() ?? "");
	}

	/// <summary>Switches to the offline map and remembers the last online mode.</summary>
	public bool OfflineModusEinschalten()
	{
		// Returns false when already active, when no offline descriptor exists or when the
		// selection is refused; the remembered mode is written before TrySelectMode, so a refusal
		// still leaves it updated.
		if (IsOfflineModeActive)
			return false;
		var offlineDeskriptor = AvailableModes.FirstOrDefault(m => OfflineModusWechsel.IstOffline(m.Mode));
		if (offlineDeskriptor is null)
			return false; // keine Offline-Karte verfuegbar
		LetzterOnlineModus = OfflineModusWechsel.WasGemerktWird(SelectedMode.Mode, LetzterOnlineModus);
		if (!TrySelectMode(offlineDeskriptor))
			return false;
		IsOfflineModeActive = true;
		return true;
	}

	/// <summary>Returns from the offline map to the remembered online mode.</summary>
	public bool OfflineModusAusschalten()
	{
		if (!IsOfflineModeActive)
			return false;
		// Rueckkehrziel picks the target from the remembered mode and the currently listed modes;
		// no match returns false and leaves offline mode active.
		var zielModus = OfflineModusWechsel.Rueckkehrziel(LetzterOnlineModus, AvailableModes.Select(m => m.Mode).ToList());
		var zielDeskriptor = AvailableModes.FirstOrDefault(m => m.Mode == zielModus);
		if (zielDeskriptor is null)
			return false;
		if (!TrySelectMode(zielDeskriptor))
			return false;
		IsOfflineModeActive = false;
		return true;
	}

	[RelayCommand(CanExecute = nameof(KannOfflineKarteZeigen))]
	private void UseOfflineMap()
	{
		try
		{
			// Unlike OfflineModusEinschalten, this neither remembers the online mode nor sets
			// IsOfflineModeActive; exceptions are only traced.
			var offlineMode = AvailableModes.FirstOrDefault(m => m.Mode == MapModeEnum.OfflineMap);
			if (offlineMode is null)
				return;
			TrySelectMode(offlineMode);
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine($"MapViewModel.UseOfflineMap failed: {ex}", "Error");
		}
	}

	/// <summary>
	/// A null selection also counts as able to show the offline map.
	/// </summary>
	private bool KannOfflineKarteZeigen => SelectedMode?.Mode != MapModeEnum.OfflineMap;

	[RelayCommand]
	private void ZoomIn()
	{
		if (ZoomLevel < 18)
			ZoomLevel++;
	}

	[RelayCommand]
	private void ZoomOut()
	{
		if (ZoomLevel > 1)
			ZoomLevel--;
	}

	[RelayCommand]
	private void CenterOnLocation(GeoLocation location)
	{
		CenterLatitude = location.Latitude;
		CenterLongitude = location.Longitude;
	}

	[RelayCommand]
	private void CycleCoordinateFormat()
	{
		// Cycles DecimalDegrees to DMS to DDM and back; any other value goes to DecimalDegrees.
		CoordinateFormat = CoordinateFormat switch
		{
			CoordinateFormat.DecimalDegrees => CoordinateFormat.DMS,
			CoordinateFormat.DMS => CoordinateFormat.DDM,
			_ => CoordinateFormat.DecimalDegrees
		};
	}

	[RelayCommand]
	private void ToggleRouteEdit()
	{
		IsRouteEditMode = !IsRouteEditMode;
	}

	/// <summary>
	/// Every centre change is written to settings at once.
	/// </summary>
	partial void OnCenterLatitudeChanged(double value)
		=> _settings.Set("MapCenterLat", value);

	partial void OnCenterLongitudeChanged(double value)
		=> _settings.Set("MapCenterLon", value);

	partial void OnSelectedModeChanged(MapModeDescriptor value)
	{
		// License replacements, and fallback switches to a Pro map, do not become the remembered default.
		if (!_lizenzWechsel && !(_fallbackWechsel && Core.Licensing.ProFeatures.IsProMapMode(value.Mode)))
			_settings.Set("MapMode", value.Mode.ToString());
		IsOfflineMapMode = OfflineMapStyle.IsOffline(value.Mode);
		// Raised on every mode switch so bindings re-query HasHillshading.
		OnPropertyChanged(nameof(HasHillshading));
		LayerChanged?.Invoke();
	}

	partial void OnIsOfflineModeActiveChanged(bool value)
		=> Core.Services.AzureMapsRoadNameResolver.IsOfflineModeActive = value;

	/// <summary>Persists the coverage-frame choice and notifies the map view.</summary>
	partial void OnShowCoverageFramesChanged(bool value)
	{
		// Runs for both the Show and Hide commands and for direct sets.
		_settings.Set("ShowCoverageFrames", value);
		RaiseCoverageFramesToggled();
	}

	partial void OnSelectedQuickOfflineRegionChanged(OfflineQuickRegion? value)
		=> QuickOfflineSelectionChanged?.Invoke();

	/// <summary>
	/// Empties both lists; EditDistanceText and edit mode are left as they are.
	/// </summary>
	public void ClearRoute()
	{
		RoutePoints.Clear();
		Waypoints.Clear();
	}

	[RelayCommand]
	private void UndoLastPoint()
	{
		// Does nothing on an empty route; otherwise the distance is recomputed, and it clears once
		// fewer than two points remain.
		if (RoutePoints.Count > 0)
		{
			RoutePoints.RemoveAt(RoutePoints.Count - 1);
			UpdateEditDistance();
		}
	}

	[RelayCommand]
	private void ClearEditRoute()
	{
		// Clears RoutePoints only, keeping Waypoints, and ends edit mode.
		RoutePoints.Clear();
		IsRouteEditMode = false;
	}

	public void OnMapClicked(GeoLocation location)
	{
		// MapClicked fires first and whatever the edit mode; the cursor text is updated last.
		MapClicked?.Invoke(location);
		if (IsRouteEditMode)
		{
			RoutePoints.Add(location);
			UpdateEditDistance();
		}
		CursorPosition = CoordinateFormatter.Format(location.Latitude, location.Longitude, CoordinateFormat);
	}

	private void UpdateEditDistance()
	{
		// With fewer than two points there is no leg, so the text is cleared.
		if (RoutePoints.Count < 2)
		{
			EditDistanceText = string.Empty;
			return;
		}
		double totalMeters = 0;
		// Sums consecutive legs: points with legs of 1200 m and 800 m give 2000 m, shown as
		// Distanz(2.0, 2) followed by "(3 …)".
		for (var i = 1; i < RoutePoints.Count; i++)
			totalMeters += RoutePoints[i - 1].DistanceTo(RoutePoints[i]);
		EditDistanceText = $"{Einheiten.Distanz(totalMeters / 1000.0, 2)} ({RoutePoints.Count} {Localization.Loc.Instance["Map_PointsShort"]})";
	}

	public GpxRoute? CreateRouteFromEditPoints(string name)
	{
		// Fewer than two points gives null instead of a route.
		if (RoutePoints.Count < 2)
			return null;

		var route = new GpxRoute { Name = name };
		foreach (var p in RoutePoints)
			route.RoutePoints.Add(new GpxRoutePoint { Latitude = p.Latitude, Longitude = p.Longitude, Elevation = p.Altitude });
		return route;
	}

	public void SetRoute(IEnumerable<GeoLocation> points, IEnumerable<GeoLocation>? waypoints = null)
	{
		// Replaces both lists in full; null waypoints empties Waypoints, and EditDistanceText is
		// not recomputed.
		RoutePoints.ReplaceAll(points);
		Waypoints.ReplaceAll(waypoints ?? Enumerable.Empty<GeoLocation>());
	}
}
