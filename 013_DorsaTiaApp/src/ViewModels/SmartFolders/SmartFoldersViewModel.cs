/*
 * Maintains the smart-folder view state: a list of folders built from the hashtags stored in the
 * database, filtered by a search term, with one selected folder whose tracks, routes and POIs can
 * be opened in the main window, renamed or deleted across the database. Refresh rebuilds
 * _allFolders from SmartFolders.Build. ApplyFilter then copies the matching entries into Folders,
 * and the previous selection is looked up again by name, ignoring case. Database changes reach
 * Refresh through a debouncer that is handed IsActive as its condition, and OnShown refreshes
 * whenever the view becomes visible. Generated property-change hooks rerun filtering, status text
 * and command CanExecute checks, and rename and delete rewrite item tags before calling Refresh.
 */
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mapsui;
using Mapsui.Nts.Extensions;
using Mapsui.Styles;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.HashTags;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.Data;
using GpxItemType = DorsaTia.Data.GpxItemType;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;

namespace DorsaTia.App.ViewModels.SmartFolders
{
   /// <summary>
   /// ViewModel der Hauptansicht für Smart Folders:
   /// links eine nach Tag sortierte Liste, rechts die Elemente des gewählten Folders.
   /// Die Liste ist fest (aus der Datenbank), Folder können umbenannt und gelöscht werden.
   /// </summary>
   public partial class SmartFoldersViewModel : ViewModelBase, IDisposable
   {
      /// <summary>
      /// Routes database change notifications to OnDatabaseChangedDebounced; it is released in
      /// Dispose.
      /// </summary>
      private readonly DatabaseChangeDebouncer _debouncer;

      /// <summary>
      /// Main's database panel, observed only for IsUndocked changes. When it is null,
      /// CanSwitchToDatabaseView treats the panel as docked.
      /// </summary>
      private readonly DatabaseViewModel _datenbankPanel;

      public MainWindowViewModel Main { get; }

      /// <summary>Alle Folder laut Datenbank (ungefiltert, Quelle der Suche).</summary>
      private readonly ObservableCollection<SmartFolderViewModel> _allFolders = new ObservableCollection<SmartFolderViewModel>();

      /// <summary>
      /// Each change runs OnSearchParametersChanged, which rebuilds Folders and the status text.
      /// </summary>
      [ObservableProperty]
      private string _searchParameters = string.Empty;

      /// <summary>Gefilterte, im Tree angezeigte Liste.</summary>
      public ObservableCollection<SmartFolderViewModel> Folders { get; } = new ObservableCollection<SmartFolderViewModel>();

      /// <summary>
      /// Each change lazily reads the folder's items, clears preview POIs, updates the status and
      /// re-evaluates commands. After every Refresh it is restored by name lookup in Folders.
      /// </summary>
      [ObservableProperty]
      [NotifyPropertyChangedFor(nameof(HasSelectedFolder), nameof(IsFolderViewVisible), nameof(IsHintVisible))]
      private SmartFolderViewModel? _selectedFolder;

      /// <summary>
      /// Switches the right side between the folder contents and the untagged-items list. The hint
      /// and folder view are both hidden while this is true.
      /// </summary>
      [ObservableProperty]
      [NotifyPropertyChangedFor(nameof(IsFolderViewVisible), nameof(IsHintVisible), nameof(CanSwitchToDatabaseView))]
      private bool _isUntaggedListVisible;

      [ObservableProperty]
      private string _statusBarInfo = string.Empty;

      /// <summary>
      /// Text such as "3 Tracks 0 Routes 5 POIs", recomputed in RefreshStatusBarInfo whenever a
      /// database is open.
      /// </summary>
      [ObservableProperty]
      private string _untaggedElementCount = string.Empty;

      [ObservableProperty]
      private bool _isUndocked;

