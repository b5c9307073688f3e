/*
 * Keeps the dialog's two image lists: the slide list and the POI list of images along the route.
 * The POI list is always ordered by each image's kilometre on the route. Images come from a
 * corridor search in the database, the map's POIs, the user's own geotagged files and a Street
 * View search. The Street View search is gated by the pro check and by `_sperre`, which records
 * whether a search has already been made. After most changes, `SichereBilder` stores both lists
 * and that flag in the image store under the element key. The flag is also stored under the
 * context's coarse key and for the owner's session.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.Services.Video;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Core.Video;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Video;

/// <summary>
/// Die Bildlisten des Video-Dialogs: die Poi-Spalte (Bilder entlang der Strecke aus Datenbank, Karte, eigenen Dateien und
/// Street View) und die Dia-Spalte. Beide werden je Element im Bilderspeicher gesichert.
/// </summary>
public sealed partial class VideoOptionsViewModel
{
    /// <summary>
    /// Changing the selected slide re-evaluates both move commands, because their CanExecute
    /// depends on its index.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(MoveSlideUpCommand), nameof(MoveSlideDownCommand))]
    private VideoDia? _gewaehltesDia;

    /// <summary>
    /// Settings key for the search corridor width in kilometres. `SearchPois` uses 10 when the key
    /// is unset and 5 when the value is zero or negative.
    /// </summary>
    public const string Pois_SuchAbstandKey = "POISearchDistance";

    [ObservableProperty]
    private bool _isStreetViewSucheAktiv;

    [ObservableProperty]
    private int _streetViewFortschritt;

    /// <summary>
    /// Stays null until `BilderKontextSetzen` runs. Until then `SichereBilder` stores no name or
    /// coordinates and skips saving the lock.
    /// </summary>
    private VideoBilderKontext? _kontext;

    public ObservableCollection<VideoPoi> Pois { get; } = [];
    /// <summary>Die Pois der Karte, vom Aufrufer gesetzt.</summary>
    public IReadOnlyList<POI> KartenPois { get; set; } = Array.Empty<POI>();
    /// <summary>
    /// A field initializer, so it runs before the constructor. `SpeicherOrdnerUeberschreiben` must
    /// therefore be set before the view model is created.
    /// </summary>
    private BilderSpeicher _speicher = new(SpeicherOrdnerUeberschreiben);
    /// <summary>
    /// Starts as "not yet searched". `BilderKontextSetzen` and `StelleBilderWiederHer` replace it
    /// with a lock built from the stored flag.
    /// </summary>
    private StreetViewSuchSperre _sperre = new(false);
    /// <summary>
    /// Cumulative kilometres per route point. It stays empty until `InitialisiereBilder` fills it,
    /// and `RechtsHinzufuegen` projects images onto the route with it.
    /// </summary>
    private double[] _kumKm = [];

    /// <summary>
    /// Called afresh on every check, so a changed key or licence takes effect on the next query.
    /// </summary>
    public Func<bool> IstPro { get; set; } = () => ProFeatures.IsAllowedWithOwnKey(MapApiKeys.PersonalGoogleKey);
    /// <summary>
    /// Creates a new search object for each run; `SearchStreetView` reads that object's
    /// `BildAbrufe` after it finishes.
    /// </summary>
    public Func<BilderStreetViewSuche> SucheFabrik { get; set; } = () => new BilderStreetViewSuche(null, null, null, null);

    [ObservableProperty]
    private int _streetViewFortschrittMax = 1;

    public ObservableCollection<VideoDia> Dias { get; } = [];

    [RelayCommand(CanExecute = nameof(KannHoch))]
    private void MoveSlideUp() => VerschiebeDia(-1);
    /// <summary>
    /// Moving up needs a selected slide that is not already first.
    /// </summary>
    private bool KannHoch => GewaehltesDia != null && Dias.IndexOf(GewaehltesDia) > 0;

    [RelayCommand(CanExecute = nameof(KannRunter))]
    private void MoveSlideDown() => VerschiebeDia(1);
    private bool KannRunter
    {
        // With nothing selected the index is -1, so the command is disabled.
        get { var i = GewaehltesDia != null ? Dias.IndexOf(GewaehltesDia) : -1; return i >= 0 && i < Dias.Count - 1; }
    }

    /// <summary>
    /// `richtung` is -1 or +1. Example: with three slides and the last one selected, +1 gives 3,
    /// which is not below `Dias.Count`, so nothing moves.
    /// </summary>
    private void VerschiebeDia(int richtung)
    {
        if (GewaehltesDia is not { } dia) return;
        var alt = Dias.IndexOf(dia);
        var neu = alt + richtung;
        if (alt < 0 || neu < 0 || neu >= Dias.Count) return;
        // Move raises CollectionChanged, and the constructor's handler then renumbers every slide,
        // so `Index` and `DistanzKm` follow the new order.
        Dias.Move(alt, neu);
        GewaehltesDia = dia;              // Auswahl nach dem Verschieben wiederherstellen.
        // The selection is the same object, so its setter may raise nothing. Notifying directly
        // makes both commands reflect the new index.
        MoveSlideUpCommand.NotifyCanExecuteChanged();
        MoveSlideDownCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Reiht ein Bild nach seinem Kilometer an der Strecke ein; Bilder ohne Pfad und doppelte Bilder werden
    /// übergangen.</summary>
    public bool RechtsHinzufuegen(VideoPoi bild)
    {
        // Images without a path are never listed.
        if (string.IsNullOrWhiteSpace(bild.BildPfad)) return false;
        // A duplicate is the same instance or the same path ignoring case. The same file arriving
        // from a second source is therefore rejected.
        if (Pois.Any(p => ReferenceEquals(p, bild) || string.Equals(p.BildPfad, bild.BildPfad, StringComparison.OrdinalIgnoreCase))) return false;
        bild.Meilen = _meilen;
        // Projects the image's location onto the route using `_kumKm`. `SegmentAnfaenge`
        // recomputes this for every listed image.
        bild.StationKm = BildVerteilung.Station(_linie, _kumKm, bild.Ort).Km;
        var position = 0;
        while (position < Pois.Count && Pois[position].StationKm <= bild.StationKm) position++;
        Pois.Insert(position, bild);
        return true;
    }

    [RelayCommand(CanExecute = nameof(KannPoisSuchen))]
    private async Task SearchPois()
    {
        // Without a database there is nothing to search; `KannPoisSuchen` keeps the command
        // disabled in that case.
        if (_db == null) return;
        try
        {
            var km = _settings.Get<double>(Pois_SuchAbstandKey, 10);
            if (km <= 0) km = 5;
            // Finds database POIs within `km` of the route line.
            var gefunden = PoiCorridorSearch.FindAlongLine(_db, null, _linie, km, null, null);
            var hinzu = 0;
            // Only POIs that have an image whose attachment file exists on disk are offered.
            foreach (var poi in gefunden.Where(p => p.HasImage && File.Exists(p.AttachmentFullPath)))
                if (RechtsHinzufuegen(new VideoPoi(poi, VideoBildQuelle.Datenbank))) hinzu++;
            // The message also appears when every hit was already in the list.
            if (hinzu == 0 && MeldenAsync != null) await MeldenAsync(Loc.Instance["VidB_Message_NoPoisWithImage"]);
        }
        catch (Exception ex)
        {
            // The full exception goes to the log, and only its message is shown to the user.
            DebugLog.Write($"[Video] POI-Suche fehlgeschlagen: {ex}");
            if (MeldenAsync != null) await MeldenAsync(ex.Message);
        }
    }
    private bool KannPoisSuchen => _db != null && _linie.Count > 0;

    [RelayCommand]
    private async Task AddPoisFromMap()
    {
        var hinzu = 0;
        // Unlike the database search, map POIs must also have a location.
        foreach (var poi in KartenPois.Where(p => p.HasImage && p.HasLocation && File.Exists(p.AttachmentFullPath)))
            if (RechtsHinzufuegen(new VideoPoi(poi, VideoBildQuelle.Karte))) hinzu++;
        if (hinzu == 0 && MeldenAsync != null) await MeldenAsync(Loc.Instance["VidB_Message_NoMapPoisWithImage"]);
    }

    /// <summary>Eigene Bilddateien: eingereiht wird nur, was einen GPS-Ort trägt; die übrigen werden gemeldet.</summary>
    [RelayCommand]
    private async Task AddRightImageFiles()
    {
        // Without a file picker the command does nothing.
        if (RechteBilderWaehlenAsync == null) return;
        var gewaehlt = await RechteBilderWaehlenAsync();
        var ohneOrt = new List<string>();
        // Missing files are skipped silently. Files without a GPS location are collected and
        // reported together in a single message.
        foreach (var pfad in gewaehlt.Where(File.Exists))
        {
            var ort = BilderLader.GpsLage(pfad);
            if (ort == null)
            {
                ohneOrt.Add(Path.GetFileName(pfad));
                continue;
            }
            // Duplicates are dropped silently, because the result of `RechtsHinzufuegen` is not
            // checked here.
            RechtsHinzufuegen(new VideoPoi(new VideoRechtsEintrag { Name = Path.GetFileName(pfad), Pfad = pfad, Latitude = ort.Latitude, Longitude = ort.Longitude, Quelle = VideoBildQuelle.Datei }));
        }
        if (ohneOrt.Count > 0 && MeldenAsync != null)
            await MeldenAsync(string.Format(Loc.Instance["VidB_Message_NoGps"], string.Join(", ", ohneOrt)));
    }

    [RelayCommand(CanExecute = nameof(KannRechtsLeeren))]
    private void ClearPoiList()
    {
        Pois.Clear();
        // Tells the lock that the list now holds zero images, then refreshes the Street View state
        // and persists it.
        _sperre.NutzerHatEntfernt(0);
        MeldeStreetView();
        ClearPoiListCommand.NotifyCanExecuteChanged();
        SichereBilder();
    }
    /// <summary>
    /// Also enabled on an empty list once a Street View search has finished, so the lock can still
    /// be told the list was emptied.
    /// </summary>
    private bool KannRechtsLeeren => Pois.Count > 0 || (_sperre.BereitsGesucht && !_sperre.Laeuft);

    /// <summary>Ein einzelnes Bild aus der Liste nehmen.</summary>
    [RelayCommand]
    private void RemovePoi(VideoPoi? poi)
    {
        // An image that is not in the list triggers no notifications.
        if (poi == null || !Pois.Remove(poi)) return;
        _sperre.NutzerHatEntfernt(Pois.Count);
        MeldeStreetView();
        ClearPoiListCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Derived from the lock and the pro status on each read, so `MeldeStreetView` must raise its
    /// change.
    /// </summary>
    public StreetViewSuchZustand StreetViewZustand => _sperre.Zustand(IstPro());
    /// <summary>
    /// True for users without pro, so the view can mark Street View as premium.
    /// </summary>
    public bool StreetViewIstPremium => !IstPro();
    /// <summary>
    /// Any state not listed here gets the general Street View tooltip.
    /// </summary>
    public string StreetViewTooltip => StreetViewZustand switch
    {
        StreetViewSuchZustand.NurPro => Loc.Instance["VidB_Tooltip_StreetViewProOnly"],
        StreetViewSuchZustand.Gesperrt => Loc.Instance["VidB_Tooltip_StreetViewLocked"],
        StreetViewSuchZustand.Laeuft => Loc.Instance["VidB_Tooltip_StreetViewRunning"],
        _ => Loc.Instance["VidB_Tooltip_StreetView"],
    };

    /// <summary>
    /// These three properties have no backing field, so their changes are raised here after any
    /// change to the lock, the list or the search.
    /// </summary>
    private void MeldeStreetView()
    {
        SearchStreetViewCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(StreetViewZustand));
        OnPropertyChanged(nameof(StreetViewTooltip));
        OnPropertyChanged(nameof(StreetViewIstPremium));
    }

    /// <summary>
    /// The stored count is clamped to between 1 and 20. For example, 50 becomes 20, 0 becomes 1,
    /// and an unset value gives 12.
    /// </summary>
    public int StreetViewAnzahl => Math.Clamp(_settings.Get(StreetViewAnzahlKey, StreetViewAnzahlVorgabe), 1, 20);

    /// <summary>Suchpunkte entlang der Strecke, jeweils mit der Fahrtrichtung als Blickrichtung.</summary>
    public IReadOnlyList<StreetViewSuchPunkt> StreetViewSuchPunkte()
        => BildVerteilung.SuchPunkte(_kumKm, StreetViewAnzahl)
            .Select(i => new StreetViewSuchPunkt(_linie[i].Latitude,
                _linie[i].Longitude,
                (int)Math.Round(BildVerteilung.Fahrtrichtung(_linie, i)) % 360)).ToList();

    /// <summary>
    /// The run is: pro check, search points, user confirmation, lock check, search, then adding the
    /// hits. The `finally` block always ends the lock and saves the lists.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannStreetViewSuchen))]
    private async Task SearchStreetView()
    {
        // Users without pro get the pro hint instead of a search.
        if (!IstPro())
        {
            if (ProHinweisAsync != null) await ProHinweisAsync();
            return;
        }
        var punkte = StreetViewSuchPunkte();
        if (punkte.Count == 0) return;
        // The confirmation shows the number of points. If no confirmation delegate is set, the
        // search proceeds without asking.
        if (BestaetigenAsync != null && !await BestaetigenAsync(
                string.Format(Loc.Instance["VidB_Confirm_StreetView"], punkte.Count))) return;
        // The lock is asked last, so a refused search changes nothing visible.
        if (!_sperre.Beginne(IstPro())) return;

        IsStreetViewSucheAktiv = true;
        StreetViewFortschritt = 0;
        StreetViewFortschrittMax = punkte.Count;
        MeldeStreetView();
        // Kept in a field so `CancelStreetView` can cancel the running search.
        _svAbbruch = new CancellationTokenSource();
        var gefunden = 0;
        var bezahlt = 0;

        try
        {
            var suche = SucheFabrik();
            // Each progress report sets the progress value directly.
            var fortschritt = new Progress<int>(n => StreetViewFortschritt = n);
            var treffer = await suche.SucheAsync(punkte, fortschritt, _svAbbruch.Token);
            // Read only after the search returns. If the search throws, `bezahlt` stays 0 when it
            // is passed to `Beende`.
            bezahlt = suche.BildAbrufe;
            // Each hit becomes its own entry carrying its heading. Hits whose file path is already
            // in the list are not counted in `gefunden`.
            foreach (var b in treffer)
                if (RechtsHinzufuegen(new VideoPoi(new VideoRechtsEintrag
                        {
                            Name = string.Format(Loc.Instance["VidB_Text_StreetViewName"], b.Heading),
                            Pfad = b.Datei,
                            Latitude = b.Latitude,
                            Longitude = b.Longitude,
                            Quelle = VideoBildQuelle.StreetView,
                            Heading = b.Heading,
                        }))) gefunden++;
        }
        catch (OperationCanceledException) { DebugLog.Write("[Video] Street-View-Suche abgebrochen."); }
        catch (Exception ex)
        { DebugLog.Write($"[Video] Street-View-Suche fehlgeschlagen: {ex}"); if (MeldenAsync != null) await MeldenAsync(ex.Message); }
        finally
        {
            // Runs on success, cancellation and failure alike, so the lock always learns the
            // outcome.
            _sperre.Beende(bezahlt, gefunden);
            ClearPoiListCommand.NotifyCanExecuteChanged();
            IsStreetViewSucheAktiv = false;
            // Clearing the field turns later `CancelStreetView` calls into no-ops.
            _svAbbruch?.Dispose(); _svAbbruch = null;
            MeldeStreetView();
            SichereBilder();
        }

        // Runs after the `finally` block, so it also fires after a cancellation that added no
        // images.
        if (gefunden == 0 && MeldenAsync != null) await MeldenAsync(Loc.Instance["VidB_Message_NoStreetView"]);
    }
    /// <summary>
    /// Needs at least two route points as well as the lock's consent.
    /// </summary>
    private bool KannStreetViewSuchen => _linie.Count > 1 && _sperre.KannSuchen(IstPro());

    [RelayCommand]
    private void CancelStreetView()
    { try { _svAbbruch?.Cancel(); } catch (ObjectDisposedException) { } }

    /// <summary>Street-View-Suche dieser Sitzung (Analyse).</summary>
    internal StreetViewSuchSperre Sperre => _sperre;

    /// <summary>Sichert beide Bildlisten samt Street-View-Sperre im Bilderspeicher des Elements.</summary>
    private void SichereBilder()
    {
        // Stores the slide paths, the POI entries and the Street View flag. Without a context, the
        // name and coordinate fields are stored as null.
        _speicher.Speichere(_elementSchluessel, new VideoBilderStand
        {
            Links = Dias.Select(d => d.Pfad).ToList(),
            Rechts = Pois.Select(p => p.Eintrag).ToList(),
            StreetViewGesucht = _sperre.BereitsGesucht,
            Schluessel = _elementSchluessel,
            Name = _kontext?.Name,
            StartLat = _kontext?.Start?.Latitude,
            StartLon = _kontext?.Start?.Longitude,
            ZielLat = _kontext?.Ziel?.Latitude,
            ZielLon = _kontext?.Ziel?.Longitude,
            LaengeKm = _kontext?.LaengeKm,
            MitteLat = _kontext?.Mitte?.Latitude,
            MitteLon = _kontext?.Mitte?.Longitude,
        });
        // Stores the flag under the coarse key and for the owner's session as well, so it is still
        // set in `BilderKontextSetzen`.
        if (_kontext != null)
        {
            _speicher.SpeichereSperre(_kontext.GrobSchluessel, _kontext.LaengeKm, _kontext.Mitte, _sperre.BereitsGesucht);
            BilderKennung.SetzeSitzungsSperre(_kontext.Besitzer, _sperre.BereitsGesucht);
        }
    }

    /// <summary>Setzt den Kontext des Elements. Gibt es für das Element noch keinen Stand, werden die Listen eines ähnlichen
    /// Elements übernommen; eine bereits erfolgte Street-View-Suche bleibt gesperrt.
    /// </summary>
    public void BilderKontextSetzen(VideoBilderKontext kontext)
    {
        _kontext = kontext;
        // The flags are only ever OR-ed together, so once a Street View search is recorded, it
        // stays recorded.
        var gesucht = _sperre.BereitsGesucht;
        // Lists are adopted from a similar element only when nothing is stored under this
        // element's own key.
        if (_speicher.Lade(_elementSchluessel) == null)
        {
            var aehnlicher = _speicher.SucheAehnlich(kontext.Name, kontext.Start, kontext.Ziel, kontext.LaengeKm, kontext.Mitte, 5);
            if (aehnlicher != null)
            {
                DebugLog.Write("[Video] Bildlisten uebernommen von " + aehnlicher.Schluessel + ".");
                // The adopted lists replace the current lists rather than being added to them.
                Dias.Clear();
                Pois.Clear();
                DiasHinzufuegen(aehnlicher.Links);
                // Entries whose files are gone are skipped. `RechtsHinzufuegen` recomputes each
                // entry's station on this route.
                foreach (var e in aehnlicher.Rechts.Where(e => File.Exists(e.Pfad)))
                    RechtsHinzufuegen(new VideoPoi(e));
                gesucht |= aehnlicher.StreetViewGesucht;
            }
        }
        gesucht |= _speicher.LadeSperre(kontext.GrobSchluessel, kontext.LaengeKm, kontext.Mitte)
                   || BilderKennung.SitzungGesperrt(kontext.Besitzer);
        // The lock is replaced only when the flag differs, so an unchanged lock keeps its current
        // state.
        if (gesucht != _sperre.BereitsGesucht) _sperre = new StreetViewSuchSperre(gesucht);
        MeldeStreetView();
        ClearPoiListCommand.NotifyCanExecuteChanged();
        // Saves at once, so from now on `StelleBilderWiederHer` finds a stored state for the
        // element.
        SichereBilder();
    }

    /// <summary>Stellt die beiden Bildlisten aus dem Bilderspeicher des Elements wieder her; false, wenn es keinen Stand gibt.</summary>
    private bool StelleBilderWiederHer()
    {
        // Adds to the current lists without clearing them first. The constructor calls it while
        // both lists are still empty.
        var stand = _speicher.Lade(_elementSchluessel);
        if (stand == null) return false;
        DiasHinzufuegen(stand.Links);
        foreach (var e in stand.Rechts.Where(e => File.Exists(e.Pfad)))
            RechtsHinzufuegen(new VideoPoi(e));
        // The lock is rebuilt from the stored flag, whatever its current state.
        _sperre = new StreetViewSuchSperre(stand.StreetViewGesucht);
        MeldeStreetView();
        return true;
    }
}
