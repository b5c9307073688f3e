using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Trackpunkt-Editor: die Punkte des bearbeiteten Tracks als Liste, Auswahl per Liste oder
/// Kartenklick, Löschen (Auswahl, davor, dazwischen, danach), Höhe für alle Punkte um 1 m
/// (mit Alt 10 m) heben/senken und Zeitstempel ab dem gewählten Punkt verschieben.
/// Jede Änderung wirkt direkt auf den Track und wird über <see cref="Changed"/> gemeldet.
/// </summary>
public partial class TrackEditorViewModel : ObservableObject
{
    /// <summary>
    /// Ein Klick auf die Karte wählt den nächsten Trackpunkt, wenn er höchstens so weit
    /// (in Metern) entfernt ist.
    /// </summary>
    private const double KlickToleranzMeter = 500;

    private const string AutoZoomKey = "IsAutoZoomEnabled";

    private GpxTrack? _track;

    /// <summary>Die Punkte des geladenen Tracks, in Trackreihenfolge.</summary>
    public ObservableCollection<EditTrackPointViewModel> TrackPoints { get; } = new();

    /// <summary>Der eine gewählte Punkt; null, wenn keiner oder mehrere gewählt sind.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedTrackPoint))]
    private EditTrackPointViewModel? _selectedTrackPoint;

    /// <summary>Die neue Zeit des gewählten Punkts für „Zeitstempel anpassen“.</summary>
    [ObservableProperty]
    private DateTime? _updatedTrackPointTime;

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private bool _isAutoZoomEnabled;

    /// <summary>
    /// Von der Ansicht beim Drücken eines Höhen-Knopfs gesetzt: mit Alt ist die Schrittweite 10 m.
    /// </summary>
    public bool IstAltGedrueckt { get; set; }

    public bool HasSelectedTrackPoint => SelectedTrackPoint != null;

    /// <summary>Der Editor soll geschlossen werden.</summary>
    public event Action? ClosedRequested;

    /// <summary>Der Track wurde geändert (Punkte gelöscht, Höhe oder Zeit verschoben).</summary>
    public event Action? Changed;

    /// <summary>Die Karte soll den Track zeigen.</summary>
    public event Action? CenterRequested;

    /// <summary>Die Auswahl hat sich geändert: die Markierungen auf der Karte nachziehen.</summary>
    public event Action? PinsChanged;

    /// <summary>Die Karte soll auf den Punkt (Breite, Länge) zentrieren.</summary>
    public event Action<double, double>? AutoZoomToPointRequested;

    public TrackEditorViewModel()
    {
        _isAutoZoomEnabled = Settings?.Get(AutoZoomKey, false) ?? false;
    }

    private static ISettingsService? Settings => App.Services?.GetService(typeof(ISettingsService)) as ISettingsService;

    partial void OnIsAutoZoomEnabledChanged(bool value)
    {
        // Die Wahl bleibt über einen Neustart erhalten.
        if (Settings is { } s)
        {
            s.Set(AutoZoomKey, value);
            s.Save();
        }
    }

    partial void OnIsVisibleChanged(bool value)
    {
        // Ausgeblendet leert die Liste samt Auswahl, eingeblendet baut sie neu auf.
        if (value)
            ReloadTrack();
        else
            LeereListe();
    }

    partial void OnSelectedTrackPointChanged(EditTrackPointViewModel? value)
    {
        // Ohne Auswahl gilt die aktuelle Zeit als Vorgabe, nie null.
        UpdatedTrackPointTime = value?.TimeDisplayValue ?? DateTime.Now;
    }

    /// <summary>Lädt einen Track in den Editor.</summary>
    public void LoadTrack(GpxTrack track)
    {
        _track = track;
        ReloadTrack();
    }

    /// <summary>Baut die Punktliste aus dem geladenen Track neu auf (nur sichtbar).</summary>
    public void ReloadTrack()
    {
        if (!IsVisible)
            return;
        LeereListe();
        if (_track == null)
            return;
        var zone = Aufzeichnungszeitzone();
        foreach (var punkt in _track.Segments.SelectMany(s => s.TrackPoints))
            TrackPoints.Add(NeuerPunkt(punkt, zone));
    }

