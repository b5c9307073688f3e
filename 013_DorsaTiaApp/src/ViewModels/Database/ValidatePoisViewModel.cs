using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core.Gpx;
using DorsaTia.App.Localization;
using DorsaTia.Core.Services;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Database;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.Elevation;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// View-Model des Dialogs „POIs validieren". Es kennt den oder die ausgewählten POIs, deren Kategorie, Description und
/// Comment, dazu die verfügbaren Kategorien und die Steuerung (Busy, Fortschritt). Neben Description/Comment lassen sich
/// Adresse, Höhe und Straße (Address, Elevation, RoadInfo) ermitteln.
/// </summary>
public partial class ValidatePoisViewModel : ViewModelBase
{
    private readonly IGeocodingService _geocoding;
    private readonly ElevationCalculator _elevation;
    private readonly IRoadNameResolver? _roadNames;

    /// <summary>
    /// Datenbank, aus der die Kategorien gelesen wurden und dessen PoiRepository die POIs persistiert.
    /// </summary>
    public TdDatabase Db { get; }

    /// <summary>
    /// Der einzelne, zu validierende POI.
    /// Bei mehreren gewählten POIs bleibt er <c>null</c> und der Dialog läuft im Batch-Modus.
    /// </summary>
    public POI? Poi { get; }

    /// <summary>
    /// Die ausgewählten POIs bei Mehrfachauswahl. <c>null</c> bei Einzelauswahl.
    /// </summary>
    public IReadOnlyList<POI>? Pois { get; }

    /// <summary>
    /// True bei Einzelauswahl (der POI ist geladen).
    /// </summary>
    public bool HasPoi => Poi != null;

    /// <summary>
    /// True bei Mehrfachauswahl.
    /// </summary>
    public bool HasPois => Pois is { Count: > 0 };

    /// <summary>
    /// Alle POI-Kategorien für das Dropdown.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<POICategory> Categories { get; } = [];

    [ObservableProperty]
    private POICategory? _category;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string _comment = string.Empty;

    [ObservableProperty]
    private bool _isModifyDescriptionEnabled;

    [ObservableProperty]
    private bool _isModifyCommentEnabled;

    [ObservableProperty]
    private bool _isValidateAddressEnabled;

    [ObservableProperty]
    private bool _isValidateElevationEnabled;

    [ObservableProperty]
    private bool _isValidateRoadInfoEnabled;

    [ObservableProperty]
    private bool _isBusy;

    /// <param name="db">Datenbank, Aus der die Kategorien gelesen und in die die POIs persistiert werden.</param>
    /// <param name="selected">Die zu bearbeitenden POIs.</param>
    /// <param name="geocoding">Reverse-Geocoding für die Adress-Validierung.</param>
    /// <param name="elevation">Elevation-Calculator für die Höhen-Validierung.</param>
    /// <param name="roadNames">Ermittelt den Straßennamen zur POI-Position.</param>
    public ValidatePoisViewModel(TdDatabase db, IReadOnlyList<POI> selected, IGeocodingService geocoding, ElevationCalculator elevation, IRoadNameResolver? roadNames = null)
    {
        Db = db;
        _geocoding = geocoding;
        _elevation = elevation;
        _roadNames = roadNames;

        foreach (POICategory category in db.PoiCategories.GetAll())
        {
            Categories.Add(category);
        }

        // With an empty selection, both Poi and Pois stay null and both commands remain disabled
        // until a category is chosen.
        if (selected.Count == 1)
        {
            Poi = selected[0];
            // If the POI's category is not among the loaded ones, Category stays null and
            // validate-all remains disabled.
            Category = Categories.FirstOrDefault(c => c.Id == Poi.POICategoryId);
            Description = Poi.Description ?? string.Empty;
            Comment = Poi.Comment ?? string.Empty;
        }
        else if (selected.Count > 1)
        {
            Pois = selected;
        }
    }

    /// <summary>
    /// True, wenn die Adress-Validierung verfügbar ist (ein Geocoding-Dienst ist vorhanden).
    /// </summary>
    public bool IsAddressValidationAvailable => _geocoding != null;

    /// <summary>
    /// True, wenn die Höhen-Validierung verfügbar ist.
    /// </summary>
    public bool IsElevationValidationAvailable => _elevation != null;

    /// <summary>
    /// True, wenn die Straße gewählt werden kann: ein Resolver ist vorhanden und der Comment wird nicht überschrieben.
    /// </summary>
    public bool IsRoadInfoSelectable => _roadNames != null && !IsModifyCommentEnabled;

    partial void OnCategoryChanged(POICategory? value)
    {
        // The validate-all command depends on a selected category, so it has to be re-evaluated
        // whenever the category changes.
        ValidateAllPoisCommand.NotifyCanExecuteChanged();
    }

