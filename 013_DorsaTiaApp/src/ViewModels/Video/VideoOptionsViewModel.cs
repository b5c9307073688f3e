/*
 * View model for the video options dialog. The constructor builds each choice list and selects the
 * entry matching the stored setting, falling back when it finds none. Each `On…Changed` handler
 * writes its setting back and saves at once. Speed and frame rate also recompute the play time.
 * The slide and POI lists are restored from the image store, or else from pipe-separated settings
 * written for the same element. `CreateVideo` and `Cancel` both save the lists, set `Ergebnis` and
 * call `CloseAction`.
 */
using System.Globalization;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.Services.Video;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Core.Video;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Video;

/// <summary>
/// ViewModel für den „Video-Optionen”-Dialog: Kartenmodus, Symbol, Liniendarstellung, Geschwindigkeit, Bildrate und Standbilder
/// werden sofort in den Einstellungen gesichert; dazu kommen die Dia-Liste und die Bilder entlang der Strecke.
/// </summary>
public sealed partial class VideoOptionsViewModel : ObservableObject
{
    /// <summary>
    /// File picker for the POI column. If it is null, `AddRightImageFiles` does nothing.
    /// </summary>
    public Func<Task<IReadOnlyList<string>>>? RechteBilderWaehlenAsync { get; set; }

    /// <summary>
    /// Read by the `_speicher` field initializer, so it must be set before construction.
    /// </summary>
    internal static string? SpeicherOrdnerUeberschreiben;
    /// <summary>
    /// If null, no confirmation is asked and the search proceeds.
    /// </summary>
    public Func<string, Task<bool>>? BestaetigenAsync { get; set; }
    /// <summary>
    /// If null, every message in the dialog is skipped.
    /// </summary>
    public Func<string, Task>? MeldenAsync { get; set; }
    public Func<Task>? ProHinweisAsync { get; set; }

    /// <summary>
    /// Non-null only while a Street View search runs.
    /// </summary>
    private CancellationTokenSource? _svAbbruch;
    private IReadOnlyList<int>? _segmentAnfaenge;

    /// <summary>Anfänge der Teilstrecken; ein neuer Wert rechnet die Kilometer neu und reiht alle Bilder neu ein.</summary>
    public IReadOnlyList<int>? SegmentAnfaenge
    {
        get => _segmentAnfaenge;
        set
        {
            // New segment starts change the cumulative kilometres. Every listed image is then
            // re-projected and re-sorted.
            _segmentAnfaenge = value;
            _kumKm = BildVerteilung.KumulierteKm(_linie, value);
            // Copied before `Pois.Clear()`, which would otherwise empty the source. Re-insertion
            // checks duplicates against the rebuilt list only.
            var vorhanden = Pois.ToList();
            Pois.Clear();
            foreach (var bild in vorhanden)
                RechtsHinzufuegen(bild);
        }
    }

    /// <summary>Das Aufräumen des Bilderspeichers läuft einmal pro Prozess.</summary>
    private static bool _aufgeraeumt;

    private void InitialisiereBilder()
    {
        // A static flag shared by all instances, so only the first dialog in the process starts
        // the cleanup.
        if (!_aufgeraeumt)
        {
            _aufgeraeumt = true;
            _speicher.RaeumeAuf(180);
        }
        // The initial kilometres ignore segment starts until `SegmentAnfaenge` is set.
        _kumKm = BildVerteilung.KumulierteKm(_linie);
        // Any POI change re-evaluates the clear command and the Street View state.
        Pois.CollectionChanged += (_, _) =>
        {
            ClearPoiListCommand.NotifyCanExecuteChanged();
            MeldeStreetView();
        };
        // Slides also get a second handler in the constructor that renumbers them.
        Dias.CollectionChanged += (_, _) =>
        {
            MoveSlideUpCommand.NotifyCanExecuteChanged();
            MoveSlideDownCommand.NotifyCanExecuteChanged();
        };
    }

