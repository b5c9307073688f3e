using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// Ändert für POIs den Wert eines Referenz-Lookups (<see cref="PoiLookupKind"/>) – Port von
/// <c>UfrmChangePOITypes</c> bzw. <c>UfrmChangePOICategory</c>, die beide 1:1 parallel waren: die
/// einzigen Unterschiede waren die Art des Lookups, der Spaltenname, die Texte und welche Einträge
/// jeweils bereits in der Datenbank verwendet werden. Der Tausch der POI-Referenz selbst liegt in
/// <c>DorsaTia.Data.Repositories.PoiRepository.SetCategory</c>/<c>SetType</c>.
///
/// Der aktuelle Lookup-Wert des ersten ausgewählten POI ist Vorgabe für die Quelle, und beim
/// Bearbeiten der Lookups (Hinzufügen/Umbenennen/Löschen) werden die Listen neu geladen.
/// </summary>
public partial class ChangePoiLookupViewModel : ViewModelBase
{
    [ObservableProperty] private PoiLookupOption? _source;
    [ObservableProperty] private PoiLookupOption? _target;
    [ObservableProperty] private bool _isUpdateAllEnabled;
    [ObservableProperty] private bool _canUpdateAll;
    [ObservableProperty] private bool _canUpdateSelected;

    public TdDatabase Db { get; }
    public PoiLookupKind Kind { get; }

    /// <summary>
    /// Die im Datenbank-Fenster ausgewählten POIs.
    /// </summary>
    public IReadOnlyList<POI> SelectedPois { get; }

    public ObservableCollection<PoiLookupOption> Sources { get; } = new();
    public ObservableCollection<PoiLookupOption> Targets { get; } = new();

    [ObservableProperty] private string _infoTextUpdateAll = string.Empty;
    [ObservableProperty] private string _infoTextUpdateSelected = string.Empty;

    public ChangePoiLookupViewModel(TdDatabase db, PoiLookupKind kind, IReadOnlyList<POI> selectedPois)
    {
        Db = db;
        Kind = kind;
        SelectedPois = selectedPois;
        ReadLookups();
    }

    public bool IsType => Kind == PoiLookupKind.Type;

    public string Title => Loc.Instance[IsType ? "Db_Title_ChangePOIType" : "Db_Title_ChangePOICategory"];
    public string Heading => Loc.Instance[IsType ? "Db_Text_POIType" : "Db_POICategory"];
    public string Hint => Loc.Instance[IsType ? "Db_Hint_SelectNewTypeAndClickUpdate" : "Db_Hint_SelectNewCategoryAndClickUpdate"];
    public string UpdateAllCheckText => Loc.Instance[IsType ? "Db_Text_UpdateAllTypes" : "Db_Text_UpdateAllCategories"];
    public string UpdateAllCheckTooltip => Loc.Instance[IsType ? "Db_Tooltip_UpdateAllTypes" : "Db_Tooltip_UpdateAllPOICategories"];
    public string UpdateAllTooltip => Loc.Instance[IsType ? "Db_Tooltip_ChangeTheTypeOfAllPOIs" : "Db_Tooltip_ChangeTheCategoryOfAllPOIs"];
    public string UpdateSelectedTooltip => Loc.Instance[IsType ? "Db_Tooltip_ChangeTheTypeOfTheSelectedPOI" : "Db_Tooltip_ChangeTheCategoryOfTheSelectedPOI"];

    /// <summary>Nach einer erfolgreichen Aktualisierung: Anzahl der geänderten POIs (für die Statuszeile).</summary>
    public int UpdatedCount { get; private set; }

    // ---- UI-Hooks, von der View verdrahtet (Dispatcher-Dialoge, Standard-Muster wie bei den übrigen VMs) ----
    public Func<string, string, Task<bool>>? ConfirmAsync { get; set; }
    public Func<string, string, Task>? ShowMessageAsync { get; set; }
    /// <summary>"Bearbeiten" (ex btnEditTypeTOClick/btnEditCategoryClick): das Lookup-Fenster öffnen und danach neu laden.</summary>
    public Func<Task<(bool, int?)>>? EditLookupsAsync { get; set; }
    /// <summary>Nach einer abgeschlossenen Aktualisierung: das POI-Popup schließen.</summary>
    public Action? CloseRequested { get; set; }
    /// <summary>Sanduhr beim Speichern.</summary>
    public Action<bool>? SetBusy { get; set; }

    private int? LookupIdOf(POI p) => IsType ? p.POITypeId : p.POICategoryId;

