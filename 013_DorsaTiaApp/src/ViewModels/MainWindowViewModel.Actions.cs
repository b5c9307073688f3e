/*
 * Handles context-menu commands, selection and fitting the map view, and the editing of route
 * waypoints. Route-point commands take a real-waypoint index and map it through
 * RealWaypointFullIndices to a position in SourceRoute.RoutePoints, where points whose Source is
 * "calc" are computed intermediate points between waypoints. Route edits change RoutePoints, most
 * then call RebuildFromSource so those indices match again, and raise UpdateMapRoutesRequested.
 * Deleting, moving and inserting then recalculate the affected segments through the selected
 * routing provider. Recalculation stops when no provider is selected or ProSperreGreift returns
 * true, and its progress entry is always closed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Api.Valhalla;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel
{
	// -------------------------------------------------------------------------
	// Kontextmenü
	// -------------------------------------------------------------------------

	/// <summary>
	/// Meldet allen kontextmenü-gebundenen Kommandos neu an, ob sie gerade
	/// ausgeführt werden können.
	/// </summary>
	private void MeldeKontextmenueKommandos()
	{
		// Commands re-query CanExecute only when notified, so this list has to cover every command
		// whose availability depends on selection or editor state.
		MergeCheckedTracksCommand.NotifyCanExecuteChanged();
		CopyCurrentCommand.NotifyCanExecuteChanged();
		ToggleElevationCommand.NotifyCanExecuteChanged();
		OpenInspectorViewCommand.NotifyCanExecuteChanged();
		HideInspectorViewCommand.NotifyCanExecuteChanged();
		ConvertTrackToRouteCommand.NotifyCanExecuteChanged();
		ConvertAllTracksToRoutesCommand.NotifyCanExecuteChanged();
		ConvertRouteToTrackCommand.NotifyCanExecuteChanged();
		ConvertAllRoutesToTracksCommand.NotifyCanExecuteChanged();
		OpenRouteInTdmCommand.NotifyCanExecuteChanged();
		ShowPoisOnMapCommand.NotifyCanExecuteChanged();
		HidePoisOnMapCommand.NotifyCanExecuteChanged();
		RemoveAllPoisFromMapCommand.NotifyCanExecuteChanged();
		RemoveDeadEndsCommand.NotifyCanExecuteChanged();
		// This is a computed property rather than a command, so bindings re-read it only when this
		// change notification is raised.
		OnPropertyChanged(nameof(IstSackgassenEntfernenMoeglich));
		SearchLocationInDatabaseCommand.NotifyCanExecuteChanged();
		ShowRouteOverviewCommand.NotifyCanExecuteChanged();
		OnPropertyChanged(nameof(KannRoutenuebersichtZeigen));
		// MeldeMenueBedingungen runs only while Map is set; the notifications after it run in
		// either case.
		if (Map != null)
			MeldeMenueBedingungen();
		MeldeWegpunktVerschieben();
		OnPropertyChanged(nameof(KannTrackHierTeilen));
		ToggleTrackAnimationCommand.NotifyCanExecuteChanged();
	}

	/// <summary>
	/// Tracks, die gerade im Kontrollkästchen angehakt sind.
	/// </summary>
	public IReadOnlyList<RouteItemViewModel> CheckedTracks =>
		TrackList.Items.Where(t => t.IsSelected).ToList();

	/// <summary>
	/// The event has no arguments; handlers read FitToViewTarget, which therefore has to be
	/// assigned before the event is raised.
	/// </summary>
	public event Action? FitToViewRequested;
	public RouteItemViewModel? FitToViewTarget { get; private set; }
	public event Action<GeoLocation, int>? CenterAndZoomRequested;
	/// <summary>
	/// Only forwards to subscribers; with no subscriber the request has no effect.
	/// </summary>
	public void RequestCenterAndZoom(GeoLocation loc, int zoomLevel) =>
		CenterAndZoomRequested?.Invoke(loc, zoomLevel);

	/// <summary>
	/// Wählt den angegebenen Eintrag aus (alle übrigen Tracks und Routen
	/// werden abgewählt) und zentriert die Ansicht darauf.
	/// </summary>
	[RelayCommand] private void RefreshItem(object? item)
	{
		// Editor-Zustand festhalten, bevor die Auswahl verschoben wird
		bool editorGeoeffnet = IsEditorOpen;
		// Both lists are cleared before the type check, so passing null or a non-route object
		// still leaves nothing selected.
		foreach (var track in TrackList.Items)
			track.IsSelected = false;
		foreach (var route in RoutesList.Items)
			route.IsSelected = false;

		if (item is not RouteItemViewModel neu)
			return;
		neu.IsSelected = true;

		// Editorinhalt für das neu ausgewählte Element laden (falls Editor offen war)
		if (editorGeoeffnet && CurrentItem is not null)
			LadeEditorInhalt();

		// Ansicht über den gesamten Track/Eintrag zentrieren
		FitToViewTarget = neu;
		// Raised after selection and editor content are updated, so the handler sees the new item
		// as FitToViewTarget.
		FitToViewRequested?.Invoke();
	}

	/// <summary>
	/// Entfernt den angeklickten Track aus der Trackliste; ein offener
	/// Track-Editor wird vorher geschlossen.
	/// </summary>
	[RelayCommand] private void DeleteTrack(object? item)
	{
		if (item is not RouteItemViewModel rivm)
			return;

		// The editor is closed whenever it is visible, whichever track it shows, before the item
		// is removed from the list.
		if (IsTrackEditorVisible)
			CloseEditorCore();

		TrackList.RemoveItemCommand.Execute(rivm);
	}

	/// <summary>
	/// Doppelklick der Trackliste öffnet oder schließt den Bearbeitungsbereich
	/// für das aktuelle Element.
	/// </summary>
	public void OnTrackRowDoubleClicked()
	{
		// Routes have no SourceTrack, so double-clicking them does nothing here.
		if (CurrentItem?.SourceTrack == null)
			return;

		if (!IsEditorOpeningAllowed)
			return;

		// Toggles the editor: a second double-click on a track closes what the first one opened.
		if (IsTrackEditorVisible)
			CloseEditor();
		else
			OpenEditor();
	}

	/// <summary>Zentriert die Ansicht auf den angegebenen Eintrag.</summary>
	[RelayCommand] private void FitItemToView(RouteItemViewModel? item)
	{
		if (item == null)
			return;

		FitToViewTarget = item;
		FitToViewRequested?.Invoke();
	}

	/// <summary>Index des Routenpunkts, der beim nächsten Klick auf die Karte verschoben wird.</summary>
	public int? PendingMoveRoutePointIndex { get; set; }

	/// <summary>
	/// The index counts real waypoints, not positions in RoutePoints. Example: RoutePoints [A, c,
	/// c, B, c, C] with real indices [0, 3, 5]; deleting index 1 (B) takes the middle branch,
	/// removes positions 4, 3, 2 and 1, leaving [A, C], then recalculates between A and C.
	/// </summary>
	[RelayCommand] private async Task DeleteRoutePoint(int? index)
	{
		if (!index.HasValue || RoutesList.SelectedItem?.SourceRoute is not { } route)
			return;

		var item = RoutesList.SelectedItem;
		int idx = index.Value;
		int wpCount = item.RealWaypointFullIndices.Count;
		if (idx < 0 || idx >= wpCount)
			return;

		// When the rules refuse the deletion, only a status message appears and the route is left
		// unchanged.
		if (!RoutePointRules.CanDeleteRoutePoint(wpCount))
		{
			StatusText = Loc.Instance["Mvm_RoutePointDeleteNeedsTwo"];
			return;
		}

		var rp = item.SourceRoute.RoutePoints;

		bool hasPrev = idx > 0;
		bool hasNext = idx < wpCount - 1;

		int fullIdx = item.RealWaypointFullIndices[idx];
		int prevWpFullIdx = hasPrev ? item.RealWaypointFullIndices[idx - 1] : 0;
		int nextWpFullIdx = hasNext ? item.RealWaypointFullIndices[idx + 1] : rp.Count - 1;

		// Anchors for this segment (used for routing after deletion if applicable)
		double anchorPrevLat = 0, anchorPrevLon = 0, anchorNextLat = 0, anchorNextLon = 0;
		// Coordinates are kept instead of indices because the removals below shift positions; the
		// anchors are found again by coordinate once the points are removed.
		if (hasPrev) { anchorPrevLat = rp[prevWpFullIdx].Latitude; anchorPrevLon = rp[prevWpFullIdx].Longitude; }
		if (hasNext) { anchorNextLat = rp[nextWpFullIdx].Latitude; anchorNextLon = rp[nextWpFullIdx].Longitude; }

		if (!hasPrev)
		{
			// Deleting the first waypoint removes everything before the second one. With indices
			// [0, 3, 5], k runs 2, 1, 0, leaving [B, c, C]. The loop runs backwards so RemoveAt
			// never shifts a position still to be visited.
			for (int k = item.RealWaypointFullIndices[1] - 1; k >= 0; k--)
				rp.RemoveAt(k);
			// The new start may have been a shaping point; it becomes a via point. The same
			// applies to the new end below.
			PromoteEdgeToWaypoint(rp, 0);
		}
		else if (!hasNext)
		{
			// Deleting the last waypoint removes everything after the second-to-last real
			// waypoint, so that waypoint becomes the new end.
			int prevWpPos = item.RealWaypointFullIndices[wpCount - 2];
			for (int k = rp.Count - 1; k > prevWpPos; k--)
				rp.RemoveAt(k);
			PromoteEdgeToWaypoint(rp, rp.Count - 1);
		}
		else
		{
			// Between the neighbouring waypoints only the deleted point and calc points are
			// removed; any other point there stays.
			for (int k = nextWpFullIdx - 1; k > prevWpFullIdx; k--)
			{
				if (k == fullIdx || string.Equals(rp[k].Source, "calc", StringComparison.OrdinalIgnoreCase))
					rp.RemoveAt(k);
			}
		}

		item.RebuildFromSource();
		UpdateMapRoutesRequested?.Invoke();
		StatusText = string.Format(Loc.Instance["Mvm_RoutePointDeleted"], idx + 1);
		// The deletion is recorded before any recalculation, so it remains in the history even if
		// routing fails; a successful recalculation records a second version below.
		RecordVersion(item);

		// Terminal-Löschung: die Strecke endet nun woanders, braucht keine Neuberechnung –
		// ein verbundenes Ende zieht trotzdem nach.
		if (!hasPrev || !hasNext)
		{
			// A terminal deletion needs no routing. Connected routes are told about the new
			// endpoint: the new first waypoint with true when the start was removed, otherwise the
			// new last with false.
			if (item.RealWaypoints.Count > 1)
				await VerbundeneRoutenNachEndpunktAenderungAsync(
					item, hasPrev ? item.RealWaypoints[^1] : item.RealWaypoints[0], !hasPrev);
			return;
		}

		var provider = Routing.SelectedProvider;
		if (provider == null)
			return;
		// When this returns true the points stay removed, and the gap gets no new calc points.
		if (ProSperreGreift(provider))
			return;

		// The search skips calc points. The first coordinate match within 1e-9 for the previous
		// anchor becomes the start; through else-if, the same point cannot also become the end.
		int startAnchorIdx = -1, endAnchorIdx = -1;
		for (int k = 0; k < rp.Count; k++)
		{
			if (string.Equals(rp[k].Source, "calc", StringComparison.OrdinalIgnoreCase))
				continue;
			if (startAnchorIdx < 0 && Math.Abs(rp[k].Latitude - anchorPrevLat) < 1e-9 && Math.Abs(rp[k].Longitude - anchorPrevLon) < 1e-9)
				startAnchorIdx = k;
			else if (endAnchorIdx < 0 && Math.Abs(rp[k].Latitude - anchorNextLat) < 1e-9 && Math.Abs(rp[k].Longitude - anchorNextLon) < 1e-9)
				endAnchorIdx = k;
		}

		// Recalculation happens only when both anchors were found and the start comes before the
		// end.
		if (startAnchorIdx < 0 || endAnchorIdx < 0 || startAnchorIdx >= endAnchorIdx)
			return;

		var progress = ProgressInfoManager.Current;
		// The progress entry has one step and is closed in finally, on error too.
		string deleteProgress = progress.Open(Loc.Instance["Mvm_RecalcRoute"], 0, 1, 0, nameof(DeleteRoutePoint));
		try
		{
			progress.Report(Loc.Instance["Mvm_NewSegment"], 1, 1, deleteProgress);
			var options = Routing.BuildRoutingOptions();
			await RecalcSegmentAsync(rp, item, startAnchorIdx, endAnchorIdx, provider, options);
		}
		catch (Exception ex)
		{
			// Routing errors leave the removed points removed, and the second RecordVersion is
			// skipped. The finally block still refreshes elevation and the map.
			StatusText = RoutingFehlerMelden(ex, false);
			return;
		}
		finally
		{
			await progress.CloseAsync(deleteProgress);
			await RefreshRouteElevationAsync(item);
			UpdateMapRoutesRequested?.Invoke();
		}

		StatusText = string.Format(Loc.Instance["Mvm_RoutePointDeletedRecalc"], idx + 1);
		RecordVersion(item);
	}

	/// <summary>
	/// Only an explicit true IsShapingPoint is changed; false, null or an out-of-range index leave
	/// the point as it is.
	/// </summary>
	private static void PromoteEdgeToWaypoint(GpxPointCollection<GpxRoutePoint> rp, int index)
	{
		if (index < 0 || index >= rp.Count)
			return;
		var edge = rp[index];
		if (edge.IsShapingPoint != true)
			return;
		edge.IsShapingPoint = false;
		edge.IsViaPoint = true;
	}

	/// <summary>
	/// Any value other than true, including null, becomes shaping. The route is redrawn but not
	/// recalculated, and no version is recorded.
	/// </summary>
	[RelayCommand] private void ToggleViaShapingPoint(int? index)
	{
		if (!index.HasValue || RoutesList.SelectedItem?.SourceRoute is not { } route)
			return;

		var item = RoutesList.SelectedItem;
		if (index.Value < 0 || index.Value >= item.RealWaypointFullIndices.Count)
			return;

		int fullIdx = item.RealWaypointFullIndices[index.Value];
		var wp = item.SourceRoute.RoutePoints[fullIdx];
		if (wp.IsShapingPoint == true)
		{
			wp.IsShapingPoint = false;
			wp.IsViaPoint = true;
		}
		else
		{
			wp.IsShapingPoint = true;
			wp.IsViaPoint = false;
		}

		item.RebuildFromSource();
		UpdateMapRoutesRequested?.Invoke();
		StatusText = string.Format(Loc.Instance["Mvm_RoutePointType"], index.Value + 1, Loc.Instance[wp.IsShapingPoint == true ? "Type_Shaping" : "Type_Via"]);
	}

	/// <summary>
	/// Only stores the index; the move happens in CompletePendingMoveRoutePoint, where the index is
	/// range-checked.
	/// </summary>
	[RelayCommand] private void BeginMoveRoutePoint(int? index)
	{
		if (!index.HasValue || RoutesList.SelectedItem?.SourceRoute is not { } route)
			return;

		PendingMoveRoutePointIndex = index;
		StatusText = string.Format(Loc.Instance["Mvm_ClickNewPosition"], index.Value + 1);
	}

	/// <summary>
	/// Schaltet die Pause des Routenpunkts zum nächsten Wert der Voreinstellungen
	/// weiter; nach dem letzten Wert beginnt es wieder beim ersten.
	/// </summary>
	public void CycleRoutePointPause(int realIdx) => SetRoutePointPause(realIdx, reset: false);

	/// <summary>Setzt die Pause des Routenpunkts zurück.</summary>
	public void ResetRoutePointPause(int realIdx) => SetRoutePointPause(realIdx, reset: true);

	/// <summary>
	/// Setzt eine eigene Farbe für den Routenpunkt. Ein leerer oder ungültiger
	/// Wert entfernt sie wieder.
	/// </summary>
	public void SetRoutePointCustomColor(int realIdx, string? hex)
	{
		// No RebuildFromSource is needed because only the color changes; the map is just redrawn.
		var item = RoutesList.SelectedItem;
		if (item?.SourceRoute == null)
			return;
		if (realIdx < 0 || realIdx >= item.RealWaypointFullIndices.Count)
			return;

		// Invalid or empty values are stored as null, which removes the custom color.
		item.SourceRoute.RoutePoints[item.RealWaypointFullIndices[realIdx]].CustomColorHex =
			RoutenpunktFarbe.IstGueltig(hex) ? hex : null;
		UpdateMapRoutesRequested?.Invoke();
	}

	private void SetRoutePointPause(int realIdx, bool reset)
	{
		var item = RoutesList.SelectedItem;
		if (item?.SourceRoute == null)
			return;
		if (realIdx < 0 || realIdx >= item.RealWaypointFullIndices.Count)
			return;

		var wp = item.SourceRoute.RoutePoints[item.RealWaypointFullIndices[realIdx]];
		int minutes;
		if (reset)
			minutes = 0;
		else
		{
			// Example with presets [0, 10, 30]: a pause of 30 is at index 2, and (2 + 1) % 3 = 0
			// gives 0. A pause of 20 is not in the list, so IndexOf returns -1 and the first
			// preset is used.
			int[] presets = PausePresets;
			int current = wp.PauseInMinutes ?? 0;
			int idx = Array.IndexOf(presets, current);
			minutes = presets[idx < 0 ? 0 : (idx + 1) % presets.Length];
		}

		// Zero or less is stored as null, so a point without a pause carries no value.
		wp.PauseInMinutes = minutes > 0 ? minutes : null;

		// With auto-shaping, an intermediate point with a pause becomes a via point and one
		// without becomes a shaping point; the first and last waypoints keep their type.
		bool terminal = realIdx == 0 || realIdx == item.RealWaypointFullIndices.Count - 1;
		if (IsAutoShapingEnabled && !terminal)
		{
			wp.IsViaPoint = minutes > 0;
			wp.IsShapingPoint = !(minutes > 0);
		}

		item.RebuildFromSource();
		UpdateMapRoutesRequested?.Invoke();
	}

	/// <summary>
	/// Routes a direct move through the pending-move path, so the auto-rename setting applies here
	/// too.
	/// </summary>
	public void MoveRoutePointTo(int realIdx, GeoLocation loc)
	{
		PendingMoveRoutePointIndex = realIdx;
		CompletePendingMoveRoutePoint(loc.Latitude, loc.Longitude);
	}

	// -------------------------------------------------------------------------
	// Wegpunkt hierhin verschieben
	// -------------------------------------------------------------------------

	/// <summary>Anzahl der ausgewählten Routenpunkte im Routen-Editor.</summary>
	private int AusgewaehlteRoutenpunkte =>
		RouteEditor.Route?.RoutePoints.Count(p => p.IsSelected) ?? 0;

	/// <summary>Der Fall, den ein Verschieben des Wegpunkts gerade betreffen würde.</summary>
	private WegpunktZweig WegpunktZweigJetzt =>
		WegpunktVerschieben.Entscheide(
			Fortgeschritten, IsTrackEditorVisible, IsRouteEditorVisible, QuickRouting.IsActive,
			TrackEditor.TrackPoints.Count(p => p.IsSelected), AusgewaehlteRoutenpunkte);

	/// <summary>Gibt es eine eindeutig gemeinte Verschiebestelle?</summary>
	public bool KannWegpunktHierhinVerschieben => WegpunktZweigJetzt != WegpunktZweig.Keiner;

	/// <summary>Meldet das Kontextmenü neu an, wenn der Markierungsstand wechselt.</summary>
	private void MeldeWegpunktVerschieben() =>
		OnPropertyChanged(nameof(KannWegpunktHierhinVerschieben));

	/// <summary>
	/// Verschiebt den ausgewählten Track- oder Routenpunkt an die angegebene Position.
	/// </summary>
	public async Task WegpunktHierhinVerschiebenAsync(GeoLocation ziel)
	{
		try
		{
			// The case is decided anew at call time from the current editor and selection state;
			// Keiner and any other case do nothing.
			switch (WegpunktZweigJetzt)
			{
				case WegpunktZweig.Trackpunkt:
					// The 1-based number is taken before the move; the status appears only when
					// the editor reports success.
					var spurpunkt = TrackEditor.TrackPoints.First(p => p.IsSelected);
					var spurNummer = TrackEditor.TrackPoints.IndexOf(spurpunkt) + 1;
					if (TrackEditor.MoveSelectedTrackPointTo(ziel))
						StatusText = string.Format(Loc.Instance["Mvm_TrackPointMoved"], spurNummer);
					break;
				case WegpunktZweig.Routenpunkt:
					// Nur wenn der Routen-Editor die ausgewählte Route zeigt
					if (RouteEditor.Route.SourceRoute == RoutesList.SelectedItem?.SourceRoute)
					{
						var routenpunkt = RouteEditor.Route.RoutePoints.First(p => p.IsSelected);
						// The editor list position is passed as the real-waypoint index, the same
						// correspondence used when reselecting the point after the move.
						int routenNummer = RouteEditor.Route.RoutePoints.IndexOf(routenpunkt);
						await VerschiebeRoutenpunktAsync(routenNummer, ziel, nameAufloesen: true);
					}
					break;
			}
		}
		catch (Exception ex)
		{
			// Failures are only traced; the caller is not told that the move failed.
			System.Diagnostics.Trace.WriteLine($"WegpunktHierhinVerschiebenAsync failed: {ex}", "Error");
		}
	}

	/// <summary>
	/// Setzt einen Routenpunkt an die Zielposition und rechnet die betroffenen
	/// Abschnitte neu. <paramref name="nameAufloesen"/> sucht dazu einen Ortsnamen
	/// für den Punkt.
	/// </summary>
	public async Task VerschiebeRoutenpunktAsync(int realIdx, GeoLocation ziel, bool nameAufloesen)
	{
		var item = RoutesList.SelectedItem;
		if (item?.SourceRoute == null)
			return;
		if (realIdx < 0 || realIdx >= item.RealWaypointFullIndices.Count)
			return;

		int fullIdx = item.RealWaypointFullIndices[realIdx];
		var routenpunkt = item.SourceRoute.RoutePoints[fullIdx];
		// Called while the point still has its old coordinates; the result is handed to
		// VerbundeneRoutenNachVerschiebungAsync after the recalculation.
		var abhaengige = VerbundeneRoutenVorVerschiebung(item, realIdx);
		routenpunkt.Latitude = ziel.Latitude;
		routenpunkt.Longitude = ziel.Longitude;

		// The map shows the moved point before the awaited name lookup and routing finish.
		item.RebuildFromSource();
		UpdateMapRoutesRequested?.Invoke();
		StatusText = string.Format(Loc.Instance["Mvm_RoutePointMoved"], realIdx + 1);

		if (nameAufloesen)
		{
			string? name = await LoeseWegpunktNamenAufAsync(ziel);
			// A resolved name replaces the old one only when NameUebernehmen accepts it; a null
			// from the lookup goes through this check too.
			if (WegpunktVerschieben.NameUebernehmen(name))
				routenpunkt.Name = name!;
		}

		// This method reads RoutesList.SelectedItem again instead of receiving item.
		await RecalculateAffectedSegmentsAsync(realIdx);

		await VerbundeneRoutenNachVerschiebungAsync(item, realIdx, abhaengige, ziel, routenpunkt.Name);
		RecordVersion(item);

		// Ist die Route im Routen-Editor geöffnet, dort neu laden und den Punkt auswählen.
		if (IsRouteEditorVisible
			&& this.RouteEditor.Route?.SourceRoute == item.SourceRoute)
		{
			// Erst nachladen, dann auswählen.
			this.RouteEditor.LoadRoute(item.SourceRoute);
			// LoadRoute replaces the editor points, so the selection is taken from the freshly
			// loaded list.
			var editorPunkte = this.RouteEditor.Route.RoutePoints;
			if (realIdx >= 0 && realIdx < editorPunkte.Count)
				this.RouteEditor.Route.SelectedRoutePoint = editorPunkte[realIdx];
		}
	}

	/// <summary>
	/// Sucht per Rückwärts-Geocodierung einen Namen für die Position. Im
	/// Offline-Modus wird nicht gesucht.
	/// </summary>
	private async Task<string?> LoeseWegpunktNamenAufAsync(GeoLocation ziel)
	{
		// Offline, no lookup is made and the point keeps its name.
		if (Map.IsOfflineModeActive)
			return null;
		try
		{
			// The lookup is cancelled after 5 seconds; a timeout or any other failure yields null,
			// so naming never makes a move fail.
			using var frist = new CancellationTokenSource(TimeSpan.FromSeconds(5));
			var treffer = await _geocoding.ReverseAsync(ziel.Latitude, ziel.Longitude, frist.Token);
			return treffer?.DisplayName;
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine($"LoeseWegpunktNamenAufAsync failed: {ex}");
			return null;
		}
	}

	/// <summary>
	/// Fügt hinter dem angegebenen Wegpunkt einen neuen Via-Punkt ein und rechnet
	/// die beiden betroffenen Abschnitte neu. Hinter dem letzten Wegpunkt wird angehängt.
	/// </summary>
	public async Task InsertPointAfterAsync(int realIdx, GeoLocation loc)
	{
		var item = RoutesList.SelectedItem;
		if (item?.SourceRoute == null)
			return;

		var indices = item.RealWaypointFullIndices;
		if (realIdx < 0 || realIdx >= indices.Count)
			return;

		// After the last waypoint there is no following segment, so the point is appended to the
		// route instead.
		if (realIdx == indices.Count - 1)
		{
			await AppendPointToCurrentRouteAsync(loc, null, null);
			return;
		}

		var rp = item.SourceRoute.RoutePoints;
		int fullIdx = indices[realIdx];
		// Only calc points between this waypoint and the next are removed. Example: indices [0, 3,
		// 5] and realIdx 0 turn [A, c, c, B, c, C] into [A, B, c, C]; the insert at position 1
		// then gives [A, new, B, c, C].
		for (int k = indices[realIdx + 1] - 1; k > fullIdx; k--)
		{
			if (string.Equals(rp[k].Source, "calc", StringComparison.OrdinalIgnoreCase))
				rp.RemoveAt(k);
		}

		// Source is not set, so the new point is not mistaken for a calc point in later removals.
		rp.Insert(fullIdx + 1, new GpxRoutePoint
		{
			Latitude = loc.Latitude,
			Longitude = loc.Longitude,
			Elevation = loc.Altitude,
			IsViaPoint = true
		});

		item.RebuildFromSource();
		UpdateMapRoutesRequested?.Invoke();
		// The new point is now waypoint realIdx + 1; the range starts at realIdx and covers two
		// segments.
		await RecalculateSegmentRangeAsync(realIdx, 2);
		StatusText = string.Format(Loc.Instance["Mw_WaypointAdded"], loc);
	}

	/// <summary>Schließt ein mit <see cref="BeginMoveRoutePoint"/> begonnenes Verschieben ab.</summary>
	public void CompletePendingMoveRoutePoint(double lat, double lon)
	{
		if (!PendingMoveRoutePointIndex.HasValue || RoutesList.SelectedItem?.SourceRoute == null)
			return;

		int realIdx = PendingMoveRoutePointIndex.Value;
		// Cleared before the move starts, so a further map click does not repeat it. The move runs
		// without being awaited.
		PendingMoveRoutePointIndex = null;
		_ = VerschiebeRoutenpunktAsync(realIdx, new GeoLocation(lat, lon, null), BenenntRoutenpunkteAutomatischUm);
	}

	/// <summary>Sollen verschobene Routenpunkte automatisch einen Ortsnamen erhalten?</summary>
	public bool BenenntRoutenpunkteAutomatischUm =>
		_settings.Get<bool>("IsRenameRoutePointsAutomaticallyEnabled", false);

	/// <summary>
	/// Rechnet die Abschnitte vor und nach dem angegebenen Wegpunkt neu; die
	/// berechneten Zwischenpunkte dieser Abschnitte werden vorher entfernt.
	/// </summary>
	public async Task RecalculateAffectedSegmentsAsync(int realIdx)
	{
		var item = RoutesList.SelectedItem;
		if (item?.SourceRoute == null)
			return;

		int wpCount = item.RealWaypointFullIndices.Count;
		if (realIdx < 0 || realIdx >= wpCount)
			return;

		bool hasPrev = realIdx > 0;
		bool hasNext = realIdx < wpCount - 1;

		var rp = item.SourceRoute.RoutePoints;
		int fullIdx = item.RealWaypointFullIndices[realIdx];
		int prevWpFullIdx = hasPrev ? item.RealWaypointFullIndices[realIdx - 1] : 0;
		int nextWpFullIdx = hasNext ? item.RealWaypointFullIndices[realIdx + 1] : rp.Count - 1;
		// Calc points on both sides are removed, but the waypoint itself is kept. Example: [A, c,
		// c, B, c, C] with realIdx 1 becomes [A, B, C].
		for (int k = nextWpFullIdx - 1; k > prevWpFullIdx; k--)
		{
			if (k != fullIdx && string.Equals(rp[k].Source, "calc", StringComparison.OrdinalIgnoreCase))
				rp.RemoveAt(k);
		}

		item.RebuildFromSource();
		UpdateMapRoutesRequested?.Invoke();

		var provider = Routing.SelectedProvider;
		if (provider == null)
		{
			// Without a provider the calc points are already gone, and only this status message
			// follows.
			StatusText = Loc.Instance["Mvm_NoProviderStraightLine"];
			return;
		}
		if (ProSperreGreift(provider))
			return;

		var progress = ProgressInfoManager.Current;
		string recalcProgress = progress.Open(Loc.Instance["Mvm_RecalcRoute"], 0, 2, 0, nameof(RecalculateAffectedSegmentsAsync));
		try
		{
			// Indices are read again after RebuildFromSource because the removals shifted
			// positions; in the example above B moves from position 3 to 1.
			wpCount = item.RealWaypointFullIndices.Count;
			if (realIdx >= wpCount)
				return;

			fullIdx = item.RealWaypointFullIndices[realIdx];
			int prevAnchor = hasPrev ? item.RealWaypointFullIndices[realIdx - 1] : -1;
			int nextAnchor = hasNext ? item.RealWaypointFullIndices[realIdx + 1] : -1;

			// A middle waypoint gives three anchors and so two segments; the first waypoint gives
			// [self, next], the last gives [previous, self].
			var anchors = new List<int>(3);
			if (hasPrev && prevAnchor >= 0)
				anchors.Add(prevAnchor);
			anchors.Add(fullIdx);
			if (hasNext && nextAnchor >= 0)
				anchors.Add(nextAnchor);

			var options = Routing.BuildRoutingOptions();
			int totalInserted = 0;
			if (anchors.Count >= 2)
			{
				progress.Report(Loc.Instance["Mvm_RecalcRoute"], 1, 2, recalcProgress);
				int inserted = await RecalcSegmentsAsync(rp, item, anchors, provider,
					Enumerable.Repeat(options, anchors.Count - 1).ToList(), null);
				if (inserted > 0)
					totalInserted += inserted;
				progress.Report(Loc.Instance["Mvm_RecalcRoute"], 2, 2, recalcProgress);
			}

			// The count of inserted points is 0 when only one waypoint remains.
			StatusText = MitHereFallbackHinweis(provider,
				string.Format(Loc.Instance["Mvm_RoutePointRecalculated"], realIdx + 1, provider.DisplayName, totalInserted));
		}
		catch (Exception ex)
		{
			// Errors are traced and reported in the status bar; the finally block still closes the
			// progress entry, refreshes elevation and redraws.
			System.Diagnostics.Trace.WriteLine($"RecalculateAffectedSegmentsAsync failed: {ex}");
			StatusText = RoutingFehlerMelden(ex, false);
		}
		finally
		{
			await progress.CloseAsync(recalcProgress);
			await RefreshRouteElevationAsync(item);
			UpdateMapRoutesRequested?.Invoke();
		}
	}

	/// <summary>
	/// Routing-Optionen für den Abschnitt ab dem Startpunkt: dessen eigenes Profil,
	/// sofern es sich auflösen lässt, sonst die allgemeinen Optionen.
	/// </summary>
	private RoutingOptions OptionenFuerAbschnitt(GpxRoutePoint? startpunkt)
	{
		// Falls back to the general options when the point has no profile or the profile cannot be
		// resolved from Routing.Profiles.
		if (startpunkt == null || string.IsNullOrEmpty(startpunkt.RoutingProfile))
			return Routing.BuildRoutingOptions();

		var ergebnis = RoutePointProfileResolver.Aufloesen(startpunkt.RoutingProfile, Routing.Profiles, null);
		if (ergebnis.Profil != null)
			return Routing.BuildRoutingOptions(ergebnis.Profil);
		return Routing.BuildRoutingOptions();
	}

	/// <summary>
	/// Rechnet einen einzelnen Abschnitt neu. Liefert -1, wenn die Berechnung
	/// fehlschlägt; Lizenz- und Valhalla-Fehler werden weitergereicht.
	/// </summary>
	private static async Task<int> RecalcSegmentAsync(IList<GpxRoutePoint> rp, RouteItemViewModel item, int startFull, int endFull, IRoutingProvider provider, RoutingOptions options)
	{
		try
		{
			// Wraps the call as a one-segment run with two anchors and one option set.
			return await RecalcSegmentsAsync(rp, item, new[] { startFull, endFull }, provider, new[] { options }, null);
		}
		catch (ProLizenzErforderlichException)
		{
			// License and Valhalla errors reach the caller, which can report them, for example
			// through RoutingFehlerMelden; any other failure is only traced and turns into -1.
			throw;
		}
		catch (ValhallaEngineUnavailableException)
		{
			throw;
		}
		catch (ValhallaNoRouteException)
		{
			throw;
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine($"RecalcSegmentAsync failed ({provider.DisplayName}): {ex}");
			return -1;
		}
	}
}