    public const string StreetViewAnzahlKey = "VideoBilderStreetViewAnzahl";
    /// <summary>
    /// Used when the count setting is unset; `StreetViewAnzahl` clamps the value to between 1 and
    /// 20.
    /// </summary>
    public const int StreetViewAnzahlVorgabe = 12;

    private readonly ISettingsService _settings;
    private readonly MapViewModel _map;
    private readonly TdDatabase? _db;
    /// <summary>
    /// The route points; search points, stations and directions are taken from them.
    /// </summary>
    private readonly IReadOnlyList<GeoLocation> _linie;
    /// <summary>
    /// The number of route points, used for the play time.
    /// </summary>
    private readonly int _punktzahl;
    /// <summary>
    /// Total length, used to place the slides along the route.
    /// </summary>
    private readonly double _gesamtKm;
    private readonly bool _meilen;
    /// <summary>
    /// Keys both the image store and the setting that marks which element the stored lists belong
    /// to.
    /// </summary>
    private readonly string _elementSchluessel;

    [ObservableProperty]
    private VideoAuswahl<CockpitBreitenOption> _cockpit;

    [ObservableProperty]
    private MapModeDescriptor? _kartenmodus;

    [ObservableProperty]
    private VideoSymbol? _symbol;

    [ObservableProperty]
    private VideoAuswahl<int> _standbildAnfang;

