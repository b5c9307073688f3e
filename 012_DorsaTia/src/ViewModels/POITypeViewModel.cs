/*
 * Two view models for editing POI types. POITypeViewModel wraps one POIType with a usage count, a
 * check flag and an icon loaded lazily from POIIconManager. POITypeEditViewModel builds a
 * name-sorted list of these from POITypeManager's stored and temporary items, offers a name-prefix
 * filter, and runs commands that add, delete, re-icon and import types against the shared database
 * context. Most commands refresh POITypeManager afterwards so its lists match the context. When
 * opened for a PoiViewModel, the selected type is written straight into that POI, and Commit asks
 * the map to update POIs for the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Newtonsoft.Json;

using DorsaTia.Helpers;
using DorsaTia.Commands;
using DorsaTia.DataModel;
using DorsaTia.Managers;
using DorsaTia.CustomControls;
using DorsaTia.Converters;
using DorsaTia.Extensions;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class POITypeViewModel : ViewModelBase
    {
        #region factory

        private POIType poiType;
        private int usageCount;
        private bool isChecked;
        /// <summary>
        /// Cache for Icon; null means not loaded yet or cleared by RefreshIcon, so the next read
        /// asks POIIconManager again.
        /// </summary>
        private BitmapImage icon;

        public POIType POIType
        {
            get => poiType;
            set => SetProperty(ref poiType, value);
        }

        public int UsageCount
        {
            get => usageCount;
            set => SetProperty(ref usageCount, value);
        }

        public bool IsChecked
        {
            get => isChecked;
            set => SetProperty(ref isChecked, value);
        }

        public string ThumbnailName
        {
            // Reads and writes straight through to the wrapped POIType, so it needs a non-null
            // POIType; the change is raised by hand because there is no backing field for
            // SetProperty.
            get => POIType.ThumbnailName;
            set
            {
                POIType.ThumbnailName = value;
                OnPropertyChanged();
            }
        }

        public BitmapImage Icon
        {
            get
            {
                // If TryGetTypeIcon returns null, the field stays null and the lookup is repeated
                // on every read.
                if (icon == null)
                {
                    icon = POIIconManager.Current.TryGetTypeIcon(POIType);
                }
                return icon;
            }
        }

        /// <summary>
        /// Drops the cached image and notifies Icon, so a bound view re-reads it and a fresh lookup
        /// runs; the commands below refresh POIIconManager first and then call this.
        /// </summary>
        public void RefreshIcon()
        {
            icon = null;
            OnPropertyChanged(nameof(Icon));
        }

        /// <summary>
        /// Starts with an empty POIType so ThumbnailName can be used without a null check; Parent
        /// stays null.
        /// </summary>
        public POITypeViewModel()
        {
            POIType = new POIType();
        }

        /// <summary>
        /// Set only by the constructor that takes a parent; when null, IsChecked changes reach no
        /// parent.
        /// </summary>
        private POITypesViewModel Parent { get; }

        public POITypeViewModel(POITypesViewModel parent, POIType poiType)
        {
            Parent = parent;
            POIType = poiType;
        }

        /// <summary>
        /// A change of IsChecked makes the parent list refresh before the normal notification goes
        /// out; other properties pass straight through.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsChecked) && Parent != null)
            {
                Parent.Refresh();
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Used by the edit view: loads the icon at once and counts this type's POIs with one
        /// database query per instance. UsageCount is a snapshot from this moment and this class
        /// does not recount it later.
        /// </summary>
        public POITypeViewModel(GpxDataModel db, POIType Type)
        {
            POIType = Type;
            icon = POIIconManager.Current.TryGetTypeIcon(POIType);
            UsageCount = db.POIs.Count(p => p.POITypeId == Type.Id);
        }

        #endregion
    }

    /// <summary>
    /// Edit state for the POI type dialog; Commit and Rollback come from ViewModelBaseTransactions,
    /// which receives the shared DB context.
    /// </summary>
    public class POITypeEditViewModel : ViewModelBaseTransactions
    {
        #region private members

        private ObservableCollection<POITypeViewModel> types;
        private POITypeViewModel currentType;
        private string filter;

        #endregion

        #region common instances

        private MainViewModel MainViewModel { get; }
        /// <summary>
        /// Optional POI being edited; when set, the selection is mirrored into its POIType and
        /// AcceptCommand becomes executable.
        /// </summary>
        private PoiViewModel POI { get; }

        #endregion

        public POITypeEditViewModel(MainViewModel mainViewModel, PoiViewModel poi = null) : base(mainViewModel.DB)
        {
            MainViewModel = mainViewModel;
            POI = poi;

            // The managers are refreshed before RefreshView because it reads POITypeManager's
            // lists and the new view models look up icons in POIIconManager.
            POIIconManager.Current.RefreshAllIcons();
            POITypeManager.Current.Refresh();
            POICategoryManager.Current.Refresh();

            RefreshView();
        }

        #region private members

        /// <summary>
        /// Re-orders Types in place by clearing and re-adding, so the same view model instances
        /// survive and CurrentType stays in the list; types with a null name sort first. Clear and
        /// each Add also raise FilteredTypes through Types_CollectionChanged.
        /// </summary>
        private void SortTypes()
        {
            var sorted = Types.OrderBy(t => t.POIType?.Name).ToList();

            Types.Clear();

            foreach (var type in sorted)
            {
                Types.Add(type);
            }

            OnPropertyChanged(nameof(FilteredTypes));
        }

        /// <summary>
        /// Rebuilds every row from scratch, so usage counts are queried again and earlier view
        /// model instances leave the list.
        /// </summary>
        private void RefreshView()
        {
            Types.Clear();

            List<POIType> items = new List<POIType>();
            items.AddRange(POITypeManager.Current.Items);
            // Temporary items are shown alongside the stored ones and sorted together by name.
            items.AddRange(POITypeManager.Current.TemporaryItems);

            foreach (var type in items.OrderBy(t => t.Name))
            {
                Types.Add(new POITypeViewModel(MainViewModel.DB, type));
            }

            // Assigning CurrentType raises its change notification, which the override below turns
            // into a write of the matched type into POI.POIType.
            if (POI != null)
            {
                CurrentType = Types.FirstOrDefault(c => c.POIType.Id == POI.POIType?.Id);
            }
        }

        #endregion

        #region common properties

        /// <summary>
        /// A new CurrentType is copied into POI.POIType, or null when the selection is cleared, and
        /// a new Filter also raises FilteredTypes so the filtered list re-binds; the base
        /// notification always runs last.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(CurrentType))
            {
                if (POI != null)
                {
                    POI.POIType = CurrentType?.POIType;
                }
            }

            if (propertyName == nameof(Filter))
            {
                OnPropertyChanged(nameof(FilteredTypes));
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region public properties

        /// <summary>
        /// Created on first read with the CollectionChanged handler attached exactly once; the
        /// field is assigned nowhere else, so bindings to Types stay valid.
        /// </summary>
        public ObservableCollection<POITypeViewModel> Types
        {
            get
            {
                if (types == null)
                {
                    types = new ObservableCollection<POITypeViewModel>();
                    types.CollectionChanged += Types_CollectionChanged;
                }

                return types;
            }
        }

        private void Types_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(FilteredTypes));
        }

        /// <summary>
        /// Built anew on every read. An empty or null filter returns all types; otherwise only
        /// types whose name starts with the filter, ignoring case, and nameless types drop out.
        /// Example: filter "ca" keeps "Campsite" and "Car park" but not "Scar".
        /// </summary>
        public List<POITypeViewModel> FilteredTypes
        {
            get
            {
                if (string.IsNullOrEmpty(Filter))
                {
                    return Types.ToList();
                }
                return Types.Where(c => c.POIType.Name != null && c.POIType.Name.ToLower().StartsWith(Filter.ToLower())).ToList();
            }
        }

        public POITypeViewModel CurrentType
        {
            get => currentType;
            set => SetProperty(ref currentType, value);
        }

        public string Filter
        {
            get => filter;
            set => SetProperty(ref filter, value);
        }

        #endregion

        #region command handling

        private ICommand selectIconCommand;
        private ICommand changeIconCommand;
        private ICommand deleteCommand;
        private ICommand importPOITypeDefaultsCommand;
        private ICommand addNewCommand;
        private ICommand deleteUnusedTypesCommand;
        private ICommand commitChangesCommand;
        private ICommand rollbackChangesCommand;
        private ICommand acceptCommand;

        public ICommand SelectIconCommand => selectIconCommand ?? (selectIconCommand = new CommandHandler(item => ExecuteSelectIconCommand((POITypeViewModel)item), () => true));

        /// <summary>
        /// Lets the user pick an image file and stores only its file name as the thumbnail. A file
        /// from another folder is copied into the icon folder, but never over an existing file:
        /// picking C:\pics\a.png when the icon folder already holds a.png keeps the folder's a.png,
        /// and the type shows that image.
        /// </summary>
        private void ExecuteSelectIconCommand(POITypeViewModel item)
        {
            try
            {
                var dlg = new OpenFileDialog
                {
                    Title = Properties.Resources.Title_SelectTypeIcon,
                    Filter = Properties.Resources.Text_FilterBitmapPngBmpAllFiles,
                    DefaultExt = "png",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ShowReadOnly = true,
                    Multiselect = false
                };

                if (CommonDialogHelper.ShowDialog(dlg).GetValueOrDefault())
                {
                    string iconFolder = PathHelper.GetPoiIconsFolder();
                    string dir = Path.GetDirectoryName(dlg.FileName);

                    if (iconFolder != dir)
                    {
                        string destinationName = Path.Combine(iconFolder, Path.GetFileName(dlg.FileName));
                        if (!File.Exists(destinationName))
                        {
                            File.Copy(dlg.FileName, destinationName, false);
                        }
                    }
                    item.ThumbnailName = Path.GetFileName(dlg.FileName);
                    // The manager reloads first so the lookup triggered by RefreshIcon can find
                    // the new file.
                    POIIconManager.Current.RefreshAllIcons();
                    item.RefreshIcon();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ChangeIconCommand => changeIconCommand ?? (changeIconCommand = new CommandHandler(item => ExecuteChangeIconCommand((POITypeViewModel)item), () => true));

        /// <summary>
        /// Toggles the icon: a type without a thumbnail gets one chosen in IconSelectorView, a type
        /// with one has it cleared. Cancelling the selector leaves the thumbnail unset, and a
        /// selected entry without a name stores null.
        /// </summary>
        private void ExecuteChangeIconCommand(POITypeViewModel item)
        {
            try
            {
                if (string.IsNullOrEmpty(item.ThumbnailName))
                {
                    var dlg = new IconSelectorView();
                    var viewmodel = new IconSelectorViewModel(MainViewModel);
                    dlg.DataContext = viewmodel;
                    dlg.Owner = View;
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        item.ThumbnailName = viewmodel.SelectedIcon?.Name;
                    }
                } 
                else
                {
                    item.ThumbnailName = null;
                }

                // After the manager reloads, the cached icon of every row is cleared, not just
                // this one, so all rows re-read their images.
                POIIconManager.Current.RefreshAllIcons();
                item.RefreshIcon();

                foreach (var type in Types)
                {
                    type.RefreshIcon();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand DeleteCommand => deleteCommand ?? (deleteCommand = new CommandHandler(item => ExecuteDeleteCommand((POITypeViewModel)item), () => true));

        /// <summary>
        /// An unused type is only removed from the context and the list, without SaveChanges, so
        /// the removal stays pending in the context. A used type needs confirmation; then its POIs
        /// leave the map, their images are deleted, POIs and type are removed from the context and
        /// saved at once.
        /// </summary>
        private void ExecuteDeleteCommand(POITypeViewModel item)
        {
            try
            {
                // An item not in Types matches neither branch, and only the manager refresh at the
                // end runs.
                if (Types.Contains(item) && item.UsageCount == 0)
                {
                    POIType obj = DB.POITypes.FirstOrDefault(t => t.Id == item.POIType.Id);
                    if (obj != null)
                    {
                        DB.POITypes.Remove(obj);
                        Types.Remove(item);
                    }
                }

                else if (Types.Contains(item) && item.UsageCount > 0)
                {
                    if (MessageBoxEx.Show(Properties.Resources.Text_DeleteTypeAndAllReferencedPOIs, Properties.Resources.Text_Caution, MessageBoxButton.OKCancel, MessageBoxImage.Stop) == MessageBoxResult.OK)
                    {
                        POIType obj = DB.POITypes.FirstOrDefault(t => t.Id == item.POIType.Id);
                        if (obj != null)
                        {
                            var query = DB.POIs.Where(p => p.POIType != null && p.POIType.Id == item.POIType.Id);
                            List<POI> poisToRemove = query?.ToList();
                            // Everything below, removing the type included, runs only when at
                            // least one POI matches the query.
                            if (poisToRemove != null && poisToRemove.Any())
                            {
                                foreach (var poi in poisToRemove)
                                {
                                    // Each POI's map marker and stored images are removed by its
                                    // GUID before the rows are removed from the context.
                                    MainViewModel.Current.Map.TryRemovePOIByGUID(poi.GUID);
                                    DatabaseFileHelper.DeletePoiImages(poi.Attachment, poi.GUID);
                                }

                                DB.POIs.RemoveRange(poisToRemove);
                                DB.POITypes.Remove(obj);
                                Types.Remove(item);

                                DB.SaveChanges();
                            }
                        }
                    }
                }

                // Runs whichever branch was taken, including a cancelled confirmation.
                POITypeManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ImportPOITypeDefaultsCommand => importPOITypeDefaultsCommand ?? (importPOITypeDefaultsCommand = new CommandHandler(() => ExecuteImportPOITypeDefaultsCommand(), () => true));

        /// <summary>
        /// Inserts the default types through the migration configuration, then refreshes the
        /// manager before RefreshView, which reads its lists.
        /// </summary>
        private void ExecuteImportPOITypeDefaultsCommand()
        {
            try
            {
                Migrations.Configuration.InsertPOITypes(MainViewModel.DB);
                POITypeManager.Current.Refresh();
                RefreshView();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand AddNewCommand => addNewCommand ?? (addNewCommand = new CommandHandler(() => ExecuteAddNewCommand(), () => true));

        /// <summary>
        /// The dialog receives the current names; if it isn't confirmed, nothing changes. A
        /// confirmed type is saved immediately, then added to the list and selected.
        /// </summary>
        private void ExecuteAddNewCommand()
        {
            try
            {
                var dlg = new NewPOIItemDialog
                {
                    Owner = View,
                    DialogTitle = Properties.Resources.Text_NewType,
                    MainViewModel = MainViewModel,
                    ExistingNames = Types.Select(t => t.POIType?.Name).ToList()
                };

                if (!dlg.ShowDialog().GetValueOrDefault())
                {
                    return;
                }

                // Create lets Entity Framework build the entity instance; it joins the set before
                // its name and thumbnail are filled in, and SaveChanges writes all of it together.
                POIType newPoiType = MainViewModel.DB.POITypes.Create();
                MainViewModel.DB.POITypes.Add(newPoiType);
                newPoiType.Name = dlg.ItemName;
                newPoiType.ThumbnailName = dlg.ThumbnailName;

                MainViewModel.DB.SaveChanges();
                POITypeManager.Current.Refresh();

                var newViewModel = new POITypeViewModel(MainViewModel.DB, newPoiType);
                Types.Add(newViewModel);

                // The new row is appended, then sorted into place; it is the same instance
                // afterwards, so it can be selected next.
                SortTypes();

                CurrentType = newViewModel;
            }
            catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException e)
            {
                // Single expects exactly one failing entry; that entry is reloaded from the
                // database values and no message is shown.
                var current = e.Entries.Single();
                current.Reload();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand DeleteUnusedTypesCommand => deleteUnusedTypesCommand ?? (deleteUnusedTypesCommand = new CommandHandler(() => ExecuteDeleteUnusedTypesCommand(), () => true));

        /// <summary>
        /// After confirmation, each type whose usage count is zero is removed and all removals are
        /// saved by one SaveChanges; the counts are those taken when each row was built. The list
        /// is then rebuilt from the refreshed manager.
        /// </summary>
        private void ExecuteDeleteUnusedTypesCommand()
        {
            try
            {
                if (MessageBoxEx.Show(Properties.Resources.Hint_DeleteAllUnusedPOITypes, Properties.Resources.Text_Caution, MessageBoxButton.OKCancel, MessageBoxImage.Stop) == MessageBoxResult.OK)
                {
                    foreach (var type in Types.Where(c => c.UsageCount == 0))
                    {
                        MainViewModel.DB.POITypes.Remove(type.POIType);
                    }

                    MainViewModel.DB.SaveChanges();

                    POITypeManager.Current.Refresh();
                    RefreshView();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CommitChangesCommand => commitChangesCommand ?? (commitChangesCommand = new CommandHandler(() => ExecuteCommitChangesCommand(), () => true));

        /// <summary>
        /// Commit is the override below, which already refreshes POITypeManager and updates the map
        /// for CurrentType before the icon and type managers run here.
        /// </summary>
        private void ExecuteCommitChangesCommand()
        {
            Commit();

            POIIconManager.Current.DebugPersistIcons();

            POITypeManager.Current.Refresh();
        }

        public ICommand RollbackChangesCommand => rollbackChangesCommand ?? (rollbackChangesCommand = new CommandHandler(() => ExecuteRollbackChangesCommand(), () => true));

        /// <summary>
        /// Reverts through the base class and refreshes the manager; Types is not rebuilt here.
        /// </summary>
        private void ExecuteRollbackChangesCommand()
        {
            try
            {
                Rollback();
                POITypeManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Executable only when the dialog was opened for a POI; the parameter becomes CurrentType,
        /// which the OnPropertyChanged override copies into that POI before Commit.
        /// </summary>
        public ICommand AcceptCommand => acceptCommand ?? (acceptCommand = new CommandHandler(item => ExecuteAcceptCommand((POITypeViewModel)item), () => POI != null));

        private void ExecuteAcceptCommand(POITypeViewModel item)
        {
            try
            {
                CurrentType = item;
                Commit();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Order matters: base commit, then the manager refresh, then the map is asked to update
        /// POIs for CurrentType, which can be null when nothing is selected.
        /// </summary>
        public override void Commit()
        {
            base.Commit();
            POITypeManager.Current.Refresh();
            MainViewModel.Current.Map.TryUpdatePOIs(CurrentType);
        }

        #endregion
    }
}