      /// <summary>
      /// SmartFolderDatabase is created first because the untagged refresh paths below use it, and
      /// the panel subscription is undone in Dispose.
      /// </summary>
      public SmartFoldersViewModel(MainWindowViewModel main)
      {
         Main = main;
         SmartFolderDatabase = new SmartFolderDatabaseViewModel(main, this);
         // Debouncing: mehrere Änderungen zusammenfassen, StatusBarInfo kostet COUNT-Queries.
         // Nur verarbeiten wenn aktiv, das Refresh passiert bei OnShown() ohnehin aller frischen State.
         _debouncer = new DatabaseChangeDebouncer(
            main.Database,
            () => IsActive,
            OnDatabaseChangedDebounced,
            400);
         _datenbankPanel = main.DatabaseVm;
         // Re-enable checks for switching depend on the panel's undock state, so its changes must
         // reach this view model.
         if (_datenbankPanel != null)
            _datenbankPanel.PropertyChanged += OnDatenbankPanelChanged;
      }

      // Footer neu auswerten wenn die DatabaseView angedockt/abgedockt wird.
      private void OnDatenbankPanelChanged(object? sender, PropertyChangedEventArgs e)
      {
         // Only IsUndocked matters here; every other panel property change is ignored.
         if (e.PropertyName != nameof(DatabaseViewModel.IsUndocked))
            return;
         OnPropertyChanged(nameof(CanSwitchToDatabaseView));
         SwitchToDatabaseViewCommand.NotifyCanExecuteChanged();
      }

      /// <summary>Die Ansicht ist aktiv wenn direkt angezeigt oder abgedockt.</summary>
      public bool IsActive => Main.IsSmartFoldersViewActive || IsUndocked;

      /// <summary>Wird aufgerufen wenn die Ansicht zu sehen ist (Main-Aufruf bzw. Docked durchs Tab).</summary>
      public virtual void OnShown()
      {
         // Same refresh sequence as the debounced callback and the refresh command: folders first,
         // then the untagged list only when it is visible.
         Refresh();
         if (IsUntaggedListVisible)
            SmartFolderDatabase.Refresh();
      }

      // Debouncer-Callback: reload() feuerte DatabaseChanged, STRG+A auf 500 Tracks jagte
      // 500 Refreshes an. Calls kommen auf dem UI-Thread, Collections-Rebuilds daher direkt.
      private void OnDatabaseChangedDebounced()
      {
         // The untagged list is reloaded only while shown; otherwise
         // OnIsUntaggedListVisibleChanged reloads it when it is switched on.
         Refresh();
         if (IsUntaggedListVisible)
            SmartFolderDatabase.Refresh();
      }

      /// <summary>Vollständige Liste der eingelesenen Folder (vor der Filterung).</summary>
      public ObservableCollection<SmartFolderViewModel> AllFolders => _allFolders;

      /// <summary>Untagged-Template für die linke Liste der Main-Variante.</summary>
      public SmartFolderDatabaseViewModel SmartFolderDatabase { get; }

      public bool HasSelectedFolder => SelectedFolder != null;

      /// <summary>
      /// True only with a selection and the untagged list hidden, so at most one of
      /// IsFolderViewVisible and IsHintVisible is true.
      /// </summary>
      public bool IsFolderViewVisible => SelectedFolder != null && !IsUntaggedListVisible;

      public bool IsHintVisible => SelectedFolder == null && !IsUntaggedListVisible;

      // ---------- Commands ----------

      [RelayCommand]
      private void ListUntaggedItems() => IsUntaggedListVisible = !IsUntaggedListVisible;

      [RelayCommand]
      private void RefreshFolders()
      {
         // Manual refresh, identical to the shown and debounced paths.
         Refresh();
         if (IsUntaggedListVisible)
            SmartFolderDatabase.Refresh();
      }

      [RelayCommand]
      private void ClearSearch() => SearchParameters = string.Empty;