    [ObservableProperty]
    private VideoAuswahl<int> _standbildEnde;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(LinienPinsel))]
    private VideoFarbe _farbe;

    [ObservableProperty]
    private VideoLinie _linienart;

    [ObservableProperty]
    private VideoAuswahl<int> _geschwindigkeit;

    [ObservableProperty]
    private VideoAuswahl<int> _bildrate;

    [ObservableProperty]
    private bool _setMapBoundsManually;

    [ObservableProperty]
    private bool _isTrackOrRouteInfoVisible;

    [ObservableProperty]
    private bool _isFullScreen;

    public VideoOptionsViewModel(ISettingsService settings, MapViewModel map, TdDatabase? db, IReadOnlyList<GeoLocation> linie,
        int punktzahl, double gesamtKm, bool meilen, string elementSchluessel, IReadOnlyList<string>? fahrzeugBilder = null)
    {
        _settings = settings;
        _map = map;
        _db = db;
        _linie = linie;
        _punktzahl = punktzahl;
        _gesamtKm = gesamtKm;
        _meilen = meilen;
        _elementSchluessel = elementSchluessel;
        // Null becomes an empty list, so `HatFahrzeugBilder` is false.
        FahrzeugBilder = fahrzeugBilder ?? Array.Empty<string>();

        var loc = Loc.Instance;

        // Cockpitbreite: Liste und Vorgabe kommen aus dem Kern (VideoSperren).
        CockpitOptionen = VideoSperren.CockpitOptionen.Select(o => new VideoAuswahl<CockpitBreitenOption>(o, loc[o.TextSchluessel])).ToList();
        // `First` assumes `VideoSperren.CockpitOption` maps any stored integer to one of
        // `CockpitOptionen`.
        _cockpit = CockpitOptionen.First(o => o.Wert == VideoSperren.CockpitOption(_settings.Get<int>("CockpitWidthEnum", 0)));

        // Kartenmodus: nur die für das Video nutzbaren Modi; Vorgabe ist der zuletzt gewählte, sonst der aktuelle der Karte.
        Kartenmodi = map.AvailableModes.Where(MapViewModel.CanUse).ToList();
        // -1 means nothing was saved and matches no mode. The fallbacks are the map's current
        // mode, then the first usable mode, then null when none is usable.
        var gespeicherterModus = _settings.Get<int>("VideoOptionsMapMode", -1);
        _kartenmodus = Kartenmodi.FirstOrDefault(m => (int)m.Mode == gespeicherterModus)
            ?? Kartenmodi.FirstOrDefault(m => m.Mode == map.SelectedMode?.Mode)
            ?? Kartenmodi.FirstOrDefault();

        Symbole = AnimationSymbols.Alle()
            .Select(n => new VideoSymbol(n, AnimationSymbols.IstKeinSymbol(n) ? loc["Vid_Text_NoSymbol"] : Path.GetFileNameWithoutExtension(n), AnimationSymbols.DateiPfad(n)))
            .ToList();
        // „Kein Symbol” sprachneutral nach dem Dateinamen gesucht und an den Anfang gestellt.
        var kein = Symbole.FirstOrDefault(s => AnimationSymbols.IstKeinSymbol(s.Name));
        // Moves "no symbol" to index 0, so the fallback below selects it when present.
        if (kein != null) { Symbole.Remove(kein); Symbole.Insert(0, kein); }
        // The stored name is normalized and compared ignoring case. If nothing matches, the first
        // symbol is used.
        var aktuell = AnimationSymbols.Normalisieren(_settings.Get<string?>("CurrentAnimationSymbol"));
        _symbol = Symbole.FirstOrDefault(s => string.Equals(s.Name, aktuell, StringComparison.OrdinalIgnoreCase)) ?? Symbole.FirstOrDefault();

        // Standbild am Anfang und am Ende, 0 bis 10 Sekunden.
        Standbilder = Enumerable.Range(0, 11)
            .Select(s => new VideoAuswahl<int>(s, s switch { 0 => loc["Vid_Text_StillImageNone"], 1 => string.Format(loc["Vid_Text_SecondFormat"], s), _ => string.Format(loc["Vid_Text_SecondsFormat"], s) }))
            .ToList();
        // The list was built from 0 to 10, so each index equals its number of seconds.
        _standbildAnfang = Standbilder[VideoSperren.GueltigeStandbildSekunden(_settings.Get<int>("StillImageSecondsStart"))];
        _standbildEnde = Standbilder[VideoSperren.GueltigeStandbildSekunden(_settings.Get<int>("StillimageSecondsEnd"))];

        // Dieselben Farben wie die Routenpalette (RouteColorPalette.Colors).
        Farben = RouteColorPalette.Colors
            .Select((c, i) => new VideoFarbe(i, new SolidColorBrush(Color.FromRgb(c.Item1, c.Item2, c.Item3)), loc["Vid_Text_LineColor"]))
            .ToList();
        var farbIndex = _settings.Get<int>("VideoOptionsLineColorIndex", 0);
        // An out-of-range index falls back to colour 0.
        _farbe = Farben[farbIndex >= 0 && farbIndex < Farben.Count ? farbIndex : 0];

        Linien = VideoLinie.Alle;
        var lb = _settings.Get<double>("VideoOptionsLineWidth", 3);
        var lo = _settings.Get<double>("VideoOptionsLineOpacity", 1.0);
        // Width must match exactly and opacity within 0.001. Otherwise the first line style is
        // used.
        _linienart = Linien.FirstOrDefault(l => l.Breite == lb && Math.Abs(l.Deckkraft - lo) < 0.001) ?? Linien[0];

        // Sieben Stufen; der Wert ist die Schrittweite (Anzahl Punkte je Bild).
        Geschwindigkeiten = new List<VideoAuswahl<int>>
        {
            new(1, loc["Vid_Speed_Slowest"]), new(2, loc["Vid_Speed_VerySlow"]), new(3, loc["Vid_Speed_Slower"]),
            new(5, loc["Vid_Speed_Slow"]), new(10, loc["Vid_Speed_Medium"]), new(20, loc["Vid_Speed_Fast"]), new(30, loc["Vid_Speed_SuperFast"])
        };
        // `First` requires the validated factor to be one of 1, 2, 3, 5, 10, 20 or 30.
        var sk = Animationsschritte.GueltigerSkipFaktor(_settings.Get<int>("VideoAnimationSkipFactor", 5));
        _geschwindigkeit = Geschwindigkeiten.First(g => g.Wert == sk);

        Bildraten = VideoSperren.Bildraten.Select(b => new VideoAuswahl<int>(b, $"{b} fps")).ToList();
        var br = VideoSperren.GueltigeBildrate(_settings.Get<int>("VideoFrameRate", 30));
        // Like the speed, `First` needs the validated rate to be in `VideoSperren.Bildraten`.
        _bildrate = Bildraten.First(b => b.Wert == br);

        _setMapBoundsManually = _settings.Get<bool>("SetMapBoundsManually", false);
        _isTrackOrRouteInfoVisible = _settings.Get<bool>("VideoOptionsShowTrackOrRouteInfo", false);
        _isFullScreen = _settings.Get<bool>("VideoOptionsIsFullScreen", true);

        // Registered before the lists are restored, so restored slides are numbered too.
        Dias.CollectionChanged += (_, _) => { NummeriereDias(); ClearSlideShowCommand.NotifyCanExecuteChanged(); };
        // Must run before `StelleListenWiederHer`, because re-inserting POIs needs `_kumKm`.
        InitialisiereBilder();
        StelleListenWiederHer();
        // Runs last, once speed and frame rate have been selected.
        BerechneSpielzeit();
    }

    /// <summary>True, wenn der Nutzer „Video erstellen” gewählt hat.</summary>
    public bool Ergebnis { get; private set; }
    /// <summary>
    /// Called by both `CreateVideo` and `Cancel`, after `Ergebnis` is set.
    /// </summary>
    public Action? CloseAction { get; set; }

    /// <summary>Kartenmodi, die das Video benutzen kann.</summary>
    public IReadOnlyList<MapModeDescriptor> Kartenmodi { get; }

    /// <summary>Dateiauswahl für die Dia-Bilder.</summary>
    public Func<Task<IReadOnlyList<string>>>? FotosWaehlenAsync { get; set; }

    /// <summary>Das eben erstellte Video öffnen/abspielen.</summary>
    public Action<string>? DateiOeffnen { get; set; }

    /// <summary>Eine Adresse oder Datei öffnen.</summary>
    public Action<string>? AdresseOeffnen { get; set; }

    public IReadOnlyList<VideoAuswahl<CockpitBreitenOption>> CockpitOptionen { get; }

    /// <summary>Alle Symbole, zuerst „Kein Symbol”.</summary>
    public List<VideoSymbol> Symbole { get; }

    public IReadOnlyList<VideoAuswahl<int>> Standbilder { get; }

    /// <summary>Die Farben der Routenpalette (<c>RouteColorPalette.Colors</c>), jede mit ihrer Nummer.</summary>
    public IReadOnlyList<VideoFarbe> Farben { get; }
    /// <summary>
    /// Raised again through `NotifyPropertyChangedFor` whenever `Farbe` changes.
    /// </summary>
    public Avalonia.Media.IBrush LinienPinsel => Farbe.Pinsel;

    /// <summary>Liniendarstellung: Breite und Deckkraft.</summary>
    public IReadOnlyList<VideoLinie> Linien { get; }

    /// <summary>Geschwindigkeit — die Schrittweite entlang der Route.</summary>
    public IReadOnlyList<VideoAuswahl<int>> Geschwindigkeiten { get; }

    /// <summary>Bildrate des Videos.</summary>
    public IReadOnlyList<VideoAuswahl<int>> Bildraten { get; }

    [ObservableProperty]
    private string _spielzeit = "00:00";

    private void BerechneSpielzeit()
    {
        // Mit „Fahrzeug folgen” kommen die zusätzlichen Folgebilder zur Spielzeit hinzu.
        var verfolgung = FollowVehicle;
        // In follow mode, extra follow frames count toward the time. Otherwise `VideoRegeln`
        // computes it from points, speed and frame rate.
        var zeit = verfolgung
            ? SpielzeitVerfolgen()
            : VideoRegeln.Spielzeit(_punktzahl, Geschwindigkeit.Wert, Bildrate.Wert);
        AktualisiereVerfolgenHinweis();
        // Shown as minutes and seconds, so 150 seconds appears as "02:30".
        Spielzeit = $"{zeit:mm\\:ss} {Loc.Instance["Vid_Text_Minutes"]}";
    }

    public IReadOnlyList<string> FahrzeugBilder { get; }

    [RelayCommand]
    private async Task AddPhotos()
    {
        if (FotosWaehlenAsync == null) return;
        // Appends the picked files; an empty pick adds nothing.
        DiasHinzufuegen(await FotosWaehlenAsync());
    }

    /// <summary>Hängt die vorhandenen Dateien als Dias an — <c>AddPhotos</c> und <c>AddVehicleImages</c> münden
    /// beide hier.</summary>
    public void DiasHinzufuegen(IEnumerable<string>? dateien)
    {
        // Null input adds nothing, and files that no longer exist are skipped.
        if (dateien == null) return;
        foreach (var pfad in dateien.Where(File.Exists))
            Dias.Add(new VideoDia(pfad) { Meilen = _meilen });
        NummeriereDias();
    }

    /// <summary>Setzt Nummer und Distanz jedes Dias.</summary>
    private void NummeriereDias()
    {
        // Slide i is given `positions[i]`, derived from the slide count and the total kilometres.
        var positionen = VideoBildfolge.DiaPositionen(Dias.Count, _gesamtKm);
        for (var i = 0; i < Dias.Count; i++)
        {
            Dias[i].Index = i;
            Dias[i].DistanzKm = positionen[i];
        }
    }

    [RelayCommand(CanExecute = nameof(HatDias))]
    private void ClearSlideShow() => Dias.Clear();
    private bool HatDias => Dias.Count > 0;

    [RelayCommand]
    private void RemoveSlide(VideoDia? dia)
    {
        if (dia != null) Dias.Remove(dia);
    }

    [RelayCommand(CanExecute = nameof(HatFahrzeugBilder))]
    private void AddVehicleImages() => DiasHinzufuegen(FahrzeugBilder);
    public bool HatFahrzeugBilder => FahrzeugBilder.Count > 0;

    [RelayCommand(CanExecute = nameof(GibtEsEinVideo))]
    private void OpenVideoPlayer()
    {
        // No previous video means nothing is opened.
        var pfad = MainWindowViewModel.LetztesVideo();
        if (pfad != null) DateiOeffnen?.Invoke(pfad);
    }

    /// <summary>
    /// Re-checked on every read.
    /// </summary>
    public bool GibtEsEinVideo => MainWindowViewModel.LetztesVideo() != null;

    public string? TooltipPlayVideo
        => GibtEsEinVideo ? null : Loc.Instance["Vid_Tooltip_NoVideoYet"];

    [RelayCommand]
    private void CreateVideo()
    {
        // Both buttons save the lists; only `Ergebnis` differs.
        SichereListen();
        Ergebnis = true;
        CloseAction?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        SichereListen();
        Ergebnis = false;
        CloseAction?.Invoke();
    }

    public const string VideoFollowVehicleKey = "VideoOptionsFollowVehicle";

    public const string OnlineHilfe = "https://www.route-video.example/video-options";

    [RelayCommand]
    private void ShowOnlineHelp() => Helpers.Hilfe.Oeffne(OnlineHilfe);

    private void SichereListen()
    {
        // Slide paths are joined with "|", and `StelleListenWiederHer` splits them the same way.
        _settings.Set("VideoOptionsSlideList", string.Join("|", Dias.Select(d => d.Pfad)));
        // Nur Datenbank-POIs (Id > 0) werden gemerkt.
        _settings.Set("VideoOptionsPOILIst", string.Join("|", Pois.Where(p => p.Id > 0).Select(p => p.Id.ToString(CultureInfo.InvariantCulture))));
        // Records the element, so lists for another element are not restored.
        _settings.Set("VideoOptionsItemKey", _elementSchluessel);
        _settings.Save();
        // The image store is saved as well, and it takes precedence on restore.
        SichereBilder();
    }

    /// <summary>
    /// Restores from the image store first. The pipe-separated settings are used only when they
    /// belong to this element; otherwise they are cleared.
    /// </summary>
    private void StelleListenWiederHer()
    {
        try
        {
            // Gibt es einen Stand im Bilderspeicher für das Element, stellt er die Listen wieder her.
            if (StelleBilderWiederHer())
                return;

            // Die gespeicherten Listen gelten nur für dasselbe Element; sonst werden sie geleert.
            if (!string.Equals(_settings.Get<string?>("VideoOptionsItemKey"), _elementSchluessel, StringComparison.Ordinal))
            {
                _settings.Set("VideoOptionsSlideList", string.Empty);
                _settings.Set("VideoOptionsPOILIst", string.Empty);
                return;
            }

            // Empty entries from leading, trailing or double pipes are dropped.
            var slides = (_settings.Get<string?>("VideoOptionsSlideList") ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries);
            DiasHinzufuegen(slides);

            // Die POIs werden über ihre Ids aus der Datenbank geholt.
            if (_db != null)
            {
                // Ids that fail to parse become -1 and are filtered out with the zero ids.
                var ids = (_settings.Get<string?>("VideoOptionsPOILIst") ?? string.Empty)
                    .Split('|', StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : -1)
                    .Where(i => i > 0)
                    .ToList();
                // Restored POIs are re-inserted, so each gets a station and sort position on this
                // route.
                if (ids.Count > 0)
                    foreach (var poi in _db.Pois.GetByIds(ids))
                        RechtsHinzufuegen(new VideoPoi(poi, VideoBildQuelle.Datenbank));
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged. Whatever had been restored before the error stays in the
            // lists.
            DebugLog.Write("[Video] Listen nicht wiederherstellbar: " + ex.Message);
        }
    }

    /// <summary>
    /// Writes one setting and saves right away, so a closed dialog keeps every choice.
    /// </summary>
    private void Speichern<T>(string key, T value) { _settings.Set(key, value); _settings.Save(); }

    /// <summary>
    /// Stores the integer form of the option's inner value, which the constructor reads back.
    /// </summary>
    partial void OnCockpitChanged(VideoAuswahl<CockpitBreitenOption> value) => Speichern("CockpitWidthEnum", (int)value.Wert.Wert);

    partial void OnKartenmodusChanged(MapModeDescriptor? value)
    {
        if (value == null) return;
        Speichern("VideoOptionsMapMode", (int)value.Mode);
        // Also switches the live map to the chosen mode.
        _map.TrySelectMode(value);
    }

    partial void OnSymbolChanged(VideoSymbol? value)
    {
        if (value != null) Speichern("CurrentAnimationSymbol", value.Name);
    }

    partial void OnStandbildAnfangChanged(VideoAuswahl<int> value) => Speichern("StillImageSecondsStart", value.Wert);

    partial void OnStandbildEndeChanged(VideoAuswahl<int> value) => Speichern("StillimageSecondsEnd", value.Wert);

    partial void OnFarbeChanged(VideoFarbe value) => Speichern("VideoOptionsLineColorIndex", value.Index);

    /// <summary>
    /// Both values are written before one save.
    /// </summary>
    partial void OnLinienartChanged(VideoLinie value)
    {
        _settings.Set("VideoOptionsLineWidth", value.Breite);
        _settings.Set("VideoOptionsLineOpacity", value.Deckkraft);
        _settings.Save();
    }

    /// <summary>
    /// The speed is the step size, so the play time changes with it.
    /// </summary>
    partial void OnGeschwindigkeitChanged(VideoAuswahl<int> value)
    {
        Speichern("VideoAnimationSkipFactor", value.Wert);
        BerechneSpielzeit();
    }

    partial void OnBildrateChanged(VideoAuswahl<int> value)
    {
        // Saves the new frame rate and recomputes the play time, which depends on it.
        Speichern("VideoFrameRate", value.Wert);
        BerechneSpielzeit();
    }

    partial void OnSetMapBoundsManuallyChanged(bool value) => Speichern("SetMapBoundsManually", value);

    partial void OnIsTrackOrRouteInfoVisibleChanged(bool value) => Speichern("VideoOptionsShowTrackOrRouteInfo", value);

    partial void OnIsFullScreenChanged(bool value) => Speichern("VideoOptionsIsFullScreen", value);
}