    private List<(int Id, string Name, string Thumb)> AllLookups() => IsType
        ? Db.PoiTypes.GetAll().Select(t => (t.Id, t.Name, t.ThumbnailName)).ToList()
        : Db.PoiCategories.GetAll().Select(c => (c.Id, c.Name, c.ThumbnailName)).ToList();

    private int CountInDb(int? id) => IsType
        ? Db.Pois.Count(id is null ? "POITypeId IS NULL" : "POITypeId=@id", id is null ? null : new Dictionary<string, object> { ["@id"] = id.Value })
        : Db.Pois.Count(id is null ? "POICategoryId IS NULL" : "POICategoryId=@id", id is null ? null : new Dictionary<string, object> { ["@id"] = id.Value });

    public void ReadLookups()
    {
        RefreshSources();
        RefreshTargets();

        // The first selected POI decides the default source; with no selection, or a value not
        // among the Sources, the first source is used.
        int? vorgabe = SelectedPois.Count > 0 ? LookupIdOf(SelectedPois[0]) : null;
        // Setting Source and Target fires RefreshInfo through the change handlers, but the
        // explicit call below also runs it when neither value changed.
        Source = Sources.FirstOrDefault(s => s.Id == vorgabe) ?? Sources.FirstOrDefault();
        Target = Targets.FirstOrDefault();   // Vorgabe: (ohne ...)
        RefreshInfo();
    }

    [RelayCommand]
    public void RefreshSources()
    {
        // The current ID is kept so that the choice survives reloading; if it is gone, the first
        // entry is taken, or null when the list is empty.
        var merk = Source?.Id;
        Sources.Clear();
        // The empty "without" entry is offered as a source only while at least one POI has no
        // value, so choosing it never shows a count of zero.
        if (CountInDb(null) > 0)
            Sources.Add(new PoiLookupOption(null, string.Empty, null));   // "ohne" nur, falls es POIs ohne Wert gibt
        var benutzt = IsType ? Db.Pois.UsedTypeIds() : Db.Pois.UsedCategoryIds();
        // Sources are limited to lookups that POIs actually use; Targets list every lookup, so
        // unused values can still be assigned.
        foreach (var (id, name, thumb) in AllLookups().Where(x => benutzt.Contains(x.Id)))
            Sources.Add(new PoiLookupOption(id, name ?? string.Empty, thumb));
        Source = Sources.FirstOrDefault(s => s.Id == merk) ?? Sources.FirstOrDefault();
    }

    [RelayCommand]
    public void RefreshTargets()
    {
        var merk = Target?.Id;
        Targets.Clear();
        // The empty first entry lets the value be cleared and is also the default target.
        Targets.Add(new PoiLookupOption(null, string.Empty, null));
        foreach (var (id, name, thumb) in AllLookups())
            Targets.Add(new PoiLookupOption(id, name ?? string.Empty, thumb));
        Target = Targets.FirstOrDefault(t => t.Id == merk) ?? Targets.FirstOrDefault();
    }

    private void RefreshInfo()
    {
        var loc = Loc.Instance;
        // In "update all" mode the database-wide button is disabled and every selected POI counts,
        // whatever its current value.
        if (IsUpdateAllEnabled)
        {
            InfoTextUpdateAll = loc["Db_Text_OnlySelectedPOIsWillBeUpdated"];
            CanUpdateAll = false;
            int count = SelectedPois.Count;
            InfoTextUpdateSelected = count == 0 ? loc["Db_Text_NoAffectedPOIsFound"] : $"{loc["Db_Text_AffectedPOIs"]}: {count}";
            CanUpdateSelected = count > 0;
        }
        else
        {
            // The "all" count uses only the source value and ignores POIs without a value, while
            // UpdateAllItems also updates those; the count shown can therefore be lower than the
            // number of POIs changed.
            int countAll = CountInDb(Source?.Id);
            InfoTextUpdateAll = countAll == 0 ? loc["Db_Text_NoAffectedPOIsFound"] : $"{loc["Db_Text_AffectedPOIs"]}: {countAll}";
            CanUpdateAll = countAll > 0;

            // Only selected POIs whose value exactly equals the source are counted; a null source
            // matches POIs without a value.
            int countSel = SelectedPois.Count(p => LookupIdOf(p) == Source?.Id);
            InfoTextUpdateSelected = countSel == 0 ? loc["Db_Text_NoAffectedPOIsFound"] : $"{loc["Db_Text_AffectedPOIs"]}: {countSel}";
            CanUpdateSelected = countSel > 0;
        }
        // CanUpdateAll and CanUpdateSelected feed the CanExecute of the commands, which is only
        // re-evaluated after these notifications.
        UpdateAllItemsCommand.NotifyCanExecuteChanged();
        UpdateSelectedItemsCommand.NotifyCanExecuteChanged();
    }

