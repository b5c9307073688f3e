/*
 * Edits one of two lookup tables for points of interest, either types or categories depending on
 * the kind passed in, inside a dialog with filtering, icons, add, delete and commit or rollback.
 * RefreshView rebuilds Items from the database, keeps edited items and hides ids queued in
 * _pendingDeletes. FilteredItems is recomputed whenever Items or Filter changes. Deleting an
 * unused entry is queued until Commit, while deleting a used entry, adding an entry and importing
 * defaults write to the database at once. Commit applies the queued deletes and then updates only
 * dirty items; the hosting dialog supplies the confirm, message, picker and close delegates.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// Editor für POI-Arten (<see cref="PoiLookupKind.Type"/>) bzw. POI-
/// Abwandlungen (<see cref="PoiLookupKind.Category"/>).
/// </summary>
public partial class PoiLookupEditViewModel : ViewModelBase
{
    public TdDatabase Db { get; }
    public PoiLookupKind Kind { get; }

    /// <summary>
    /// Id der dem POI zugeordneten Art bzw. Abwandlung.
    /// </summary>
    public int? CurrentPoiLookupId { get; private set; }
    /// <summary>
    /// True when the editor was opened for a specific POI; only then does a selection change
    /// CurrentPoiLookupId and can Accept run.
    /// </summary>
    public bool HasPoi { get; }

    public ObservableCollection<PoiLookupItem> Items { get; } = new();
    /// <summary>
    /// Ids of unused entries already removed from the list but still in the database until Commit;
    /// Commit, RollbackChanges and DeleteUnused clear it.
    /// </summary>
    private readonly List<int> _pendingDeletes = new();

    public PoiLookupEditViewModel(TdDatabase db, PoiLookupKind kind, POI? poi = null)
    {
        Db = db;
        Kind = kind;
        HasPoi = poi != null;
        // Takes the POI's type id or category id to match the kind; it is null when no POI is
        // given.
        CurrentPoiLookupId = kind == PoiLookupKind.Type ? poi?.POITypeId : poi?.POICategoryId;
        // FilteredItems is a computed list, so every change to Items must raise its notification
        // here, or the filtered view would go stale after add, delete or refresh.
        Items.CollectionChanged += (_, _) => OnPropertyChanged(nameof(FilteredItems));
        // CurrentItem is still null at this point, so the refresh preselects the item whose id
        // equals CurrentPoiLookupId.
        RefreshView();
    }

    public bool IsTypeEditor => Kind == PoiLookupKind.Type;

    public string Title =>
        Loc.Instance[IsTypeEditor ? "Db_Title_EditPOITypes" : "Db_Title_POICategories"];

    public string Heading =>
        Loc.Instance[IsTypeEditor ? "Db_Text_POITypes" : "Db_Text_POICategories"];

    public string Hint =>
        Loc.Instance[IsTypeEditor ? "Db_Hint_UseThisDialogToEditTheAvailablePOITypes"
                                  : "Db_Hint_UseThisDialogToEditTheAvailablePOICategories"];

    public string ImportDefaultsTooltip =>
        Loc.Instance[IsTypeEditor ? "Db_Tooltip_AddDefaultPOITypesToTheDatabase"
                                  : "Db_Tooltip_AddDefaultPOICategoriesToTheDatabase"];

    public string DeleteUnusedTooltip =>
        Loc.Instance[IsTypeEditor ? "Db_Tooltip_DeletesAllUnusedPOITypesInTheDatabase"
                                  : "Db_Tooltip_DeletesAllUnusedPOICategoriesInTheDatabase"];

    public string SelectIconTitle =>
        Loc.Instance[IsTypeEditor ? "Db_Title_SelectTypeIcon" : "Db_Title_SelectCategoryIcon"];

    /// <summary>Filter nach Namens-Anfang.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredItems))]
    private string? _filter;

    /// <summary>
    /// Builds a new list on each read using a case-insensitive prefix match: Filter "ca" keeps
    /// "Camping" and "Castle" but not "Old castle".
    /// </summary>
    public List<PoiLookupItem> FilteredItems =>
        string.IsNullOrEmpty(Filter)
            ? Items.ToList()
            : Items.Where(i => i.Name.StartsWith(Filter, StringComparison.OrdinalIgnoreCase)).ToList();

    [ObservableProperty]
    private PoiLookupItem? _currentItem;

    /// <summary>
    /// A null selection leaves CurrentPoiLookupId unchanged, so the POI keeps its last chosen id.
    /// </summary>
    partial void OnCurrentItemChanged(PoiLookupItem? value)
    {
        // Die Auswahl wird zum Wert des POIs.
        if (HasPoi && value != null)
            CurrentPoiLookupId = value.Id;
    }

    public bool Committed { get; private set; }
    public bool IsFinished { get; private set; }

    /// <summary>
    /// Both delegates take the message text first and the caption second.
    /// </summary>
    public Func<string, string, Task<bool>>? ConfirmAsync { get; set; }
    public Func<string, string, Task>? ShowMessageAsync { get; set; }
    public Func<Task<string?>>? PickIconFileAsync { get; set; }
    public Func<Task<string?>>? PickIconFromLibraryAsync { get; set; }
    /// <summary>
    /// Receives the names of all listed items and returns the new name and thumbnail, or null when
    /// cancelled.
    /// </summary>
    public Func<IReadOnlyList<string>, Task<(string Name, string Thumbnail)?>>? NewItemAsync { get; set; }
    public Action<bool>? CloseRequested { get; set; }

    private List<(int Id, string Name, string Thumbnail)> ReadAll()
    {
        return IsTypeEditor
            ? Db.PoiTypes.GetAll()
                .Select(t => (t.Id, t.Name, t.ThumbnailName))
                .ToList()
            : Db.PoiCategories.GetAll()
                .Select(c => (c.Id, c.Name, c.ThumbnailName))
                .ToList();
    }

    /// <summary>
    /// Runs one count query per id, so RefreshView queries once for each listed entry.
    /// </summary>
    private int Usage(int id) => IsTypeEditor
        ? Db.PoiTypes.CountUsage(id)
        : Db.PoiCategories.CountUsage(id);

    public void RefreshView()
    {
        // The selection is remembered by id before the list is cleared, falling back to the POI's
        // id on the first load.
        var currentId = CurrentItem?.Id ?? CurrentPoiLookupId;
        // Dirty items are kept as the same instances so unsaved edits survive a refresh.
        var dirty = Items.Where(i => i.IsDirty).ToDictionary(i => i.Id);
        Items.Clear();
        // The order follows the names stored in the database, so an item with an unsaved rename
        // stays at its old position here.
        foreach (var (id, name, thumbnail) in ReadAll().OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            // A queued delete still exists in the database but stays hidden.
            if (_pendingDeletes.Contains(id)) continue;
            if (dirty.TryGetValue(id, out var kept))
            {
                // A kept item only gets its usage count refreshed; its edited name and icon are
                // preserved.
                kept.SetUsageCount(Usage(id));
                Items.Add(kept);
            }
            else
            {
                Items.Add(new PoiLookupItem(id, name, thumbnail, Usage(id)));
            }
        }
        // The selection becomes null if the remembered id is no longer listed.
        CurrentItem = Items.FirstOrDefault(i => i.Id == currentId);
    }

    /// <summary>
    /// Re-sorts by the current, possibly edited, names; clearing and re-adding makes the collection
    /// raise change events for the view.
    /// </summary>
    private void SortItems()
    {
        var sorted = Items
            .OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        Items.Clear();
        foreach (var item in sorted) Items.Add(item);
    }

    [RelayCommand]
    private async Task SelectIcon(PoiLookupItem? item)
    {
        if (item == null || PickIconFileAsync == null) return;
        try
        {
            var file = await PickIconFileAsync();
            // A cancelled pick or a path that no longer exists leaves the item unchanged.
            if (string.IsNullOrEmpty(file) || !File.Exists(file!)) return;
            // Only the file name is stored; the image itself lives in the POI icon folder.
            item.ThumbnailName = ImportIconFile(file!);
            // Sofortige Vorschau aller Items.
            foreach (var i in Items) i.RefreshIcon();
        }
        catch (Exception ex) { await ReportAsync(ex); }
    }

    /// <summary>
    /// Kopiert eine ausgewählte Bilddatei in den POI-Icon-Ordner, sofern
    /// dort noch keine gleichnamige Datei liegt, und liefert den
    /// Dateinamen zurück.
    /// </summary>
    public static string ImportIconFile(string sourceFile)
    {
        var name = Path.GetFileName(sourceFile);
        var destination = Path.Combine(TdPaths.PoiIconsFolder, name);

        // The copy is skipped when the source already is the destination (full paths compared
        // case-insensitively) or a file with that name exists; picking another pin.png while the
        // folder already has one keeps the old image under that name.
        if (!string.Equals(Path.GetFullPath(sourceFile),
                           Path.GetFullPath(destination),
                           StringComparison.OrdinalIgnoreCase)
            && !File.Exists(destination))
        {
            File.Copy(sourceFile, destination);
        }

        return name;
    }

    [RelayCommand]
    private async Task ChangeIcon(PoiLookupItem? item)
    {
        if (item == null) return;
        try
        {
            // Works as a toggle: an item without an icon gets one picked from the library, and an
            // item with an icon loses it.
            if (string.IsNullOrEmpty(item.ThumbnailName))
            {
                if (PickIconFromLibraryAsync == null) return;
                var picked = await PickIconFromLibraryAsync();
                if (!string.IsNullOrEmpty(picked)) item.ThumbnailName = picked;
            }
            else
            {
                item.ThumbnailName = null;
            }
            foreach (var i in Items) i.RefreshIcon();
        }
        catch (Exception ex) { await ReportAsync(ex); }
    }

    [RelayCommand]
    private async Task Delete(PoiLookupItem? item)
    {
        if (item == null || !Items.Contains(item)) return;
        try
        {
            // A used entry is deleted at once after confirmation, together with every POI
            // referencing it and their attachments; a missing ConfirmAsync cancels the deletion,
            // and a rollback does not undo it.
            if (item.UsageCount > 0)
            {
                var question = Loc.Instance[IsTypeEditor
                    ? "Db_Text_DeleteTypeAndAllReferencedPOIs"
                    : "Db_Text_DeleteCategoryAndAllReferencedPOIs"];
                if (ConfirmAsync == null ||
                    !await ConfirmAsync(question, Loc.Instance["Db_Text_Caution"]))
                    return;

                var affected = IsTypeEditor
                    ? Db.Pois.GetByType(item.Id)
                    : Db.Pois.GetByCategory(item.Id);
                // The POIs are removed before the entry itself, so no remaining POI points to it.
                Db.Pois.DeleteMany(affected.Select(p => p.Id), deleteAttachments: true);

                if (IsTypeEditor) Db.PoiTypes.Delete(item.Id);
                else Db.PoiCategories.Delete(item.Id);
            }
            else
            {
                _pendingDeletes.Add(item.Id);
            }

            Items.Remove(item);
            // Clearing the selection does not reset CurrentPoiLookupId, because
            // OnCurrentItemChanged ignores null.
            if (ReferenceEquals(CurrentItem, item)) CurrentItem = null;
        }
        catch (Exception ex) { await ReportAsync(ex); }
    }

    [RelayCommand]
    private async Task ImportDefaults()
    {
        try
        {
            // Makes sure the bundled icons are present before entries referencing their thumbnails
            // are inserted.
            PoiIcons.EnsureAllBundledIcons();

            foreach (var (name, thumbnail) in IsTypeEditor ? DefaultPoiData.Types : DefaultPoiData.Categories)
            {
                // Lokalisiert ablegen: liegt keine Übersetzung vor, gilt
                // der englische Name.
                var localized = LocalizeDefault(name);
                if (IsTypeEditor)
                {
                    // An existing entry with the same localized name is skipped, so repeating the
                    // import adds no duplicates.
                    if (Db.PoiTypes.FindByName(localized) == null)
                        Db.PoiTypes.Insert(new POIType { Name = localized, ThumbnailName = thumbnail });
                }
                else if (Db.PoiCategories.FindByName(localized) == null)
                    Db.PoiCategories.Insert(new POICategory { Name = localized, ThumbnailName = thumbnail });
            }
            // Quell-Typen auch beim erneuten Import der Standard-Einträge
            // sicherstellen.
            if (IsTypeEditor) Services.Pois.PoiQuellenTypen.Sicherstellen(Db);

            // The refresh lists the new entries and keeps unsaved edits.
            RefreshView();
        }
        catch (Exception ex) { await ReportAsync(ex); }
    }

    /// <summary>
    /// Der lokalisierte Standard-Name samt Englisch-Fallback.
    /// </summary>
    internal static string LocalizeDefault(string key)
    {
        var loc = Loc.Instance[key];
        // A lookup that returns the key unchanged is treated as having no translation, and the
        // English name is used instead.
        return loc == key ? DefaultPoiData.EnglishName(key) : loc;
    }

    [RelayCommand]
    private async Task AddNew()
    {
        if (NewItemAsync == null) return;
        try
        {
            var names = Items.Select(i => i.Name).ToList();
            var result = await NewItemAsync(names);
            // A cancelled dialog or a blank name adds nothing; other names are trimmed.
            if (result == null || string.IsNullOrWhiteSpace(result.Value.Name)) return;

            // The entry is inserted immediately, so a later rollback keeps it.
            var item = CreateItem(result.Value.Name.Trim(), result.Value.Thumbnail);
            Items.Add(item);
            SortItems();
            CurrentItem = item;
        }
        catch (Exception ex) { await ReportAsync(ex); }
    }

    /// <summary>
    /// Legt einen neuen Eintrag sofort in der DB an und liefert das passende
    /// Anzeige-Item.
    /// </summary>
    public PoiLookupItem CreateItem(string name, string? thumbnail)
    {
        int id;
        if (IsTypeEditor)
        {
            var entity = new POIType { Name = name, ThumbnailName = thumbnail };
            Db.PoiTypes.Insert(entity);
            // The new id is read from the entity after Insert.
            id = entity.Id;
        }
        else
        {
            var entity = new POICategory { Name = name, ThumbnailName = thumbnail };
            Db.PoiCategories.Insert(entity);
            id = entity.Id;
        }
        // A new entry has no referencing POIs, so its usage count is zero.
        return new PoiLookupItem(id, name, thumbnail, 0);
    }

    [RelayCommand]
    private async Task DeleteUnused()
    {
        try
        {
            var question = Loc.Instance[IsTypeEditor
                ? "Db_Hint_DeleteAllUnusedPOITypes"
                : "Db_Hint_DeleteUnusedPOICatgories"];
            // Without ConfirmAsync this proceeds without asking, unlike Delete, which cancels in
            // that case.
            if (ConfirmAsync != null && !await ConfirmAsync(question, Loc.Instance["Db_Text_Caution"]))
                return;

            if (IsTypeEditor) Db.PoiTypes.DeleteUnused();
            else Db.PoiCategories.DeleteUnused();

            // Queued entries had no usage when they were queued, so the database-wide delete
            // already covers them.
            _pendingDeletes.Clear();
            RefreshView();
        }
        catch (Exception ex) { await ReportAsync(ex); }
    }

    [RelayCommand]
    private void ClearFilter() => Filter = null;

    /// <summary>
    /// Übernimmt die Änderungen und schließt den Dialog.
    /// </summary>
    [RelayCommand]
    private void CommitChanges()
    {
        Commit();
        CloseRequested?.Invoke(true);
    }

    public void Commit()
    {
        // Queued deletes run first, then updates of the dirty items.
        foreach (var id in _pendingDeletes)
        {
            if (IsTypeEditor) Db.PoiTypes.Delete(id);
            else Db.PoiCategories.Delete(id);
        }
        _pendingDeletes.Clear();

        // Nur geänderte Einträge zurückschreiben.
        foreach (var item in Items.Where(i => i.IsDirty))
        {
            // A blank name falls back to OriginalName: "  " keeps the old name, while " Camp " is
            // stored as "Camp".
            var effectiveName = string.IsNullOrWhiteSpace(item.Name)
                ? item.OriginalName
                : item.Name.Trim();

            if (IsTypeEditor)
                Db.PoiTypes.Update(new POIType { Id = item.Id, Name = effectiveName, ThumbnailName = item.ThumbnailName });
            else
                Db.PoiCategories.Update(new POICategory { Id = item.Id, Name = effectiveName, ThumbnailName = item.ThumbnailName });
        }

        // The host reads these flags after the dialog closes.
        Committed = true;
        IsFinished = true;
    }

    [RelayCommand]
    private void RollbackChanges()
    {
        // A rollback discards the queued deletes and unsaved edits only; writes already made by
        // Delete, AddNew and ImportDefaults remain.
        _pendingDeletes.Clear();
        Committed = false;
        IsFinished = true;
        CloseRequested?.Invoke(false);
    }

    /// <summary>
    /// Ignores the item and depends only on whether a POI was given.
    /// </summary>
    private bool CanAccept(PoiLookupItem? item) => HasPoi;

    [RelayCommand(CanExecute = nameof(CanAccept))]
    private void Accept(PoiLookupItem? item)
    {
        if (item == null) return;
        CurrentItem = item;
        CurrentPoiLookupId = item.Id;
        // Accepting also commits every other pending change in the editor.
        Commit();
        CloseRequested?.Invoke(true);
    }

    private async Task ReportAsync(Exception ex)
    {
        // The full exception goes to the debug log; the user sees only its message, and only if a
        // message delegate is set.
        Services.DebugLog.Write($"PoiLookupEditViewModel({Kind}) failed: {ex}");
        if (ShowMessageAsync != null)
            await ShowMessageAsync(ex.Message, Loc.Instance["Db_Text_Error"]);
    }
}