    partial void OnIsModifyCommentEnabledChanged(bool value)
    {
        // IsRoadInfoSelectable depends on this flag, so the view must be notified when it changes.
        OnPropertyChanged(nameof(IsRoadInfoSelectable));
    }

    /// <summary>
    /// Anzahl der gespeicherten POIs.
    /// </summary>
    public int ChangedCount { get; private set; }

    /// <summary>
    /// Optionale Fortschrittsanzeige des Hosts.
    /// </summary>
    public IDatabaseProgress? Progress { get; set; }

    /// <summary>
    /// Schließt den zuletzt geöffneten Fortschrittsdialog, falls noch einer offen ist.
    /// </summary>
    public Func<Task>? CloseProgressAsync { get; set; }

    /// <summary>
    /// Zeigt eine einfache Meldung des Hosts an (Text, Titel).
    /// </summary>
    public Func<string, string, Task>? ShowMessageAsync { get; set; }

    /// <summary>
    /// Wird aufgerufen, wenn der Dialog geschlossen werden soll.
    /// </summary>
    public Action? CloseRequested { get; set; }

    /// <summary>
    /// Leert die Description.
    /// </summary>
    [RelayCommand]
    private void ClearDescription()
    {
        Description = string.Empty;
    }

    /// <summary>
    /// Leert den Comment.
    /// </summary>
    [RelayCommand]
    private void ClearComment()
    {
        Comment = string.Empty;
    }

    private bool CanValidateAll => Category != null;

    private bool CanValidateSelected => HasPoi || HasPois;

