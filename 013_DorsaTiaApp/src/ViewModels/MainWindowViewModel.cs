using System;
using System.ComponentModel;
using System.Linq;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Hauptfenster-ViewModel: Action-Buttons, Animation, Shaping-Modus, Einstellungs-Panel
/// und die aktuelle Auswahl (einzeln oder als Sammel-Track).
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
	// Taken over from MainWindowViewModel.RepeatedCommands.cs (left out of the build as a repeat): the members
	// only it held, and its change hooks, which fit the other fragments better than the copies they replace.
	[ObservableProperty]
	private Bitmap? _sharingImage;
	[ObservableProperty]
	private bool _isTrackVersionsViewVisible;
	[ObservableProperty]
	private bool _isRouteVersionsViewVisible;
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsMainMenuEnabled))]
	[NotifyCanExecuteChangedFor(nameof(StopRenderVideoCommand))]
	private bool _isRenderVideoActive;

	partial void OnIsElevationVisibleChanged(bool value)
	{
		_settings.Set("IsElevationVisible", value);
		if (value && QuickRouting.IsActive)
		{
			UpdateQuickRouteElevationProfileAsync();
		}
	}

	partial void OnIsTrackOrRouteInfoVisibleChanged(bool value)
	{
		OnPropertyChanged("IsInfoViewVisible");
		_settings.Set("IsTrackOrRouteInfoVisible", value);
	}

	partial void OnRoutingPointsMaximumChanged(int value) => _settings.Set("RoutingPointsMaximum", value);

	partial void OnTrackConversionWayPointNumberChanged(int value) => _settings.Set("TrackConversionWayPointNumber", value);

	partial void OnRoutingMinimumDistanceChanged(double value) => _settings.Set("RoutingMinimumDistance", value);

	partial void OnStrokeThicknessChanged(int value) => _settings.Set("StrokeThickness", value);

	partial void OnStrokeOpacityChanged(int value) => _settings.Set("StrokeOpacity", value);

	partial void OnIsEditorOpenChanged(bool value)
	{
		if (value)
		{
			SchalteEinfaerbungenAus();
		}

		OnPropertyChanged("EditorColumnMinWidth");
		OnPropertyChanged("EditorColumnMaxWidth");
		OnPropertyChanged("RightAreaMinWidth");
		OnPropertyChanged("IsTrackEditorVisible");
		OnPropertyChanged("IsRouteEditorVisible");
		OnPropertyChanged("IsEditorClosed");
		MeldeKontextmenueKommandos();
		MeldeWegpunktVerschieben();
		MeldeKontextmenueKommandos();
	}

	partial void OnIsSettingsVisibleChanged(bool value)
	{
		MeldeEinfaerbungsAnzeigen();
		MeldeSynchronisationsOrdner();
		OnPropertyChanged("IsInstantSharingEnabled");
		OnPropertyChanged("IsInstantSharingEnabledOneDrive");
		OnPropertyChanged("IsInstantSharingEnabledGoogleDrive");
		OnPropertyChanged("IsInstantSharingEnabledICloudDrive");
		ShapingModusGeaendert();
	}

	partial void OnIsShowAllRoutesActiveChanged(bool value)
	{
		MeldeEinfaerbungsAnzeigen();
		// When the flag is set, the displays still refresh but ShowAllRoutesChanged is not raised.
		if (_stummeUebersichtsflagge)
		{
			return;
		}

		ShowAllRoutesChanged?.Invoke();
	}

	partial void OnPreviewItemChanged(RouteItemViewModel? value)
	{
		OnPropertyChanged("IsPreviewVisible");
		OnPropertyChanged("PreviewSummary");
		OnPropertyChanged("IsInfoViewVisible");
	}

	partial void OnIsInspectorViewActiveChanged(bool value)
	{
		// Turning the inspector off changes nothing; turning it on closes the other bottom views,
		// as only one is shown at a time.
		if (!value)
		{
			return;
		}

		ArchivAusDemBodenbereichRaeumen();
		IsDatabaseViewActive = false;
		IsSmartFoldersViewActive = false;
		IsCacheExplorerViewActive = false;
	}

	partial void OnProfileIndexChanged(int value)
	{
		OnPropertyChanged("ProfilePositionText");
		List<GeoLocation>? points = QuickRouting.IsActive ? _quickProfilePoints : CurrentItem?.Points;
		// The point comes from the quick-routing profile while quick routing is active, otherwise
		// from the current item; an index outside the list sends null.
		ElevationPositionChanged?.Invoke(points != null && value >= 0 && value < points.Count ? points[value] : null);
	}

	partial void OnIsDatabaseViewActiveChanged(bool value) => MeldeKontextmenueKommandos();

	partial void OnArePoisVisibleOnMapChanged(bool value)
	{
		RequestPoiLayerRefresh();
		MeldeKontextmenueKommandos();
	}

	partial void OnUseSmallPoiIconsChanged(bool value) => RequestPoiLayerRefresh();

	partial void OnHashTagFilterChanged(string value)
	{
		OnPropertyChanged("IsHashTagFilterActive");
		SyncShellHashTagSelection(value);
		UpdateHashtagFilter();
	}

	partial void OnIsHeadingLockedChanged(bool value)
	{
		_settings.Set(HeadingLockedKey, value);
		_settings.Save();
	}

	partial void OnIsSharingActiveChanged(bool value)
	{
		// This guard keeps repeated toggles from stacking duplicate PropertyChanged handlers.
		if (!_teilenAbonniert)
		{
			_teilenAbonniert = true;
			// The handler is attached once and kept for the view model's lifetime; it filters on
			// IsSharingActive so the document-export flags refresh only while sharing is shown.
			PropertyChanged += (object? _, PropertyChangedEventArgs e) =>
			{
				if (!IsSharingActive)
				{
					return;
				}

				if (e.PropertyName is "IsTrackSelected" or "IsRouteSelected" or "CurrentItem")
				{
					OnPropertyChanged("KannDocxErzeugen");
					OnPropertyChanged("KannKiDocxErzeugen");
					OnPropertyChanged("KannXlsxErzeugen");
				}
			};
		}

		if (value)
		{
			MeldeTeilen();
		}
	}

	partial void OnIsRenderVideoActiveChanged(bool value)
	{
		MeldeVideoKommando();
		MeldeAnimationKommando();
		MeldeSynchronisationsOrdner();
		OnPropertyChanged("KannRoutenuebersichtZeigen");
	}

	/// <summary>Schalter <c>x/y</c>: Start/Ziel-Pushpins der Route auf der Karte.</summary>
	public bool ArePushpinsVisible
	{
		get => _arePushpinsVisible;
		set
		{
			// The guard avoids writing the settings and redrawing the map when the value has not
			// changed.
			if(_arePushpinsVisible == value) return;
			_arePushpinsVisible = value;
			// The value is written before the notification, so any listener that reads the
			// settings already sees the new value.
			_settings.Set(PushpinsVisibleKey, value);
			_settings.Save();
			OnPropertyChanged(nameof(ArePushpinsVisible));
			UpdateMapRoutesRequested?.Invoke();
		}
	}

	/// <summary>Command für den Schalter <c>x/y</c> — auch von der Kontextmenü-Leiste geteilt.</summary>
	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void TogglePushpins() => ArePushpinsVisible = !ArePushpinsVisible;

	/// <summary>Schalter <c>⏸</c>: Pausen-Pins der Route auf der Karte.</summary>
	public bool AreBreaksVisible
	{
		get => _areBreaksVisible;
		set
		{
			if(_areBreaksVisible == value) return;
			_areBreaksVisible = value;
			_settings.Set(BreaksVisibleKey, value);
			_settings.Save();
			OnPropertyChanged(nameof(AreBreaksVisible));
			UpdateMapRoutesRequested?.Invoke();
		}
	}

	/// <summary>Command für den Schalter <c>⏸</c> — auch von der Kontextmenü-Leiste geteilt.</summary>
	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void ToggleBreaks() => AreBreaksVisible = !AreBreaksVisible;

	/// <summary>Der Schalter <c>⏸</c> braucht einen Track mit mindestens einer Pause.</summary>
	public bool CanToggleBreaks => CurrentItem?.SourceTrack != null && CurrentTrackBreaks().Count > 0;

	// ------------------------------------------------
	// Track−Tools: kappen / Pausen → POIs
	// ------------------------------------------------

	/// <summary>
	/// Kappen & Straffen nur für Tracks — bei einer Route bliebe der alte Zahlenwert
	/// stehen (anderer Punktsatz), die Versions-Kette darf keinen Satzwechsel
	/// einhängen.
	/// </summary>
	public bool CanClipPoints => CurrentItem?.SourceTrack != null && CurrentItem.SourceRoute == null;

	/// <summary>
	/// Pausen des aktuell angezeigten Tracks — aus seinen Punkten. Ohne Neu-Laden, also
	/// auch nach Strecke kürzen oder Punkte verschieben aktuell.
	/// </summary>
	public System.Collections.Generic.IReadOnlyList<TrackBreak> CurrentTrackBreaks()
	{
		var track = CurrentItem?.SourceTrack;
		// With no current track, or with a route showing, the result is an empty list, so
		// CanToggleBreaks stays false.
		if(track == null) return Array.Empty<TrackBreak>();
		return TrackBreak.Find(
			track.Segments.SelectMany(s => s.TrackPoints).Cast<DorsaTia.Core.Gpx.GpxPoint>().ToList());
	}

	/// <summary>
	/// Jede Pause des aktuellen Tracks als benennbare Wegmarke — ein POI pro
	/// Stillstand (Name = Startzeit und Dauer, Quelle = Track, Höhe = tatsächliche
	/// GPS-Höhe). Danach blendet die Karte die Pausen aus, die Wegmarken zeigt sie.
	/// </summary>
	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void ConvertBreaksToPois()
	{
		var breaks = CurrentTrackBreaks();
		// Without a database or without breaks, nothing is inserted and the map toggles are left
		// unchanged.
		if(breaks.Count == 0 || Database == null) return;
		var count = 0;
		foreach(var b in breaks) {
			try
			{
				Database.Pois.Insert(new DorsaTia.Data.Entities.POI
				{
					Name = $"{DorsaTia.App.Localization.Loc.Instance["Sh_Tooltip_Breaks"]} {b.Start:t} ({b.TotalMinutes:0} min)",
					Latitude = b.Latitude,
					Longitude = b.Longitude,
					Elevation = b.Elevation,
					Source = CurrentItem?.Name
				});
				count++;
			}
			catch(Exception ex) { DorsaTia.App.Services.DebugLog.Write("[ActionButtons] POI aus Pause: " + ex.Message); }
		}
		// The map toggles change even if every insert failed, so the breaks are hidden while the
		// POI layer is turned on.
		AreBreaksVisible = false;
		ArePoisVisibleOnMap = true;
		StatusText = $"{count} POI";
	}

	// ------------------------------------------------
	// Step-by-step-Navigation (vorherigen/nächsten Punkt der Track-Liste anspringen)
	// ------------------------------------------------

	/// <summary>Jeder Sprung zur Karte/Animation (Koordinaten des Punkts) — verdrahtet die Ansicht.</summary>
	public event System.Action<double, double>? JumpedToPointRequested;

	/// <summary>Springt zum vorherigen Punkt auf der Karte.</summary>
	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void JumpToPrev() => JumpToPoint(-1);

	/// <summary>Springt zum nächsten Punkt auf der Karte.</summary>
	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void JumpToNext() => JumpToPoint(+1);

	/// <summary>Verschiebt die Position im aktuell angezeigten Track.</summary>
	private void JumpToPoint(int schritt)
	{
		var points = CurrentItem?.Points;
		if(points == null || points.Count == 0) return;
		// An index of -1, or one outside the current list after a change, is not clamped. Stepping
		// forward starts at the first point and stepping backward starts at the last.
		if(CurrentPointIndex < 0 || CurrentPointIndex >= points.Count)
			CurrentPointIndex = schritt > 0 ? 0 : points.Count - 1; // von vorn / hinten einsteigen
		else
			CurrentPointIndex = Math.Clamp(CurrentPointIndex + schritt, 0, points.Count - 1);
		var p = points[CurrentPointIndex];
		OnPropertyChanged(nameof(CurrentPointIndex));
		JumpedToPointRequested?.Invoke(p.Latitude, p.Longitude);
		// The status shows a 1-based position, e.g. index 0 of 250 points is shown as "1 / 250".
		StatusText = $"{CurrentPointIndex + 1} / {points.Count}";
	}

	// ------------------------------------------------
	// Kappen & Straffen — Track auf eine sinnvolle Zahl von Punkten abmagern
	// ------------------------------------------------

	/// <summary>Setzt den Positions-Zeiger zurück (z.B. nach einer Track-Änderung).</summary>
	public void ResetCurrentPointIndex()
	{
		if(CurrentPointIndex == -1) return;
		CurrentPointIndex = -1;
		OnPropertyChanged(nameof(CurrentPointIndex));
	}

	/// <summary>Halbiert die Punkte des gewählten Tracks: jeder zweite Punkt bleibt, das
	/// Segmentende bleibt; Segmente mit bis zu zehn Punkten bleiben unberührt.</summary>
	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void ClipPoints()
	{
		var item = TrackList.SelectedItem;
		var track = item?.SourceTrack;
		if(item == null || track == null || IsRouteSelected) return;
		var punkteAlt = track.Segments.Sum(s => s.TrackPoints.Count);
		// Segments with ten or fewer points stay as they are, so a short segment is never thinned
		// down to a few points.
		foreach(var seg in track.Segments.Where(s => s.TrackPoints.Count > 10))
		{
			var letzter = seg.TrackPoints[^1];
			// Keeps the even indices. For 11 points that is 0,2,…,10, which already ends on the
			// last point. For 12 points it is 0,2,…,10, and index 11 is then added, so the result
			// has 7 points.
			var behalten = seg.TrackPoints.Where((_, i) => i % 2 == 0).ToList();
			// The last point is compared by reference, not by coordinates, so a duplicate point
			// with equal values at the end still counts as a different point.
			if(behalten.Count == 0 || !ReferenceEquals(behalten[^1], letzter)) behalten.Add(letzter);
			seg.TrackPoints.Clear();
			foreach(var p in behalten) seg.TrackPoints.Add(p);
		}
		var punkteNeu = track.Segments.Sum(s => s.TrackPoints.Count);
		// If every segment has ten or fewer points, nothing changes. In that case no version is
		// recorded and the status text stays as it was.
		if(punkteNeu == punkteAlt) return;
		// Metrics must be refreshed before RecordVersion so that the stored version carries the
		// thinned counts.
		item.RefreshMetrics();
		// Die Straffung gehört in die Versions-Kette.
		RecordVersion(item, null, false);
		// The old index could now point past the end of the list or at a different point, so it is
		// reset.
		ResetCurrentPointIndex();
		UpdateMapRoutesRequested?.Invoke();
		StatusText = $"{punkteAlt} → {punkteNeu}";
	}

	/// <summary>Refresht den Tooltip des Render-Video-Knopfs.</summary>
	private void RefreshActionButtonTooltips()
	{
		OnPropertyChanged(nameof(TooltipRenderVideo));
	}

	/// <summary>
	/// Stellt die Optionsflaggen <c>x/y</c> (Pushpins) und <c>⏸</c> (Pausen) einmalig gemäß Settings ein.
	/// </summary>
	private void InitializeActionButtons()
	{
		if(_actionButtonsInitialized) return;
		_actionButtonsInitialized = true;
		// This reads the backing fields directly, so no settings write, notification or map redraw
		// happens during start-up. The flag makes repeated calls do nothing.
		_arePushpinsVisible = _settings.Get(PushpinsVisibleKey, true);
		_areBreaksVisible = _settings.Get(BreaksVisibleKey, true);
	}

	// -------- Sperrt das Hauptmenü zur Laufzeit --------
	/// <summary>
	/// Während Animation/Render sperrt das Menü: Bedienung ist für diesen Moment
	/// bewusst außer Reichweite.
	/// </summary>
	public bool IsMainMenuEnabled => !IsAnimationActive && !IsRenderVideoActive;

	// Animations-Steuerung der Kontextmenü-Leiste: Überspringfaktor aus den
	// Einstellungen, Laufen/Stopp als Umschalter.

	public int AnimationSkipFactor
	{
		get => DorsaTia.Core.Helpers.Animationsschritte.GueltigerSkipFaktor(
			_settings.Get(AnimationSkipFactorKey, 5));
		set
		{
			// The value is normalised first, so the comparison and the stored value always use a
			// valid factor even when the raw input is out of range.
			var v = DorsaTia.Core.Helpers.Animationsschritte.GueltigerSkipFaktor(value);
			if(v == AnimationSkipFactor) return;
			_settings.Set(AnimationSkipFactorKey, v);
			_settings.Save();
			// The notification uses the settings key rather than nameof(AnimationSkipFactor). A
			// binding to the property reacts only if the two strings match.
			OnPropertyChanged(AnimationSkipFactorKey);
		}
	}

	/// <summary>Symbol der Punkt-für-Punkt-Darstellung (aus den Einstellungen).</summary>
	public string AnimationSymbol
	{
		get => DorsaTia.App.Helpers.AnimationSymbols.Normalisieren(_settings.Get<string?>("CurrentAnimationSymbol", null));
		set
		{
			var normalisiert = DorsaTia.App.Helpers.AnimationSymbols.Normalisieren(value);
			// Comparing normalised values means that inputs which normalise to the current symbol
			// write nothing.
			if(normalisiert == AnimationSymbol) return;
			_settings.Set("CurrentAnimationSymbol", normalisiert);
			_settings.Save();
			OnPropertyChanged(nameof(AnimationSymbol));
		}
	}

	/// <summary>Die Ansicht startet/stoppt — sie allein kennt Geschwindigkeit und Timer.</summary>
	public event System.Action? AnimationToggleRequested;

	/// <summary>
	/// Command-Seite des Umschalters: Die Beschriftung liegt an <see cref="IsAnimationActive"/>
	/// (laufender Prozess), die Sperre am realen Animierbarkeits-Test.
	/// </summary>
	[CommunityToolkit.Mvvm.Input.RelayCommand(CanExecute = nameof(KannAnimieren))]
	private void ToggleTrackAnimation() => AnimationToggleRequested?.Invoke();

	/// <summary>
	/// This re-evaluates only when MeldeAnimationKommando is called, so a change in selection or
	/// view state must trigger that call.
	/// </summary>
	private bool KannAnimieren => IstAnimierbar(CurrentItem) && !IsDatabaseViewActive
		&& !IsEditorOpen && !IsSettingsVisible && !IsRenderVideoActive;

	/// <summary>Ob sich die Laufanzeige lohnt: eine Route braucht mehr als zwei Punkte,
	/// ein Track mindestens ein Segment, und jedes Segment Punkte.</summary>
	public static bool IstAnimierbar(DorsaTia.App.ViewModels.RouteItemViewModel? item)
	{
		if(item == null) return false;
		// A route needs three or more points. A track is rejected as soon as any one of its
		// segments is empty, even if other segments have points.
		if(item.SourceRoute != null) return item.Points.Count > 2;
		if(item.SourceTrack != null)
			return item.SourceTrack.Segments.Count > 0 && item.SourceTrack.Segments.All(s => s.TrackPoints.Count > 0);
		return false;
	}

	/// <summary>
	/// Die zusammenhängenden Abschnitte des Laufs. Eine Route ist einer. Bei einem Track
	/// zählt jedes Segment mit Punkten für sich.
	/// </summary>
	public static System.Collections.Generic.IReadOnlyList<System.Collections.Generic.IReadOnlyList<DorsaTia.Core.Models.GeoLocation>> AnimationsSegmente(DorsaTia.App.ViewModels.RouteItemViewModel item)
		=> item.SourceTrack != null
			? item.SourceTrack.Segments.Where(s => s.TrackPoints.Count > 0)
				.Select(s => (System.Collections.Generic.IReadOnlyList<DorsaTia.Core.Models.GeoLocation>)s.TrackPoints
					.Select(p => new DorsaTia.Core.Models.GeoLocation(p.Latitude, p.Longitude, p.Elevation)).ToList())
				.ToList()
			: new[] { (System.Collections.Generic.IReadOnlyList<DorsaTia.Core.Models.GeoLocation>)item.Points.ToList() };

	/// <summary>Aktualisiert die Sperre der Laufanzeige nach Auswahlwechseln außerhalb der Ansicht.</summary>
	public void MeldeAnimationKommando() => ToggleTrackAnimationCommand.NotifyCanExecuteChanged();

	// ------------------------------------------------
	// Kinder-ViewModels
	// ------------------------------------------------

	public MapViewModel Map { get; }

	/// <summary>Alle GPX-Tracks in der Liste.</summary>
	public ItemListViewModel<RouteItemViewModel> TrackList { get; }

	/// <summary>Alle GPX-Routen in der Liste.</summary>
	public ItemListViewModel<RouteItemViewModel> RoutesList { get; }

	public TrackEditorViewModel TrackEditor { get; }
	public DorsaTia.App.ViewModels.RouteEditor.RouteEditorViewModel RouteEditor { get; }
	public ArchiveViewModel Archive { get; }
	/// <summary>Suchfeld.</summary>
	public SearchViewModel Search { get; }
	public ElevationProfileViewModel ElevationProfile { get; }
	public DorsaTia.Elevation.ElevationCalculator Elevation { get; }
	public RoutingViewModel Routing { get; }
	public QuickRoutingViewModel QuickRouting { get; }
	public ProgressInfoViewModel Progress => DorsaTia.App.Services.ProgressInfoManager.Current.ViewModel;

	private string NextRouteColor() => DorsaTia.Core.Helpers.RouteColorPalette.GetNextColorHex(RoutesList.Items.Select(i => i.ColorHex));
	private string NextTrackColor() => DorsaTia.Core.Helpers.RouteColorPalette.GetNextColorHex(TrackList.Items.Select(i => i.ColorHex));

	/// <summary>Alle Elemente (Tracks + Routen) für Map-Rendering.</summary>
	public System.Collections.Generic.IEnumerable<RouteItemViewModel> AllItems
		=> TrackList.Items.Concat(RoutesList.Items);

	/// <summary>Spiegelt <see cref="DorsaTia.Core.Licensing.LicenseGate.IsFreeEdition"/> (Single-Compile).</summary>
	public static bool IsFreeEdition => DorsaTia.Core.Licensing.LicenseGate.IsFreeEdition;
	/// <inheritdoc cref="IsFreeEdition"/>
	public bool IsFreeEditionProperty => IsFreeEdition;

	public event System.Action? OpenLicenseUtilityRequested;

	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void ManageLicense() => OpenLicenseUtilityRequested?.Invoke();

	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void ToggleTrackOrRouteInfo() => IsTrackOrRouteInfoVisible = !IsTrackOrRouteInfoVisible;

	public bool AreAllTracksSelected => TrackList.Items.Count > 0 && TrackList.Items.All(i => i.IsSelected);
	public bool AreNotAllTracksSelected => !AreAllTracksSelected;
	public bool AreAllRoutesSelected => RoutesList.Items.Count > 0 && RoutesList.Items.All(i => i.IsSelected);

	/// <summary>Ob der Editor geschlossen ist.</summary>
	public bool IsEditorClosed => !IsEditorOpen;

	/// <summary>
	/// Ob Auto-Shaping aktiv ist (= nicht 'OFF').
	/// </summary>
	public bool IsAutoShapingActive =>
		!string.Equals(
			_settings.Get("ShapingPointOptionKey", "AUTO"),
			"OFF",
			StringComparison.OrdinalIgnoreCase);

	/// <summary>Ob das Automatische Routing aktiv ist (Settings).</summary>
	public bool IstAutomatischesRoutingAn =>
		_settings.Get("IsAutomaticRoutingEnabled", true);

	/// <summary>True, wenn mindestens ein Instant-Sharing-Ziel aktiv ist (sichtbares Empfangssymbol).</summary>
	public bool IsInstantSharingEnabled =>
		IsInstantSharingEnabledOneDrive || IsInstantSharingEnabledGoogleDrive
			|| IsInstantSharingEnabledICloudDrive
			|| (_settings.Get("IsSynchronizeAllEnabled", false) && !string.IsNullOrEmpty(_settings.Get("SynchronizeAllDirectory", "")));

	public bool IsInstantSharingEnabledOneDrive =>
		_settings.Get("InstantSharingOneDriveEnabled", false);

	public bool IsInstantSharingEnabledGoogleDrive =>
		_settings.Get("InstantSharingGoogleDriveEnabled", false);

	public bool IsInstantSharingEnabledICloudDrive =>
		_settings.Get("InstantSharingICloudDriveEnabled", false);

	/// <summary>Iteriert Full → Bold → Medium → Thin → Full für die Shaping-Symbolgröße.</summary>
	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void CycleShapingPointSize()
	{
		ShapingPointSize = ShapingPointSize switch
		{
			DorsaTia.App.Helpers.PushpinRenderer.ShapingSize.Full => DorsaTia.App.Helpers.PushpinRenderer.ShapingSize.Bold,
			DorsaTia.App.Helpers.PushpinRenderer.ShapingSize.Bold => DorsaTia.App.Helpers.PushpinRenderer.ShapingSize.Medium,
			DorsaTia.App.Helpers.PushpinRenderer.ShapingSize.Medium => DorsaTia.App.Helpers.PushpinRenderer.ShapingSize.Thin,
			_ => DorsaTia.App.Helpers.PushpinRenderer.ShapingSize.Full,
		};
		// The new size is written to the settings but not saved here; it is persisted only by a
		// later Save.
		_settings.Set("ShapingPointSize", (int)ShapingPointSize);
		ShapingPointSizeChanged?.Invoke();
	}

	// =================================================================
	// Shaping-Point-Modus (3-stufig: OFF / AUTO / ON).
	// Speicher-Format bleibt "ON" | "OFF" | "AUTO" (Single string) wegen
	// Settings-Kompatibilität. Die Property ist computed, das
	// Radio-Group-Binding schreibt den String.
	//
	// Bedeutung:
	//   OFF  → keine Shaping-Punkte
	//   AUTO → Shaping-Punkte nur automatisch (durch Routing-Engine)
	//   ON   → automatisch + manuell (Power-User)
	// =================================================================
	public string ShapingMode => (_settings.Get("ShapingPointOptionKey", "AUTO") ?? "AUTO").ToUpperInvariant();

	public bool IsShapingOn   => ShapingMode == "ON";
	public bool IsShapingOff  => ShapingMode == "OFF";
	public bool IsShapingAuto => ShapingMode == "AUTO";

	/// <summary>Farbe des ▼-Symbols im Contextmenü für die aktuelle Shaping-Stufe.</summary>
	public string ShapingFarbe
	{
		get
		{
			if(IsShapingOff)  return "#FFFF0000";
			if(IsShapingAuto) return "#FF00FF00";
			return "#FFFFA500";
		}
	}

	/// <summary>Shaping-Punkte eingeschaltet.</summary>
	public bool IsShapingPointsEnabled => DorsaTia.Core.Helpers.ShapingPunktRegel.ShapingEingeschaltet(ShapingMode);

	/// <summary>Auto-Shaping liegt an — Routing-Engine setzt Punkte automatisch.</summary>
	public bool IsAutoShapingEnabled => DorsaTia.Core.Helpers.ShapingPunktRegel.AutoShaping(ShapingMode);

	/// <summary>Manuelles Hinzufügen erlaubt.</summary>
	public bool IsManualShapingEnabled => DorsaTia.Core.Helpers.ShapingPunktRegel.ManuellesShaping(ShapingMode);

	/// <summary>Contextmenü: Shaping-Point-Eintrag sichtbar.</summary>
	public bool KannShapingPunktHierEinfuegen =>
		IsShapingPointsEnabled && IsAutoShapingEnabled;

	/// <summary>Contextmenü: Via-Point-Eintrag sichtbar.</summary>
	public bool KannViaPunktHierEinfuegen =>
		!IsShapingPointsEnabled || IsManualShapingEnabled;

	/// <summary>
	/// Aufzurufen nachdem der Modus von außen geändert wurde (z.B. Settings-Save).
	/// Feuert alle abhängigen Notifications neu.
	/// </summary>
	public void ShapingModusGeaendert()
	{
		OnPropertyChanged(nameof(IsShapingOn));
		OnPropertyChanged(nameof(IsShapingOff));
		OnPropertyChanged(nameof(IsShapingAuto));
		OnPropertyChanged(nameof(ShapingFarbe));
		OnPropertyChanged(nameof(IsAutoShapingActive));
		OnPropertyChanged(nameof(IsShapingPointsEnabled));
		OnPropertyChanged(nameof(IsAutoShapingEnabled));
		OnPropertyChanged(nameof(IsManualShapingEnabled));
		OnPropertyChanged(nameof(KannShapingPunktHierEinfuegen));
		OnPropertyChanged(nameof(KannViaPunktHierEinfuegen));
	}

	/// <summary>
	/// Setzt den Shaping-Modus (ON / OFF / AUTO, Unbekanntes wird AUTO).
	/// </summary>
	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void SetAutoShaping(string mode)
	{
		// Null becomes AUTO, and the case of the input does not matter. Any value other than ON,
		// OFF or AUTO is also stored as AUTO.
		var m = (mode ?? "AUTO").ToUpperInvariant();
		if(m != "ON" && m != "OFF" && m != "AUTO") m = "AUTO";
		_settings.Set("ShapingPointOptionKey", m);
		_settings.Save();
		StatusText = string.Format(Localization.Loc.Instance["Mvm_ShapingMode"], m);
		ShapingModusGeaendert(); // Button-Visibility + Farbe + IsAutoShapingActive aktualisieren
	}

	/// <summary>Wird geworfen, wenn die Shaping-Punkt-Größe zyklisch geändert wird.</summary>
	public event Action? ShapingPointSizeChanged;

	/// <summary>Öffnet das Einstellungs-Panel, optional bei einem bestimmten Abschnitt.</summary>
	public void OpenSettings(string? sectionKey = null)
	{
		// Each call creates a new panel model and wires it again. Handlers from earlier models
		// stay attached to those older instances.
		SettingsVm = new SettingsViewModel(_settings)
		{
			IsOfflineMapModeActive = CurrentModeIsOffline(),
			NavigationSectionKey = sectionKey
		};
		WireSettingsVm(SettingsVm);
		IsSettingsVisible = true;
	}

	private bool CurrentModeIsOffline()
	{
		var mode = Map.SelectedMode;
		return mode != null && Maps.OfflineMapStyle.IsOffline(mode.Mode);
	}

	/// <summary>
	/// Verkabelt die Ereignisse des Panels mit der Karte.
	/// </summary>
	private void WireSettingsVm(SettingsViewModel vm)
	{
		// The guard prevents a loop: when the map pushes its state into the panel, the panel's
		// toggle event must not fire a second map toggle.
		vm.OnlineTerrainReliefToggled += () => { if (!_syncingToggleToSettings) Map.RaiseTerrainReliefToggled(); };
		vm.CurvyRoadsOverlayToggled   += () => { if (!_syncingToggleToSettings) Map.RaiseCurvyOverlayToggled(); };
		// Path changes have no guard, so they reload the overlay even while a sync is running.
		vm.CurvyDataPathChanged       += () => Map.RaiseCurvyOverlayToggled();
		vm.CoverageFramesToggled      += () => Map.ShowCoverageFrames = vm.ShowCoverageFrames;
		// Wetterkarte an/aus: Ebenen-Anzeige nachziehen (kein Kartenneuladen noetig).
		vm.WeatherMapToggled += () => OnPropertyChanged(nameof(IsWeatherMapVisible));
		if(vm.OfflineExtras is { } x)
		{
			x.Changed     += () => Map.RaiseTerrainReliefToggled();
			x.TiersChanged += () => Map.RaiseCurvyOverlayToggled();
			x.CurvyFileReleaseRequested += () => Map.RequestCurvyOverlayTeardown();
		}
	}

	/// <summary>
	/// Spiegelt die Karten-Schalter zurück ins offene Einstellungs-Panel.
	/// </summary>
	private void SyncOpenSettingsFromMapToggles()
	{
		Map.TerrainReliefToggled += () =>
		{
			if(SettingsVm is { } vm && vm.OnlineTerrainReliefEnabled != Map.IsOnlineTerrainReliefOn)
				{ _syncingToggleToSettings = true; try { vm.OnlineTerrainReliefEnabled = Map.IsOnlineTerrainReliefOn; } finally { _syncingToggleToSettings = false; } }
		};
		Map.CurvyOverlayToggled += () =>
		{
			// A) Ebenensteuerung mitspiegeln
			SettingsVm?.OfflineExtras?.ReloadTiers();
			// B) Panel-Schalter nachziehen
			if(SettingsVm is { } vm && vm.CurvyRoadsOverlayEnabled != Map.CurvyRoadsOverlayEnabled)
				{ _syncingToggleToSettings = true; try { vm.CurvyRoadsOverlayEnabled = Map.CurvyRoadsOverlayEnabled; } finally { _syncingToggleToSettings = false; } }
		};
	}

	[CommunityToolkit.Mvvm.Input.RelayCommand]
	private void CloseSettings()
	{
		IsSettingsVisible = false;
		// Closing saves any settings that were changed but not yet saved, including the shaping
		// size.
		_settings.Save();
	}


	// ------------------------------------------------
	// Aktuelles Item (Auswahl)
	// ------------------------------------------------

	/// <summary>
	/// Das aktuell angezeigte Item für Editoren/ElevationProfile.
	/// Routen haben Anzeigevorrang; bei mehreren markierten Tracks wird auf ein Sammel-Trackmodell geschaltet.
	/// </summary>
	public RouteItemViewModel? CurrentItem
	{
		get
		{
			// A selected route takes precedence over any track selection, even when several tracks
			// are checked.
			if(RoutesList.SelectedItem is { } r) return r;
			var checkedTracks = TrackList.Items.Where(t => t.IsSelected).ToList();
			// Two or more checked tracks yield one aggregate item that is built once and reused
			// until InvalidateAggregate clears the cache. Without the cache every read of
			// CurrentItem would create a new object, so bindings and ReferenceEquals checks would
			// see a different item each time.
			if(checkedTracks.Count >= 2) return _cachedAggregateTrack ?? (_cachedAggregateTrack = BuildAggregateTrack(checkedTracks));
			// With no focused list entry, a single checked track becomes the current item. With
			// nothing selected the result is null.
			return TrackList.SelectedItem ?? checkedTracks.FirstOrDefault();
		}
	}

	private static RouteItemViewModel BuildAggregateTrack(System.Collections.Generic.IList<RouteItemViewModel> tracks)
	{
		var track = new DorsaTia.Core.Gpx.GpxTrack { Name = string.Format(DorsaTia.App.Localization.Loc.Instance["Mvm_TracksSelectedAggregate"], tracks.Count) };
		foreach(var tvm in tracks)
			if(tvm.SourceTrack is { } src)
				foreach(var seg in src.Segments) track.Segments.Add(seg);
		return new RouteItemViewModel(track)
		{
			ColorHex = tracks[0].ColorHex,
			SourceFileName = string.Join(" | ", tracks.Select(t => t.SourceFileName).Distinct()),
			GpxCreator = tracks[0].GpxCreator,
		};
	}

	private void InvalidateAggregate()
	{
		// This must be called whenever the check marks change. Otherwise CurrentItem keeps
		// returning the old aggregate with the old segment set.
		_cachedAggregateTrack = null;
		OnPropertyChanged(nameof(CurrentItem));
		OnPropertyChanged(nameof(CurrentEditorHeader)); // Editor-Titel hängt am Aggregat
		OnPropertyChanged(nameof(IsInfoViewVisible));  // Zusammenfassen an/aus an der Mehrfachauswahl
		MeldeKontextmenueKommandos();
		MeldeEinfaerbungNachAuswahlwechsel();
		MeldeSammelinfo();
	}

	/// <summary>Fortgeschrittenen-Menüpunkte nur im erweiterten Benutzerprofil.</summary>
	private static bool Fortgeschritten
		=> DorsaTia.App.Services.UserProfileService.Instance.IsEnabled(DorsaTia.App.Services.UserProfileMode.Advanced);

	/// <summary>Tracks zusammenführen: mehrere markierte Tracks, kein Routen-/Editor-/Routing-Fokus.</summary>
	private bool KannTracksZusammenfuehren =>
		TrackList.Items.Count(t => t.IsSelected && t.SourceTrack != null) >= 2
		&& RoutesList.SelectedItem == null && !IsTrackEditorVisible && !QuickRouting.IsActive;

	/// <summary>Inspektor-Umschalter: an, sobald es etwas abzugleichen gibt —
	/// Ansicht offen (zum Zumachen) oder ein Element gewählt (nicht im Offline-Modus).</summary>
	private bool KannInspektorUmschalten
		=> !QuickRouting.IsActive
		   && (IsElevationVisible || CurrentItem != null && !Map.IsOfflineModeActive);

	/// <summary>Welcher Track in eine Route zu wandeln ist: bei Mehrfachauswahl das aktuelle
	/// Track-Element, sonst der gewählte Track der Liste.</summary>
	private RouteItemViewModel? ZuKonvertierenderTrack =>
		CurrentItem is { SourceTrack: { } } aktuell && CheckedTracks.Count >= 2
			? aktuell
			: TrackList.SelectedItem;

	/// <summary>Genau der Track aus <see cref="ZuKonvertierenderTrack"/> mit mindestens zwei Punkten.</summary>
	private bool KannTrackInRouteWandeln =>
		ZuKonvertierenderTrack is { SourceTrack: { } } t && t.Points.Count > 1;

	/// <summary>Alle Tracks in Routen wandeln: mindestens ein Track mit zwei oder mehr Punkten.</summary>
	private bool KannAlleTracksInRoutenWandeln =>
		Fortgeschritten && TrackList.Items.Any(t => t.SourceTrack != null && t.Points.Count > 1);

	/// <summary>Eine Datei kann mehrere Strecken tragen — nur die gewählte wird gewandelt.</summary>
	private bool KannRouteInTrackWandeln =>
		Fortgeschritten && RoutesList.SelectedItem?.SourceRoute is { RoutePoints.Count: > 1 };

	/// <summary>Alle Routen in Tracks wandeln: mindestens eine Route mit zwei oder mehr Punkten.</summary>
	private bool KannAlleRoutenInTracksWandeln =>
		Fortgeschritten && RoutesList.Items.Any(r => r.SourceRoute is { RoutePoints.Count: > 1 });
}