    partial void OnSourceChanged(PoiLookupOption? value) => RefreshInfo();
    partial void OnTargetChanged(PoiLookupOption? value) => RefreshInfo();
    partial void OnIsUpdateAllEnabledChanged(bool value) => RefreshInfo();

    [RelayCommand]
    private async Task EditLookups()
    {
        if (EditLookupsAsync is null) return;
        await EditLookupsAsync();
        // Both lists are reloaded whatever the dialog returns, because lookups may have been
        // added, renamed or deleted.
        RefreshSources();
        RefreshTargets();
        RefreshInfo();
    }

    private int Apply(IEnumerable<int> ids) => IsType
        ? Db.Pois.SetType(ids, Target?.Id)
        : Db.Pois.SetCategory(ids, Target?.Id);

    /// <summary>
    /// (ex btnUpdateSelectedTypesClick): bei der Option "Alle Einträge aktualisieren" alle ausgewählten
    /// POIs, ansonsten nur jene, deren Wert exakt der Quelle entspricht.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUpdateSelected))]
    private async Task UpdateSelectedItems()
    {
        try
        {
            SetBusy?.Invoke(true);
            int? quelle = Source?.Id;
            // A null source matches only selected POIs without a value, the same POIs that the
            // count shown includes.
            var ids = (IsUpdateAllEnabled
                ? SelectedPois.Select(p => p.Id)
                : SelectedPois.Where(p => LookupIdOf(p) == quelle).Select(p => p.Id)).ToList();
            UpdatedCount = Apply(ids);
            // CloseRequested is only invoked after Apply succeeds; on an exception the popup stays
            // open and the error is reported.
            CloseRequested?.Invoke();
        }
        catch (Exception ex) { await ReportAsync(ex); }
        finally { SetBusy?.Invoke(false); }
    }

    /// <summary>
    /// (ex btnUpdateAllTypesClick): alle POIs ohne Wert sowie, falls eine Quelle gewählt ist, alle
    /// POIs mit dieser Quelle.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUpdateAll))]
    private async Task UpdateAllItems()
    {
        try
        {
            // With no confirm hook wired, the update runs without asking.
            if (ConfirmAsync is not null && !await ConfirmAsync(Loc.Instance["Db_Text_SureUpdateAllItems"], Loc.Instance["Db_Text_Caution"]))
                return;

            SetBusy?.Invoke(true);
            // The column name is placed into the SQL text, but it comes only from these two
            // constants; the source value is passed as a parameter.
            string spalte = IsType ? "POITypeId" : "POICategoryId";
            int? quelle = Source?.Id;
            // With no source, only POIs without a value are collected; with a source, POIs without
            // a value are included as well as those with the source value, so both groups get the
            // target.
            var ids = quelle is null
                ? Db.Pois.QueryIds($"{spalte} IS NULL", null)
                : Db.Pois.QueryIds($"{spalte} IS NULL OR {spalte}=@id", new Dictionary<string, object> { ["@id"] = quelle.Value });

            // An empty result ends with an info message and leaves the popup open, and
            // UpdatedCount keeps its earlier value.
            if (ids.Count == 0)
            {
                if (ShowMessageAsync is not null)
                    await ShowMessageAsync(Loc.Instance[IsType ? "Db_Text_SelectAValidPOIType" : "Db_Text_SelectAValidPOICategpory"], Loc.Instance["Db_Text_Info"]);
                return;
            }

            UpdatedCount = Apply(ids);
            CloseRequested?.Invoke();
        }
        catch (Exception ex) { await ReportAsync(ex); }
        finally { SetBusy?.Invoke(false); }
    }

    private async Task ReportAsync(Exception ex)
    {
        DebugLog.Write($"ChangePoiLookupViewModel({Kind}) failed: {ex}");
        if (ShowMessageAsync is not null)
            await ShowMessageAsync((IsType ? Loc.Instance["Db_Text_UpdatingThePOITypeFailed"] : Loc.Instance["Db_Text_UpdatingThePOICategoryFailed"]) + ": " + ex.Message, Loc.Instance["Db_Text_Error"]);
    }
}
