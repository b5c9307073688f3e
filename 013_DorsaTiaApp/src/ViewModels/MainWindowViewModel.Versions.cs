using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Threading.Tasks;
using DorsaTia.App.Localization;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Export;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Routing;
using DorsaTia.Data;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    // MARK: - Fassungen

    /// <summary>
    /// Listen-Ereignis eines Verlaufs (Einfügen, Entfernen): Rückkehr-Markierung und
    /// Fassungsquelle. Andere Listenänderungen legen keine Fassung an.
    /// </summary>
    private void OnVersionedListChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Both return markers are taken and cleared first. Only the event that directly follows a
        // single removal can use them, and any other list event drops them.
        var zuletztEntfernt = _zuletztEntfernt;
        var beimEntfernenEntstanden = _beimEntfernenEntstanden;
        _zuletztEntfernt = null;
        _beimEntfernenEntstanden = null;

        try
        {
            // Subscriptions are updated before the suppression check. Items put into the list
            // during a restore still get their edits tracked.
            if (e.OldItems != null)
                foreach (var i in e.OldItems.OfType<RouteItemViewModel>())
                    i.PropertyChanged -= OnVersionedItemPropertyChanged;
            if (e.NewItems != null)
                foreach (var i in e.NewItems.OfType<RouteItemViewModel>())
                    i.PropertyChanged += OnVersionedItemPropertyChanged;

            if (_suppressVersioning) return;
            var v = VersionsManager.Current;

            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
                foreach (var entfernt in e.OldItems.OfType<RouteItemViewModel>())
                {
                    var art = VersionsManager.KindOf(entfernt);
                    // These are the versions that existed before this removal is recorded. The
                    // difference afterwards shows which versions the removal itself created.
                    var vorher = art is { } a ? v.For(a).ToHashSet() : null;
                    v.Record(entfernt, "Remove");

                    // Rückkehr-Punkt nur bei Einzelentfernung: beim Massenentfernen ist unklar,
                    // welcher die richtige Rückkehrstelle ist.
                    if (art != null && e.OldItems.Count == 1)
                    {
                        _zuletztEntfernt = entfernt;
                        // These are the versions that recording this removal added, kept so that a
                        // return of the same item can relabel them.
                        _beimEntfernenEntstanden = v.For(art.Value).Where(x => !vorher!.Contains(x)).ToList();
                    }
                }
            else if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
                foreach (var neu in e.NewItems.OfType<RouteItemViewModel>())
                {
                    // The same instance coming back, for example a move done as remove plus
                    // insert, does not get an "Add" version. The versions from its removal are
                    // marked "Reverse" instead.
                    if (zuletztEntfernt != null && ReferenceEquals(neu, zuletztEntfernt))
                        // Rückkehr des gerade entfernten Items: die beim Entfernen entstandenen
                        // Fassungen werden umgewidmet statt eine neue Fassung anzulegen.
                        foreach (var vorhanden in beimEntfernenEntstanden ?? [])
                            vorhanden.Action = "Reverse";
                    else
                        v.Record(neu, "Add");
                }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"{nameof(MainWindowViewModel)}.{nameof(OnVersionedListChanged)} failed: {ex}");
        }
    }

    /// <summary>
    /// Metrikänderung des im geöffneten Editor geladenen Items: eine Fassung.
    /// </summary>
    private void OnVersionedItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(RouteItemViewModel.DistanceText)) return;
        if (_suppressVersioning || !IsEditorOpen) return;
        if (sender is RouteItemViewModel item && ReferenceEquals(item, _editorLoadedItem))
            VersionsManager.Current.Record(item, "Edit");
    }

    private void OnTrackEditorChangedForVersions()
    {
        if (_suppressVersioning)
            return;
        var track = EinzelnerTrack;
        if (track != null)
            VersionsManager.Current.Record(track, "Edit");
    }

    /// <summary>Eine Fassung für ein bereits verändertes Item aufnehmen; ohne Angabe gilt der Vorgang als Bearbeitung.</summary>
    public void RecordVersion(RouteItemViewModel? item, string? action = null, bool force = false)
    {
        if (item == null || _suppressVersioning) return;
        VersionsManager.Current.Record(item, action ?? "Edit", force);
    }

    /// <summary>Eigener Vorgang „Original wiederhergestellt" nach einem Editor-Zurücksetzen.</summary>
    public void RecordResetVersion()
        => RecordVersion(RoutesList.SelectedItem, "Reset");

    /// <summary>
    /// Merkt den im Kommentar-Editor geöffneten Punkt und seinen bisherigen Kommentar; die
    /// Vorher-Fassung entsteht erst bei der ersten wirklichen Änderung.
    /// </summary>
    public void MerkeKommentarFassung(EditGpxRoutePointViewModel punkt)
    {
        if (_kommentarPunkt != null)
            _kommentarPunkt.PropertyChanged -= OnKommentarGeaendert;
        _kommentarPunkt = punkt;
        _kommentarVorher = punkt.Comment;
        punkt.PropertyChanged += OnKommentarGeaendert;
    }

    private void OnKommentarGeaendert(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(EditGpxRoutePointViewModel.Comment)
            || _kommentarPunkt is not { } punkt || !ReferenceEquals(sender, punkt))
            return;
        // The handler unsubscribes on the first real change, so one editor session yields at most
        // one pair of versions.
        punkt.PropertyChanged -= OnKommentarGeaendert;
        _kommentarPunkt = null;

        // Nur bei Routen: die Route wird über das Modell des Punkts gefunden.
        var modell = punkt.RoutePoint;
        // The route is matched by the identity of the point model, so only a route that holds this
        // exact point object is found. Track points never match.
        var route = RoutesList.Items.FirstOrDefault(i => i.SourceRoute?.RoutePoints.Contains(modell) == true);
        if (route == null || _suppressVersioning) return;
        var geaendert = modell.Comment;
        try
        {
            // The old comment is put back for a moment so that the first forced version holds the
            // state before the change.
            modell.Comment = _kommentarVorher;
            VersionsManager.Current.Record(route, "Comment", force: true);
        }
        finally
        {
            // The new comment is always restored, even if recording throws. The model must not
            // keep the old text.
            modell.Comment = geaendert;
        }
        // The second forced version holds the state after the change. Both calls are forced so
        // that the version before and the version after are both stored.
        VersionsManager.Current.Record(route, "Comment", force: true);
    }

    /// <summary>Der eine einzelne markierte Track oder null (kein Track oder mehrere Tracks aktiv).</summary>
    private RouteItemViewModel? EinzelnerTrack
    {
        get
        {
            // Two or more checked tracks are ambiguous, so there is no single target. With one or
            // none, the selection wins over the checked track.
            if (CheckedTracks.Count >= 2) return null;
            var track = TrackList.SelectedItem ?? CheckedTracks.FirstOrDefault();
            return track?.SourceTrack == null ? null : track;
        }
    }

    /// <summary>Die ausgewählte Route, sofern sie eine Quellroute hat; sonst null.</summary>
    private RouteItemViewModel? AktuelleRoute
        => RoutesList.SelectedItem?.SourceRoute != null ? RoutesList.SelectedItem : null;

    private bool KannTrackFassungWechseln
        => IsTrackVersioningEnabled && EinzelnerTrack != null && AktuelleRoute == null;

    /// <summary>
    /// Opening the track version window is also allowed when the current track is invalid, so a
    /// lost track can still be restored from its versions.
    /// </summary>
    private bool KannTrackVersionenOeffnen => IsTrackVersioningEnabled
                                              && (EinzelnerTrack != null || !IsCurrentTrackValid)
                                              && AktuelleRoute == null;

        private bool KannRoutenFassungWechseln
            => IsRouteVersioningEnabled && AktuelleRoute != null && !IsCurrentTrackValid;
        private bool KannRoutenVersionenOeffnen => !IsCurrentTrackValid;

    [RelayCommand(CanExecute = nameof(KannTrackVersionenOeffnen))]
    private void OpenTrackVersions()
        => VersionsWindowToggleRequested?.Invoke(VersionKind.Track);

    [RelayCommand(CanExecute = nameof(KannRoutenVersionenOeffnen))]
    private void OpenRouteVersions()
        => VersionsWindowToggleRequested?.Invoke(VersionKind.Route);

    /// <summary>Kurzbefehl: wirkt immer auf die Routen-Versionen.</summary>
    public void ToggleRouteVersionsByShortcut() => VersionsWindowToggleRequested?.Invoke(VersionKind.Route);

    [RelayCommand(CanExecute = nameof(KannTrackFassungWechseln))]
    private void UndoTrackChanges() => UndoLastChange();

    [RelayCommand(CanExecute = nameof(KannTrackFassungWechseln))]
    private void RedoTrackChanges() => RedoLastChange();

    [RelayCommand(CanExecute = nameof(KannRoutenFassungWechseln))]
    private void UndoRouteChanges() => UndoLastChange();

    [RelayCommand(CanExecute = nameof(KannRoutenFassungWechseln))]
    private void RedoRouteChanges() => RedoLastChange();

    /// <summary>
    /// Ungefilterte Fassungsnavigation am markierten Item (Track wie Route). Das Ziel ist das
    /// Item selbst: es wird an seinem Listenplatz durch eine Kopie der Fassung ersetzt.
    /// </summary>
        [RelayCommand]
        private void UndoLastChange() => WechsleFassung(rueckwaerts: true);

        [RelayCommand]
        private void RedoLastChange() => WechsleFassung(rueckwaerts: false);

        private void WechsleFassung(bool rueckwaerts)
        {
            var manager = VersionsManager.Current;
            // The pending edit is flushed first so that the newest change exists as a version
            // before stepping back or forward.
            manager.FlushPendingEdit();
            // Ziel ist der einzelne Track, sonst die aktuelle Route, je nach eingeschalteter Versionierung.
            RouteItemViewModel? ziel = null;
            var track = EinzelnerTrack;
            // A single track has priority over the current route, but only while its kind of
            // versioning is switched on.
            if (track != null && IsTrackVersioningEnabled)
                ziel = track;
            else if (AktuelleRoute is { } route && IsRouteVersioningEnabled)
                ziel = route;
            if (ziel == null) return;
            var version = rueckwaerts ? manager.PreviousOf(ziel) : manager.NextOf(ziel);
            if (version == null)
            {
                StatusText = Loc.Instance[rueckwaerts ? "Tr_Status_NoPreviousVersion" : "Tr_Status_NoNextVersion"];
                return;
            }

            RestoreVersion(version, ziel);
        }

        /// <summary>
        /// Ersetzt den Gegenpart (<paramref name="ersetzt"/>, sonst das Item mit demselben
        /// Eigentümer-Schlüssel) durch eine Kopie der Fassung; ohne Gegenpart wird die Kopie
        /// angehängt. Dabei entstehen keine neuen Fassungen.
        /// </summary>
        public bool RestoreVersion(VersionItemViewModel version, RouteItemViewModel? ersetzt = null)
        {
            if (version == null)
                return false;
            // Fassung als unabhängige Kopie: das Original bleibt unverändert.
            var wiederhergestellt = version.Materialize();
            if (wiederhergestellt == null)
            {
                StatusText = Loc.Instance["Tr_Error"];
                return false;
            }

            // Ziel-Liste aus der Fassungsart, nicht aus dem Inhalt des Items.
            var liste = version.Kind == VersionKind.Route ? RoutesList : TrackList;
            var manager = VersionsManager.Current;
            // Suppression stops the replacement or insertion from recording Remove or Add versions
            // of its own. The finally block turns it off again even when the list operation
            // throws.
            _suppressVersioning = true;
            try
            {
                // The given item is used only while it is still in the list. Otherwise the first
                // item with the same owner key is used.
                var gegenpart = ersetzt != null && liste.Items.Contains(ersetzt)
                    ? ersetzt
                    : liste.Items.FirstOrDefault(i => manager.OwnerKeyOf(i) == version.OwnerKey);
                // Without a counterpart the index equals Count, so the copy is appended at the
                // end.
                var i = gegenpart != null ? liste.Items.IndexOf(gegenpart) : liste.Items.Count;
                if (gegenpart != null)
                    liste.Items[i] = wiederhergestellt;
                else
                    liste.Items.Insert(Math.Clamp(i, 0, liste.Items.Count), wiederhergestellt);
                liste.SelectedItem = wiederhergestellt;
            }
            finally
            {
                _suppressVersioning = false;
            }

            UpdateMapRoutesRequested?.Invoke();
            return true;
        }

        /// <summary>
        /// Stellt eine Fassung aus dem Versionsfenster als neues Item wieder her, sofern in der
        /// Ziel-Liste noch kein Item mit derselben Kennung steht.
        /// </summary>
        public bool RestoreVersionFromWindow(VersionItemViewModel version)
        {
            if (version == null)
                return false;
            var liste = version.Kind == VersionKind.Route ? RoutesList : TrackList;
            // A restore from the window never duplicates an item. If the identifier is already
            // listed, nothing is added and false is returned.
            if (liste.Items.Any(i => VersionsManager.IdentifierOf(i) == version.Identifier))
                return false;
            // Fassung als unabhängige Kopie: die gespeicherte Fassung bleibt unverändert.
            var wiederhergestellt = version.Materialize();
            if (wiederhergestellt == null)
            {
                StatusText = Loc.Instance["Tr_Error"];
                return false;
            }

            // This path does not suppress versioning, so the insertion records an "Add" version
            // like any other new item.
            liste.Items.Add(wiederhergestellt);
            liste.SelectedItem = wiederhergestellt;
            UpdateMapRoutesRequested?.Invoke();
            return true;
        }

    /// <summary>
    /// Ziel eines Track-/Routen-Befehls: die ausgewählte Route, sonst der ausgewählte Track.
    /// </summary>
    public RouteItemViewModel? TrackRouteTarget
        => RoutesList.SelectedItem ?? TrackList.SelectedItem;

    /// <summary>Hebt die Track-Auswahl auf und beginnt eine neue Route in der Kartenmitte.</summary>
    [RelayCommand]
    private void CreateNewRoute()
    {
        TrackList.SelectedItem = null;
        StartNewRouteAt(MapCenterLocation);
    }

    [RelayCommand]
    private void RemoveAllRoutesExceptThis()
    {
        var selected = RoutesList.SelectedItem;
        if (selected == null) return;
        // The loop runs backwards so that removing an entry does not shift the indices still to be
        // visited. Each removal raises its own list event and may record a version.
        for (var i = RoutesList.Items.Count - 1; i >= 0; i--)
        {
            if (!ReferenceEquals(RoutesList.Items[i], selected))
                RoutesList.Items.RemoveAt(i);
        }
        RoutesList.SelectedItem = selected;
        UpdateMapRoutesRequested?.Invoke();
    }

    /// <summary>
    /// Verbindet die gewählte Route mit <paramref name="other"/> zu einer neuen Route mit den
    /// Wegpunkten beider; <paramref name="insertBefore"/> stellt die andere Route voran. Der Name
    /// der neuen Route besteht aus beiden Namen, verbunden mit "+".
    /// </summary>
    public RouteItemViewModel? MergeWithRoute(RouteItemViewModel other, bool insertBefore)
    {
        var selected = RoutesList.SelectedItem;
        if (selected?.SourceRoute == null || other?.SourceRoute == null || ReferenceEquals(selected, other))
        {
            StatusText = Loc.Instance["Tr_Message_SelectTwoRoutes"];
            return null;
        }

        var obenStehend = insertBefore ? other : selected;
        var untenStehend = insertBefore ? selected : other;
        // The name follows the visual order. Merging "A" with "B" and insertBefore set gives
        // "B+A".
        var merged = new GpxRoute { Name = $"{obenStehend.Name}+{untenStehend.Name}" };
        foreach (var source in new[] { obenStehend.SourceRoute, untenStehend.SourceRoute })
            foreach (var point in source.RoutePoints)
                merged.RoutePoints.Add(point.Clone());
        merged.HashTags = HashTagsNachZusammenfuehren(selected.HashTags, other.HashTags, insertBefore);
        var neu = new RouteItemViewModel(merged)
        {
            ColorHex = RouteColorPalette.GetNextColorHex(RoutesList.Items.Select(i => i.ColorHex))
        };
        RoutesList.Items.Add(neu);
        RoutesList.SelectedItem = neu;
        UpdateMapRoutesRequested?.Invoke();
        return neu;
    }

    /// <summary>
    /// Hashtags des Verbindungsergebnisses: beim Voranstellen die der anderen Route; sonst ohne
    /// Hashtags der aktuellen Route deren unveränderter Text, mit Hashtags beide normalisiert vereint.
    /// </summary>
    internal static string? HashTagsNachZusammenfuehren(string? aktuelle, string? andere, bool insertBefore)
    {
        // When prepending, only the hashtags of the other route are kept. Whitespace-only text
        // becomes null.
        if (insertBefore)
            return string.IsNullOrWhiteSpace(andere) ? null : andere;
        // If the current text holds no parsable hashtags, it is returned as it stands and the
        // other route's hashtags are dropped.
        if (HashTagHelper.Parse(aktuelle).Count == 0)
            return string.IsNullOrWhiteSpace(aktuelle) ? null : aktuelle;
        // The two texts are joined with a space before normalising, so tags at the edges do not
        // fuse. For example, "#a" and "#b" become "#a #b".
        return HashTagHelper.Normalize(aktuelle + " " + andere);
    }

    // MARK: - Web-Anzeigenlinks

    /// <summary>Die Routenpunkte eines Items als Viewer-Punkte, sonst die Punkte des Tracks.</summary>
    public static IReadOnlyList<TrackRouteViewerUrls.ViewerPoint> ViewerPointsOf(RouteItemViewModel item)
        => item.SourceRoute != null
            ? item.SourceRoute.RoutePoints.Select(p => new TrackRouteViewerUrls.ViewerPoint(new GeoLocation(p.Latitude, p.Longitude, p.Elevation), p.IsShapingPoint == true, p.Name)).ToList()
            : item.Points.Select(p => new TrackRouteViewerUrls.ViewerPoint(p, false, null)).ToList();

    /// <summary>Google-Maps-Anzeigenlink für Track oder Route, inkl. Kartenausschnitt; null ohne Ziel oder unter zwei Punkten.</summary>
    public string? BuildGoogleMapsUrlForCurrent()
    {
        var item = TrackRouteTarget;
        // A link needs at least two points. A single point or an empty item gives null.
        if (item == null || item.Points.Count < 2) return null;
        var center = MapCenterLocation;
        return TrackRouteViewerUrls.BuildGoogleMapsUrl(item.Points, center.Latitude, center.Longitude, Map.ZoomLevel);
    }

    /// <summary>Kurviger-Anzeigenlink für die gewählte Route; null ohne Route oder unter zwei Punkten.</summary>
    public string? BuildKurvigerUrlForCurrent()
    {
        var item = RoutesList.SelectedItem;
        if (item?.SourceRoute == null || item.Points.Count < 2) return null;
        // Without a selected profile, the balanced preference is used for the weighting.
        var preference = (RoutingPreferenceEnum?)Routing.SelectedRoutingProfile?.RoutingPreferenceEnum ?? RoutingPreferenceEnum.Balanced_03;
        return TrackRouteViewerUrls.BuildKurvigerUrl(ViewerPointsOf(item), TrackRouteViewerUrls.KurvigerWeighting(preference));
    }

    /// <summary>MapChannels-Anzeigenlink für das gewählte Routen-Item; null ohne Auswahl oder unter zwei Punkten.</summary>
    public string? BuildMapChannelsUrlForCurrent()
    {
        var item = RoutesList.SelectedItem;
        if (item == null || item.Points.Count < 2) return null;
        return TrackRouteViewerUrls.BuildMapChannelsUrl(item.Points);
    }

    /// <summary>TomTom-Anzeigenlink in der Oberflächensprache; null ohne Ziel oder unter zwei Punkten.</summary>
    public string? BuildTomTomUrlForCurrent()
    {
        var item = TrackRouteTarget;
        if (item == null || item.Points.Count < 2) return null;
        var language = Loc.Instance.Culture.TwoLetterISOLanguageName;
        // TomTom zeichnet Stop-Labels etwas größer als Mapsui, daher ZoomLevel*0,9.
        return TrackRouteViewerUrls.BuildTomTomPlanUrl(ViewerPointsOf(item), language, Map.ZoomLevel * 0.9, "Start", "Stop", "Finish");
    }

    /// <summary>GPX-Text des aktuellen Tracks oder der aktuellen Route für die Zwischenablage; null ohne Ziel oder ohne GPX.</summary>
    public string? GpxTextForCurrent()
    {
        var item = TrackRouteTarget;
        if (item == null) return null;
        var gpx = VersionsManager.ToGpx(item);
        return string.IsNullOrEmpty(gpx) ? null : gpx;
    }

    // MARK: - Sackgassenpruefung

        private static bool Experte => UserProfileService.Instance.AtLeastExpert;

    private RouteItemViewModel? SackgassenZiel
    {
        get
        {
            // Wie EinzelnerTrack: nur ein einzelner markierter Track ist Ziel.
            if (CheckedTracks.Count >= 2) return null;
            var track = TrackList.SelectedItem ?? CheckedTracks.FirstOrDefault();
            return track?.SourceTrack == null ? null : track;
        }
    }

    private bool KannSackgassenEntfernen
        => Experte && !Map.IsOfflineModeActive && !QuickRouting.IsActive
           && !IsRouteSelected && SackgassenZiel != null;

    /// <summary>Ob das Entfernen von Sackgassen gerade möglich ist (für die Oberfläche).</summary>
    public bool IstSackgassenEntfernenMoeglich => KannSackgassenEntfernen;

    [RelayCommand(CanExecute = nameof(KannSackgassenEntfernen))]
    private async Task RemoveDeadEndsAsync()
    {
        var item = SackgassenZiel;
        var track = item?.SourceTrack;
        if (item == null || track == null)
            return;
        // Fewer than three points across all segments cannot form a dead end, so the command does
        // nothing.
        if (track.Segments.Sum(s => s.TrackPoints.Count) < 3)
            return;

        // Eigener Fortschrittsvorgang; der Abbruch läuft über dessen Token.
        var fortschrittstext = Loc.Instance["Tr_ProgressProcessingDeadEnd"];
        var vorgang = ProgressInfoManager.Current.Open(Loc.Instance["Tr_ProgressDetectingDeadEnds"], 0, 100, 0, instanceName: nameof(RemoveDeadEndsAsync));
        // The token is read after the operation is opened, so cancelling that progress operation
        // stops the removal.
        var abbruch = ProgressInfoManager.Current.Token;
        int entfernt;
        try
        {
            // The removal runs off the UI thread. Progress is reported as "i/n" against this
            // operation.
            entfernt = await Task.Run(() => TrackDeadEnds.Entfernen(
                track,
                (i, n) => ProgressInfoManager.Current.Report($"{fortschrittstext} {i}/{n}", i, n, vorgang),
                abbruch));
        }
        catch (Exception ex)
        {
            DebugLog.Write($"{nameof(MainWindowViewModel)}.RemoveDeadEnds failed: {ex}");
            StatusText = Loc.Instance["Tr_Error"];
            return;
        }
        finally
        {
            // The progress operation is closed on success, on failure and on cancellation. The
            // return in the catch block still passes through here.
            await ProgressInfoManager.Current.CloseAsync(vorgang);
        }

        // When no dead end is removed, nothing is refreshed and no version is recorded.
        if (entfernt == 0)
        {
            StatusText = Loc.Instance["Tr_Status_NoDeadEnds"];
            return;
        }

        // Metrics are refreshed before recording, so the new version holds the shortened track
        // with the right distance.
        item.RefreshMetrics();
        RecordVersion(item);
        ResetCurrentPointIndex();
        RefreshAfterElevationChange(item);
        // An open track editor is reloaded, because it would otherwise still show the points that
        // were removed.
        if (TrackEditor.IsVisible)
            TrackEditor.ReloadTrack();

        StatusText = string.Format(Loc.Instance["Tr_Status_DeadEndsRemoved"], entfernt);
    }

    // MARK: - TDM-Programmbeziehung

    /// <summary>
    /// Voraussetzung: eine gewählte Route mit mindestens zwei Punkten.
    /// </summary>
    private bool KannRouteInTdmOeffnen
        => RoutesList.SelectedItem is { SourceRoute: { RoutePoints.Count: >= 2 } };

    /// <summary>Ob die Übergabe an TDM einen Weg hat (Protokoll oder Ablage); steuert den Button.</summary>
    public bool IstTdmUebergabeVerfuegbar => TdmHandoffService.IstVerfuegbar;

    [RelayCommand(CanExecute = nameof(KannRouteInTdmOeffnen))]
    private async Task OpenRouteInTdm()
    {
        var L = Loc.Instance;
        try
        {
            // TDM ist eine Windows-Anwendung; das Protokoll kann auch ohne TDM registriert sein.
            if (TdmHandoffService.IstProtokollwegMoeglich() && !TdmHandoffService.IstUebergabeMoeglich())
            {
                // Registriert, aber nicht übergabefähig: TDM fehlt oder ist zu alt.
                if (!TdmHandoffService.IstTdmInstalliert())
                {
                    if (!TdmHandoffService.OeffneStoreSeite())
                        await RequestMessageAsync(L["Msg_StoreNotAvailable"], L["Ht_Error"], MessageBoxIcon.Warning);
                }
                else if (await RequestConfirmAsync(L["Msg_TdmTooOld"], L["Mn_OpenRouteInTdm"]))
                {
                    if (!TdmHandoffService.OeffneStoreSeite())
                        await RequestMessageAsync(L["Msg_StoreNotAvailable"], L["Ht_Error"], MessageBoxIcon.Warning);
                }
                // If the protocol is registered but cannot hand over, nothing is exported,
                // whichever dialog was shown.
                return;
            }
            var route = RoutesList.SelectedItem;
            var optionen = new TdmExportOptions
            {
                RoutingProfile = Routing.SelectedRoutingProfile,
                VorhandeneProfile = Routing.Profiles,
                MapMode = Map.SelectedMode?.Mode,
                // Kartenangabe aus der Herkunftsdatei der Route, sofern vorhanden.
                VorherigeKarte = TdmFormatHelper.LiesKartenangabeAusDatei(
                    string.IsNullOrEmpty(route?.SourceFilePath) ? null : route!.SourceFilePath)
            };
            var ergebnis = TdmHandoffService.OeffneRouteInTdm(route?.SourceRoute, route?.Name, optionen);
            if (!ergebnis.Erfolg)
            {
                await RequestMessageAsync(
                    L["Msg_OpenRouteInTdmFailed"] + Environment.NewLine + Environment.NewLine + ergebnis.Grund,
                    L["Ht_Error"], MessageBoxIcon.Error);
            }
            else if (ergebnis.Uebergabeweg == DorsaTia.Core.Export.TdmHandoff.Weg.Dateimanager)
            {
                // Übergabe über den Ablageordner: dem Benutzer den Dateipfad melden.
                await RequestMessageAsync(
                    string.Format(L["Msg_TdmHandoffFileReady"], ergebnis.Zielpfad),
                    L["Mn_OpenRouteInTdm"], MessageBoxIcon.Information);
            }
            else
                StatusText = L["Mn_OpenRouteInTdm"];
        }
        catch (Exception ex)
        {
            DebugLog.Write($"{nameof(MainWindowViewModel)}.{nameof(OpenRouteInTdm)} failed: {ex}");
            await RequestMessageAsync(
                L["Msg_OpenRouteInTdmFailed"] + Environment.NewLine + Environment.NewLine + ex.Message,
                L["Ht_Error"], MessageBoxIcon.Error);
        }
    }

    // MARK: - Höhenprofil: Untergrund je Wegpunkt

    public IList<SurfacePoint>? SurfacePoints
    {
        get => _surfacePoints;
        private set => SetProperty(ref _surfacePoints, value);
    }

    /// <summary>Meldet, dass der Untergrund nicht ermittelt werden konnte.</summary>
    public event System.Action? SurfaceResolveFailed;

    /// <summary>Der Untergrund ist standardmäßig aus — das Einschalten wird in den Einstellungen gemerkt.</summary>
    public bool IsSurfaceProfileUsageEnabled
    {
        get => _settings.Get("IsSurfaceProfileUsageEnabled", false);
        set
        {
            // An unchanged value returns early, so the settings are not saved again and no change
            // events are raised.
            if (IsSurfaceProfileUsageEnabled == value) return;
            _settings.Set("IsSurfaceProfileUsageEnabled", value);
            _settings.Save();
            OnPropertyChanged(nameof(IsSurfaceProfileUsageEnabled));
            // Show and hide are mutually exclusive. Both commands must re-check their state after
            // every switch.
            ShowSurfaceBarCommand.NotifyCanExecuteChanged();
            HideSurfaceBarCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand(CanExecute = nameof(CanShowSurfaceBar))]
    private void ShowSurfaceBar()
    {
        // Der Beobachter des Höhenprofils wird spätestens hier verdrahtet.
        UntergrundVerdrahten();
        IsSurfaceProfileUsageEnabled = true;
        try
        {
            // Einblenden löst den Abruf auch ohne Neuberechnung der Route aus: die Einstellung
            // kann nach einer bereits angezeigten Route eingeschaltet werden.
            if (SurfacePoints == null || SurfacePoints.Count == 0)
                ResolveSurfacesAsync();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"{nameof(MainWindowViewModel)}.{nameof(ShowSurfaceBar)} failed: {ex}");
        }
    }

    private bool CanShowSurfaceBar() => !IsSurfaceProfileUsageEnabled;

    [RelayCommand(CanExecute = nameof(CanHideSurfaceBar))]
    private void HideSurfaceBar() => IsSurfaceProfileUsageEnabled = false;

    private bool CanHideSurfaceBar() => IsSurfaceProfileUsageEnabled;

    /// <summary>
    /// Hängt den Untergrund-Abruf einmalig an Änderungen des Höhenprofils. Ist die Anzeige bereits
    /// eingeschaltet und liegt ein Profil vor, wird der erste Abruf sofort angestoßen.
    /// </summary>
    public void UntergrundVerdrahten()
    {
        // The guard keeps the handler from being attached twice, which would start two resolves
        // for each profile change.
        if (_untergrundVerdrahtet)
            return;
        _untergrundVerdrahtet = true;
        ElevationProfile.PropertyChanged += OnElevationProfileChangedFuerUntergrund;
        // Gemerkt an aus Einstellungen: bei vorhandenem Profil sofort den ersten Abruf anstoßen.
        if (IsSurfaceProfileUsageEnabled && SurfacePoints == null)
        {
            var locations = ElevationProfile.Locations;
            // A surface bar needs a profile with at least two locations.
            if (locations != null && locations.Count > 1)
                ResolveSurfacesAsync();
        }
    }

    private void OnElevationProfileChangedFuerUntergrund(object? sender, PropertyChangedEventArgs e)
    {
        // Only a new data version of the profile counts. Other property changes keep the current
        // surface points.
        if (e.PropertyName != nameof(ElevationProfileViewModel.DataVersion))
            return;
        // A resolve still running belongs to the old profile and is cancelled. The points are
        // cleared even while the display is off, so switching it on later fetches them again.
        CancelSurfaceResolve();
        SurfacePoints = null;
        if (!IsSurfaceProfileUsageEnabled)
            return;
        ResolveSurfacesAsync();
    }
}