    /// <summary>Meldet die Zeitanzeige aller Punkte neu (Zeitzonen-Schalter).</summary>
    public void AktualisiereZeitanzeige()
    {
        var zone = Aufzeichnungszeitzone();
        foreach (var p in TrackPoints)
            p.Anzeigezeitzone = zone;
    }

    /// <summary>
    /// Kartenklick: schaltet die Auswahl des nächstgelegenen Trackpunkts um, wenn er nah genug liegt.
    /// </summary>
    public void HandleMapClick(GeoLocation location)
    {
        if (TrackPoints.Count == 0)
            return;
        var naechster = TrackPoints
            .Select(p => (Punkt: p, Abstand: location.DistanceTo(new GeoLocation(p.TrackPoint.Latitude, p.TrackPoint.Longitude))))
            .MinBy(x => x.Abstand);
        if (naechster.Punkt != null && naechster.Abstand <= KlickToleranzMeter)
            naechster.Punkt.IsSelected = !naechster.Punkt.IsSelected;
    }

    /// <summary>
    /// Verschiebt den einen gewählten Punkt an <paramref name="ziel"/>; false, wenn nicht genau ein Punkt gewählt ist.
    /// </summary>
    public bool MoveSelectedTrackPointTo(GeoLocation ziel)
    {
        var gewaehlt = TrackPoints.Where(p => p.IsSelected).ToList();
        if (gewaehlt.Count != 1)
            return false;
        gewaehlt[0].SetzePosition(ziel.Latitude, ziel.Longitude);
        PinsChanged?.Invoke();
        Changed?.Invoke();
        return true;
    }

    [RelayCommand]
    private void Refresh() => CenterRequested?.Invoke();

    [RelayCommand]
    private void ClearSelection()
    {
        foreach (var p in TrackPoints.Where(p => p.IsSelected).ToList())
            p.IsSelected = false;
    }

    [RelayCommand]
    private void Close()
    {
        IsVisible = false;
        ClosedRequested?.Invoke();
    }

    [RelayCommand]
    private void DeleteSelected()
    {
        var geloescht = TrackPoints.Where(p => p.IsSelected).ToList();
        Loesche(geloescht);
    }

    /// <summary>Löscht alle Punkte bis einschließlich des letzten gewählten.</summary>
    [RelayCommand]
    private void DeleteBefore()
    {
        var letzter = TrackPoints.LastOrDefault(p => p.IsSelected);
        if (letzter == null)
            return;
        Loesche(TrackPoints.Take(TrackPoints.IndexOf(letzter) + 1).ToList());
    }

    /// <summary>Löscht vom ersten bis zum letzten gewählten Punkt (beide eingeschlossen).</summary>
    [RelayCommand]
    private void DeleteBetween()
    {
        var gewaehlt = TrackPoints.Where(p => p.IsSelected).ToList();
        // Ein Bereich braucht mindestens zwei gewählte Punkte.
        if (gewaehlt.Count < 2)
            return;
        int start = TrackPoints.IndexOf(gewaehlt[0]);
        int ende = TrackPoints.IndexOf(gewaehlt[^1]);
        Loesche(TrackPoints.Skip(start).Take(ende - start + 1).ToList());
    }

    /// <summary>Löscht alle Punkte ab einschließlich des letzten gewählten.</summary>
    [RelayCommand]
    private void DeleteAfter()
    {
        var letzter = TrackPoints.LastOrDefault(p => p.IsSelected);
        if (letzter == null)
            return;
        Loesche(TrackPoints.Skip(TrackPoints.IndexOf(letzter)).ToList());
    }

    [RelayCommand]
    private void IncreaseElevation() => VerschiebeHoehe(IstAltGedrueckt ? 10 : 1);

    [RelayCommand]
    private void DecreaseElevation() => VerschiebeHoehe(IstAltGedrueckt ? -10 : -1);