    /// <summary>
    /// Validiert die ausgewählten POIs bzw., ohne Mehrfachauswahl, alle POIs der gewählten Kategorie mit den in den
    /// Checkboxen gewählten Schritten (Texte, Address, Elevation, RoadInfo).
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanValidateAll))]
    private async Task ValidateAllPois()
    {
        // Without a multi-selection, this reads every POI of the selected category from the
        // database, not just the loaded one.
        List<POI> pois = HasPois ? this.Pois!.ToList() : Category != null ? Db.Pois.GetByCategory(Category.Id) : [];
        await RunAllAsync(pois);
    }

    /// <summary>
    /// Validiert den einzelnen bzw. die ausgewählten POIs.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanValidateSelected))]
    private async Task ValidateSelectedPois()
    {
        // CanValidateSelected guarantees that either Poi or Pois is set here.
        List<POI> pois = HasPoi ? [Poi!] : this.Pois!.ToList();
        await RunSelectedAsync(pois);
    }

    /// <summary>
    /// Läuft die gewählten Validierungen für alle gegebenen POIs; die Höhen werden dabei paketweise ermittelt.
    /// </summary>
    private async Task RunAllAsync(List<POI> pois)
    {
        // An empty list closes the dialog without saving or opening any progress display.
        if (pois.Count == 0)
        {
            CloseRequested?.Invoke();
            return;
        }

        // This guard keeps a second click from starting a parallel run while one is still active.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // Texte/Adresse, Straße und Höhen zählen je POI einmal zum Gesamt; die Höhen laufen in Paketen.
            bool hoehen = IsValidateElevationEnabled && _elevation != null;
            bool strasse = IsValidateRoadInfoEnabled && !IsModifyCommentEnabled && _roadNames != null;
            // Each enabled pass adds one unit per POI, so 120 POIs with road names and elevations
            // give a total of 360. The road step counts all POIs even though only POIs with a
            // location reach it, so the reported index can stay below the total.
            int total = pois.Count + (hoehen ? pois.Count : 0) + (strasse ? pois.Count : 0);
            int index = 0;
            Progress?.Open(Loc.Instance["Db_Progress_ProcessingPOIs"], total);
            foreach (POI poi in pois)
            {
                Melde(++index, total);
                // The cancel check comes after the report, so the cancelled POI is counted but not
                // processed.
                if (Progress?.IsCancellationRequested == true)
                {
                    break;
                }
                UebernimmTexte(poi);
                if (poi.HasLocation)
                {
                    await ErmittleAdresseAsync(poi);
                    if (strasse)
                    {
                        Melde(++index, total);
                        await ErmittleStrasseAsync(poi);
                    }
                }
            }
            // Elevations run after the per-POI loop, in batches over the whole list. POIs without
            // a location are filtered out inside each batch, so a batch may send fewer points than
            // its size.
            if (hoehen)
            {
                if (Progress?.IsCancellationRequested != true)
                {
                    foreach (List<POI> paket in InPaketen(pois, ElevationBatchSize))
                    {
                        // The index is advanced by the full batch size before the request, so the
                        // display shows the batch as done while it is still being fetched. With
                        // 200 POIs and a batch size of 80, the steps are 80, 160 and 200.
                        index += paket.Count;
                        Melde(index, total);
                        await ErmittleHoehenAsync(paket);
                        if (Progress?.IsCancellationRequested == true)
                        {
                            break;
                        }
                    }
                }
            }
            // Saving is reached after a cancel as well, but Speichere returns early then. None of
            // the edits made in memory before the cancel are written.
            Speichere(pois);
            CloseRequested?.Invoke();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"ValidatePoisViewModel.RunAllAsync failed: {ex}");
            if (ShowMessageAsync != null)
            {
                await ShowMessageAsync(ex.Message, Loc.Instance["Db_Text_Error"]);
            }
        }
        finally
        {
            IsBusy = false;
            // The progress dialog is closed even after an error or a cancel.
            if (CloseProgressAsync != null)
            {
                await CloseProgressAsync();
            }
        }
    }

    /// <summary>
    /// Läuft die gewählten Validierungen für die ausgewählten POIs. Bei einem einzigen POI fällt der Fortschritt weg,
    /// sonst wird jeder POI gemeldet.
    /// </summary>
    private async Task RunSelectedAsync(List<POI> pois)
    {
        if (pois.Count == 0)
        {
            CloseRequested?.Invoke();
            return;
        }

        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // A single POI runs without a progress dialog, so it cannot be cancelled.
            if (pois.Count == 1)
            {
                await ValidatePoiAsync(pois[0]);
            }
            else
            {
                int index = 0;
                Progress?.Open(Loc.Instance["Db_Progress_ProcessingPOIs"], pois.Count);
                foreach (POI poi in pois)
                {
                    ++index;
                    Melde(index, pois.Count);
                    if (Progress?.IsCancellationRequested == true)
                    {
                        break;
                    }
                    await ValidatePoiAsync(poi);
                }
            }
            Speichere(pois);
            CloseRequested?.Invoke();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"ValidatePoisViewModel.RunSelectedAsync failed: {ex}");
            if (ShowMessageAsync != null)
            {
                await ShowMessageAsync(ex.Message, Loc.Instance["Db_Text_Error"]);
            }
        }
        finally
        {
            IsBusy = false;
            if (CloseProgressAsync != null)
            {
                await CloseProgressAsync();
            }
        }
    }

    private void Melde(int index, int count)
    {
        Progress?.Report($"{Loc.Instance["Db_Progress_ProcessingPOIs"]} {index}/{count}", index);
    }

    /// <summary>
    /// Speichert die POIs, sofern der Anwender den Vorgang nicht abbrach.
    /// Sonst bleibt die Datenbank unberührt.
    /// </summary>
    private void Speichere(List<POI> pois)
    {
        // A cancelled run writes nothing, and ChangedCount keeps its previous value.
        if (Progress?.IsCancellationRequested == true)
        {
            return;
        }
        // The whole list is written, not only the POIs that actually changed. ChangedCount
        // therefore counts every POI that was processed.
        Db.Pois.UpdateMany(pois);
        ChangedCount = pois.Count;
    }

    /// <summary>
    /// Anzahl der POIs je Höhenanfrage.
    /// </summary>
    public const int ElevationBatchSize = 80;

    /// <summary>
    /// Teilt die POI-Liste nach der Reihenfolge in Pakete der gegebenen Größe.
    /// </summary>
    public static IEnumerable<List<POI>> InPaketen(IReadOnlyList<POI> pois, int groesse)
    {
        // The check runs only when enumeration starts, because this is an iterator method.
        if (groesse <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(groesse));
        }
        for (int i = 0; i < pois.Count; i += groesse)
        {
            // The last batch holds the remainder. With 170 POIs and a size of 80, the batches hold
            // 80, 80 and 10. An empty list yields no batch.
            yield return pois.Skip(i).Take(groesse).ToList();
        }
    }

    /// <summary>
    /// Wendet die gewählten Validierungen auf einen einzelnen POI an.
    /// </summary>
    public async Task ValidatePoiAsync(POI poi)
    {
        UebernimmTexte(poi);
        if (!poi.HasLocation)
        {
            return;
        }
        await ErmittleAdresseAsync(poi);
        if (IsValidateElevationEnabled && _elevation != null)
        {
            await ErmittleHoehenAsync(new List<POI> { poi });
        }
        if (IsValidateRoadInfoEnabled && !IsModifyCommentEnabled && _roadNames != null)
        {
            await ErmittleStrasseAsync(poi);
        }
    }

    private void UebernimmTexte(POI poi)
    {
        if (IsModifyDescriptionEnabled)
        {
            // Whitespace-only input is stored as null, which clears the field.
            poi.Description = string.IsNullOrWhiteSpace(Description) ? null : Description;
        }
        if (IsModifyCommentEnabled)
        {
            poi.Comment = string.IsNullOrWhiteSpace(Comment) ? null : Comment;
        }
    }

    private async Task ErmittleAdresseAsync(POI poi)
    {
        if (!IsValidateAddressEnabled || _geocoding == null)
        {
            return;
        }
        try
        {
            // Callers only reach this with a location, so the null-forgiving Value access holds.
            GeocodingResult? result = await _geocoding.ReverseAsync(poi.Latitude!.Value, poi.Longitude!.Value);
            if (result == null)
            {
                // Kein Ergebnis: nach einer Sekunde Pause einmal wiederholen.
                await Task.Delay(1000);
                result = await _geocoding.ReverseAsync(poi.Latitude!.Value, poi.Longitude!.Value);
            }
            // An empty or whitespace name leaves the existing address unchanged. A failure is
            // logged and swallowed, so one POI does not abort the batch.
            if (!string.IsNullOrWhiteSpace(result?.DisplayName))
            {
                poi.Address = result!.DisplayName;
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"ValidatePoisViewModel reverse geocoding failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Ermittelt die genaue Höhe der POIs mit Position und übernimmt sie, wo eine Höhe geliefert wurde.
    /// </summary>
    private async Task ErmittleHoehenAsync(IReadOnlyList<POI> pois)
    {
        if (_elevation == null)
        {
            return;
        }
        try
        {
            List<POI> mitOrt = pois.Where(p => p.HasLocation).ToList();
            if (mitOrt.Count == 0)
            {
                return;
            }
            // The points are built in the same order as mitOrt, so index i in punkte maps back to
            // the same POI.
            List<GpxPoint> punkte = mitOrt.Select(p => (GpxPoint)new GpxWayPoint { Latitude = p.Latitude!.Value, Longitude = p.Longitude!.Value }).ToList();
            await _elevation.FillElevationExactAsync(punkte);
            for (int i = 0; i < mitOrt.Count; i++)
            {
                // A point that got no elevation keeps the POI's existing value instead of clearing
                // it.
                if (punkte[i].Elevation.HasValue)
                {
                    mitOrt[i].Elevation = punkte[i].Elevation;
                }
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"ValidatePoisViewModel elevation failed: {ex.Message}");
        }
    }

    /// <summary>Ermittelt den Straßennamen zur POI-Position und schreibt ihn über <see cref="ProcessSnappedPoint"/> in den Comment.
    /// Wird der Comment aus dem Eingabefeld überschrieben, unterbleibt die Ermittlung.
    /// </summary>
    private async Task ErmittleStrasseAsync(POI poi)
    {
        if (_roadNames == null)
        {
            return;
        }
        if (IsModifyCommentEnabled)
        {
            return;
        }
        try
        {
            // Only the road name is passed here, so the comment becomes just the street name. If
            // no name is found, the comment stays unchanged.
            ProcessSnappedPoint(await _roadNames.GetRoadNameAsync(poi.Latitude!.Value, poi.Longitude!.Value), null, null, poi);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"ValidatePoisViewModel road name failed: {ex.Message}");
        }
    }

    /// <summary>Nimmt Straße, Tempolimit, Geschwindigkeitseinheit und POI entgegen und setzt daraus den Comment.
    /// Einziger Einsprung für ermittelte Straße und Tempolimit.</summary>
    public static void ProcessSnappedPoint(string? roadName, int? speedLimit, string? speedUnit, POI? poi)
    {
        // A null POI is ignored. If there is neither a road name nor a speed limit, the comment is
        // left unchanged.
        if (poi == null)
        {
            return;
        }
        string tempo = Loc.Instance["Poi_Text_SpeedLimit"];
        // Comment: "Straße - Tempolimit: Wert Einheit"; ohne Straße nur das Tempolimit, ohne Tempolimit nur die Straße.
        if (!string.IsNullOrEmpty(roadName) && speedLimit.HasValue)
        {
            // TrimEnd removes the trailing space when there is no unit, giving "Main St - Limit:
            // 50" instead of "Main St - Limit: 50 ".
            poi.Comment = $"{roadName} - {tempo}: {speedLimit} {speedUnit}".TrimEnd();
        }
        else if (string.IsNullOrEmpty(roadName) && speedLimit.HasValue)
        {
            poi.Comment = $"{tempo}: {speedLimit} {speedUnit}".TrimEnd();
        }
        else if (!string.IsNullOrEmpty(roadName))
        {
            poi.Comment = roadName;
        }
    }
}
