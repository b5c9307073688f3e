/*
 * Presents every distinct hashtag found on the database's tracks, routes and POIs as a sorted,
 * filterable list of smart folders, and lets the user open, rename, delete or re-tag the items
 * behind a folder. Folders are rebuilt from the database by Refresh whenever the view becomes
 * visible, after a rename or delete, or on request. Most reactions are driven from the
 * OnPropertyChanged override: changing SearchParameters, SelectedFolder, IsVisible or
 * IsUntaggedListVisible runs the matching side effects before the change is announced. Folders,
 * their collection view and the database companion view model are created lazily on first access,
 * and the whole class shares MainViewModel's map and database.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class SmartFoldersViewModel : ViewModelBase, IWindowPersistance
    {
        #region IWindowPersistance implementation
        /// <summary>
        /// Explicit interface implementation, so the fixed key is only reachable through
        /// IWindowPersistance, not on the class itself.
        /// </summary>
        string IWindowPersistance.PersistanceName
        {
            get
            {
                return "CacheExplorerWindowView";
            }
        }
        #endregion IWindowPersistance implementation

        #region Public properties

        /// <summary>
        /// Invoked without a null check after a hashtag click or a rename, so the owner must assign
        /// it before either can happen.
        /// </summary>
        public Action SelectedFolderChanged
        {
            get;set;
        }

        public MainViewModel MainViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// Registers with the default messenger for hashtag clicks and hashtag selection changes.
        /// </summary>
        public SmartFoldersViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            Messenger.Default.Register<HashTagClickedMessage>(this, OnHashTagClicked);
            Messenger.Default.Register<HashTagChangedMessage>(this, OnHashTagSelectionChanged);
        }

        /// <summary>
        /// Asks WPF to re-evaluate CanExecute of commands, so buttons bound to commands can update
        /// after a hashtag selection change elsewhere.
        /// </summary>
        private void OnHashTagSelectionChanged(HashTagChangedMessage message)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Jumps to the folder whose name equals the clicked hashtag exactly (case-sensitive); if
        /// none matches, nothing changes.
        /// </summary>
        private void OnHashTagClicked(HashTagClickedMessage message)
        {
            #region Sanity checks

            if (message.ActionType != Views.HashTagLinkView.ActionTypeEnum.FilterSmartFolders)
            {
                return;
            }

            #endregion Sanity checks

            var smartFolder = Folders.FirstOrDefault(f => f.Name == message.HashTag);
            if (smartFolder != null)
            {
                // The search is cleared first so the filter cannot hide the folder about to be
                // selected.
                SearchParameters = null;
                SelectedFolder = smartFolder;
                SelectedFolderChanged();
            }
        }

        /// <summary>
        /// Side effects run before base.OnPropertyChanged, so by the time listeners see the change
        /// the map, filter and status text already reflect the new value.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsUntaggedListVisible))
            {
                // Showing the untagged list reloads its data; hiding it clears the track/route
                // preview and reinitialises the map without awaiting it, logging any failure.
                if (IsUntaggedListVisible)
                {
                    SmartFolderDatabaseViewModel.Refresh();
                }
                else
                {
                    MainViewModel.TrackOrRouteInfoPreview.ResetAll();
                    MainViewModel.InitMap(true).FireAndForgetSafe((ex) => Trace.WriteLine($"InitMap failed: {ex}", "Error"));
                }
            }
            if (propertyName == nameof(SearchParameters))
            {
                // The view may still be null if Folders has never been read, hence the
                // null-conditional call.
                foldersCollectionView?.Refresh();
                RefreshStatusBarInfo();
            }
            if ((propertyName == nameof(IsVisible)) && IsVisible)
            {
                // Becoming visible is the trigger that rebuilds the folder list from the database;
                // hiding does not clear it.
                Refresh();
            }
            if (propertyName == nameof(SelectedFolder))
            {
                // Preview pins of the previous folder are removed before the new folder loads its
                // items, so pins from two folders never mix.
                CleanupPreviewItems();
                if (SelectedFolder != null)
                {
                    SelectedFolder.ReadItems();
                }
                RefreshStatusBarInfo();
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Removes every map pushpin whose DataContext is a PoiViewModel flagged as preview item,
        /// then reinitialises the map in the background. Does nothing while the view is hidden,
        /// which is why ExecuteCloseCommand calls it before setting IsVisible to false.
        /// </summary>
        private void CleanupPreviewItems()
        {
            if (!IsVisible)
            {
                return;
            }

            // ToList materialises the matches before any removal, so the map's Children collection
            // is not modified while it is being enumerated.
            var pushpins = MainViewModel.Map.Children.OfType<Pushpin>().Where(p => ((p.DataContext as PoiViewModel)?.IsPreviewItem).GetValueOrDefault()).ToList();
            if ((pushpins != null) && pushpins.Any())
            {
                foreach (var guid in pushpins.Select(p => (p.DataContext as PoiViewModel).GUID))
                {
                    MainViewModel.Map.TryRemovePOIByGUID(guid);
                }
            }
            MainViewModel.InitMap(false).FireAndForgetSafe((ex) => Trace.WriteLine($"InitMap failed: {ex}", "Error"));
        }
        #endregion Public properties

        #region Database view

        #region TreeView properties
        /// <summary>
        /// Creating the collection also creates its default view with an ascending Name sort and a
        /// filter, so any binding to Folders gets the sorted, filtered view.
        /// </summary>
        public ObservableCollection<SmartFolderViewModel> Folders
        {
            get
            {
                if (folders == null)
                {
                    folders = new ObservableCollection<SmartFolderViewModel>();
                    foldersCollectionView = CollectionViewSource.GetDefaultView(folders);
                    foldersCollectionView.SortDescriptions.Add(new SortDescription(nameof(SmartFolderViewModel.Name), ListSortDirection.Ascending));
                    foldersCollectionView.Filter = new Predicate<object>((f) =>
                    {
                        var smartFolderViewModel = f as SmartFolderViewModel;
                        // A null or empty search shows all folders; otherwise the match is a
                        // case-insensitive substring test, e.g. search "alp" keeps "Alps" and
                        // "alpine" but drops "Hiking".
                        if (string.IsNullOrEmpty(SearchParameters))
                        {
                            return true;
                        }
                        else
                        {
                            if (smartFolderViewModel.Name.ToLowerInvariant().Contains(SearchParameters.ToLowerInvariant()))
                            {
                                return true;
                            }
                        }

                        return false;
                    });
                }
                return folders;
            }
        }
        /// <summary>
        /// Null until Folders is first read; RefreshStatusBarInfo reads Folders before touching it,
        /// which guarantees it exists there.
        /// </summary>
        private ICollectionView foldersCollectionView;
        private ObservableCollection<SmartFolderViewModel> folders;

        public SmartFolderViewModel SelectedFolder
        {
            get
            {
                return selectedFolder;
            }
            set
            {
                // Setting this runs the SelectedFolder branch of OnPropertyChanged: preview
                // cleanup, loading the folder's items and a status bar update.
                SetProperty(ref selectedFolder, value, nameof(SelectedFolder));
            }
        }
        private SmartFolderViewModel selectedFolder;
        #endregion TreeView properties

        /// <summary>
        /// Created lazily with this instance as its parent, so the untagged-items view shares
        /// MainViewModel and this view model.
        /// </summary>
        public SmartFolderDatabaseViewModel SmartFolderDatabaseViewModel
        {
            get
            {
                if (smartFolderDatabaseViewModel == null)
                {
                    smartFolderDatabaseViewModel = new SmartFolderDatabaseViewModel(MainViewModel, this);
                }
                return smartFolderDatabaseViewModel;
            }
        }
        private SmartFolderDatabaseViewModel smartFolderDatabaseViewModel;

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetProperty(ref isVisible, value, nameof(IsVisible));
            }
        }

        public bool IsUntaggedListVisible
        {
            get
            {
                return isUntaggedListVisible;
            }

            set
            {
                SetProperty(ref isUntaggedListVisible, value, nameof(IsUntaggedListVisible));
            }
        }

        private bool isVisible;
        private bool isUntaggedListVisible;

        #region IUndockableControl implementation

        public bool IsUndocked
        {
            get
            {
                return isUndocked;
            }
            set
            {
                SetProperty(ref isUndocked, value, nameof(IsUndocked));
            }
        }
        private bool isUndocked;
        #endregion IUndockableControl implementation

        /// <summary>
        /// Setting this re-applies the folder filter and rebuilds the status text through
        /// OnPropertyChanged.
        /// </summary>
        public string SearchParameters
        {
            get
            {
                return searchParameters;
            }
            set
            {
                SetProperty(ref searchParameters, value, nameof(SearchParameters));
            }
        }
        private string searchParameters;

        public string StatusBarInfo
        {
            get
            {
                return statusBarInfo;
            }
            set
            {
                SetProperty(ref statusBarInfo, value, nameof(StatusBarInfo));
            }
        }
        private string statusBarInfo;

        /// <summary>
        /// Holds a summary text such as "3 Tracks 1 Routes 0 POIs", built by
        /// RefreshUntagggedElementCount.
        /// </summary>
        public string UntagggedElementCount
        {
            get
            {
                return untagggedElementCount;
            }

            set
            {
                SetProperty(ref untagggedElementCount, value, nameof(UntagggedElementCount));
            }
        }
        private string untagggedElementCount;
        #endregion Database view

        #region Commands
        private ICommand listUntaggedItemsCommand;
        public ICommand ListUntaggedItemsCommand
        {
            get
            {
                if (listUntaggedItemsCommand == null)
                {
                    listUntaggedItemsCommand = new CommandHandler(() => ExecuteListUntaggedItemsCommand(), () => { return true; });
                }
                return listUntaggedItemsCommand;
            }
        }
        /// <summary>
        /// Toggles the untagged list; the setter already refreshes or tears down the related views,
        /// and on show the hashtag selector is reloaded as well. Failures are only traced.
        /// </summary>
        private void ExecuteListUntaggedItemsCommand()
        {
            try
            {
                IsUntaggedListVisible = !IsUntaggedListVisible;
                if (IsUntaggedListVisible)
                {
                    // Update hashtags
                    SmartFolderDatabaseViewModel.HashTagSelectorViewModel.ReadHashTags();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SmartFoldersViewModel.ExecuteListUntaggedItemsCommand failed: {ex}", "Error");
            }
        }

        private ICommand refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new CommandHandler(() => ExecuteRefreshCommand(), () => { return true; });
                }
                return refreshCommand;
            }
        }
        /// <summary>
        /// Rebuilds the folders and, only while the untagged list is shown, also its database view.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            Refresh();
            if (IsUntaggedListVisible)
            {
                SmartFolderDatabaseViewModel.Refresh();
            }
        }

        /// <summary>
        /// Rebuilds Folders from scratch: for tracks, then routes, then POIs, each distinct
        /// non-null hashtag string is parsed and one folder is added per tag not yet present.
        /// Distinct only removes identical raw strings; duplicate tags across different strings are
        /// caught by the Folders.Any check, so two strings that both contain tag "b" still yield a
        /// single folder "b".
        /// </summary>
        private void Refresh()
        {
            try
            {
                // Captured before Clear because the folder instances are replaced; the selection
                // is restored afterwards by name.
                var selectedFolder = SelectedFolder;
                Folders.Clear();
                var db = MainViewModel.DB;
                foreach (var hashTagString in db.Tracks.Where(t => t.HashTags != null).Select(t => t.HashTags).Distinct().ToList())
                {
                    var tags = hashTagString.ParseHashTags();
                    if (!tags.IsNullOrEmpty())
                    {
                        foreach (var tag in tags)
                        {
                            // The existence test uses ==, so tags differing only in letter case
                            // become separate folders.
                            if (!Folders.Any(f => f.Name == tag))
                            {
                                Folders.Add(new SmartFolderViewModel(MainViewModel, this) { Name = tag });
                            }
                        }
                    }
                }

                foreach (var hashTagString in db.Routes.Where(r => r.HashTags != null).Select(t => t.HashTags).Distinct().ToList())
                {
                    var tags = hashTagString.ParseHashTags();
                    if (!tags.IsNullOrEmpty())
                    {
                        foreach (var tag in tags)
                        {
                            if (!Folders.Any(f => f.Name == tag))
                            {
                                Folders.Add(new SmartFolderViewModel(MainViewModel, this) { Name = tag });
                            }
                        }
                    }
                }

                foreach (var hashTagString in db.POIs.Where(t => t.HashTags != null).Select(t => t.HashTags).Distinct().ToList())
                {
                    var tags = hashTagString.ParseHashTags();
                    if (!tags.IsNullOrEmpty())
                    {
                        foreach (var tag in tags)
                        {
                            if (!Folders.Any(f => f.Name == tag))
                            {
                                Folders.Add(new SmartFolderViewModel(MainViewModel, this) { Name = tag });
                            }
                        }
                    }
                }

                // Each folder refreshes after the list is complete; ToList iterates over a copy of
                // the collection.
                Folders.ToList().ForEach(f => f.Refresh());

                RefreshStatusBarInfo();

                if (selectedFolder != null)
                {
                    // Restored by case-insensitive name; if the tag no longer exists the selection
                    // becomes null, which also triggers preview cleanup.
                    SelectedFolder = Folders.FirstOrDefault(f => f.Name.Equals(selectedFolder.Name, StringComparison.InvariantCultureIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                // An exception mid-way leaves Folders partially filled; it is only traced.
                Trace.WriteLine($"SmartFoldersViewModel.Refresh failed: {ex}", "Error");
            }
        }
        /// <summary>
        /// Builds the status text in steps: folder count or a no-folders text, then filter and
        /// visible count, then the selected folder's item count. Example: 12 folders, filter "bike"
        /// matching 3, selected "bike" with 5 items gives count 12, filter 'bike', elements 3,
        /// selected bike, elements 5, joined with "  -  ".
        /// </summary>
        private void RefreshStatusBarInfo()
        {
            string statusMessage = Resources.Text_NoSmartFoldersAvailable;
            if (Folders.Any())
            {
                statusMessage = $"{Resources.Text_NumberOfFolders}: {Folders.Count}";
            }

            if (!string.IsNullOrEmpty(SearchParameters))
            {
                statusMessage += $"  -  {Resources.Text_Filter}: '{SearchParameters}'  -  {Resources.Text_Elements}: {foldersCollectionView.Cast<object>().Count()}";
            }

            if (SelectedFolder != null)
            {
                statusMessage += $"  -  {Resources.Text_SelectedFolder}: {SelectedFolder.Name}  -  {Resources.Text_Elements}: {SelectedFolder.Items.Count}";
            }

            StatusBarInfo = statusMessage;
            RefreshUntagggedElementCount();
        }

        /// <summary>
        /// Counts database entries whose HashTags is null or empty, separately for tracks, routes
        /// and POIs.
        /// </summary>
        private void RefreshUntagggedElementCount()
        {
            var tracks = MainViewModel.DB.Tracks.Count(t => string.IsNullOrEmpty(t.HashTags));
            var routes = MainViewModel.DB.Routes.Count(r => string.IsNullOrEmpty(r.HashTags));
            var pois = MainViewModel.DB.POIs.Count(p => string.IsNullOrEmpty(p.HashTags));
            UntagggedElementCount = $"{tracks} Tracks {routes} Routes {pois} POIs";
        }

        private ICommand openItemsCommand;
        public ICommand OpenItemsCommand
        {
            get
            {
                if (openItemsCommand == null)
                {
                    // Enabled only while a folder is selected.
                    openItemsCommand = new CommandHandler(() => ExecuteOpenAllItemsCommand(), () => { return SelectedFolder != null; });
                }
                return openItemsCommand;
            }
        }
        private void ExecuteOpenAllItemsCommand()
        {
            OpenItemsCore(SelectedFolder);
        }


        private ICommand renameSelectedFolderCommand;
        public ICommand RenameSelectedFolderCommand
        {
            get
            {
                if (renameSelectedFolderCommand == null)
                {
                    renameSelectedFolderCommand = new CommandHandler(() => ExecuteRenameSelectedFolderCommand(), () => { return SelectedFolder != null; });
                }
                return renameSelectedFolderCommand;
            }
        }
        /// <summary>
        /// Shows the rename dialog with the current name; on OK a new name equal (ignoring case) to
        /// any existing folder is refused and the dialog is shown again by a recursive call until
        /// the user cancels or picks a free name.
        /// </summary>
        private void ExecuteRenameSelectedFolderCommand()
        {
            try
            {
                var renameDialog = new SmartFolderRenameDialog();
                renameDialog.Owner = MainViewModel.Parent;
                renameDialog.CurrentName = SelectedFolder.Name;
                if (renameDialog.ShowDialog().GetValueOrDefault())
                {
                    // The check includes the selected folder itself, so a name that differs from
                    // the current one only by letter case is also refused.
                    if (Folders.Any(f => f.Name != null && f.Name.Equals(renameDialog.NewName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        _ = MessageBoxEx.Show(MainViewModel.Parent, Resources.Hint_SmartFolderExists, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        ExecuteRenameSelectedFolderCommand();
                        return;
                    }

                    // The hashtag is renamed in the database before Refresh, because Refresh
                    // derives folders purely from the stored hashtags.
                    Helpers.HashtagHelper.RenameHashtagInDatabase(MainViewModel.DB, SelectedFolder.Name, renameDialog.NewName);
                    Refresh();
                    // Selected by exact new name after Refresh, since Refresh tried to restore the
                    // old name.
                    SelectedFolder = Folders.FirstOrDefault(f => f.Name == renameDialog.NewName);
                    SelectedFolderChanged();
                }
            }
            catch (Exception ex)
            {
                _ = MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private ICommand deleteSelectedFolderCommand;
        public ICommand DeleteSelectedFolderCommand
        {
            get
            {
                if (deleteSelectedFolderCommand == null)
                {
                    deleteSelectedFolderCommand = new CommandHandler(() => ExecuteDeleteSelectedFolderCommand(), () => { return SelectedFolder != null; });
                }
                return deleteSelectedFolderCommand;
            }
        }
        /// <summary>
        /// Asks for confirmation, removes the hashtag from the database, then rebuilds the folders.
        /// </summary>
        private void ExecuteDeleteSelectedFolderCommand()
        {
            try
            {
                if (MessageBoxEx.Show(MainViewModel.Parent, Resources.Question_DeleteSmartFolder, Resources.Text_Warning, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    Helpers.HashtagHelper.DeleteHashtagInDatabase(MainViewModel.DB, SelectedFolder.Name);
                    // Cleared before Refresh so the deleted folder is not looked up again and its
                    // preview pins are removed.
                    SelectedFolder = null;
                    Refresh();
                }
            }
            catch (Exception ex)
            {
                _ = MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private ICommand switchToDatabaseViewCommand;
        public ICommand SwitchToDatabaseViewCommand
        {
            get
            {
                if (switchToDatabaseViewCommand == null)
                {
                    // Enabled only while the untagged list is hidden and the database view is
                    // docked.
                    switchToDatabaseViewCommand = new CommandHandler(() => ExecuteSwitchToDatabaseViewCommand(), () => { return !IsUntaggedListVisible && !MainViewModel.DatabaseViewModel.IsUndocked; });
                }
                return switchToDatabaseViewCommand;
            }
        }
        private void ExecuteSwitchToDatabaseViewCommand()
        {
            try
            {
                IsVisible = false;
                MainViewModel.IsDatabaseViewActive = true;
            }
            catch (Exception ex)
            {
                _ = MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens all database items referenced by the folder by sending one open message per track,
        /// route and POI. If tracks or routes are already open the user chooses: Cancel aborts, Yes
        /// closes them and removes POIs from the map first, No keeps them and adds the folder's
        /// items. Open POIs alone do not trigger the question.
        /// </summary>
        internal void OpenItemsCore(SmartFolderViewModel smartFolder)
        {
            try
            {
                if (MainViewModel.Tracks.Any() || MainViewModel.Routes.Any())
                {
                    var result = MessageBoxEx.Show(MainViewModel.Parent, Resources.Question_ReplaceActiveTracksRoutesAndPOIs, Resources.Title_ReplaceItems, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    if (result == MessageBoxResult.Yes)
                    {
                        MainViewModel.CloseAllTracksAndRoutes();
                        MainViewModel.RemovePOIsFromMap();
                    }
                }

                // Items are matched by type and ID against the database, so an item whose ID no
                // longer exists in the database is skipped silently.
                var trackIds = smartFolder.Items.Where(i => i.ItemType == GpxItemType.Track).Select(i => i.ID).ToList();
                foreach (var t in MainViewModel.DB.Tracks.Where(t => trackIds.Contains(t.Id)))
                {
                    Messenger.Default.Send(new OpenTrackFromDatabaseMessage(t));
                }

                var routeIds = smartFolder.Items.Where(i => i.ItemType == GpxItemType.Route).Select(i => i.ID).ToList();
                foreach (var r in MainViewModel.DB.Routes.Where(r => routeIds.Contains(r.Id)))
                {
                    Messenger.Default.Send(new OpenRouteFromDatabaseMessage(r));
                }

                var poiIds = smartFolder.Items.Where(i => i.ItemType == GpxItemType.POI).Select(i => i.ID).ToList();
                foreach (var p in MainViewModel.DB.POIs.Where(p => poiIds.Contains(p.Id)))
                {
                    Messenger.Default.Send(new OpenPOIFromDatabaseMessage(p, false));
                }

                // The folder name becomes the main hashtag filter even when the folder had no
                // items to open.
                MainViewModel.HashTagFilter = smartFolder.Name;
            }
            catch (Exception ex)
            {
                _ = MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private ICommand unDockCommand;
        public ICommand UnDockCommand
        {
            get
            {
                if (unDockCommand == null)
                {
                    // Enabled only while the view is docked.
                    unDockCommand = new CommandHandler(() => ExecuteUnDockCommand(), () => { return !IsUndocked; });
                }
                return unDockCommand;
            }
        }
        /// <summary>
        /// Closing first removes preview pins and hides the docked view; only then is it marked
        /// undocked and the Undock message sent.
        /// </summary>
        private void ExecuteUnDockCommand()
        {
            try
            {
                ExecuteCloseCommand();
                IsUndocked = true;
                Messenger.Default.Send(new SmartFolderViewMessage(SmartFolderViewMessage.ActionEnum.Undock));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => { return true; });
                }
                return closeCommand;
            }
        }
        private void ExecuteCloseCommand()
        {
            // Must run before IsVisible is set to false, because CleanupPreviewItems does nothing
            // on a hidden view.
            CleanupPreviewItems();
            MainViewModel.IsSmartFoldersViewActive = false;
            IsVisible = false;
        }

        private ICommand clearSearchCommand;
        public ICommand ClearSearchCommand
        {
            get
            {
                if (clearSearchCommand == null)
                {
                    clearSearchCommand = new CommandHandler(() => ExecuteClearSearchCommand(), () => { return true; });
                }
                return clearSearchCommand;
            }
        }
        private void ExecuteClearSearchCommand()
        {
            // Setting null shows all folders again through the filter refresh in
            // OnPropertyChanged.
            SearchParameters = null;
        }

        private ICommand selectInDatabaseCommand;
        public ICommand SelectInDatabaseCommand
        {
            get
            {
                if (selectInDatabaseCommand == null)
                {
                    // The command parameter must be a SmartFolderItemViewModel; any other type
                    // makes the cast throw.
                    selectInDatabaseCommand = new CommandHandler((item) => ExecuteSelectInDatabaseCommand((SmartFolderItemViewModel)item), () => { return true; });
                }
                return selectInDatabaseCommand;
            }
        }
        /// <summary>
        /// Sends the selection request first, then hides this view and opens the database view,
        /// each only if its command currently allows it.
        /// </summary>
        private void ExecuteSelectInDatabaseCommand(SmartFolderItemViewModel item)
        {
            Messenger.Default.Send(new SelectDatabaseItemMessage(item.ItemType, item.ID));
            if (MainViewModel.HideSmartFolderViewCommand.CanExecute(null))
            {
                MainViewModel.HideSmartFolderViewCommand.Execute(null);
            }
            if (MainViewModel.OpenDatabaseViewCommand.CanExecute(null))
            {
                MainViewModel.OpenDatabaseViewCommand.Execute(null);
            }
        }

        private ICommand editHashTagsCommand;
        public ICommand EditHashTagsCommand
        {
            get
            {
                if (editHashTagsCommand == null)
                {
                    editHashTagsCommand = new CommandHandler((item) => ExecuteEditHashTagsCommand((SmartFolderItemViewModel)item), () => { return true; });
                }
                return editHashTagsCommand;
            }
        }

        /// <summary>
        /// Opens the hashtag editor for the selected folder and the given item; on OK the folders
        /// are rebuilt and the previous folder is selected again by exact name, becoming null if
        /// its tag disappeared. Failures are only traced.
        /// </summary>
        private void ExecuteEditHashTagsCommand(SmartFolderItemViewModel item)
        {
            try
            {
                var dialog = new HashTagsManageView() { Owner = MainViewModel.GetMainWindow() };
                dialog.DataContext = new HashTagsManageViewModel(MainViewModel, SelectedFolder, item);
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    var lastSelectedFolder = SelectedFolder.Name;
                    Refresh();
                    SelectedFolder = Folders.FirstOrDefault(f => f.Name == lastSelectedFolder);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteManageHashTagsPOICommand failed: {ex}", "Error");
            }
        }
        #endregion Commands
    }
}