      /// <summary>
      /// CanExecute for open, rename and delete; NotifyCommands re-queries it after selection
      /// changes.
      /// </summary>
      private bool HasFolder() => SelectedFolder != null;

      [RelayCommand(CanExecute = nameof(HasFolder))]
      private Task OpenItems()
         => SelectedFolder != null ? OpenItemsCoreAsync(SelectedFolder) : Task.CompletedTask;

      /// <summary>
      /// Takes the folder explicitly so callers other than the command can open any folder. Any
      /// exception is logged and shown as an error message rather than rethrown.
      /// </summary>
      internal async Task OpenItemsCoreAsync(SmartFolderViewModel folder)
      {
         try
         {
            // Item ids must be loaded before TrackIds, RouteIds and PoiIds are read below.
            folder.EnsureItemsRead();
            // The replace question appears only when tracks or routes are already open; declining
            // returns before anything is closed.
            if (Main.TrackList.Items.Count > 0 || Main.RoutesList.Items.Count > 0)
            {
               if (!await Main.RequestConfirmAsync(Loc.Instance["Sf_QuestionReplaceActiveItems"],
                   Loc.Instance["Sf_TitleReplaceItems"]))
                  return;
               Main.CloseAllItems();
               Main.ClearPoisOnMap();
            }

            var database = Main.Database;
            if (database == null)
               return;
            Main.RemovePreviewPoisFromMap();

            // Counts each track or route whose OpenInMainWindow result is not true, including when
            // GpxDatabase is null. Example: 4 tracks with 1 failing gives missing 1 and one
            // warning.
            int missing = 0;
            foreach (var track in database.Tracks.GetByIds(folder.TrackIds))
               if (Main.GpxDatabase?.OpenInMainWindow(Main, track) != true)
                  missing++;
            foreach (var route in database.Routes.GetByIds(folder.RouteIds))
               if (Main.GpxDatabase?.OpenInMainWindow(Main, route) != true)
                  missing++;

            var pois = database.Pois.GetByIds(folder.PoiIds);
            if (pois.Count > 0)
            {
               Main.AddPoisToMap(pois);
               var firstWithLocation = pois.FirstOrDefault(p => p.HasLocation);
               // Centering happens only for POI-only folders, since opened tracks or routes are
               // otherwise left to position the map. Example: 0 tracks, 0 routes and 3 POIs
               // centers on the first POI that has a location.
               if (firstWithLocation != null && folder.TrackIds.Count == 0 && folder.RouteIds.Count == 0)
                  Main.CenterMapAt(firstWithLocation.Latitude!.Value, firstWithLocation.Longitude!.Value);
            }

            // Tag aktiv, 'Untagged' bleibt untagged.
            Main.HashTagFilter = folder.Name;

            // One summary warning with the total count, shown after all items have been processed.
            if (missing > 0)
               await Main.RequestMessageAsync(Loc.Instance.Format("Sf_GpxFilesMissing", missing),
                  Loc.Instance["Sf_Title"], MessageBoxIcon.Warning);
         }
         catch (Exception ex)
         {
            DebugLog.Write($"SmartFoldersViewModel.OpenItemsCore failed: {ex}");
            await Main.RequestMessageAsync(ex.Message, Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
         }
      }

      [RelayCommand(CanExecute = nameof(HasFolder))]
      private async Task RenameSelectedFolder()
      {
         // Folder and database are captured before the awaits so later selection changes cannot
         // alter which folder is renamed.
         var folder = SelectedFolder;
         var database = Main.Database;
         if (folder == null || database == null || Main.RenameSmartFolderHandler == null)
            return;
         try
         {
            string? neuerName;
            // Re-prompts until the user cancels, leaves the name unchanged or picks a name no
            // other folder uses.
            while (true)
            {
               var roh = await Main.RenameSmartFolderHandler(folder.Name);
               // Only the first hashtag parsed from the input is used; no parsable tag counts as
               // cancel. A case-only change such as "Alpen" to "alpen" is treated as unchanged and
               // returns.
               neuerName = HashTagHelper.Parse(roh).FirstOrDefault();
               if (neuerName == null || string.Equals(neuerName, folder.Name, StringComparison.OrdinalIgnoreCase))
                  return; // Abbruch oder unverändert

               // Passing the old name excludes the folder being renamed from the collision check.
               if (NameIstVergeben(neuerName, folder.Name))
               {
                  await Main.RequestMessageAsync(Loc.Instance["Sf_HintSmartFolderExists"], Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
                  continue;
               }

               break;
            }

            // Rewrites tags in the database before Refresh, so the rebuilt list already contains
            // the new name.
            RenameFolder(folder.Name, neuerName);

            // Refresh restores the old name, which no longer exists, so the selection is then set
            // explicitly to the new name.
            Refresh();
            SelectedFolder = Folders.FirstOrDefault(f => string.Equals(f.Name, neuerName, StringComparison.OrdinalIgnoreCase));
         }
         catch (Exception ex)
         {
            DebugLog.Write($"SmartFoldersViewModel.RenameSelectedFolder failed: {ex}");
            await Main.RequestMessageAsync(ex.Message, Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
         }
      }

      /// <summary>
      /// Prüft ob ein Folder mit dem angegebenen Namen existiert.
      /// 'ausser' ist der Folder der aktuell gerade umbenannt wird und nicht kollidieren soll.
      /// </summary>
      public bool NameIstVergeben(string name, string? ausser = null)
         => _allFolders.Any(f => !string.Equals(f.Name, ausser, StringComparison.OrdinalIgnoreCase) &&
                                 string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

      /// <summary>
      /// Benennt einen Smart-Folder anwendungsweit um: alle X-Tags der betroffenen
      /// Tracks, Routes und POIs, sowie die HashTag-Historie
      /// </summary>
      public int RenameFolder(string oldName, string newName)
      {
         // Returns the sum of counts from the update calls, or 0 without a database.
         var database = Main.Database;
         if (database == null)
            return 0;
         // Tracks and routes are first preselected with a LIKE substring match, then confirmed
         // with HashTagHelper.Contains. Example: "Alp" also matches "#Alpen" in SQL, and Contains
         // decides whether the tag itself is present.
         int updated = 0;

         // keine WHERE-IN(…)-Listen
         foreach (var track in database.Tracks.Query("HashTags LIKE @p", new System.Collections.Generic.Dictionary<string, object?> { ["@p"] = "%" + oldName + "%" }, "Name COLLATE NOCASE"))
            if (HashTagHelper.Contains(track.HashTags, oldName))
               updated += HashTagUpdateService.ApplyToDatabase(
                  database, GpxItemType.Track, [track.Id], HashTagAction.Rename, [oldName], newName, Main);
         // Same pattern as for tracks, updating each matching route one id at a time.
         foreach (var route in database.Routes.Query("HashTags LIKE @p", new System.Collections.Generic.Dictionary<string, object?> { ["@p"] = "%" + oldName + "%" }, "Name COLLATE NOCASE"))
            if (HashTagHelper.Contains(route.HashTags, oldName))
               updated += HashTagUpdateService.ApplyToDatabase(
                  database, GpxItemType.Route, [route.Id], HashTagAction.Rename, [oldName], newName, Main);
         // Its count is added to the total after the per-item track and route updates.
         updated += HashTagHelper.RenameInDatabase(database, oldName, newName);

         // Map POIs are reloaded from the database so pins show the renamed tags.
         Main.RefreshPoisOnMapFromDatabase();

         return updated;
      }

      [RelayCommand(CanExecute = nameof(HasFolder))]
      private async Task DeleteSelectedFolder()
      {
         // The selection and database are captured before the confirmation await; declining leaves
         // everything unchanged.
         var folder = SelectedFolder;
         var database = Main.Database;
         if (folder == null || database == null)
            return;
         if (!await Main.RequestConfirmAsync(Loc.Instance["Sf_QuestionDeleteSmartFolder"],
             Loc.Instance["Ht_Warning"]))
            return;
         try
         {
            // DeleteFolder looks the folder up again by name, so the ids it uses are read from the
            // current database.
            DeleteFolder(folder.Name);

            // The selection is cleared before Refresh, so restoration does not look up the deleted
            // name.
            SelectedFolder = null;
            Refresh();
         }
         catch (Exception ex)
         {
            DebugLog.Write($"SmartFoldersViewModel.DeleteSelectedFolder failed: {ex}");
            await Main.RequestMessageAsync(ex.Message, Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
         }
      }

      /// <summary>
      /// Den Smart-Folder anwendungsweit löschen, das Tag wird von allen Elementen entfernt.
      /// </summary>
      public int DeleteFolder(string name)
      {
         var database = Main.Database;
         if (database == null)
            return 0;
         int updated = 0;
         // Builds folders fresh from the database instead of using the cached view models; an
         // unknown name returns 0 with no changes.
         var folder = DorsaTia.Data.SmartFolders.Build(database).FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
         if (folder == null)
            return 0;
         // One bulk Delete call per item type with that folder's ids; the returned counts are
         // summed.
         updated += HashTagUpdateService.ApplyToDatabase(database, GpxItemType.Track, folder.TrackIds,
             HashTagAction.Delete, [name], null, Main);
         updated += HashTagUpdateService.ApplyToDatabase(database, GpxItemType.Route, folder.RouteIds,
             HashTagAction.Delete, [name], null, Main);
         updated += HashTagUpdateService.ApplyToDatabase(database, GpxItemType.POI, folder.PoiIds,
             HashTagAction.Delete, [name], null, Main);
         return updated;
      }

      // ---------- Datenbank-Ansicht ----------

      public bool CanSwitchToDatabaseView => !IsUntaggedListVisible && (_datenbankPanel?.IsUndocked != true);

      [RelayCommand(CanExecute = nameof(CanSwitchToDatabaseView))]
      private void SwitchToDatabaseView()
      {
         // Preview pins are removed before leaving this view so they do not remain on the map.
         Main.RemovePreviewPoisFromMap();
         Main.ShowDatabaseView();
      }

      [RelayCommand]
      private void SelectInDatabase(SmartFolderItemViewModel? item)
      {
         if (item == null)
            return;
         Main.RemovePreviewPoisFromMap();
         // Selects exactly this one item, by type and id, in the database view.
         Main.RequestSelectInDatabase(item.ItemType, [item.Id]);
      }

      [RelayCommand]
      private async Task EditHashTags(SmartFolderItemViewModel? item)
      {
         if (item == null || SelectedFolder == null)
            return;
         var folder = SelectedFolder;
         bool changed;
         // A view-supplied handler reports whether anything changed. Without a handler the
         // fallback dialog is assumed to have changed tags, so a refresh always follows.
         if (EditHashTagsHandler != null)
            changed = await EditHashTagsHandler(folder, item);
         else
         {
            await Main.RequestManageHashTagsAsync(item.ItemType, [item.Id]);
            changed = true;
         }
         if (changed)
         {
            Refresh();
            // Reselects the folder by its captured name; it stays null if the edit removed the
            // last item carrying that tag.
            SelectedFolder = Folders.FirstOrDefault(f => string.Equals(f.Name, folder.Name, StringComparison.OrdinalIgnoreCase));
         }
      }

      /// <summary>Handler für den Edit-HashTags-Dialog (vom View gesetzt).</summary>
      public Func<SmartFolderViewModel, SmartFolderItemViewModel, Task<bool>>? EditHashTagsHandler { get; set; }

      /// <summary>
      /// Undocking is offered only while docked; OnIsUndockedChanged re-evaluates this.
      /// </summary>
      private bool CanUndock() => !IsUndocked;

      [RelayCommand(CanExecute = nameof(CanUndock))]
      private void UnDock()
      {
         // The docked view is hidden before IsUndocked becomes true, so IsActive stays true
         // through the undocked window.
         Main.HideSmartFoldersView();
         IsUndocked = true;
         Main.RequestUndockSmartFolders();
      }

      public void OnUndockedWindowClosed()
      {
         // After this, IsActive depends only on Main.IsSmartFoldersViewActive again.
         IsUndocked = false;
         Main.RemovePreviewPoisFromMap();
      }

      [RelayCommand]
      private void Close()
      {
         Main.RemovePreviewPoisFromMap();
         // When undocked, closing only resets the flag; otherwise the docked view is hidden.
         if (IsUndocked)
            IsUndocked = false;
         else
            Main.HideSmartFoldersView();
      }

      public void Dispose()
      {
         // Removes the panel subscription and releases the debouncer.
         if (_datenbankPanel != null)
            _datenbankPanel.PropertyChanged -= OnDatenbankPanelChanged;
         _debouncer.Dispose();
      }

      // ---------- Filter / Anzeige ----------

      partial void OnSearchParametersChanged(string value)
      {
         // The status text includes the filter and the folder count, so it must follow the filter
         // change.
         ApplyFilter();
         RefreshStatusBarInfo();
      }

      private void ApplyFilter()
      {
         Folders.Clear();
         // The trimmed term is matched as a case-insensitive substring. Example: " alp " keeps
         // "Alpen" and "Kalpe"; an empty term keeps all folders in sorted order.
         var term = SearchParameters?.Trim() ?? string.Empty;
         foreach (var folder in _allFolders)
         {
            // Filterung auf den (sortierten) Tag-Namen
            if (term.Length == 0 || folder.Name.Contains(term, StringComparison.OrdinalIgnoreCase))
               Folders.Add(folder);
         }
      }

      partial void OnSelectedFolderChanged(SmartFolderViewModel? value)
      {
         // Hover preview pins from the previous selection are cleared first.
         Main.RemovePreviewPoisFromMap();
         // Items lazy laden (Smart-Folder lesen sie sonst für ALLE Folders beim Refresh)
         value?.ReadItems();
         RefreshStatusBarInfo();
         NotifyCommands();
      }

      partial void OnIsUntaggedListVisibleChanged(bool value)
      {
         // Turning the list on reloads hashtags and untagged items, so opening it always shows
         // current data.
         if (value)
         {
            // Untagged-Panel ein: Hash-Tag-Selektor anzeigen (sein Filter ist für die
            // Untagged-Listen inert, die Tags der gewählten HashTag-Ansicht bleiben erhalten)
            SmartFolderDatabase.HashTagSelector.ReadHashTags();
            SmartFolderDatabase.Refresh();
         }
         else
         {
            // Untagged-Liste aus: POIs-Vorschau räumen (ImagePreview nach Hover wollte nicht mehr
            // erscheinen, weil der Pin noch aus dem Hover-Cleanup hing)
            Main.RemovePreviewPoisFromMap();
         }

         // CanSwitchToDatabaseView depends on this flag, so the commands are re-queried in both
         // branches.
         NotifyCommands();
      }

      partial void OnIsUndockedChanged(bool value) => NotifyCommands();

      private void NotifyCommands()
      {
         // Called after selection, untagged or undock changes because the generated commands do
         // not re-check CanExecute on their own.
         OpenItemsCommand.NotifyCanExecuteChanged();
         RenameSelectedFolderCommand.NotifyCanExecuteChanged();
         DeleteSelectedFolderCommand.NotifyCanExecuteChanged();
         SwitchToDatabaseViewCommand.NotifyCanExecuteChanged();
         UnDockCommand.NotifyCanExecuteChanged();
      }

      // ---------- Daten ----------

      /// <summary>
      /// Liest die Gesamtliste der HashTags aus allen X-Feldern der eingelesenen Tracks, Routen und POIs.
      /// </summary>
      public void Refresh()
      {
         // Errors are logged and their message is written to StatusBarInfo instead of propagating.
         try
         {
            // The name is kept because clearing _allFolders invalidates the old view model
            // reference.
            var selectedName = SelectedFolder?.Name;
            _allFolders.Clear();

            if (Main.Database != null)
            {
               // Folders are sorted by name with current-culture ordering, and every Refresh
               // creates new view models.
               foreach (var folder in DorsaTia.Data.SmartFolders.Build(Main.Database).OrderBy(f => f.Name, StringComparer.CurrentCulture))
                  _allFolders.Add(new SmartFolderViewModel(Main, this, folder));
            }

            // Folders must be rebuilt before the selection lookup, because the lookup searches
            // Folders rather than _allFolders.
            ApplyFilter();

            // Auswahl nach Refresh wiederherstellen (falls noch vorhanden)
            SelectedFolder = selectedName == null
               ? null
               : Folders.FirstOrDefault(f => string.Equals(f.Name, selectedName, StringComparison.OrdinalIgnoreCase));

            // Recomputed even when the selection is unchanged, since folder and item counts may
            // have changed.
            RefreshStatusBarInfo();
         }
         catch (Exception ex)
         {
            DebugLog.Write($"SmartFoldersViewModel.Refresh failed: {ex}");
            StatusBarInfo = ex.Message;
         }
      }

      private void RefreshStatusBarInfo()
      {
         // Parts are appended in order. Example: 12 folders, filter "a" leaving 5, and "Alpen"
         // selected with 8 items gives the folder count 12, then filter 'a' with 5 elements, then
         // Alpen with 8.
         var info = Loc.Instance["Sf_NoSmartFoldersAvailable"];
         if (_allFolders.Count > 0)
            info = $"{Loc.Instance["Sf_NumberOfFolders"]}: {_allFolders.Count}";

         if (!string.IsNullOrEmpty(SearchParameters))
            info += $"  -  {Loc.Instance["Ht_Filter"]}: '{SearchParameters}'  -  {Loc.Instance["Ht_Elements"]}: {Folders.Count}";

         if (SelectedFolder != null)
            info += $"  -  {Loc.Instance["Sf_SelectedFolder"]}: {SelectedFolder.Name}  -  {Loc.Instance["Ht_Elements"]}: {SelectedFolder.TotalCount}";

         StatusBarInfo = info;

         if (Main.Database != null)
         {
            // Untagged counts are queried from the database on every call, so frequent status
            // updates each cost these queries.
            var (tracks, routes, pois) = DorsaTia.Data.SmartFolders.CountUntagged(Main.Database);
            UntaggedElementCount = $"{tracks} Tracks {routes} Routes {pois} POIs";
         }
      }

      /// <summary>Springt zum Folder, der dem Tag mit dem angegebenen Namen entspricht (z. B. POI-Tooltip-Tag im Map-View).</summary>
      public void SelectFolderByName(string name)
      {
         // Shows the view first when it is neither displayed nor undocked.
         if (!IsActive)
            Main.ShowSmartFoldersView();

         // Wurden die Folder noch nie eingelesen, ist die Collection leer und
         // FirstOrDefault fände nichts, daher vorher einmal laden.
         if (_allFolders.Count == 0)
            Refresh();

         // The filter is cleared so it cannot hide the target, which also rebuilds Folders through
         // OnSearchParametersChanged.
         SearchParameters = string.Empty;
         // Hides the untagged list so the folder contents become visible.
         IsUntaggedListVisible = false;

         // Unknown names, compared without case, leave no folder selected.
         SelectedFolder = Folders.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
      }
   }
}
