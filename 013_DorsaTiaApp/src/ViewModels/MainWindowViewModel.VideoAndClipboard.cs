/*
 * Keeps connected routes in step when the first or last real waypoint of a route is dragged: it
 * moves the matching corner points of the neighbouring routes, strips their computed edge-segment
 * points, refreshes the map and then recalculates those edge segments with the selected routing
 * provider. Video output is handled by raising events for the view, finding ffmpeg with a
 * five-second cache and reading clamped video settings from the stored settings. The clipboard
 * monitor flag is loaded lazily from settings, saved on every change and gates its two commands.
 * The part ends with toolkit-generated visibility and state flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.Core.Video;

namespace DorsaTia.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Zieht benachbarte, verbundene Routen nach einer Verschiebung des Anfangs- oder
    /// Endpunkts einer Route mit und rechnet deren Randsegmente neu.
    /// </summary>
    internal async Task VerbundeneRoutenNachVerschiebungAsync(RouteItemViewModel item, int realIdx,
        IReadOnlyList<AbhaengigesEnde> abhaengige, GeoLocation ziel, string name)
    {
        // Nothing happens when linked routes are switched off or the item is not a route.
        if (!IsConnectedRoutesEnabled || item?.SourceRoute == null)
        {
            return;
        }

        // Only the first or last real waypoint affects neighbours; dragging an inner waypoint
        // returns here.
        if (!VerbundeneRouten.IstRandpunkt(realIdx, item.RealWaypoints.Count, out bool amAnfang, out bool amEnde))
        {
            return;
        }

        if (abhaengige.Count == 0)
        {
            // With no explicit dependent ends, the generic endpoint handler runs; it is told
            // "start" only when amAnfang is set and amEnde is not, so a point flagged as both
            // counts as an end.
            await VerbundeneRoutenNachEndpunktAenderungAsync(item, ziel, amAnfang && !amEnde);
            return;
        }

        try
        {
            // Zuerst alle Eckpunkte versetzen und die gerechneten Zwischenstücke fortnehmen,
            // erst danach nachrechnen.
            foreach (AbhaengigesEnde ende in abhaengige)
            {
                // Dependents are found by GUID; routes not in the list, or with fewer than two
                // real waypoints, have no edge segment and are skipped.
                RouteItemViewModel abhaengig = RoutesList.Items.FirstOrDefault(r => r.GUID == ende.Kennung);
                if (abhaengig?.SourceRoute == null || abhaengig.RealWaypointFullIndices.Count < 2)
                {
                    continue;
                }

                // RealWaypointFullIndices maps real waypoints to positions in RoutePoints, so [0]
                // or [^1] selects the shared corner point.
                bool amAnfangAbh = ende.Ende == RoutenEnde.Start;
                GpxPointCollection<GpxRoutePoint> punkte = abhaengig.SourceRoute.RoutePoints;
                GpxRoutePoint eckpunkt = punkte[amAnfangAbh
                    ? abhaengig.RealWaypointFullIndices[0]
                    : abhaengig.RealWaypointFullIndices[^1]];

                eckpunkt.Latitude = ziel.Latitude;
                eckpunkt.Longitude = ziel.Longitude;
                // The dragged point's name is copied only when NameUebernehmen accepts it.
                if (WegpunktVerschieben.NameUebernehmen(name))
                {
                    eckpunkt.Name = name;
                }

                // The old computed points must go before RebuildFromSource, so the rebuilt index
                // lists match the shortened point list that the second pass reads.
                EntferneRandsegment(abhaengig, amAnfangAbh);
                abhaengig.RebuildFromSource();
            }

            // One map refresh between the passes shows all moved corners before the slower routing
            // calls finish.
            UpdateMapRoutesRequested?.Invoke();

            foreach (AbhaengigesEnde ende in abhaengige)
            {
                // The route is looked up again; BerechneRandsegmentAsync reads the index list
                // rebuilt in the first pass.
                RouteItemViewModel abhaengig = RoutesList.Items.FirstOrDefault(r => r.GUID == ende.Kennung);
                if (abhaengig?.SourceRoute == null)
                {
                    continue;
                }

                await BerechneRandsegmentAsync(abhaengig, ende.Ende == RoutenEnde.Start);
            }
        }
        catch (Exception ex)
        {
            // An exception ends the whole sequence, so dependents not yet handled in the current
            // pass keep their old state.
            DebugLog.Write($"VerbundeneRoutenNachVerschiebungAsync failed: {ex}");
            StatusText = RoutingFehlerMelden(ex, false);
        }
    }

    /// <summary>Nimmt gerechnete Routenpunkte im ersten oder letzten Segment einer Route fort.</summary>
    private static void EntferneRandsegment(RouteItemViewModel route, bool amAnfang)
    {
        // Example with full indices [0, 5, 9]: at the start, von = 0 and bis = 4, so points 4 down
        // to 1 are checked; at the end, von = 5 and bis = 8, so points 8 down to 6 are checked.
        // The waypoints themselves are never removed, and only points whose Source is "calc" (in
        // any case) are deleted.
        List<int> fürSegmente = route.RealWaypointFullIndices;
        if (route.SourceRoute == null || fürSegmente.Count < 2)
        {
            return;
        }

        GpxPointCollection<GpxRoutePoint> punkte = route.SourceRoute.RoutePoints;
        int von = amAnfang ? fürSegmente[0] : fürSegmente[^2];
        int bis = amAnfang ? fürSegmente[1] - 1 : fürSegmente[^1] - 1;

        // Von hinten her, damit die noch zu prüfenden Indizes gültig bleiben.
        for (int i = bis; i > von; i--)
        {
            if (string.Equals(punkte[i].Source, "calc", StringComparison.OrdinalIgnoreCase))
            {
                punkte.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Recalculates the first or last segment through RecalcSegmentAsync. It stops without a route,
    /// with fewer than two real waypoints, with no selected provider, or when ProSperreGreift
    /// blocks the provider.
    /// </summary>
    private async Task BerechneRandsegmentAsync(RouteItemViewModel route, bool amAnfang)
    {
        List<int> fürSegmente = route.RealWaypointFullIndices;
        if (route.SourceRoute == null || fürSegmente.Count < 2)
        {
            return;
        }

        IRoutingProvider anbieter = Routing.SelectedProvider;
        if (anbieter == null)
        {
            return;
        }

        if (ProSperreGreift(anbieter))
        {
            return;
        }

        int von = amAnfang ? fürSegmente[0] : fürSegmente[^2];
        // Unlike EntferneRandsegment, bis here is the closing waypoint itself: with indices [0, 3,
        // 7] the start segment is 0 to 3 and the end segment is 3 to 7.
        int bis = amAnfang ? fürSegmente[1] : fürSegmente[^1];

        try
        {
            await RecalcSegmentAsync(route.SourceRoute.RoutePoints, route, von, bis, anbieter,
                Routing.BuildRoutingOptions());
        }
        catch (Exception ex)
        {
            DebugLog.Write($"BerechneRandsegmentAsync({route.Name}) failed: {ex}");
            StatusText = RoutingFehlerMelden(ex, false);
        }
        finally
        {
            // Die Karte zeigt den neuen Stand, auch wenn die Rechnung scheitert.
            UpdateMapRoutesRequested?.Invoke();
        }
    }

    /// <summary>
    /// The view model renders nothing itself; these events let the view start or stop rendering.
    /// </summary>
    public event Action RenderVideoRequested;
    public event Action StopRenderVideoRequested;

    [RelayCommand(CanExecute = nameof(KannVideoErzeugen))]
    private void RenderVideo()
    {
        RenderVideoRequested?.Invoke();
    }

    [RelayCommand(CanExecute = nameof(IsRenderVideoActive))]
    private void StopRenderVideo()
    {
        StopRenderVideoRequested?.Invoke();
    }

    /// <summary>
    /// Track and route count only when the current item can be animated; every blocking state is
    /// passed to VideoSperren, and the last two arguments are always false.
    /// </summary>
    public bool KannVideoErzeugen =>
        VideoSperren.KannVideoErzeugen(
            CurrentItem?.SourceTrack != null && IstAnimierbar(CurrentItem),
            CurrentItem?.SourceRoute != null && IstAnimierbar(CurrentItem),
            IsRenderVideoActive, IsAnimationActive, IsDatabaseViewActive,
            IsStreetViewActive, IsEditorOpen, IsSharingActive, IsSettingsVisible, false, false);

    /// <summary>
    /// Both commands and the tooltip are recomputed values with no change notification of their
    /// own, so callers must use this after any relevant state change.
    /// </summary>
    public void MeldeVideoKommando()
    {
        RenderVideoCommand.NotifyCanExecuteChanged();
        StopRenderVideoCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(TooltipRenderVideo));
    }

    /// <summary>Pfad zu ffmpeg, oder null, wenn keines gefunden wird. Das Ergebnis wird fünf Sekunden lang zwischengespeichert.</summary>
    public string FfmpegPfad
    {
        get
        {
            // Die Suche greift auf das Dateisystem zu; der kurze Zwischenspeicher spart wiederholte Prüfungen.
            if ((DateTime.UtcNow - _ffmpegGeprueftUm).TotalSeconds < 5)
            {
                return _ffmpegPfadCache;
            }
            // The time is stamped before the search, so a failed search is also cached for five
            // seconds.
            _ffmpegGeprueftUm = DateTime.UtcNow;

            try
            {
                // A missing PATH gives an empty array, and empty entries between separators are
                // dropped.
                string[] umgebungspfade = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
                    .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
                _ffmpegPfadCache = FfmpegSuche.Finde(
                    new DesktopPlatformService().GetAppDataFolder(),
                    umgebungspfade,
                    RuntimeInformation.IsOSPlatform(OSPlatform.Windows),
                    RuntimeInformation.IsOSPlatform(OSPlatform.OSX),
                    File.Exists);
            }
            catch (Exception ex)
            {
                DebugLog.Write("[Video] FFMPEG-Suche fehlgeschlagen: " + ex.Message);
                _ffmpegPfadCache = null;
            }
            return _ffmpegPfadCache;
        }
    }

    /// <summary>Verwirft die zwischengespeicherte Prüfung, sodass die nächste Abfrage neu sucht.</summary>
    public void FfmpegSucheVerwerfen()
    {
        // MinValue makes the elapsed time far exceed five seconds, so the next read searches
        // again.
        _ffmpegGeprueftUm = DateTime.MinValue;
    }

    /// <summary>Der empfohlene Ordner für ffmpeg unterhalb des Anwendungsdatenordners.</summary>
    public static string FfmpegZielordner =>
        FfmpegSuche.EmpfohlenerOrdner(new DesktopPlatformService().GetAppDataFolder());

    public string TooltipRenderVideo
    {
        get
        {
            // Reading FfmpegPfad here can trigger a file-system search when the cache has expired.
            if (FfmpegPfad == null)
            {
                // Der Tooltip nennt den empfohlenen Ordner.
                return $"{Loc.Instance["Sh_Tooltip_RenderVideo"]}\n{string.Format(Loc.Instance["Vid_Message_FfmpegMissing"], FfmpegZielordner)}";
            }
            return Loc.Instance["Sh_Tooltip_RenderVideo"];
        }
    }

    public VideoEinstellungen VideoEinstellungenAusSettings()
    {
        // Defaults: 30 frames per second, 0 still seconds at the start and end, bitrate 20,
        // maximum 20 and buffer 10. Frame rate and still times go through the VideoSperren
        // validators, and the three bitrate values are raised to at least 1, so a stored 0 becomes
        // 1.
        VideoEinstellungen def = new(30, 0, 0, 20, 20, 10);
        return new VideoEinstellungen(
            VideoSperren.GueltigeBildrate(_settings.Get<int>(VideoFrameRateKey, def.Bildrate)),
            VideoSperren.GueltigeStandbildSekunden(_settings.Get<int>(VideoStillStartKey, def.StandbildAnfangSekunden)),
            VideoSperren.GueltigeStandbildSekunden(_settings.Get<int>(VideoStillEndKey, def.StandbildEndeSekunden)),
            Math.Max(1, _settings.Get<int>(VideoBitrateKey, def.BitrateMBit)),
            Math.Max(1, _settings.Get<int>(VideoBitrateMaxKey, def.MaxBitrateMBit)),
            Math.Max(1, _settings.Get<int>(VideoBufferSizeKey, def.PufferMBit)));
    }

    /// <summary>Die Einstellungen, aus denen die Videoausgabe ihre Werte bezieht.</summary>
    internal ISettingsService VideoSettings => _settings;

    /// <summary>Zielordner für die MP4-Dateien im Anwendungsdatenordner; er wird bei Bedarf angelegt.</summary>
    public static string VideoTempOrdner
    {
        get
        {
            string ordner = Path.Combine(new DesktopPlatformService().GetAppDataFolder(), "VideoTemp");
            // Runs on every read; CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(ordner);
            return ordner;
        }
    }

    /// <summary>Die zuletzt geschriebene MP4-Datei, oder null, wenn noch keine da ist.</summary>
    public static string LetztesVideo()
    {
        try
        {
            // Picks the newest file by last write time in UTC; an empty folder gives null.
            return Directory
                .EnumerateFiles(VideoTempOrdner, "*.mp4")
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault();
        }
        catch (Exception ex)
        {
            // Ein nicht lesbarer Ablageordner liefert das gleiche Ergebnis wie ein leerer.
            DebugLog.Write("[Video] Ablageordner nicht lesbar: " + ex.Message);
            return null;
        }
    }

    public bool IsClipboardMonitorEnabled
    {
        get
        {
            // The stored value is loaded once, on the first read or write.
            InitializeClipboardMonitor();
            return _isClipboardMonitorEnabled;
        }
        private set
        {
            InitializeClipboardMonitor();
            // An unchanged value skips the save and all notifications.
            if (_isClipboardMonitorEnabled == value)
            {
                return;
            }

            _isClipboardMonitorEnabled = value;
            // The setting is saved at once, so the choice outlives the session.
            _settings.Set(ClipboardMonitorEnabledKey, value);
            _settings.Save();
            OnPropertyChanged(ClipboardMonitorEnabledKey);
            MeldeZwischenablageWaechter();
        }
    }

    private void InitializeClipboardMonitor()
    {
        if (_clipboardMonitorInitialized)
        {
            return;
        }

        _clipboardMonitorInitialized = true;
        // Defaults to off when nothing is stored.
        _isClipboardMonitorEnabled = _settings.Get<bool>(ClipboardMonitorEnabledKey, false);
    }

    /// <summary>
    /// Switching on is also blocked during quick routing; switching off is not.
    /// </summary>
    public bool KannZwischenablageWaechterEinschalten =>
        !IsClipboardMonitorEnabled && KannZwischenablageWaechterSchalten && !QuickRouting.IsActive;

    public bool KannZwischenablageWaechterAusschalten =>
        IsClipboardMonitorEnabled && KannZwischenablageWaechterSchalten;

    private bool KannZwischenablageWaechterSchalten =>
        !IsAnimationActive && !IsRenderVideoActive && !IsSettingsVisible;

    [RelayCommand(CanExecute = nameof(KannZwischenablageWaechterEinschalten))]
    private void EnableClipboardMonitor()
    {
        IsClipboardMonitorEnabled = true;
    }

    [RelayCommand(CanExecute = nameof(KannZwischenablageWaechterAusschalten))]
    private void DisableClipboardMonitor()
    {
        IsClipboardMonitorEnabled = false;
    }

    /// <summary>
    /// These properties and commands are computed values, so this call keeps buttons and bindings
    /// current.
    /// </summary>
    public void MeldeZwischenablageWaechter()
    {
        OnPropertyChanged(nameof(KannZwischenablageWaechterEinschalten));
        OnPropertyChanged(nameof(KannZwischenablageWaechterAusschalten));
        EnableClipboardMonitorCommand.NotifyCanExecuteChanged();
        DisableClipboardMonitorCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The toolkit generates IsAnimationActive; each change also raises IsMainMenuEnabled.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMainMenuEnabled))]
    private bool _isAnimationActive = false;


    /// <summary>
    /// Each plain flag below becomes a generated public property with change notification.
    /// </summary>
    [ObservableProperty]
    private bool _isOfflineAttributionVisible;

    [ObservableProperty]
    private bool _isHillshadeAttributionVisible;

    [ObservableProperty]
    private bool _isSearchVisible;

    /// <summary>
    /// A change also re-evaluates whether ToggleElevationCommand can run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ToggleElevationCommand))]
    private bool _isElevationVisible = false;


    [ObservableProperty]
    private bool _isTrafficIncidentsVisible;

    [ObservableProperty]
    private bool _isWarningsVisible;


    [ObservableProperty]
    private bool _canHideSurfaceTiles;

    [ObservableProperty]
    private bool _canAbortSurfaceTiles;

    [ObservableProperty]
    private bool _isPassesVisible;






}