    /// <summary>
    /// Verschiebt die Zeit des gewählten Punkts und aller folgenden um den Unterschied zur
    /// eingegebenen Zeit (unverändert: um 5 Sekunden).
    /// </summary>
    [RelayCommand]
    private void UpdateTimeStamps()
    {
        try
        {
            if (SelectedTrackPoint is not { } gewaehlt || UpdatedTrackPointTime is not { } neu)
                return;
            int index = TrackPoints.IndexOf(gewaehlt);
            if (index < 0)
                return;
            var alt = gewaehlt.TimeDisplayValue ?? DateTime.Now;
            double sekunden = (neu - alt).TotalSeconds;
            if (sekunden == 0)
                sekunden = 5;
            // Ein Punkt ohne Zeit übernimmt die Zeit des Punkts davor.
            gewaehlt.TrackPoint.Time ??= DateTime.UtcNow;
            DateTime? vorher = null;
            for (int i = index; i < TrackPoints.Count; i++)
            {
                var tp = TrackPoints[i].TrackPoint;
                tp.Time ??= vorher;
                if (tp.Time.HasValue)
                    tp.Time = tp.Time.Value.AddSeconds(sekunden);
                vorher = tp.Time;
            }
            ReloadTrack();
            Changed?.Invoke();
        }
        catch (Exception ex)
        {
            DebugLog.Write("TrackEditorViewModel.UpdateTimeStamps failed: " + ex.Message);
        }
    }

    private void VerschiebeHoehe(int meter)
    {
        try
        {
            // Ein Punkt ohne Höhe endet bei 0.
            foreach (var p in TrackPoints)
                p.TrackPoint.Elevation = p.TrackPoint.Elevation + meter ?? 0;
            foreach (var p in TrackPoints)
                p.RefreshDisplay();
        }
        catch (Exception ex)
        {
            DebugLog.Write("TrackEditorViewModel.VerschiebeHoehe failed: " + ex.Message);
        }
        finally
        {
            Changed?.Invoke();
        }
    }

    private void Loesche(List<EditTrackPointViewModel> punkte)
    {
        if (punkte.Count == 0)
            return;
        foreach (var p in punkte)
        {
            p.IsSelected = false;
            TrackPoints.Remove(p);
            // Der Punkt verschwindet auch aus dem Track selbst.
            if (_track != null)
                foreach (var segment in _track.Segments)
                    if (segment.TrackPoints.Remove(p.TrackPoint))
                        break;
        }
        PinsChanged?.Invoke();
        Changed?.Invoke();
    }

    private EditTrackPointViewModel NeuerPunkt(GpxTrackPoint punkt, TimeZoneInfo? zone)
    {
        var vm = new EditTrackPointViewModel(punkt) { Anzeigezeitzone = zone };
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(EditTrackPointViewModel.IsSelected))
                AuswahlGeaendert(vm);
        };
        return vm;
    }

    private void AuswahlGeaendert(EditTrackPointViewModel punkt)
    {
        var gewaehlt = TrackPoints.Where(p => p.IsSelected).ToList();
        // Nur bei genau einem gewählten Punkt gibt es ein Ziel für die Zeitbearbeitung.
        SelectedTrackPoint = gewaehlt.Count == 1 ? gewaehlt[0] : null;
        PinsChanged?.Invoke();
        if (IsAutoZoomEnabled && punkt.IsSelected)
            AutoZoomToPointRequested?.Invoke(punkt.TrackPoint.Latitude, punkt.TrackPoint.Longitude);
    }

    private void LeereListe()
    {
        foreach (var p in TrackPoints.Where(p => p.IsSelected).ToList())
            p.IsSelected = false;
        TrackPoints.Clear();
        SelectedTrackPoint = null;
    }

    /// <summary>
    /// Die Zeitzone, in der der Track aufgezeichnet wurde (erster Punkt); null bei
    /// abgeschalteter Korrektur oder ohne Zuordnung.
    /// </summary>
    private TimeZoneInfo? Aufzeichnungszeitzone()
    {
        if (!TrackTimeZoneDisplay.IsEnabled || _track == null)
            return null;
        var p = _track.Segments.SelectMany(s => s.TrackPoints).FirstOrDefault();
        return p == null ? null : TrackTimeZoneHelper.TryResolveZone(p.Latitude, p.Longitude);
    }
}
