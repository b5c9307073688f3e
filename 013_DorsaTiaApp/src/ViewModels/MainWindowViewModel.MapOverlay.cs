/*
 * Serves the main window's map overlay and two routing actions that recalculate a route.
 * AllanexNeuBerechnenAsync checks the offline provider and its waypoint limit and clears old
 * calculated points. It then has RecalcSegmentsAsync route the segments between fixed waypoints
 * through TeilstueckBuendelung and write the returned points back into the route's point list.
 * WireMapOverlay subscribes once to property changes of this view model, of Routing and of Map,
 * and relevant changes call RefreshMapOverlay, which re-raises notifications for every derived
 * overlay property. A profile change can switch the map to the profile's own map; the
 * _setzeProfilKarte flag marks such programmatic switches so the map-change handler keeps the
 * profile-map reference used by the fallback logic. The colouring toggles persist to settings and
 * keep elevation and speed colouring mutually exclusive.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Api.Valhalla;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Allanex;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Mapper;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Services;
using DorsaTia.App.Services.Routing;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Warum ein Profil nicht mit Allanex nachgerechnet werden kann.
    /// </summary>
    public static string AllanexSperrText(AllanexSperre grund) => grund switch
    {
        AllanexSperre.KeineKurvendaten => Loc.Instance["R3K_Locked_NoCurvyData"],
        AllanexSperre.KeinKurvenLayer => Loc.Instance["R3K_Locked_NoCurvyLayer"],
        AllanexSperre.KeinOfflineRouting => Loc.Instance["R3K_Locked_NoOfflineRouting"],
        _ => string.Empty
    };

    /// <summary>
    /// Rechnet die Route mit dem Allanex-Profil ueber den Offline-Anbieter neu.
    /// Liefert den aufgetretenen Fehler oder null.
    /// </summary>
    public async Task<Exception?> AllanexNeuBerechnenAsync(RouteItemViewModel item)
    {
        // The provider is read once into a local so that the limit check and the recalculation use
        // the same instance.
        var offline = OfflineAnbieter;
        // Without a source route or an offline provider the method returns the same null a
        // successful run returns, and sets no status text.
        if (item.SourceRoute == null || offline == null)
            return null;

        // One segment needs two fixed waypoints; with fewer, only a status message is set and the
        // route stays untouched.
        if (item.RealWaypointFullIndices.Count < 2)
        {
            StatusText = Loc.Instance["Mvm_RouteTooFewPoints"];
            return null;
        }

        // All segments share these options built from AllanexProfil; the lambda below ignores its
        // point argument. The limit check runs before anything is cleared, so a rejected route
        // keeps its existing calculated points.
        var allanexOptionen = Routing.BuildRoutingOptions(AllanexProfil);
        if (WegpunktGrenzeGreift(offline, item.SourceRoute.RoutePoints,
            item.RealWaypointFullIndices, _ => allanexOptionen))
            return null;

        // Old calculated points are removed before the fixed indices are copied on the next line,
        // so the copy is read after the removal.
        ClearAllCalcPointsCore(item);

        // A snapshot, because RecalcSegmentsAsync inserts into the point list and rebuilds the
        // item while these indices are still needed.
        var feste = item.RealWaypointFullIndices.ToList();
        var anzahl = feste.Count;
        var progress = ProgressInfoManager.Current;
        // The progress range has one step per segment: 5 fixed waypoints give 4 segments and a
        // range of 0 to 4.
        var token = progress.Open(
            Loc.Instance["R2K_Progress_AllanexIsWorkingForYou"] + "...",
            0, anzahl - 1, 0, "AllanexNeuBerechnenAsync");

        // The calculating flag and the map redraw are set before the await; the finally block
        // undoes both on every path.
        IsRouteCalculating = true;
        // Warnings are cleared so that only those of this run remain; RecalcSegmentsAsync adds
        // them without duplicates.
        item.SourceRoute.Warnings.Clear();
        UpdateMapRoutesRequested?.Invoke();
        Exception? fehler = null;
        try
        {
            // One options entry per segment: n waypoints give n-1 entries, all the same instance.
            var optionen = Enumerable.Repeat(allanexOptionen, anzahl - 1).ToList();
            var fertig = await RecalcSegmentsAsync(
                item.SourceRoute.RoutePoints, item, feste, offline, optionen,
                (n, alle) => progress.Report(
                    Loc.Instance["R2K_Progress_AllanexIsWorkingForYou"] + "...", n, alle, token));
            // RecalcSegmentsAsync returns -1 for a failed run, which Math.Max shows as 0. With
            // more than 12 fixed waypoints a second note is appended: 13 waypoints and 40 inserted
            // points give the done text with 40 plus that note.
            StatusText = anzahl > 12
                ? string.Format(Loc.Instance["R3K_Status_Done"], Math.Max(0, fertig))
                    + " " + Loc.Instance["R3K_Status_TooManyPoints"]
                : string.Format(Loc.Instance["R3K_Status_Done"], Math.Max(0, fertig));
        }
        catch (Exception ex)
        {
            // Any exception reaching here is logged, turned into a status text and returned to the
            // caller instead of being rethrown.
            Trace.WriteLine($"AllanexNeuBerechnenAsync failed: {ex}");
            StatusText = RoutingFehlerMelden(ex, true);
            fehler = ex;
        }
        finally
        {
            // Runs on success and failure alike: the progress is closed, the elevation is
            // refreshed and the flag is reset before the final redraw.
            await progress.CloseAsync(token);
            await RefreshRouteElevationAsync(item);
            IsRouteCalculating = false;
            UpdateMapRoutesRequested?.Invoke();
        }

        // Nur eine gelungene Nachrechnung kommt in die Historie.
        if (fehler == null)
            RecordVersion(item, null, false);
        // Null means success or one of the early exits above; no version is recorded for the early
        // exits either.
        return fehler;
    }

    /// <summary>Wird ausgeloest, wenn das Routing wegen fehlender Pro-Berechtigung gesperrt ist.</summary>
    public event Action? ProRoutingGesperrt;

    /// <summary>
    /// Der Pro-Schutz an der Routingstelle: ist das Profil gesperrt oder darf der
    /// Anbieter nicht rechnen, meldet die Stelle und gibt true zurueck.
    /// </summary>
    internal bool ProSperreGreift(IRoutingProvider provider)
    {
        // A null provider counts as not locked. Otherwise the route is blocked when the profile is
        // locked or the provider may not calculate.
        if (provider == null
            || (!Routing.IstProfilGesperrt && RoutingViewModel.DarfAnbieterRechnen(provider)))
            return false;
        MeldeProSperre();
        return true;
    }

    /// <summary>
    /// Meldet die Pro-Sperre ohne Bezug auf einen Anbieter.
    /// </summary>
    internal void MeldeProSperre()
    {
        // Sets the status text first and then raises ProRoutingGesperrt for any subscribers,
        // independent of a provider.
        StatusText = Loc.Instance["Premium_RoutingMessage"];
        ProRoutingGesperrt?.Invoke();
    }

    /// <summary>
    /// Fehler, die beim Berechnen der Teilstuecke nicht abgefangen, sondern
    /// durchgereicht werden.
    /// </summary>
    private static bool IstDurchzureichenderRoutingFehler(Exception ex)
        => ex is ValhallaEngineUnavailableException
            or ValhallaNoRouteException
            or ValhallaWaypointLimitException;

    /// <summary>
    /// Die Wegpunkt-Grenze des Offline-Anbieters: wuerde eine der gebuendelten
    /// Gruppen abgewiesen, wird das gemeldet und true zurueckgegeben.
    /// </summary>
    internal bool WegpunktGrenzeGreift(IRoutingProvider provider,
        System.Collections.Generic.IList<GpxRoutePoint> rp,
        System.Collections.Generic.IReadOnlyList<int> feste,
        Func<GpxRoutePoint, RoutingOptions> optionenAb)
    {
        // Only the Valhalla offline provider is checked here; any other provider passes.
        if (provider is not ValhallaOfflineRoutingProvider offline)
            return false;
        // If the total count of fixed waypoints is within the limit, the per-group check is
        // skipped.
        if (!offline.UeberschreitetWegpunktGrenze(feste.Count))
            return false;

        // Coordinates of the fixed waypoints only, with no elevation.
        var alle = feste.Select(i => new GeoLocation(rp[i].Latitude, rp[i].Longitude, null))
            .ToList();
        // Each segment takes its options from its starting waypoint; the last waypoint starts no
        // segment, hence Take(Count - 1).
        var gruppen = TeilstueckBuendelung.Gruppiere(
            feste.Take(feste.Count - 1).Select(i => optionenAb(rp[i])).ToList());
        foreach (var gruppe in gruppen)
        {
            // A group of Anzahl segments spans Anzahl + 1 waypoints: ErstesTeilstueck 2 with
            // Anzahl 3 covers waypoints 2 to 5.
            var teil = alle.GetRange(gruppe.ErstesTeilstueck, gruppe.Anzahl + 1);
            if (offline.WirdAnWegpunktGrenzeAbgewiesen(teil))
            {
                // The first rejected group ends the check; the limit error is turned into a status
                // text only, and the route is not changed.
                StatusText = RoutingFehlerMelden(
                    new ValhallaWaypointLimitException(feste.Count, 50), false);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Rechnet die Teilstuecke zwischen den festen Wegpunkten und fuegt die
    /// berechneten Punkte ein. Liefert die Anzahl eingefuegter Punkte.
    /// </summary>
    internal static async Task<int> RecalcSegmentsAsync(
        System.Collections.Generic.IList<GpxRoutePoint> rp, RouteItemViewModel item,
        System.Collections.Generic.IReadOnlyList<int> fullIndices, IRoutingProvider provider,
        System.Collections.Generic.IReadOnlyList<RoutingOptions> options,
        Action<int, int>? fortschritt = null)
    {
        // Fewer than two indices form no segment: the method returns 0 without rebuilding the
        // item.
        if (fullIndices.Count < 2)
            return 0;

        var punkte = fullIndices
            .Select(i => new GeoLocation(rp[i].Latitude, rp[i].Longitude, null)).ToList();
        // The run cannot be cancelled. The predicate tells TeilstueckBuendelung which exception
        // types pass through. The result holds one point list per segment, indexed like
        // fullIndices.
        var ergebnis = await TeilstueckBuendelung.BerechneAsync(
            provider, punkte, options,
            IstDurchzureichenderRoutingFehler, fortschritt,
            CancellationToken.None);

        // Die Warnungen des Laufs werden ohne Dubletten uebernommen.
        if (item.SourceRoute is not null)
        {
            // Matches compares against all warnings already on the route, including those added
            // before this run.
            foreach (var warnung in ergebnis.Warnungen)
            {
                if (!item.SourceRoute.Warnings.Any(w => w.Matches(warnung)))
                    item.SourceRoute.Warnings.Add(warnung);
            }
        }

        var eingefuegt = 0;
        // Segments are processed from last to first so insertions never shift the indices of
        // segments still to come. With fixed indices 0, 5 and 9, segment 1 is filled after index 5
        // first, and index 0 stays valid for segment 0.
        for (var i = ergebnis.Teilstuecke.Count - 1; i >= 0; i--)
        {
            var abschnitt = ergebnis.Teilstuecke[i];
            // A null or too short segment, for example a failed one, is skipped and leaves the
            // straight connection in place.
            if (abschnitt == null || abschnitt.Count < 2)
                continue;
            var pos = fullIndices[i] + 1;
            // The first and last points of a segment are the fixed waypoints themselves, so only
            // the interior points are inserted: a 6-point segment adds 4 points after
            // fullIndices[i].
            for (var j = 1; j < abschnitt.Count - 1; j++)
            {
                // Inserted points are marked with Source "calc", which tells them apart from the
                // fixed waypoints.
                rp.Insert(pos++, new GpxRoutePoint
                {
                    Latitude = abschnitt[j].Latitude,
                    Longitude = abschnitt[j].Longitude,
                    Elevation = abschnitt[j].Altitude,
                    Source = "calc"
                });
                eingefuegt++;
            }
        }
        // The item is rebuilt from the changed source list in one step after all insertions.
        item.RebuildFromSource();
        Trace.WriteLine($"RecalcSegmentsAsync: provider={provider.DisplayName}, "
            + $"{fullIndices.Count - 1} Teilstuecke, {ergebnis.Gruppen.Count} Gruppe(n), "
            + $"{ergebnis.Anfragen} Aufruf(e), {eingefuegt} calc-Punkte eingefuegt");
        // Ein Misserfolg darf kein stilles calc-frei melden: -1 = gescheitert.
        return eingefuegt == 0 && ergebnis.Fehler.Count > 0
            ? -1
            : eingefuegt;
    }

    /// <summary>Sichtbarkeit des Warn-Chips: nur bei geladener Route und Warnungen.</summary>
    public bool HasRouteWarnings =>
        IsRouteSelected && (CurrentItem?.SourceRoute?.Warnings.Count ?? 0) > 0;

    /// <summary>
    /// HasRouteWarnings is computed, so code that changes the warnings list calls this to have the
    /// warning chip re-evaluated.
    /// </summary>
    public void NotifyRouteWarningsChanged() => OnPropertyChanged(nameof(HasRouteWarnings));

/// <summary>
/// Both selection paths count: the list's selected item or any item flagged as selected.
/// </summary>
public bool IsCurrentTrackValid
    {
        get
        {
            return TrackList.SelectedItem != null ||
                   TrackList.Items.Any(t => t.IsSelected);
        }
    }

    /// <summary>
    /// Flips the visibility of the map controls.
    /// </summary>
    [RelayCommand]
    private void ToggleMapControls()
    {
        IsMapControlsVisible = !IsMapControlsVisible;
    }

    /// <summary>
    /// Flips the zoom lock.
    /// </summary>
    [RelayCommand]
    private void ToggleZoomLock()
    {
        IsZoomLocked = !IsZoomLocked;
    }

    /// <summary>
    /// Verdrahtet die Karten-Overlay-Anzeigen einmalig mit den Aenderungen
    /// des ViewModels, des Routings und der Karte.
    /// </summary>
    public void WireMapOverlay()
    {
        // The guard keeps the handlers from being attached twice, which would run every refresh
        // twice.
        if (_mapOverlayWired)
            return;
        _mapOverlayWired = true;
        PropertyChanged += OnMapOverlaySourceChanged;
        Routing.PropertyChanged += OnMapOverlayRoutingChanged;
        Map.PropertyChanged += OnMapOverlayMapChanged;
        // Notices from the map about free maps are shown as the status text.
        Map.FreeMapNotice += text => StatusText = text;
        WireInfoseitenKnoepfe();
WireRegionaleAngebote();
        // The initial refresh makes the overlay reflect the current state before any change
        // arrives.
        RefreshMapOverlay();
    }

    private void OnMapOverlaySourceChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these properties feed the overlay; any other change is ignored.
        if (e.PropertyName is nameof(SelectedVehicle)
            or nameof(SelectedVehicleName)
            or nameof(CurrentItem)
            or nameof(IsTrackSelected)
            or nameof(IsRouteSelected)
            or nameof(IsPassesVisible))
            RefreshMapOverlay();
    }

    private void OnMapOverlayRoutingChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Beim Profilwechsel zieht auch die Karte des Profils mit.
        if (e.PropertyName == nameof(RoutingViewModel.SelectedRoutingProfile))
        {
            // The chips are refreshed first, then the map given by the new profile is applied.
            RefreshMapOverlay();
            KarteDesProfilsAnwenden(Routing.SelectedRoutingProfile);
        }
    }

    /// <summary>
    /// Setzt die Karte, die das gewaehlte Routingprofil vorgibt, sofern das
    /// Profil eine eigene Karte aktiviert hat.
    /// </summary>
    private void KarteDesProfilsAnwenden(RoutingProfile? profil)
    {
        try
        {
            // The reference is reset first so that a profile without its own map leaves no stale
            // profile map behind.
            _profilKarte = null;
            _profilKartenFallbackAktiv = false;
            // The profile needs a MapMode value and the flag set to true; a null flag counts as
            // off.
            if (profil?.MapMode is not { } modusZahl || profil.IsRouterSpecificMapEnabled != true)
                return;
            // Ein ausgemusterter Kartenmodus wird durch seinen Nachfolger ersetzt.
            modusZahl = MapModeRetired.Replace(modusZahl);
            // The stored number is compared with the integer value of each available mode; if none
            // matches, nothing is switched.
            var profilModus = Map.AvailableModes.FirstOrDefault(m => (int)m.Mode == modusZahl);
            if (profilModus == null)
                return;
            // While this flag is set, a SelectedMode change is not treated as a manual choice by
            // OnMapOverlayMapChanged; the finally block clears it even if selection throws.
            _setzeProfilKarte = true;
            try
            {
                if (!ReferenceEquals(Map.SelectedMode, profilModus))
                    Map.TrySelectMode(profilModus);
            }
            finally
            {
                _setzeProfilKarte = false;
            }
            // Steht die Profilkarte, wird sie zum Bezug fuer den Ersatzkarten-Ausloeser.
            if (ReferenceEquals(Map.SelectedMode, profilModus))
            {
                _profilKarte = profilModus;
                PruefeProfilKartenFallback();
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, so a failure here does not escape into the property-changed
            // handler that calls this method.
            DebugLog.Write("KarteDesProfilsAnwenden failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Fragt die UI, ob ihre Karte den gewaehlten Ausschnitt offline deckt --
    /// null, wenn das nicht bekannt ist.
    /// </summary>
    public Func<bool?>? OfflineKarteDecktAusschnittAb { get; set; }

    /// <summary>
    /// Prueft, ob statt der Profilkarte eine Ersatzkarte gezeigt werden muss
    /// oder ob wieder zur Profilkarte zurueckgekehrt werden kann.
    /// </summary>
    public void PruefeProfilKartenFallback()
    {
        try
        {
            // Without an active profile map there is nothing to fall back from.
            var profilKarte = _profilKarte;
            if (profilKarte == null)
                return;
            // Map modes for which no fallback is allowed are left alone.
            if (!ProFeatures.IsHereMapFallbackAllowed(profilKarte.Mode, true))
                return;
            var pro = ProFeatures.IsProValid;
            // An offline map the user chose, with no fallback of ours active, is the user's
            // decision.
            if (Map.IsOfflineModeActive && !_profilKartenFallbackAktiv)
                return; // Eigene Offlinekarte gewaehlt: der Nutzer entscheidet.
            // An unset delegate or a null answer means coverage is unknown, and nothing changes.
            var deckt = OfflineKarteDecktAusschnittAb?.Invoke();
            if (deckt == null)
                return;
            // The map is not covered, no fallback is active and the map is online: a substitute is
            // shown.
            if (!deckt.Value && !_profilKartenFallbackAktiv && !Map.IsOfflineModeActive)
                ZeigeErsatzkarte(profilKarte, pro);
            else if (!deckt.Value && _profilKartenFallbackAktiv && !pro
                && ProFeatures.IsProMapMode(Map.SelectedMode.Mode))
                ZeigeErsatzkarte(profilKarte, pro);
            else if (deckt.Value || Map.IsOfflineModeActive)
            {
                if (_profilKartenFallbackAktiv)
                    ZurueckZurProfilKarte(profilKarte);
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write("PruefeProfilKartenFallback failed: " + ex.Message);
        }
    }

    private void ZeigeErsatzkarte(MapModeDescriptor profilKarte, bool pro)
    {
        // The substitute comes from ProfilKartenErsatz. If it is not available, pro users get
        // TopPlus and everyone else gets no switch at all.
        var ersatzmodus = ProfilKartenErsatz.Ersatzkarte(profilKarte.Mode, pro);
        var ersatz = Map.AvailableModes.FirstOrDefault(m => m.Mode == ersatzmodus)
            ?? (pro ? Map.AvailableModes.FirstOrDefault(m => m.Mode == MapModeEnum.TopPlus) : null);
        if (ersatz == null)
            return;
        // The flag keeps the map-change handler from dropping _profilKarte during this switch.
        _setzeProfilKarte = true;
        try
        {
            Map.SelectModeAsFallback(ersatz);
        }
        finally
        {
            _setzeProfilKarte = false;
        }
        // The fallback is marked active only after the switch, and the message depends on pro
        // status.
        _profilKartenFallbackAktiv = true;
        StatusText = Loc.Instance[pro ? "Map_HereFallbackUsed" : "Map_FreeFallbackUsed"];
    }

    private void ZurueckZurProfilKarte(MapModeDescriptor profilKarte)
    {
        // The return to the profile map also goes through SelectModeAsFallback under the flag, so
        // the reference survives.
        _setzeProfilKarte = true;
        try
        {
            Map.SelectModeAsFallback(profilKarte);
        }
        finally
        {
            _setzeProfilKarte = false;
        }
        // Clearing the mark lets a later loss of coverage trigger the fallback again.
        _profilKartenFallbackAktiv = false;
    }

    private void OnMapOverlayMapChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Eine von Hand gewaehlte Karte beendet den Bezug zur Profilkarte.
        if (e.PropertyName == nameof(MapViewModel.SelectedMode) && !_setzeProfilKarte)
        {
            _profilKarte = null;
            _profilKartenFallbackAktiv = false;
        }

        // The chips depend on these three map properties.
        if (e.PropertyName is nameof(MapViewModel.SelectedMode)
            or nameof(MapViewModel.IsOfflineModeActive)
            or nameof(MapViewModel.IsOfflineMapMode))
            RefreshMapOverlay();
    }

    /// <summary>
    /// Re-raises change notifications for every derived overlay property and reloads the avoids and
    /// info page buttons. Call it after anything these properties depend on has changed.
    /// </summary>
    public void RefreshMapOverlay()
    {
        OnPropertyChanged(nameof(OverlayVehicleTitle));
        OnPropertyChanged(nameof(OverlayVehicleSubtitle));
        OnPropertyChanged(nameof(OverlayRoutingTitle));
        OnPropertyChanged(nameof(OverlayRoutingSubtitle));
        OnPropertyChanged(nameof(OverlayRoutingIcon));
        RefreshOverlayAvoids();
        OnPropertyChanged(nameof(IsOverlayRouteModeActive));
        OnPropertyChanged(nameof(MapModeChipTitle));
        OnPropertyChanged(nameof(MapModeChipBrush));
        OnPropertyChanged(nameof(MapLogoText));
        OnPropertyChanged(nameof(IsMapLogoVisible));
        OnPropertyChanged(nameof(IsWeatherMapVisible));
        RefreshInfoseitenKnoepfe();
        OnPropertyChanged(RegionalOffersEnabledKey);
    }

    public string OverlayVehicleTitle => SelectedVehicleName;

    /// <summary>
    /// Zeile 2 des Fahrzeug-Chips (Hersteller + Modell).
    /// </summary>
    public string OverlayVehicleSubtitle => MapOverlayText.VehicleSubtitle(SelectedVehicle?.Brand, SelectedVehicle?.Model);

    /// <summary>
    /// Empty when no profile is selected.
    /// </summary>
    public string OverlayRoutingTitle => Routing.SelectedRoutingProfile is { } profil ? RoutingProfileItemViewModel.ResolveDisplayName(profil) : "";

    /// <summary>
    /// Zeile 2 des Routingprofil-Chips: die Optimierung des Profils. Ein
    /// ungueltiger Optimierungswert liefert einen leeren Text.
    /// </summary>
    public string OverlayRoutingSubtitle
    {
        get
        {
            var profil = Routing.SelectedRoutingProfile;
            if (profil == null)
                return "";
            // The cast below is guarded: an undefined stored value gives an empty subtitle instead
            // of a missing key lookup.
            if (!Enum.IsDefined(typeof(RoutingOptimizationEnum), profil.RoutingOptimizations))
                return "";
            var wort = Loc.Instance[RoutingProfileCatalog
                .OptimizationKey((RoutingOptimizationEnum)profil.RoutingOptimizations)];
            return MapOverlayText.OptimizationSubtitle(Loc.Instance["Mc_Label_Optimize"], wort);
        }
    }

    /// <summary>
    /// Fuellt die Vermeidungen des Overlays aus dem gewaehlten Routingprofil.
    /// </summary>
    private void RefreshOverlayAvoids()
    {
        var profil = Routing.SelectedRoutingProfile;
        // A missing profile or an undefined type or travel mode loads the defaults Azure and Car
        // with no avoids.
        if (profil == null || !Enum.IsDefined(typeof(RoutingTypeEnum), profil.RoutingType)
            || !Enum.IsDefined(typeof(TravelModeEnum), profil.RoutingTravelMode))
        {
            OverlayAvoids.Load(RoutingTypeEnum.Azure, TravelModeEnum.Car, null);
            return;
        }
        OverlayAvoids.Load((RoutingTypeEnum)profil.RoutingType, (TravelModeEnum)profil.RoutingTravelMode,
            profil.RoutingAvoids);
    }

    public Bitmap? OverlayRoutingIcon
    {
        get
        {
            var profil = Routing.SelectedRoutingProfile;
            // A missing icon name is passed as an empty string.
            return profil == null ? null : RoutingProfileImages.Icon(profil.Icon ?? "");
        }
    }

    /// <summary>
    /// The route chips apply whenever no track is selected.
    /// </summary>
    public bool IsOverlayRouteModeActive => !IsTrackSelected;

    /// <summary>
    /// Blaettert vor oder zurueck durch die Routingprofile.
    /// </summary>
    [RelayCommand]
    public void JumpToRoutingProfile(bool forward)
    {
        var anzahl = Routing.Profiles.Count;
        // IndexOf gives -1 when the selected profile is not in the list; NextIndex receives that
        // as it is.
        var aktuell = Routing.Profiles.IndexOf(Routing.SelectedRoutingProfile);
        var ziel = MapOverlayText.NextIndex(anzahl, aktuell, forward);
        // A negative target leaves the selection unchanged.
        if (ziel >= 0)
            Routing.SelectedRoutingProfile = Routing.Profiles[ziel];
    }

    [RelayCommand]
    public void PreviousRoutingProfile()
    {
        JumpToRoutingProfile(false);
    }

    [RelayCommand]
    public void NextRoutingProfile()
    {
        JumpToRoutingProfile(true);
    }

    public string MapModeChipTitle => Map.SelectedMode?.DisplayName ?? "";

    /// <summary>
    /// Each read while offline creates a new brush.
    /// </summary>
    public IBrush MapModeChipBrush => Map.IsOfflineModeActive
        ? new SolidColorBrush(Color.Parse("#FFFFA500"), 1.0) // orange
        : Brushes.White;

    /// <summary>
    /// The mode's enum name is passed, or null when no mode is selected; an empty result hides the
    /// logo.
    /// </summary>
    public string MapLogoText => MapOverlayText.ProviderLogo(Map.SelectedMode?.Mode.ToString());

    public bool IsMapLogoVisible => !string.IsNullOrEmpty(MapLogoText);

    /// <summary>
    /// Die Wetterkarte ist nur online und bei aktivierter Einstellung sichtbar.
    /// </summary>
    public bool IsWeatherMapVisible => !Map.IsOfflineModeActive
        && _settings.Get("IsWeatherMapEnabled", true);

    public bool IsElevationMappingActive
    {
        get => _isElevationMappingActive;
        private set
        {
            // Unchanged values do nothing. A change is saved to settings immediately. The settings
            // key also serves as the property name in the notification, so it must equal the name
            // bindings use.
            if (_isElevationMappingActive == value) return;
            _isElevationMappingActive = value;
            _settings.Set(ElevationMappingActiveKey, value);
            _settings.Save();
            OnPropertyChanged(ElevationMappingActiveKey);
            MeldeEinfaerbungsAnzeigen();
        }
    }

    public bool IsSpeedMappingActive
    {
        get => _isSpeedMappingActive;
        private set
        {
            // Same pattern as the elevation flag, with its own settings key.
            if (_isSpeedMappingActive == value) return;
            _isSpeedMappingActive = value;
            _settings.Set(SpeedMappingActiveKey, value);
            _settings.Save();
            OnPropertyChanged(SpeedMappingActiveKey);
            MeldeEinfaerbungsAnzeigen();
        }
    }

    /// <summary>
    /// True, sobald irgendein Einfaerbemodus an ist.
    /// </summary>
    public bool IstEinfaerbungAktiv => IsElevationMappingActive || IsSpeedMappingActive;

    public bool IstHoehenLegendeSichtbar => IsElevationMappingActive && GibtEsEinenEinfaerbbarenTrack;

    public bool IstTempoLegendeSichtbar => IsSpeedMappingActive && GibtEsEinenEinfaerbbarenTrack;

    /// <summary>
    /// Die Legende ist sichtbar, wenn eine Einfaerbung an ist und ein
    /// einfaerbbarer Track vorliegt.
    /// </summary>
    public bool IstMappingLegendeSichtbar => IstHoehenLegendeSichtbar || IstTempoLegendeSichtbar;

    /// <summary>
    /// Colouring is also unavailable while the settings are shown.
    /// </summary>
    public bool KannEinfaerben => GibtEsEinenEinfaerbbarenTrack && !IsSettingsVisible;

    /// <summary>
    /// Nothing can be coloured in the all-routes view or when the current item has no track.
    /// </summary>
    private bool GibtEsEinenEinfaerbbarenTrack =>
        !IsShowAllRoutesActive && CurrentItem?.SourceTrack is not null;

    /// <summary>
    /// Schaltet die Hoehen-Einfaerbung des Tracks an und aus.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannEinfaerben))]
    private void ToggleElevationMapping()
    {
        // Turning elevation on turns speed off first; the bands are then recomputed for the new
        // state.
        var aktiv = !IsElevationMappingActive;
        if (aktiv)
            IsSpeedMappingActive = false; // nur eine Einfaerbung gleichzeitig
        IsElevationMappingActive = aktiv;
        AktualisiereHoehenbaender();
        UpdateMapRoutesRequested?.Invoke();
    }

    /// <summary>
    /// Schaltet die Geschwindigkeits-Einfaerbung des Tracks an und aus.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannEinfaerben))]
    private void ToggleSpeedMapping()
    {
        // Turning speed on turns elevation off first; unlike elevation, no bands are recomputed.
        var aktiv = !IsSpeedMappingActive;
        if (aktiv)
            IsElevationMappingActive = false; // nur eine Einfaerbung gleichzeitig
        IsSpeedMappingActive = aktiv;
        UpdateMapRoutesRequested?.Invoke();
    }

    public bool IsAbsoluteElevationMappingEnabled
    {
        get => _isAbsoluteElevationMappingEnabled;
        private set
        {
            // Also notifies the relative flag and both legend buttons, which are derived from this
            // value.
            if (_isAbsoluteElevationMappingEnabled == value) return;
            _isAbsoluteElevationMappingEnabled = value;
            _settings.Set(AbsoluteElevationMappingKey, value);
            _settings.Save();
            OnPropertyChanged(AbsoluteElevationMappingKey);
            OnPropertyChanged(nameof(IsRelativeElevationMappingEnabled));
            OnPropertyChanged(nameof(IstLegendeAbsolutKnopfSichtbar));
            OnPropertyChanged(nameof(IstLegendeRelativKnopfSichtbar));
        }
    }

    public bool IsRelativeElevationMappingEnabled => !IsAbsoluteElevationMappingEnabled;

    public bool IstLegendeAbsolutKnopfSichtbar => IsElevationMappingActive && IsAbsoluteElevationMappingEnabled;

    public bool IstLegendeRelativKnopfSichtbar => IsElevationMappingActive && !IsAbsoluteElevationMappingEnabled;

    /// <summary>
    /// Only available while relative mode is on; the bands and colouring displays are updated
    /// before the redraw.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsRelativeElevationMappingEnabled))]
    private void EnableAbsoluteMapping()
    {
        IsAbsoluteElevationMappingEnabled = true;
        AktualisiereHoehenbaender();
        MeldeEinfaerbungsAnzeigen();
        UpdateMapRoutesRequested?.Invoke();
    }

    /// <summary>
    /// The mirror of the absolute command, available only while absolute mode is on.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsAbsoluteElevationMappingEnabled))]
    private void EnableRelativeMapping()
    {
        IsAbsoluteElevationMappingEnabled = false;
        AktualisiereHoehenbaender();
        MeldeEinfaerbungsAnzeigen();
        UpdateMapRoutesRequested?.Invoke();
    }

    // Die acht Spalten der Legende.
    public string LegendeText0 => LegendeText(0);
    public string LegendeText1 => LegendeText(1);
    public string LegendeText2 => LegendeText(2);
    public string LegendeText3 => LegendeText(3);
    public string LegendeText4 => LegendeText(4);
    public string LegendeText5 => LegendeText(5);
    public string LegendeText6 => LegendeText(6);
    public string LegendeText7 => LegendeText(7);

    // Geschwindigkeits- oder Hoehentext je nach aktiver Einfaerbung.
    private string LegendeText(int spalte)
    {
        // Speed texts take precedence over elevation texts. A column outside the list gives an
        // empty text, so fewer than eight entries leave the remaining columns blank.
        if (IsSpeedMappingActive)
            return spalte >= 0 && spalte < SpeedToColorMapping.LegendenTexte.Count ? SpeedToColorMapping.LegendenTexte[spalte] : string.Empty;
        return spalte >= 0 && spalte < ElevationDeltas.Count ? ElevationDeltas[spalte].DisplayText : string.Empty;
    }
}
