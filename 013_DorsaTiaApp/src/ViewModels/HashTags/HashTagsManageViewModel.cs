using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.HashTags;
using DorsaTia.Data;
using GpxItemType = DorsaTia.Data.GpxItemType;

namespace DorsaTia.App.ViewModels.HashTags;

/// <summary>
/// ViewModel of the "Manage Hash Tags" dialog (opened from hash tags edit mode).
/// The action is chosen via <see cref="SelectedActionIndex"/> (0 = modify, 1 = rename, 2 = delete).
/// User feedback (confirmation prompts, error messages, info captions) is exposed as
/// properties and async delegates (<see cref="ConfirmAsync"/>, <see cref="ShowErrorAsync"/>).
/// After the dialog has been closed, <see cref="HasCommitted"/> tells
/// whether any hash tag operation was committed, so the caller can refresh the affected
/// lists and the selected item's details.
/// </summary>
public partial class HashTagsManageViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _main;
    private readonly TdDatabase? _db;

    /// <summary>Item type the dialog manages.</summary>
    private readonly GpxItemType _type;

    private readonly List<int> _ids = [];
    private readonly List<RouteItemViewModel> _loadedItems = [];
    private readonly bool _loadedAreTracks;

    /// <summary>
    /// Remembered state of the "Consider all Hashtag Items" switch,
    /// shared between dialog invocations.
    /// </summary>
    private static bool s_considerAllTypes;

    private readonly List<int> _smartFolderTypeIds = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedAction), nameof(IsModifyAction), nameof(IsRenameAction), nameof(IsDeleteAction), nameof(SelectorHeight))]
    private int _selectedActionIndex;

    [ObservableProperty]
    private string _hashtagNewName = string.Empty;

    [ObservableProperty]
    private string _infoTextUpdateAll = string.Empty;

    [ObservableProperty]
    private string _infoTextUpdateSelected = string.Empty;

    /// <summary>
    /// Creates the dialog for the currently selected items of the hash tags edit mode.
    /// </summary>
    public HashTagsManageViewModel(MainWindowViewModel main, GpxItemType type, IReadOnlyList<int> ids)
    {
        _main = main;
        _db = main.Database;
        _type = type;
        // Distinct keeps duplicate ids from being counted twice in the caption or updated twice;
        // an empty list disables the selected-items command.
        _ids.AddRange(ids.Distinct());

        Mode = HashTagsManageMode.Database;
        HashTagSelector = new HashTagSelectorViewModel(_db);
        // The selector lists the tags of every loaded row, not only the dialog's items, so tags
        // can be picked from the whole loaded set.
        HashTagSelector.ReadHashTags(CollectLoadedHashTags(main));
        // Preselects the tags the dialog's items currently carry; with no database nothing is
        // preselected.
        HashTagSelector.SelectHashTagsOf(ReadCurrentHashTags());
        // Command availability depends on how many tags are selected, so it is recalculated on
        // each selection change.
        HashTagSelector.SelectionChanged += NotifyCommands;

        (string singular, string plural) = TypeNames(type);
        InfoTextUpdateSelected = $"{_ids.Count} {(_ids.Count == 1 ? singular : plural)}";
        // Without a database the caption shows zero items.
        int all = _db is null ? 0 : type switch
        {
            GpxItemType.Track => _db.Tracks.Count(),
            GpxItemType.Route => _db.Routes.Count(),
            _ => _db.Pois.Count(),
        };
        InfoTextUpdateAll = $"{all} {(all == 1 ? singular : plural)}";
    }

    /// <summary>
    /// Creates the dialog for the loaded collection the edited list rows belong to
    /// (used when hash tags edit mode is on while the loaded collection is active),
    /// so the updates affect the loaded items now and are saved to the database later.
    /// </summary>
    public HashTagsManageViewModel(MainWindowViewModel main, IReadOnlyList<RouteItemViewModel> items, bool areTracks)
    {
        _main = main;
        _db = main.Database;
        _type = areTracks ? GpxItemType.Track : GpxItemType.Route;
        _loadedAreTracks = areTracks;
        _loadedItems.AddRange(items);

        Mode = HashTagsManageMode.LoadedItems;
        HashTagSelector = new HashTagSelectorViewModel(_db);
        HashTagSelector.ReadHashTags(CollectLoadedHashTags(main));
        HashTagSelector.SelectHashTagsOf(items.Select(i => i.HashTags));
        HashTagSelector.SelectionChanged += NotifyCommands;

        (string singular, string plural) = TypeNames(_type);
        InfoTextUpdateSelected = $"{_loadedItems.Count} {(_loadedItems.Count == 1 ? singular : plural)}";
        // The "all" count here is the loaded list's row count, not the database's, matching what
        // update-all changes in this mode.
        int all = areTracks ? main.TrackList.Items.Count : main.RoutesList.Items.Count;
        InfoTextUpdateAll = $"{all} {(all == 1 ? singular : plural)}";
    }

    /// <summary>
    /// Creates the dialog for a selected smart folder row. <paramref name="folderIdsOfSameType"/>
    /// are the db ids of the smart folder set's hash item elements that reference the
    /// same item type as the selected element.
    /// </summary>
    public HashTagsManageViewModel(MainWindowViewModel main, string smartFolderName, GpxItemType itemType, int itemId, string itemName, IReadOnlyList<int> folderIdsOfSameType)
    {
        _main = main;
        _db = main.Database;
        _type = itemType;
        _ids.Add(itemId);
        _smartFolderTypeIds.AddRange(folderIdsOfSameType);

        Mode = HashTagsManageMode.SmartFolder;
        SmartFolderName = smartFolderName;
        HashTagSelector = new HashTagSelectorViewModel(_db);
        HashTagSelector.ReadHashTags(CollectLoadedHashTags(main));
        HashTagSelector.SelectHashTagsOf(ReadCurrentHashTags());
        HashTagSelector.SelectionChanged += NotifyCommands;

        (string singular, _) = TypeNames(itemType);
        // This caption counts the folder's elements of the same type, which is the set the
        // smart-folder-items command updates.
        InfoTextUpdateAll = $"{Loc.Instance["Ht_Elements"]}: {folderIdsOfSameType.Count} - {Loc.Instance["Ht_Type"]}: {singular}";
        InfoTextUpdateSelected = itemName + " - " + singular;
    }

    /// <summary>Where the hash tags are edited and stored.</summary>
    public HashTagsManageMode Mode { get; }

    /// <summary>True when the dialog was opened for a smart folder row.</summary>
    public bool IsSmartFolderMode => Mode == HashTagsManageMode.SmartFolder;

    /// <summary>False when the dialog was opened for a smart folder row.</summary>
    public bool IsNotSmartFolderMode => !IsSmartFolderMode;

    /// <summary>Name of the selected smart folder (smart folder mode only).</summary>
    public string SmartFolderName { get; }

    /// <summary>The item type the dialog manages.</summary>
    public GpxItemType ItemType => _type;

    /// <summary>
    /// The hash tag selection and display part of the dialog.
    /// </summary>
    public HashTagSelectorViewModel HashTagSelector { get; }

    /// <summary>
    /// Asks the user for a confirmation (message / caption); return true to proceed.
    /// When null, the confirmation step is skipped.
    /// </summary>
    public Func<string, string, Task<bool>>? ConfirmAsync { get; set; }

    /// <summary>
    /// Shows an error message in the view. When null, errors are only written to the debug log.
    /// </summary>
    public Func<string, Task>? ShowErrorAsync { get; set; }

    /// <summary>Closes the dialog; the argument tells whether any operation was committed.</summary>
    public Action<bool>? CloseAction { get; set; }

    /// <summary>True when at least one hash tag operation was committed while the dialog was open.</summary>
    public bool HasCommitted { get; private set; }

    /// <summary>Selected action, derived from <see cref="SelectedActionIndex"/>.</summary>
    public HashTagAction SelectedAction => (HashTagAction)Math.Clamp(SelectedActionIndex, 0, 2);

    /// <summary>True when the modify radio button is selected.</summary>
    public bool IsModifyAction => SelectedAction == HashTagAction.Modify;

    /// <summary>True when the rename radio button is selected.</summary>
    public bool IsRenameAction => SelectedAction == HashTagAction.Rename;

    /// <summary>True when the delete radio button is selected.</summary>
    public bool IsDeleteAction => SelectedAction == HashTagAction.Delete;

    /// <summary>
    /// Height of the hash tag selector area; smaller for rename than for modify and delete.
    /// </summary>
    public double SelectorHeight => IsRenameAction ? 290 : 330;

    [RelayCommand]
    private void SelectModify() => SelectedActionIndex = (int)HashTagAction.Modify;

    [RelayCommand]
    private void SelectRename() => SelectedActionIndex = (int)HashTagAction.Rename;

    [RelayCommand]
    private void SelectDelete() => SelectedActionIndex = (int)HashTagAction.Delete;

    partial void OnSelectedActionIndexChanged(int value)
    {
        // Adding a new tag only makes sense when tags are being applied; smart folder mode always
        // allows it because its folder-wide command always applies a modify.
        HashTagSelector.CanAddHashTag = SelectedAction == HashTagAction.Modify || IsSmartFolderMode;
        NotifyCommands();
    }

    partial void OnHashtagNewNameChanged(string value)
    {
        NotifyCommands();
    }

    /// <summary>
    /// Remembered state of the "Consider all Hashtag Items" switch.
    /// </summary>
    public bool IsConsiderAllHashtagItemTypesEnabled
    {
        get => s_considerAllTypes;
        set
        {
            // Skipping equal values avoids raising change notifications and command refreshes for
            // no change.
            if (s_considerAllTypes == value)
            {
                return;
            }

            // The value is static, so the switch state carries over to the next dialog opened in
            // the same process.
            s_considerAllTypes = value;
            OnPropertyChanged();
            NotifyCommands();
        }
    }

    /// <summary>
    /// True when the selected action has its prerequisites fulfilled (delete needs at
    /// least one selected hash tag, rename exactly one selected hash tag and a non-empty
    /// new name). Drives the commands' CanExecute.
    /// </summary>
    private bool ActionIsValid() =>
        SelectedAction switch
        {
            HashTagAction.Modify => true,
            HashTagAction.Rename => HashTagSelector.SelectedCount == 1 && !string.IsNullOrWhiteSpace(HashtagNewName),
            HashTagAction.Delete => HashTagSelector.SelectedCount > 0,
            _ => true,
        };

    /// <summary>True when the dialog has any item to operate on.</summary>
    private bool HasSelectedItems => _ids.Count > 0 || _loadedItems.Count > 0;

    /// <summary> Recalculates the availability of every dialog command after a state change.</summary>
    private void NotifyCommands()
    {
        UpdateSelectedItemsCommand.NotifyCanExecuteChanged();
        UpdateAllItemsCommand.NotifyCanExecuteChanged();
        UpdateSmartFolderItemCommand.NotifyCanExecuteChanged();
        UpdateSmartFolderItemsCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Blocked while "consider all types" is on, because that switch only has a meaning for the
    /// update-all command.
    /// </summary>
    private bool CanUpdateSelectedItems() => !IsConsiderAllHashtagItemTypesEnabled && HasSelectedItems && ActionIsValid();

    [RelayCommand(CanExecute = nameof(CanUpdateSelectedItems))]
    private async Task UpdateSelectedItems()
    {
        try
        {
            List<string> hashTags = HashTagSelector.SelectedHashTagList;
            if (Mode == HashTagsManageMode.LoadedItems)
            {
                HashTagUpdateService.ApplyToLoadedItems(_loadedItems, SelectedAction, hashTags, HashtagNewName);
                // Loaded items are changed in memory first and then written, so a write failure
                // leaves the rows already changed and the error is reported without closing.
                HashTagUpdateService.PersistLoadedItems(_db, _loadedItems);
            }
            else if (_db is not null)
            {
                HashTagUpdateService.ApplyToDatabase(_db, _type, _ids, SelectedAction, hashTags, HashtagNewName, _main);
            }

            // Commit closes the dialog; it runs only when no exception was thrown, so a failed
            // update keeps the dialog open with the error shown.
            Commit();
        }
        catch (Exception ex)
        {
            await ReportErrorAsync(Loc.Instance["Ht_UpdatingFailed"], ex);
        }
    }

    private bool CanUpdateAllItems() => ActionIsValid();

    [RelayCommand(CanExecute = nameof(CanUpdateAllItems))]
    private async Task UpdateAllItems()
    {
        try
        {
            // A null ConfirmAsync skips the prompt and proceeds; a declined prompt returns without
            // committing or closing.
            if (ConfirmAsync is not null && !await ConfirmAsync(Loc.Instance["Ht_SureUpdateAllItems"], Loc.Instance["Ht_Caution"]))
            {
                return;
            }

            List<string> hashTags = HashTagSelector.SelectedHashTagList;

            // When the switch is on, every type is updated in the database and both loaded lists
            // are updated in memory, regardless of the dialog's mode or item type; loaded rows are
            // not persisted here.
            if (IsConsiderAllHashtagItemTypesEnabled)
            {
                if (_db is not null)
                {
                    // The three types are applied one after another; if one throws, the earlier
                    // ones stay applied and the rest are skipped.
                    HashTagUpdateService.ApplyToAll(_db, GpxItemType.Track, SelectedAction, hashTags, HashtagNewName, _main);
                    HashTagUpdateService.ApplyToAll(_db, GpxItemType.Route, SelectedAction, hashTags, HashtagNewName, _main);
                    HashTagUpdateService.ApplyToAll(_db, GpxItemType.POI, SelectedAction, hashTags, HashtagNewName, _main);
                }

                // Loaded rows are updated too so the lists show the new tags without reloading;
                // these calls run even when there is no database.
                HashTagUpdateService.ApplyToLoadedItems(_main.TrackList.Items, SelectedAction, hashTags, HashtagNewName);
                HashTagUpdateService.ApplyToLoadedItems(_main.RoutesList.Items, SelectedAction, hashTags, HashtagNewName);
            }
            else if (Mode == HashTagsManageMode.LoadedItems)
            {
                // ToList copies the live list before applying, so rows added or removed during the
                // update do not change which rows are processed, and persisting covers exactly the
                // rows that were changed.
                var all = (_loadedAreTracks ? _main.TrackList.Items : _main.RoutesList.Items).ToList();
                HashTagUpdateService.ApplyToLoadedItems(all, SelectedAction, hashTags, HashtagNewName);
                HashTagUpdateService.PersistLoadedItems(_db, all);
            }
            else if (_db is not null)
            {
                HashTagUpdateService.ApplyToAll(_db, _type, SelectedAction, hashTags, HashtagNewName, _main);
            }

            Commit();
        }
        catch (Exception ex)
        {
            await ReportErrorAsync(Loc.Instance["Ht_UpdatingFailed"], ex);
        }
    }

    /// <summary>
    /// Requires exactly one id, which the smart folder constructor always adds.
    /// </summary>
    private bool CanUpdateSmartFolderItem() => IsSmartFolderMode && _ids.Count == 1 && ActionIsValid();

    [RelayCommand(CanExecute = nameof(CanUpdateSmartFolderItem))]
    private async Task UpdateSmartFolderItem()
    {
        try
        {
            if (_db is not null)
            {
                HashTagUpdateService.ApplyToDatabase(_db, _type, _ids, SelectedAction, HashTagSelector.SelectedHashTagList, HashtagNewName, _main);
            }

            Commit();
        }
        catch (Exception ex)
        {
            await ReportErrorAsync(Loc.Instance["Ht_UpdatingFailed"], ex);
        }
    }

    /// <summary>
    /// An empty folder element list disables the command, so no confirmation is asked for nothing.
    /// </summary>
    private bool CanUpdateSmartFolderItems() => IsSmartFolderMode && _smartFolderTypeIds.Count > 0 && ActionIsValid();

    [RelayCommand(CanExecute = nameof(CanUpdateSmartFolderItems))]
    private async Task UpdateSmartFolderItems()
    {
        try
        {
            // Confirmation guards a change to every element of the folder that has this item type.
            if (ConfirmAsync is not null && !await ConfirmAsync(Loc.Instance["Ht_SureUpdateAllItems"], Loc.Instance["Ht_Caution"]))
            {
                return;
            }

            if (_db is not null)
            {
                // Always applies Modify with no new name, whatever action is selected, so across
                // the folder's elements the selected tags are applied as a modify even when rename
                // or delete is chosen.
                HashTagUpdateService.ApplyToDatabase(_db, _type, _smartFolderTypeIds, HashTagAction.Modify, HashTagSelector.SelectedHashTagList, null, _main);
            }

            Commit();
        }
        catch (Exception ex)
        {
            await ReportErrorAsync(Loc.Instance["Ht_UpdatingSmartFolderItemsFailed"], ex);
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Cancel reports whether an earlier command already committed, so the caller still
        // refreshes after a partial success.
        CloseAction?.Invoke(HasCommitted);
    }

    private void Commit()
    {
        // Refreshes the shell's tag lists before closing so the caller sees the new tags at once.
        _main?.RefreshShellHashTags();
        HasCommitted = true;
        CloseAction?.Invoke(true);
    }

    /// <summary> Shows the error in the dialog's error line when wired, and logs it unconditionally.</summary>
    private async Task ReportErrorAsync(string prefix, Exception ex)
    {
        // Logging happens before the view callback, so the error is recorded even if showing it
        // throws.
        DebugLog.Write($"HashTagsManageViewModel: {prefix}: {ex}");
        if (ShowErrorAsync is not null)
        {
            await ShowErrorAsync(prefix + ": " + ex.Message);
        }
    }

    /// <summary> All hash tags currently used by any loaded row in any list.</summary>
    private static IEnumerable<string> CollectLoadedHashTags(MainWindowViewModel main)
    {
        // ToList snapshots the tags now, so later changes to the lists do not alter what the
        // selector was built from.
        return main.TrackList.Items.Concat(main.RoutesList.Items).Select(i => i.HashTags).ToList();
    }

    /// <summary> Hash tags of the selected database items.</summary>
    private IEnumerable<string> ReadCurrentHashTags()
    {
        if (_db is null)
        {
            // Without a database there is nothing to read, so no tags are preselected.
            return [];
        }

        return _type switch
        {
            GpxItemType.Track => _db.Tracks.GetByIds(_ids).Select(t => t.HashTags),
            GpxItemType.Route => _db.Routes.GetByIds(_ids).Select(r => r.HashTags),
            _ => _db.Pois.GetByIds(_ids).Select(p => p.HashTags),
        };
    }

    /// <summary>
    /// The fallback branch maps any type other than track or route to the POI names, matching the
    /// other type switches in this class.
    /// </summary>
    private static (string Singular, string Plural) TypeNames(GpxItemType type) => type switch
    {
        GpxItemType.Track => (Loc.Instance["Ht_Track"], Loc.Instance["Ht_Tracks"]),
        GpxItemType.Route => (Loc.Instance["Ht_Route"], Loc.Instance["Ht_Routes"]),
        _ => (Loc.Instance["Ht_POI"], Loc.Instance["Ht_POIs"]),
    };
}
