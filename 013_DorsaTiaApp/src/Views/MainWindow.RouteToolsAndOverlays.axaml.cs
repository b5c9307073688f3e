/*
 * Handles the map and route context-menu commands: splitting a route or track at the last
 * right-click location, splitting into travel days, refining, extending routes, searching the open
 * database within the visible map bounds, the range ring, and routing overlays. Most handlers
 * first check the window's view model. They then open a modal dialog with its own view model and
 * pass its result to a method on the main view model. A false or zero result shows a localized
 * message. Routing overlays live in a lazily created store. After adding or deleting overlays, the
 * handlers save the store's hidden names to settings and call RefreshRoutingOverlayLayer, which
 * rebuilds the map layer from stored colour, thickness and opacity. Exceptions are written to
 * DebugLog, and some handlers also show them in a message box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Mapsui.Projections;
using Mapsui;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
#region "Fields and private properties"

	/// <summary>
	/// The free edition shows the premium hint and stops before any dialog opens. Otherwise the
	/// offers view model gets callbacks that read the live map state each time they are invoked,
	/// not a snapshot taken here.
	/// </summary>
	private async Task ManageRegionalOffersAsync()
	{
		if (_vm == null) return;
		try
		{
			if (MainWindowViewModel.IsFreeEdition)
			{
				await DorsaTia.App.Helpers.PremiumHinweis.ZeigeAsync(this, Loc.Instance["Ra_Premium_Message"]);
				return;
			}

			var settings = App.Services?.GetService<ISettingsService>();
			var vm = new RegionalOffersViewModel(DorsaTia.App.Services.RegionalOffers.RegionalOffersService.Current, settings)
			{
				OpenUrlRequested = OpenUrl,
				LicenseKey = AktuellerLizenzschluessel,
				IsOffline = () => _vm.Map.IsOfflineModeActive,
				MapBounds = () =>
				{
					// A missing provider and a provider returning null both make MapBounds yield
					// null.
					var b = _vm.MapBoundsProvider?.Invoke();
					if (b == null) return null;
					// Corners are passed as (North, West) and (South, East), each with 0 as third
					// argument.
					return new ValueTuple<DorsaTia.App.Services.RegionalOffers.RegionalOfferLocation, DorsaTia.App.Services.RegionalOffers.RegionalOfferLocation>(
						new DorsaTia.App.Services.RegionalOffers.RegionalOfferLocation(b.Value.North, b.Value.West, 0),
						new DorsaTia.App.Services.RegionalOffers.RegionalOfferLocation(b.Value.South, b.Value.East, 0));
				},
			};
			var window = new RegionalOffersWindow(vm);
			await window.ShowDialog(this);
			// Runs after the dialog closes, however it was closed.
			_vm.PublishRegionalOffer();
		}
		catch (Exception ex)
		{
			DebugLog.Write($"[RegionalOffers] ManageRegionalOffers failed: {ex}");
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, ex.Message, Loc.Instance["Ra_Title_ManageRegions"], DorsaTia.App.Helpers.MessageBoxIcon.Error);
		}
	}

		/// <summary>
		/// Created on first access and bound to MapControl.Map, so the map control must exist by
		/// then.
		/// </summary>
		private DorsaTia.App.Services.Routing.RangeMarkerLayerManager RangeMarker =>
			_rangeMarker ??= new DorsaTia.App.Services.Routing.RangeMarkerLayerManager(MapControl.Map);

		private DorsaTia.App.Services.Routing.RoutingOverlayLayerManager RoutingOverlayLayer =>
			_routingOverlayLayer ??= new DorsaTia.App.Services.Routing.RoutingOverlayLayerManager(MapControl.Map);

	/// <summary>
	/// The first read creates the store, parses hidden names from the "RoutingOverlayHidden"
	/// setting (null when unset) and loads overlays through ReadRoute. Later reads return the same
	/// instance.
	/// </summary>
	private DorsaTia.App.Services.Routing.RoutingOverlayStore RoutingOverlays
	{
		get
		{
			if (_routingOverlayStore != null) return _routingOverlayStore;
			_routingOverlayStore = new DorsaTia.App.Services.Routing.RoutingOverlayStore();
			var hidden = DorsaTia.App.Services.Routing.RoutingOverlayStore.ParseHiddenNames(
				Settings.Get<string>("RoutingOverlayHidden", null));
			_routingOverlayStore.Load(DorsaTia.App.Services.Routing.RoutingOverlayLayerManager.ReadRoute, hidden);
			return _routingOverlayStore;
		}
	}

	/// <summary>
	/// GetRequiredService throws when the service is missing; ManageRegionalOffersAsync uses
	/// GetService instead and passes a possibly null service on.
	/// </summary>
	private static ISettingsService Settings => App.Services.GetRequiredService<ISettingsService>();


#endregion

	/// <summary>
	/// Needs both a right-click location and a selected item with a source route; each missing
	/// precondition gets its own message.
	/// </summary>
	private async void OnSplitRouteHereClick(object sender, RoutedEventArgs e)
	{
		if (_vm == null) return;

		if (_lastRightClickLocation == null)
		{
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_NoMapLocation"], Loc.Instance["Rt_Text_Routing"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
			return;
		}
		if (_vm.RoutesList.SelectedItem?.SourceRoute == null)
		{
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_NoRouteSelected"], Loc.Instance["Rt_Text_Routing"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
			return;
		}

		// A false result means the clicked location was not accepted as a split point.
		if (!_vm.SplitCurrentRouteAt(_lastRightClickLocation))
		{
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_SelectValidSplitPoint"], Loc.Instance["Rt_Text_Routing"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
		}
	}

	/// <summary>
	/// Unlike the route split, there is no selection check here; a false result from
	/// SplitCurrentTrackAt produces the message.
	/// </summary>
	private async void OnSplitTrackHereClick(object sender, RoutedEventArgs e)
	{
		if (_vm == null) return;

		if (_lastRightClickLocation == null)
		{
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_NoMapLocation"], Loc.Instance["Rt_Text_Routing"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
			return;
		}

		if (!_vm.SplitCurrentTrackAt(_lastRightClickLocation))
		{
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_SelectValidTrackPoint"], Loc.Instance["Rt_Text_Routing"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
		}
	}

	private async void OnSplitIntoTravelingDaysClick(object sender, RoutedEventArgs e)
	{
		if (_vm == null) return;

		var route = _vm.RoutesList.SelectedItem?.SourceRoute;
		// A route with fewer than two points is reported the same way as no selection.
		if (route == null || route.RoutePoints.Count < 2)
		{
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_NoRouteSelected"], Loc.Instance["Rt_Text_Routing"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
			return;
		}

		try
		{
			var settings = Settings;
			var vm = new RoutingTravelDayViewModel(route, settings);
			var options = new DorsaTia.App.Views.TravelDayOptionsWindow(vm);

			// A false dialog result (cancel) leaves the route unchanged.
			if (!await options.ShowDialog<bool>(this))
			{
				return;
			}

			// An empty target list and a zero split result at the next check show the same "too
			// short" message.
			if (vm.ResultTargetsKm.Count == 0)
			{
				await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_RouteTooShortForDays"], Loc.Instance["Rt_Title_TravelDays"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
				return;
			}

			if (_vm.SplitCurrentRouteIntoTravelDays(vm.ResultTargetsKm, vm.StartDate, vm.EffectiveAverageSpeedKmh) == 0)
			{
				await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_RouteTooShortForDays"], Loc.Instance["Rt_Title_TravelDays"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
			}
		}
		catch (Exception ex)
		{
			DebugLog.Write($"OnSplitIntoTravelingDaysClick failed: {ex}");
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, ex.Message, Loc.Instance["Rt_Text_Error"], DorsaTia.App.Helpers.MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Zeigt das Optionsfenster «<see cref="RefineRouteWindow"/>» an und verfeinert danach
	/// die ausgewaehlte Route mit der eingestellten Anzahl an Routenpunkten.
	/// </summary>
	private async void OnRefineRouteClick(object sender, RoutedEventArgs e)
	{
		if (_vm == null) return;

		var route = _vm.RoutesList.SelectedItem?.SourceRoute;
		// This handler reports an invalid route through the hint window rather than a message box.
		if (route == null || route.RoutePoints.Count < 2)
		{
			DorsaTia.App.Helpers.Hinweisfenster.Zeige(this, Loc.Instance["Rt_Text_Routing"], Loc.Instance["Rt_Text_InvalidRoute"], Loc.Instance["Rt_Hint_CalculateRoute"]);
			return;
		}

		try
		{
			var settings = Settings;
			// The auto-shaping flag and whether the route already has refined points are handed to
			// the dialog.
			var vm = new RoutingRefineViewModel(settings, _vm.IsAutoShapingActive,
				DorsaTia.App.Services.Routing.RouteRefiner.HasRefinedPoints(route));
			var window = new RefineRouteWindow(vm);
			if (!await window.ShowDialog<bool>(this))
			{
				// A reset request is honoured only on the cancel path; confirming always refines.
				if (vm.IsResetRequested) _vm.ResetRefinementOfCurrentRoute();
				return;
			}

			_vm.RefineCurrentRoute(vm.EffectiveNumberOfRoutePoints);
		}
		catch (Exception ex)
		{
			DebugLog.Write($"OnRefineRouteClick failed: {ex}");
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, ex.Message, Loc.Instance["Rt_Text_Error"], DorsaTia.App.Helpers.MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Without a right-click location this returns silently; a false result is shown as "no route
	/// selected".
	/// </summary>
	private async void OnCreatePrecedingRouteClick(object sender, RoutedEventArgs e)
	{
		if (_vm == null || _lastRightClickLocation == null) return;
		if (!await _vm.CreatePrecedingRouteFromAsync(_lastRightClickLocation))
		{
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_NoRouteSelected"], Loc.Instance["Rt_Text_Routing"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
		}
	}

	private async void OnCreateSubsequentRouteClick(object sender, RoutedEventArgs e)
	{
		if (_vm == null || _lastRightClickLocation == null) return;
		if (!await _vm.CreateSubsequentRouteToAsync(_lastRightClickLocation))
		{
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, Loc.Instance["Rt_Msg_NoRouteSelected"], Loc.Instance["Rt_Text_Routing"], DorsaTia.App.Helpers.MessageBoxIcon.Information);
		}
	}

	// ---------- Kartenbereich -----------------------------------------

	/// <summary>
	/// Sucht alle Tracks der offenen Datenbank im aktuell angezeigten Kartenausschnitt
	/// und zeigt sie in der Datenbankansicht.
	/// </summary>
	private async void OnFindTracksInMapSectionClick(object sender, RoutedEventArgs e)
	{
		await FindInMapSectionAsync(DorsaTia.Data.GpxItemType.Track);
	}

	/// <summary>Wie <see cref="OnFindTracksInMapSectionClick"/>, aber fuer Routen.</summary>
	private async void OnFindRoutesInMapSectionClick(object sender, RoutedEventArgs e)
	{
		await FindInMapSectionAsync(DorsaTia.Data.GpxItemType.Route);
	}

	/// <summary>
	/// Returns silently when there is no open database or no current map bounds.
	/// </summary>
	private async Task FindInMapSectionAsync(DorsaTia.Data.GpxItemType type)
	{
		if (_vm == null) return;

		var database = _vm.Database;
		var bounds = _vm.CurrentMapBounds;
		if (database == null || bounds == null) return;

		int count;
		try
		{
			// The count only decides whether to warn; the items are loaded into the database view
			// later by FindInMapSection.
			count = type == DorsaTia.Data.GpxItemType.Track
				? database.Tracks.GetInBounds(bounds.Value).Count
				: database.Routes.GetInBounds(bounds.Value).Count;
		}
		catch (Exception ex)
		{
			// A failed count is only logged; the user sees nothing.
			DebugLog.Write($"FindInMapSectionAsync({type}) failed: {ex}");
			return;
		}

		if (count == 0)
		{
			DorsaTia.App.Helpers.Hinweisfenster.Zeige(this,
				Loc.Instance["Rt_Text_DatabaseSearch"],
				Loc.Instance["Rt_Text_SearchFinished"],
				Loc.Instance[type == DorsaTia.Data.GpxItemType.Track ? "Rt_Text_NoTracksFound" : "Rt_Text_NoRoutesFound"]);
			return;
		}

		// More than 10 hits need confirmation: 11 tracks prompt, exactly 10 do not.
		if (count > 10)
		{
			var weiter = await DorsaTia.App.Helpers.MessageBox.ConfirmAsync(this,
				Loc.Instance[type == DorsaTia.Data.GpxItemType.Track ? "Rt_Hint_MoreThan10Tracks" : "Rt_Hint_MoreThan10Routes"],
				Loc.Instance["Rt_Text_LargeSearchResult"],
				DorsaTia.App.Helpers.MessageBoxIcon.Warning);
			if (!weiter) return;
		}

		// The database view is shown before the search so the results have somewhere to appear.
		if (!_vm.IsDatabaseViewActive) _vm.ShowDatabaseView();
		_vm.FindInMapSection(type);
	}

	/// <summary>
	/// Kartenmenue «Entfernungsmarkierung anzeigen»: blendet um die Home-Position einen Ring
	/// mit dem im Tag des Menueeintrags angegebenen Radius (sonst 100) ein. Fehlt die
	/// Home-Position noch, wird als Startort vorlaeufig Muenchen verwendet.
	/// </summary>
	private void OnShowRangeMarkerClick(object sender, RoutedEventArgs e)
	{
		if (_vm == null) return;
		// 100 is used when the sender is not a MenuItem with a string tag, the tag does not parse,
		// or the value is not positive. Example: Tag "250" gives 250, "-5" gives 100. Invariant
		// culture makes "12.5" parse the same under any locale.
		double distance = 100d;
		if (sender is MenuItem { Tag: string tagText } &&
		    double.TryParse(tagText, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed) &&
		    parsed > 0d)
		{
			distance = parsed;
		}
		try
		{
			var settings = Settings;
			// NaN is the default that marks an unset home position and triggers the fixed fallback
			// coordinates.
			double lat = settings.Get<double>("HomeLatitude", double.NaN);
			double lon = settings.Get<double>("HomeLongitude", double.NaN);
			if (double.IsNaN(lat) || double.IsNaN(lon))
			{
				lat = 48.14;
				lon = 11.58;
			}

			// Distance and the enabled flag are saved before the ring is drawn.
			settings.Set("RangeMarkerDistance", distance);
			settings.Set("IsRangeMarkerEnabled", true);
			settings.Save();

			RangeMarker.Show(lat, lon, distance);
			_vm.IsRangeMarkerVisible = true;
			MapControl.RefreshGraphics();
			_vm.StatusText = Loc.Instance["Rt_Status_RangeMarkerOn"];
		}
		catch (Exception ex)
		{
			DebugLog.Write($"OnShowRangeMarkerClick failed: {ex}");
		}
	}

	/// <summary>Kartenmenue «Entfernungsmarkierung entfernen».</summary>
	private void OnHideRangeMarkerClick(object sender, RoutedEventArgs e)
	{
		// Only the enabled flag is cleared; the saved RangeMarkerDistance is kept for the next
		// show.
		if (_vm == null) return;
		try
		{
			RangeMarker.Hide();
			_vm.IsRangeMarkerVisible = false;
			var settings = Settings;
			settings.Set("IsRangeMarkerEnabled", false);
			settings.Save();
			MapControl.RefreshGraphics();
			_vm.StatusText = Loc.Instance["Rt_Status_RangeMarkerOff"];
		}
		catch (Exception ex)
		{
			DebugLog.Write($"OnHideRangeMarkerClick failed: {ex}");
		}
	}

	/// <summary>
	/// Before the store is created, this falls back to checking whether overlay files exist, so
	/// reading it does not force a load. It also requires the static IstAktiv flag.
	/// </summary>
	private bool SindRoutingOverlaysSichtbar =>
		(_routingOverlayStore?.HasOverlays ?? DorsaTia.App.Services.Routing.RoutingOverlayStore.GibtEsDateien())
		&& DorsaTia.App.Services.Routing.RoutingOverlayLayerManager.IstAktiv;

	/// <summary>Routingoverlays ein/aus (ohne Overlays → Verwalten).</summary>
		private void SchalteRoutingOverlaysUm()
		{
			if (!RoutingOverlays.HasOverlays)
			{
				OnManageRoutingOverlaysClick(this, new RoutedEventArgs());
				return;
			}
			var settings = Settings;
			bool active = settings.Get<bool>("IsRoutingOverlayActive", true);
			settings.Set("IsRoutingOverlayActive", !active);
			settings.Save();
			RefreshRoutingOverlayLayer();
		}

	/// <summary>Kartenmenue «Routingoverlays verwalten».</summary>
	private async void OnManageRoutingOverlaysClick(object sender, RoutedEventArgs e)
	{
		if (_vm == null) return;
		try
		{
			var settings = Settings;
			// The callbacks let the overlay window pick files, redraw the map, centre on an
			// overlay, choose an export folder, open addresses and write status text.
			var vm = new RoutingOverlaysViewModel(RoutingOverlays, settings);
			vm.PickFiles = PickRoutingOverlayFilesAsync;
			vm.RefreshMap = RefreshRoutingOverlayLayer;
			vm.FocusOverlay = FocusRoutingOverlay;
			vm.PickExportFolder = PickOverlayExportFolderAsync;
			vm.OpenUrl = OeffneAdresse;
			vm.Report = text => { if (_vm != null) _vm.StatusText = text; };
			// Rebuilding before the dialog opens makes the map match the store's current contents.
			RefreshRoutingOverlayLayer();

			await new DorsaTia.App.Views.RoutingOverlaysWindow(vm).ShowDialog(this);
			ApplyMapControlsState();
		}
		catch (Exception ex)
		{
			DebugLog.Write($"OnManageRoutingOverlaysClick failed: {ex}");
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, ex.Message, Loc.Instance["Rt_Text_Error"], DorsaTia.App.Helpers.MessageBoxIcon.Error);
		}
	}

	/// <summary>Kartenmenue «Lösche alle Routingoverlays».</summary>
	private async void OnDeleteAllRoutingOverlaysClick(object sender, RoutedEventArgs e)
	{
		if (_vm == null) return;

		// With nothing to delete, returns without asking.
		if (!RoutingOverlays.HasOverlays)
		{
			return;
		}

		var confirmed = await DorsaTia.App.Helpers.MessageBox.ConfirmAsync(
			this,
			Loc.Instance["Rt_Menu_DeleteAllRoutingOverlays"],
			Loc.Instance["Rt_Title_RoutingOverlays"],
			DorsaTia.App.Helpers.MessageBoxIcon.Warning);
		if (!confirmed)
		{
			return;
		}

		RoutingOverlays.RemoveAll();
		var settings = Settings;
		// The hidden-name setting is rewritten so it matches the emptied store on the next load.
		settings.Set("RoutingOverlayHidden", RoutingOverlays.HiddenNamesJson());
		settings.Save();
		RefreshRoutingOverlayLayer();
		_vm.StatusText = Loc.Instance["Rt_Status_OverlaysDeleted"];
	}

		private void RefreshRoutingOverlayLayer()
		{
			try
			{
				var settings = Settings;
				// The default colour also applies when the stored value is null.
				string plColor = settings.Get<string>("RoutingOverlayColorHex", "#FFFF1493") ?? "#FFFF1493";
				double thickness = settings.Get<double>("RoutingOverlayThickness", 5d);
				// The percentage is clamped to 5..100 and divided by 100. Example: stored 0 gives
				// 0.05, 150 gives 1.0, the default 40 gives 0.4.
				int percent = System.Math.Clamp(settings.Get<int>("RoutingOverlayOpacityPercent", 40), 5, 100);
				RoutingOverlayLayer.Rebuild(RoutingOverlays.Overlays, RoutingOverlays.HasOverlays,
					plColor, thickness, percent / 100d);
				MapControl.RefreshGraphics();
				ApplyMapControlsState();
			}
			catch (Exception ex)
			{
				DebugLog.Write($"RefreshRoutingOverlayLayer failed: {ex}");
			}
		}

	/// <summary>Zentriert die Karte auf das Overlay (Fokus aus der Liste).</summary>
		private void FocusRoutingOverlay(DorsaTia.App.Services.Routing.RoutingOverlay overlay)
		{
			// Centres on the middle of the overlay's bounding box. Example: lat 47..49 and lon
			// 10..12 give 48, 11. Null bounds do nothing.
			var bounds = DorsaTia.App.Services.Routing.RoutingOverlayStore.BoundsOf(overlay);
			if (bounds == null || _vm == null) return;
			var (minLat, minLon, maxLat, maxLon) = bounds.Value;
			_vm.CenterMapAt((minLat + maxLat) / 2d, (minLon + maxLon) / 2d);
		}

	/// <summary>Dateidialog: vorhandene *.gpx/*.rov waehlen (NICHT ueber einen Ordner).</summary>
	private async Task<IReadOnlyList<string>> PickRoutingOverlayFilesAsync()
	{
		// Files without a local path are dropped, so the list can be shorter than the selection,
		// or empty after a cancel.
		var provider = StorageProvider;
		var picked = await provider.OpenFilePickerAsync(new Avalonia.Platform.Storage.FilePickerOpenOptions
		{
			Title = Loc.Instance["Rt_Tip_AddOverlay"],
			AllowMultiple = true,
			FileTypeFilter = new[]
			{
				new Avalonia.Platform.Storage.FilePickerFileType("Routing Overlays")
				{
					Patterns = new[] { "*.rov", "*.gpx" }
				},
			},
		});
		return picked
			.Select(f => f.TryGetLocalPath())
			.Where(p => !string.IsNullOrEmpty(p))
			.Select(p => p!)
			.ToList();
	}

	/// <summary>Wandelt ein Overlay in Routen; Anzahl neuer Routen.</summary>
	internal int WandleRoutingOverlayInRouten(DorsaTia.App.Services.Routing.RoutingOverlay overlay)
	{
		try
		{
			return _vm?.WandleOverlayInRouten(overlay.Name, overlay.Segments) ?? 0;
		}
		catch (Exception ex)
		{
			DebugLog.Write($"WandleRoutingOverlayInRouten failed: {ex}");
			return 0;
		}
	}

	// ---------- Routingoverlay aus aktueller Auswahl -----

	private static string OverlayZwischenspeicher =>
		Path.Combine((App.Services?.GetService(typeof(IPlatformService)) as IPlatformService)
			?.GetAppDataFolder() ?? Path.GetTempPath(), "Cache");

	/// <summary>
	/// Prueft, ob aus dem aktuellen Eintrag ein Routingoverlay erstellt werden kann.
	/// </summary>
		private bool KannOverlayErstellen()
		{
			var item = _vm?.CurrentItem;
			if (item == null) return false;
			if (!_vm.KannRoutingOverlayErstellen) return false;
			return BaueOverlayRoute(item) != null;
		}

	/// <summary>
	/// Baut die Overlay-Route aus dem Eintrag: bevorzugt aus dem Track, sonst aus den
	/// Punkten der Route.
	/// </summary>
	private static GpxRoute? BaueOverlayRoute(RouteItemViewModel item)
	{
		if (item.SourceTrack is { } track)
		{
			var aufTrack = Core.Routing.RoutingOverlayAufbau.AusTrack(track, item.ColorHex);
			if (aufTrack != null)
			{
				return aufTrack;
			}
		}
		if (item.SourceRoute != null)
		{
			return Core.Routing.RoutingOverlayAufbau.AusRoute(
				item.Points.Select(o => new GpxPoint
				{
					Latitude = o.Latitude,
					Longitude = o.Longitude,
				}).ToList(), item.Name, item.ColorHex);
		}
		return null;
	}

	/// <summary>Kopiert die aktuell angezeigte Route bzw. den aktuell angezeigten Track in die Routingoverlayverwaltung.</summary>
	private async void OnCreateRoutingOverlayClick(object? sender, RoutedEventArgs e)
	{
		// Does nothing when no item is current.
		if (_vm?.CurrentItem is { } item)
		{
			await ErstelleOverlayAsync(item);
		}
	}

	private async Task ErstelleOverlayAsync(RouteItemViewModel item)
	{
		if (_vm == null) return;
		try
		{
			// Ist die Auswahl nicht vollstaendig geladen, entsteht kein Overlay.
			if (_vm.HasIncompleteSelection)
			{
				// Falls back to an empty name when the view model cannot name the unloadable
				// track.
				string badName = _vm.FirstUnloadableTrackName ?? string.Empty;
				DebugLog.Write($"ErstelleOverlayAsync: KEIN Overlay - '{badName}' liegt nicht geladen vor.");
				await DorsaTia.App.Helpers.MessageBox.ShowAsync(this,
					string.Format(Loc.Instance["Rt_Error_GpxFileCouldNotBeLoaded"], badName),
					Loc.Instance["Rt_Text_Error"], DorsaTia.App.Helpers.MessageBoxIcon.Error);
				return;
			}

			// Build, write a new file into the cache folder, then add that file to the store. Any
			// step returning null sets the same status text and stops.
			var route = BaueOverlayRoute(item);
			if (route == null)
			{
				_vm.StatusText = Loc.Instance["Rt_Status_OverlayNotCreated"];
				return;
			}
			string? pfad = DorsaTia.App.Services.Routing.RoutingOverlayWriter.SchreibeNeu(route, OverlayZwischenspeicher);
			if (pfad == null)
			{
				_vm.StatusText = Loc.Instance["Rt_Status_OverlayNotCreated"];
				return;
			}
			var overlay = RoutingOverlays.Add(pfad, DorsaTia.App.Services.Routing.RoutingOverlayLayerManager.ReadRoute);
			if (overlay == null)
			{
				_vm.StatusText = Loc.Instance["Rt_Status_OverlayNotCreated"];
				return;
			}
			var settings = Settings;
			// Hidden names are saved after the add so the setting includes the store's state with
			// the new overlay.
			settings.Set("RoutingOverlayHidden", RoutingOverlays.HiddenNamesJson());
			settings.Save();
			RefreshRoutingOverlayLayer();
			_vm.StatusText = string.Format(Loc.Instance["Rt_Status_OverlayCreated"], overlay.Name);
		}
		catch (Exception ex)
		{
			DebugLog.Write($"OnCreateRoutingOverlayClick failed: {ex}");
			await DorsaTia.App.Helpers.MessageBox.ShowAsync(this, ex.Message,
				Loc.Instance["Rt_Text_Error"], DorsaTia.App.Helpers.MessageBoxIcon.Error);
		}
	}
}
