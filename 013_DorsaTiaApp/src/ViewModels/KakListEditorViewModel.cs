using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Data;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels;

public sealed class KakPoiEintrag
{
    public KakPoiEintrag(POI poi)
    {
        Poi = poi;
        IconPath = PoiIcons.GetIconPath(poi);
    }

    public POI Poi { get; }
    public string Name => Poi.Name;
    public string? Description => Poi.Description;
    public string? Address => Poi.Address;
    public string IconPath { get; }
    public string? Comment => Poi.Comment;
    public string LatitudeText => Poi.Latitude?.ToString("N5", System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
    public string LongitudeText => Poi.Longitude?.ToString("N5", System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
}

public sealed record KakKategorieEintrag(POICategory Kategorie, string IconPath)
{
    public string Name => Kategorie.Name ?? string.Empty;
    public override string ToString() => Name;
}

/// <summary>What the KAK import reported back about the type it used.</summary>
/// <param name="TypName">Name of the database POI type the imported list is in.</param>
/// <param name="KategorieName">The category name the importer reported.</param>
public sealed record KakImportErgebnis(string TypName, string KategorieName);

public partial class KakListEditorViewModel : ViewModelBase
{
    private readonly TdDatabase _db;
    /// <summary>
    /// While true, changes to CurrentPoiCategoryFilter do not rebuild FilteredPois; RefreshPoiList
    /// sets it so resetting the filter to null does not trigger a second fill.
    /// </summary>
    private bool _filterUnterdrueckt;

    public ObservableCollection<KakPoiEintrag> Pois { get; } = new();
    public ObservableCollection<KakPoiEintrag> FilteredPois { get; } = new();

    public ObservableCollection<KakKategorieEintrag> PoiCategories { get; } = new();

    [ObservableProperty]
    private KakKategorieEintrag? _currentPoiCategoryFilter;

    [ObservableProperty]
    private KakPoiEintrag? _currentPoi;

    public KakListEditorViewModel(TdDatabase db, POIType poiType)
    {
        _db = db ?? throw new ArgumentNullException(nameof(db));
        PoiType = poiType;
        // The delete-all command is only enabled while entries are shown, so every change to the
        // shown list re-evaluates it.
        FilteredPois.CollectionChanged += (_, _) =>
            DeleteKaksCommand.NotifyCanExecuteChanged();
        RefreshPoiList();
    }

    public POIType PoiType { get; private set; }

    /// <summary>Shows the KAK file picker (UI) and returns the selected files, or <c>null</c> to cancel.</summary>
    public Func<Task<IReadOnlyList<string>?>>? PickKakFilesAsync { get; set; }

    /// <summary>Runs the KAK import, returns what was imported, or <c>null</c> on failure/no result.</summary>
    public Func<IReadOnlyList<string>, string?, Task<KakImportErgebnis?>>? RunImportAsync { get; set; }

    /// <summary>Asks a confirmation question and returns true when the user accepted.</summary>
    public Func<string, string, Task<bool>>? ConfirmAsync { get; set; }

    /// <summary>Reports a failure to the user (message box).</summary>
    public Func<string, Task>? ShowErrorAsync { get; set; }

    public void RefreshPoiList()
    {
        // PoiType can be null when the view model is given none; the lists then stay as they are.
        if (PoiType is null)
            return;
        _filterUnterdrueckt = true;
        try
        {
            // The filter is reset first because the categories it could point at are rebuilt
            // below.
            CurrentPoiCategoryFilter = null;
            Pois.Clear();
            FilteredPois.Clear();
            PoiCategories.Clear();

            var pois = _db.Pois.GetByType(PoiType.Id)
                .OrderBy(p => p.Name, StringComparer.CurrentCulture)
                .ToList();

            foreach (POI p in pois)
            {
                var eintrag = new KakPoiEintrag(p);
                Pois.Add(eintrag);
                FilteredPois.Add(eintrag);
            }

            var kategorien = _db.PoiCategories.GetAll().ToDictionary(c => c.Id);
            // Only categories that the shown POIs actually use are listed; a null or unknown
            // category id adds no entry.
            foreach (int? kategorieId in pois.Select(p => p.POICategoryId).Distinct())
            {
                if (kategorieId is not null && kategorien.TryGetValue(kategorieId.Value, out POICategory? k))
                    PoiCategories.Add(new KakKategorieEintrag(k, PoiIcons.GetIconPath(k, null)));
            }
        }
        finally
        {
            _filterUnterdrueckt = false;
        }
    }

    private void SetPoiFilter()
    {
        try
        {
            FilteredPois.Clear();
            int? kategorieId = CurrentPoiCategoryFilter?.Kategorie.Id;
            // Entries are compared by category id, so a POI without a category never appears under
            // any filter.
            foreach (KakPoiEintrag eintrag in Pois.Where(p => p.Poi.POICategoryId == kategorieId))
                FilteredPois.Add(eintrag);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"KakListEditorViewModel: Filtering the POIs failed: {ex.Message}");
        }
    }

    private void ClearPoiFilter()
    {
        try
        {
            FilteredPois.Clear();
            foreach (KakPoiEintrag eintrag in Pois)
                FilteredPois.Add(eintrag);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"KakListEditorViewModel: Clearing the POI filter failed: {ex.Message}");
        }
    }

