/*
 * Loads a further block of persisted settings into backing fields, falling back to
 * ExtendedDefaults when an entry is missing. It also exposes video playback options as string keys
 * for selection lists, and shows or truncates the trace log file. Each video getter reads an
 * integer from _settings, optionally passes it through a core rule in VideoSperren or
 * Animationsschritte, and formats it with the invariant culture. Each video setter goes through
 * SchreibeInt, which parses, stores, saves and raises the change notification. The two online
 * toggles have no backing field: they read and write the store directly on every access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Avalonia.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data;

namespace DorsaTia.App.ViewModels;

public partial class SettingsViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Die restlichen Einstellungen in die Felder laden. Fehlt ein Eintrag,
    /// gilt die Vorgabe aus ExtendedDefaults.
    /// </summary>
    private void LoadExtendedSettings(ISettingsService s)
    {
        // Liest die numerischen Entwurfsschlüssel als Auswahl-Entwurf.
        string Str(int n) => n.ToString(CultureInfo.InvariantCulture);
        // Int and Bool unbox ExtendedDefaults[key], so every key passed here must exist in that
        // dictionary with a boxed value of the same type; otherwise the lookup or the cast throws
        // while loading.
        int Int(string key) => s.Get<int>(key, (int)ExtendedDefaults[key]);
        bool Bool(string key) => s.Get<bool>(key, (bool)ExtendedDefaults[key]);

        // Numeric settings are kept as invariant strings so they match the option keys, e.g. a
        // stored 250 becomes "250" and a missing entry becomes "100".
        _rangeMarkerDistanceKey = Str(Int("RangeMarkerDistance"));
        // The routing flag is turned into the selection key "1" or "0" rather than kept as a bool.
        _automaticRoutingKey = Bool("IsAutomaticRoutingEnabled") ? "1" : "0";
        _isAllanexEnabled = Bool("IsAllanexEnabled");
        _isTrackVersioningEnabled = Bool("IsTrackVersioningEnabled");
        _isRouteVersioningEnabled = Bool("IsRouteVersioningEnabled");
        _isHighliteWarningsEnabled = Bool("IsHighliteWarningsEnabled");
        _isRenameRoutePointsAutomaticallyEnabled =
            Bool("IsRenameRoutePointsAutomaticallyEnabled");
        _isCustomRoutePointColorsEnabled = Bool("IsCustomRoutePointColorsEnabled");
        _routingTimeoutKey = Str(Int("RoutingTimeout"));
        // String entries have no ExtendedDefaults entry; the ?? "" keeps the field non-null even
        // if the store returns null.
        _googleMapsApiKey = s.Get<string>("GoogleMapsApiKey", "") ?? "";
        _cesiumAccessToken = s.Get<string>("CesiumAccessToken", "") ?? "";
        _wayPointImportOptionKey = Str(Int("WayPointImportOption"));
        _isSkipDuplicatePoisEnabled = Bool("IsSkipDuplicatePOIsEnabled");
        _actionButtonSizeKey = Str(Int("ActionButtonGridHeight"));
        _isSynchronizeAllEnabled = Bool("IsSynchronizeAllEnabled");
        _synchronizeAllDirectory = s.Get<string>("SynchronizeAllDirectory", "") ?? "";
        _isSyncAdditionalDataEnabled = Bool("IsSyncAdditionalDataEnabled");
        _isClipboardMonitorAvailable = Bool("IsClipboardMonitorAvailable");
        _isTracingEnabled = Bool("IsTracingEnabled");
        _isWindowPositionManagerEnabled = Bool("IsWindowPositionManagerEnabled");
        // OnChanged wird beim Setzen nicht aufgerufen — die Kennung wird hier mit gesetzt.
        WindowPositionManager.Current.Eingeschaltet = _isWindowPositionManagerEnabled;
        _isMultipleModelessWindowsEnabled = Bool("IsMultipleModelessWindowsEnabled");
        _isTrafficMapEnabled = Bool("IsTrafficMapEnabled");
        _isWeatherMapEnabled = Bool("IsWeatherMapEnabled");
        _isGasStationFinderEnabled = Bool("IsGasStationFinderEnabled");
        _isCampSiteFinderAvailable = Bool("IsCampSiteFinderAvailable");
        _isRvParkingPitchFinderAvailable = Bool("IsRVParkingPitchFinderAvailable");
        _isSpeedCameraFinderEnabled = Bool("IsSpeedCameraFinderEnabled");
        _isPoiPowerSearchEnabled = Bool("IsPOIPowerSearchEnabled");
        _isGeoCachingEnabled = Bool("IsGeoCachingEnabled");
        _is3DTerrainViewerEnabled = Bool("Is3DTerrainViewerEnabled");
        _isGoogleEarthViewerEnabled = Bool("IsGoogleEarthViewerEnabled");
        _isGoogleMapsViewerEnabled = Bool("IsGoogleMapsViewerEnabled");
        _isOnlineShopEnabled = Bool("IsOnlineShopEnabled");
        _isAutoCollapseMainMenuEnabled = Bool("IsAutoCollapseMainMenuEnabled");
        _isAutoSaveChangesEnabled = Bool("IsAutoSaveChangesEnabled");
        _isMainMenuEnabled = Bool("IsMainMenuEnabled");
        _isRegionalOffersEnabled = Bool("IsRegionalOffersEnabled");
    }

    /// <summary>
    /// Vorgaben der Einstellungen, die LoadExtendedSettings liest; es gelten dieselben Werte
    /// wie bei den übrigen Lesern dieser Schlüssel.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, object> ExtendedDefaults = new Dictionary<string, object>
    {
        ["RangeMarkerDistance"] = 100,
        ["IsAutomaticRoutingEnabled"] = true,
        ["IsAllanexEnabled"] = false,
        ["IsTrackVersioningEnabled"] = true,
        ["IsRouteVersioningEnabled"] = true,
        ["IsHighliteWarningsEnabled"] = false,
        ["IsRenameRoutePointsAutomaticallyEnabled"] = false,
        ["IsCustomRoutePointColorsEnabled"] = false,
        ["RoutingTimeout"] = 15000,
        ["WayPointImportOption"] = 4,
        ["IsSkipDuplicatePOIsEnabled"] = true,
        ["ActionButtonGridHeight"] = 120,
        ["IsSynchronizeAllEnabled"] = false,
        ["IsSyncAdditionalDataEnabled"] = true,
        ["IsClipboardMonitorAvailable"] = false,
        ["IsTracingEnabled"] = false,
        ["IsWindowPositionManagerEnabled"] = true,
        ["IsMultipleModelessWindowsEnabled"] = false,
        ["IsTrafficMapEnabled"] = true,
        ["IsWeatherMapEnabled"] = true,
        ["IsGasStationFinderEnabled"] = true,
        ["IsCampSiteFinderAvailable"] = true,
        ["IsRVParkingPitchFinderAvailable"] = true,
        ["IsSpeedCameraFinderEnabled"] = true,
        ["IsPOIPowerSearchEnabled"] = true,
        ["IsGeoCachingEnabled"] = true,
        ["Is3DTerrainViewerEnabled"] = true,
        ["IsGoogleEarthViewerEnabled"] = true,
        ["IsGoogleMapsViewerEnabled"] = true,
        ["IsOnlineShopEnabled"] = true,
        ["IsAutoCollapseMainMenuEnabled"] = false,
        ["IsAutoSaveChangesEnabled"] = false,
        ["IsMainMenuEnabled"] = false,
        ["IsRegionalOffersEnabled"] = true,
    };

    /// <summary>
    /// Knopf "Online-Verwaltung einschalten" (Vorgabe an).
    /// </summary>
    public bool IsOnlineManagementEnabled
    {
        // Reads the store on every get with true as the default, so the value always reflects the
        // current stored entry.
        get => _settings.Get(KeyIsOnlineManagementEnabled, true);
        set
        {
            // Comparing with the current value first avoids a redundant write and notification;
            // unlike SchreibeInt, this setter does not call Save.
            if (IsOnlineManagementEnabled == value) return;
            _settings.Set(KeyIsOnlineManagementEnabled, value);
            OnPropertyChanged(KeyIsOnlineManagementEnabled);
        }
    }

    /// <summary>
    /// Knopf IsAidenEnabled (Vorgabe an).
    /// </summary>
    public bool IsAidenEnabled
    {
        get => _settings.Get(KeyIsAidenEnabled, true);
        set
        {
            // Same pattern as IsOnlineManagementEnabled: the write and the notification only
            // happen when the value actually changes, and the change is not saved here.
            if (IsAidenEnabled == value) return;
            _settings.Set(KeyIsAidenEnabled, value);
            OnPropertyChanged(KeyIsAidenEnabled);
        }
    }

    /// <summary>
    /// Die Sprachen je mit ihrer Landesflagge.
    /// </summary>
    public IReadOnlyList<SettingsOption> LanguageFlagOptions { get; } =
        new[] { "en-US", "de-DE", "fr-FR", "es-ES", "it-IT", "pt-PT", "nl-NL" }
            .Select(Models.UiCulture.FromIso)
            .Select(c => new SettingsOption(c.ISOCode, c.DisplayName, c.ImageSource)).ToList();

    /// <summary>
    /// Die Felder des gewählten Geräte-Profils leeren: die Vorlage und die
    /// Felder leer, ohne die Felder aus der Vorlage neu zu füllen.
    /// </summary>
    public void ClearDeviceFields()
    {
        // The template is cleared first without refilling from it, and then all five device fields
        // are set to empty strings through ApplyDeviceFields.
        SetTemplateWithoutFill(null);
        ApplyDeviceFields(new DeviceFields("", "", "", "", ""));
    }

    // ---------------------------------------------------------------
    // Wiedergabe-Abschnitt (Video-Einstellungen). Der Regelkern liegt im Core
    // (VideoSperren). Die Auswahl-Entwürfe Inv(Int32 des aufgelösten Stands)
    // spiegeln das je Auswahl Vormerkte.

    private static string Inv(int n)
        => n.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Eine ganzzahlige Einstellung lesen (Vorgabe bei Fehlstand).</summary>
    private string LiesInt(string key, int vorgabe)
        => Inv(_settings.Get(key, vorgabe));

    /// <summary>
    /// Die Auswahl-Stelle schreibt den Ziffern-Entwurf als ganzzahlige
    /// Einstellung, speichert und meldet die Eigenschaft.
    /// </summary>
    private void SchreibeInt(string key, string? wert, string eigenschaft)
    {
        // Null, empty or non-integer input ("abc", "1.5", or a value beyond Int32 range) returns
        // with nothing stored and no notification. NumberStyles.Integer allows surrounding
        // whitespace and a sign, so " -3 " is stored as -3. No range check is made here, because
        // range rules are applied when the value is read.
        if (string.IsNullOrEmpty(wert) || !int.TryParse(
                wert, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var n))
            return; // Leer-Eintrag — die Einstellung unverändert
        // Set is followed by Save, so each selection is persisted immediately before the bound
        // property is re-announced.
        _settings.Set(key, n);
        _settings.Save();
        OnPropertyChanged(eigenschaft);
    }

    /// <summary>
    /// The list is rebuilt with localised texts on each access; the option keys are the integers
    /// stored under VideoAnimationSkipFactor.
    /// </summary>
    public IReadOnlyList<SettingsOption> VideoSpeedOptions =>
    [
        new SettingsOption("1", L("AbEinst_ComboBoxItem_Slowest")),
        new SettingsOption("2", L("AbEinst_ComboBoxItem_VerySlow")),
        new SettingsOption("3", L("AbEinst_ComboBoxItem_Slower")),
        new SettingsOption("5", L("AbEinst_ComboBoxItem_Slow")),
        new SettingsOption("10", L("AbEinst_ComboBoxItem_Medium")),
        new SettingsOption("20", L("AbEinst_ComboBoxItem_Fast")),
        new SettingsOption("30", L("AbEinst_ComboBoxItem_SuperFast"))
    ];

    /// <summary>
    /// VideoAnimationSkipFactor — die Tempo-Auswahl (Vorgabe 5); der Regelkern
    /// Animationsschritte.GueltigerSkipFaktor löst ungültige Werte auf.
    /// </summary>
    public string VideoSkipFactorKey
    {
        // The stored value is normalised through GueltigerSkipFaktor on every read but never
        // rewritten, so an invalid entry stays in the store while the UI shows the resolved key.
        get => Inv(Core.Helpers.Animationsschritte.GueltigerSkipFaktor(
            _settings.Get("VideoAnimationSkipFactor", 5)));
        set => SchreibeInt("VideoAnimationSkipFactor", value, nameof(VideoSkipFactorKey));
    }

    // Die wählbaren Bildraten je Sekunde.
    public IReadOnlyList<SettingsOption> VideoFrameRateOptions { get; }
        = Core.Video.VideoSperren.Bildraten
            .Select(n => new SettingsOption(
                n.ToString(System.Globalization.CultureInfo.InvariantCulture),
                n.ToString(System.Globalization.CultureInfo.InvariantCulture)))
            .ToList();

    public string VideoFrameRateKey
    {
        // Defaults to 30 when no entry exists; GueltigeBildrate maps the stored number onto a
        // valid rate, and the options come from the same VideoSperren.Bildraten list.
        get => Inv(Core.Video.VideoSperren.GueltigeBildrate(
            _settings.Get("VideoFrameRate", 30)));
        set => SchreibeInt("VideoFrameRate", value, nameof(VideoFrameRateKey));
    }

    /// <summary>
    /// The keys "1" to "50" are the integers written under VideoBitrate by VideoBitrateKey.
    /// </summary>
    public IReadOnlyList<SettingsOption> VideoBitrateOptions =>
    [
        new SettingsOption("1", L("AbEinst_BitRate_Lowest")),
        new SettingsOption("5", L("AbEinst_BitRate_Low")),
        new SettingsOption("10", L("AbEinst_BitRate_Medium")),
        new SettingsOption("20", L("AbEinst_BitRate_High")),
        new SettingsOption("50", L("AbEinst_BitRate_Best"))
    ];

    public string VideoBitrateKey
    {
        // Unlike the frame rate or skip factor, this value goes through LiesInt without a core
        // rule, so a stored number outside the option keys is shown exactly as stored.
        get => LiesInt("VideoBitrate", 20);
        set => SchreibeInt("VideoBitrate", value, nameof(VideoBitrateKey));
    }

    public IReadOnlyList<SettingsOption> VideoBitrateMaxOptions =>
    [
        new SettingsOption("20", L("AbEinst_BitRateMax_Standard")),
        new SettingsOption("50", L("AbEinst_BitRateMax_Highest"))
    ];

    public string VideoBitrateMaxKey
    {
        // Defaults to 20, which is the "Standard" option key, and is not normalised on read.
        get => LiesInt("VideoBitrateMax", 20);
        set => SchreibeInt("VideoBitrateMax", value, nameof(VideoBitrateMaxKey));
    }

    public IReadOnlyList<SettingsOption> VideoBufferSizeOptions =>
    [
        new SettingsOption("10", L("AbEinst_BufferSize_Standard")),
        new SettingsOption("20", L("AbEinst_BufferSize_Double"))
    ];

    public string VideoBufferSizeKey
    {
        // Defaults to 10, which is the "Standard" option key; "20" is the doubled size.
        get => LiesInt("VideoBufferSize", 10);
        set => SchreibeInt("VideoBufferSize", value, nameof(VideoBufferSizeKey));
    }

    /// <summary>
    /// LastVideoFolder — der letzte Video-Ausgabeordner (Vorgabe leerer
    /// Eintrag).
    /// </summary>
    public string LastVideoFolder
    {
        // Get is called without a default, so a missing or null entry is shown as the empty
        // string.
        get => _settings.Get<string>("LastVideoFolder") ?? "";
        set
        {
            if (value == LastVideoFolder) return;
            // A null value is stored as "" so later reads never see null, and the change is saved
            // at once.
            _settings.Set("LastVideoFolder", value ?? "");
            _settings.Save();
            OnPropertyChanged(nameof(LastVideoFolder));
        }
    }

    /// <summary>
    /// StillImageSecondsStart/StillimageSecondsEnd — Standbild-Sekunden vor/nach
    /// dem Video (0 = kein Standbild, sonst 1 … 10 Sekunden).
    /// </summary>
    public IReadOnlyList<SettingsOption> VideoStillImageOptions
        => Enumerable.Range(0, 11)
            .Select(s => new SettingsOption(Inv(s),
                s == 0 ? L("AbEinst_Text_StillImageNone") : L("AbEinst_Text_Seconds" + Inv(s))))
            .ToList();

    /// <summary>
    /// The options pair keys "0" to "10" with texts: 0 uses AbEinst_Text_StillImageNone, and any
    /// other s uses AbEinst_Text_Seconds plus the number, e.g. 3 gives AbEinst_Text_Seconds3.
    /// </summary>
    public string VideoStillStartKey
    {
        // Reads StillImageSecondsStart with default 0, meaning no still image, and normalises the
        // value through GueltigeStandbildSekunden.
        get => Inv(Core.Video.VideoSperren.GueltigeStandbildSekunden(
            _settings.Get("StillImageSecondsStart", 0)));
        set => SchreibeInt("StillImageSecondsStart", value, nameof(VideoStillStartKey));
    }

    public string VideoStillEndKey
    {
        // The store key is spelled "StillimageSecondsEnd" with a lowercase i, which makes it a
        // separate entry from the start key; changing the spelling would read a different entry.
        get => Inv(Core.Video.VideoSperren.GueltigeStandbildSekunden(
            _settings.Get("StillimageSecondsEnd", 0)));
        set => SchreibeInt("StillimageSecondsEnd", value, nameof(VideoStillEndKey));
    }

    /// <summary>CockpitWidthEnum — Cockpit-Breite des Videos; VideoSperren löst
    /// den gespeicherten Wert zu einer Breitenoption auf.</summary>
    public IReadOnlyList<SettingsOption> VideoCockpitOptions
        => Core.Video.VideoSperren.CockpitOptionen
            .Select(o => new SettingsOption(Inv((int)o.Wert), L(o.TextSchluessel)))
            .ToList();

    public string VideoCockpitKey
    {
        // CockpitOption resolves the stored integer, defaulting to 0, to one of the
        // CockpitOptionen; its Wert is cast back to int so the key matches VideoCockpitOptions.
        get => Inv((int)Core.Video.VideoSperren.CockpitOption(
            _settings.Get("CockpitWidthEnum", 0)).Wert);
        set => SchreibeInt("CockpitWidthEnum", value, nameof(VideoCockpitKey));
    }

    /// <summary>
    /// Das Ende der Protokolldatei (höchstens 64 KiB), gelesen neben dem
    /// laufenden Schreiber (FILE_SHARE_READ|WRITE|DELETE).
    /// </summary>
    public string TraceOutput
    {
        get
        {
            try
            {
                // A missing path or a file that does not exist yields an empty display rather than
                // an error.
                var pfad = LogFilePath;
                if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad)) return "";
                // The sharing flags let this read-only handle coexist with a writer that keeps the
                // log open, and do not block deletion of the file.
                using var datei = new FileStream(pfad, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete);
                // Only the last 65536 bytes are read, e.g. for a 200000-byte file reading starts
                // at byte 134464, so the text may begin in the middle of a line or of a multi-byte
                // character.
                if (datei.Length > 65536)
                    datei.Seek(-65536, SeekOrigin.End);
                using var leser = new StreamReader(datei);
                return leser.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Any failure is returned as the display text instead of being thrown into the
                // binding.
                return ex.Message;
            }
        }
    }

    /// <summary>
    /// Die Anzeige des Protokolls neu lesen.
    /// </summary>
    public void ReloadTrace() => OnPropertyChanged(nameof(TraceOutput));

    /// <summary>
    /// Das Protokoll abschneiden — die Datei bleibt, mit der Länge Null — und
    /// die Anzeige neu lesen.
    /// </summary>
    public void ClearTrace()
    {
        try
        {
            var pfad = LogFilePath;
            if (!string.IsNullOrEmpty(pfad) && File.Exists(pfad))
            {
                // Opening with write access and FileMode.Open, then setting the length to 0,
                // empties the file without deleting it; a missing file is left alone and not
                // created.
                using var datei = new FileStream(pfad, FileMode.Open, FileAccess.Write,
                    FileShare.ReadWrite | FileShare.Delete);
                datei.SetLength(0);
            }
        }
        catch (Exception ex)
        {
            // A failure is only written to the debug log; the caller gets no exception.
            DebugLog.Write("[Einstellungen] Protokoll leeren fehlgeschlagen: " + ex.Message);
        }
        // The reload runs whether the truncation succeeded or not, so the display always shows
        // what is actually in the file.
        ReloadTrace();
    }
}