    [RelayCommand]
    private void Refresh()
        => RefreshPoiList();

    [RelayCommand]
    private void RemoveFromDatabase(KakPoiEintrag? eintrag)
    {
        if (eintrag is null)
            return;

        RemoveFromDatabaseCore(eintrag);
    }

    /// <summary>Deletes one POI from the database and removes it from both collections.</summary>
    private void RemoveFromDatabaseCore(KakPoiEintrag eintrag)
    {
        try
        {
            POI poi = eintrag.Poi;
            // The POI may already be gone from the database; the entry is still removed from both
            // lists so the view matches the database.
            if (_db.Pois.Get(poi.Id) != null)
            {
                _db.Pois.Delete(poi.Id, true);
                // The picture file is removed only after the database row has been deleted.
                LoescheKennungsbild(poi);
            }
            Pois.Remove(eintrag);
            FilteredPois.Remove(eintrag);

            // Forget the selection so it never points at a POI that is no longer in the database.
            if (ReferenceEquals(CurrentPoi, eintrag))
                CurrentPoi = null;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"KakListEditorViewModel.ExecuteRemoveFromDatabaseCommand failed: {ex.Message}");
        }
    }

    /// <summary>Entfernt die Kennungsbild-Datei einer gelöschten KAK aus dem Datenpool.</summary>
    /// <remarks>
    /// Nur wenn die KAK ihr Bild nicht selbst als <c>Attachment</c> führt.
    /// </remarks>
    private static void LoescheKennungsbild(POI poi)
    {
        // Without a GUID there is no picture name to derive.
        if (string.IsNullOrEmpty(poi.GUID))
            return;

        string bildName = poi.GUID + ".jpg";
        // When the attachment value equals "<GUID>.jpg" the file is left alone.
        if (string.Equals(
                DatabaseFileHelper.ToAttachmentValue(poi.Attachment),
                bildName,
                StringComparison.OrdinalIgnoreCase))
            return;

        DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.POI, bildName);
    }

    [RelayCommand]
    private async Task ImportKaksAsync()
    {
        try
        {
            // Both delegates are set by the UI; without them the import does nothing.
            if (PickKakFilesAsync is null || RunImportAsync is null)
                return;

            // Dialog for KAK files (select one or multiple)
            IReadOnlyList<string>? files = await PickKakFilesAsync();
            if (files is null || files.Count == 0)
                return;

            // Pass the current list type's name to the importer; null when there is none.
            KakImportErgebnis? ergebnis = await RunImportAsync(files, PoiType?.Name);
            if (ergebnis is not null)
            {
                // Switch to the imported type and show its POIs.
                POIType? importiert = _db.PoiTypes.FindByName(ergebnis.TypName);
                // If the reported type name is not found, the current type is kept, but PoiType
                // change is still raised.
                if (importiert is not null)
                    PoiType = importiert;
                OnPropertyChanged(nameof(PoiType));
            }

            // Clearing the filter before the reload shows every entry of the (possibly new) type.
            ClearPoiFilter();
            RefreshPoiList();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"KakListEditorViewModel.ImportKAKs failed: {ex}");
            if (ShowErrorAsync is not null)
                await ShowErrorAsync("Failed to import POIs: " + ex.Message);
        }
    }

    private bool KannKaksLoeschen()
        => FilteredPois.Count > 0;

    [RelayCommand(CanExecute = nameof(KannKaksLoeschen))]
    private async Task DeleteKaksAsync()
    {
        try
        {
            // With no ConfirmAsync set, nothing is deleted.
            bool confirmed = ConfirmAsync is not null
                && await ConfirmAsync(Loc.Instance["R2K_Text_DeleteAllKAKs"], Loc.Instance["R2K_Settings_Question"]);
            if (!confirmed)
                return;

            await LoescheAlleGefiltertenAsync();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"KakListEditorViewModel.DeleteKAKs failed: {ex}");
            if (ShowErrorAsync is not null)
                await ShowErrorAsync("Failed to delete POIs: " + ex.Message);
        }
    }

    /// <summary>
    /// Deletes all currently filtered KAKs. The confirmation dialog and any error handling
    /// are left to the caller, so that this can also be executed without a user interface.
    /// </summary>
    internal Task LoescheAlleGefiltertenAsync()
    {
        // Copied with ToList because RemoveFromDatabaseCore removes entries from FilteredPois
        // while iterating. A failing entry is logged there and the loop continues.
        foreach (KakPoiEintrag eintrag in FilteredPois.ToList())
            RemoveFromDatabaseCore(eintrag);
        ClearPoiFilter();
        RefreshPoiList();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Null shows every POI; any other category filters by its id.
    /// </summary>
    partial void OnCurrentPoiCategoryFilterChanged(KakKategorieEintrag? value)
    {
        if (_filterUnterdrueckt)
            return;

        if (value is null)
        {
            ClearPoiFilter();
            return;
        }

        SetPoiFilter();
    }
}
