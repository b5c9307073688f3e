/*
 * Edits the list of POI categories against the database context from the main view model. It can
 * optionally act for one POI, whose category follows the current selection. Categories is rebuilt
 * from POICategoryManager's stored and temporary items and sorted by name. FilteredCategories
 * derives a prefix-filtered copy whenever Categories or Filter changes. Commands change icons,
 * add, delete or import categories, and commit or roll back through the transaction base class.
 * The add, delete, import, commit, rollback and accept paths refresh POICategoryManager afterward,
 * and RefreshView reads from that manager, so it must be refreshed before the view is rebuilt.
 */
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Migrations;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class POICategoryEditViewModel : ViewModelBaseTransactions
    {
        #region fields

        private ObservableCollection<POICategoryViewModel> categories;
        private POICategoryViewModel currentCategory;
        private string filter;
        private ICommand selectIconCommand;
        private ICommand changeIconCommand;
        private ICommand deleteCommand;
        private ICommand addNewCommand;
        private ICommand importPOICategoryDefaultsCommand;
        private ICommand deleteUnusedCategoriesCommand;
        private ICommand commitChangesCommand;
        private ICommand rollbackChangesCommand;
        private ICommand acceptCommand;

        #endregion

        #region private properties
        private MainViewModel MainViewModel { get; }

        /// <summary>
        /// Optional POI being categorised. When it is set, its category is kept equal to
        /// CurrentCategory and AcceptCommand becomes executable.
        /// </summary>
        private PoiViewModel POI { get; }

        #endregion

        #region constructor

        public POICategoryEditViewModel(MainViewModel mainViewModel, PoiViewModel poi = null) 
            : base(mainViewModel.DB)
        {
            this.MainViewModel = mainViewModel;

            this.POI = poi;

            // Fills Categories at once, so the list and the POI's preselected category exist
            // before any view binds.
            this.RefreshView();
        }

        private void SortCategories()
        {
            // Sorts a snapshot, then clears and refills the same collection instance that views
            // are bound to. A category with a null name sorts ahead of every named one.
            var sorted = this.Categories.OrderBy(c => c.POICategory?.Name).ToList();

            Categories.Clear();

            foreach (var item in sorted)
            {
                Categories.Add(item);
            }
            OnPropertyChanged(nameof(FilteredCategories));
        }

        private void RefreshView()
        {
            Categories.Clear();

            // Stored and temporary categories are merged before sorting, so both kinds appear in
            // one name-ordered list.
            var sortedList = new List<DataModel.POICategory>();
            sortedList.AddRange(POICategoryManager.Current.Items);
            sortedList.AddRange(POICategoryManager.Current.TemporaryItems);

            foreach (var item in sortedList.OrderBy(c => c.Name))
            {
                // Each rebuild wraps the categories in new view models. Earlier items, including a
                // CurrentCategory left unchanged when no POI is set, are then no longer in the
                // list.
                Categories.Add(new POICategoryViewModel(this.MainViewModel.DB, item));
            }

            if(POI != null)
            {
                // Preselects the entry whose Id matches the POI's category, or null when none
                // matches. A notification for this assignment writes the result back into
                // POI.POICategory through OnPropertyChanged.
                CurrentCategory = Categories.FirstOrDefault(c => c.POICategory.Id == POI.POICategory?.Id);
            }
        }

        #endregion

        #region public methods

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Runs before the base notification, so the POI already carries the new category when
            // listeners react. Clearing the selection sets the POI's category to null.
            if(propertyName == nameof(CurrentCategory))
            {
                if (POI != null)
                {
                    POI.POICategory = this.CurrentCategory?.POICategory;
                }
            }
            if(propertyName == nameof(Filter))
            { 
                OnPropertyChanged(nameof(FilteredCategories));
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region public properties

        public ObservableCollection<POICategoryViewModel> Categories
        {
            get
            {
                if (this.categories == null)
                {
                    this.categories = new ObservableCollection<POICategoryViewModel>();

                    this.categories.CollectionChanged += Categories_CollectionChanged;
                }
                return this.categories;
            }
        }

        private void Categories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(FilteredCategories));
        }

        /// <summary>
        /// A new list is built on every read because List raises no change events, so views depend
        /// on the explicit FilteredCategories notifications. Matching is a case-insensitive prefix
        /// test: the filter re keeps Restaurant and rest area but drops Bar. Categories without a
        /// name are dropped whenever a filter is set.
        /// </summary>
        public System.Collections.Generic.List<POICategoryViewModel> FilteredCategories
        {
            get
            {
                if (string.IsNullOrEmpty(this.Filter))
                {
                    return this.Categories.ToList();
                }
                return this.Categories.Where(c => c.POICategory.Name != null && c.POICategory.Name.ToLower().StartsWith(this.Filter.ToLower())).ToList();
            }
        }

        public POICategoryViewModel CurrentCategory
        {
            get { return currentCategory; }
            set
            {
                this.SetProperty(ref currentCategory, value);
            }
        }

        public string Filter
        {
            get { return filter; }
            set
            {
                this.SetProperty(ref filter, value);
            }
        }

        #endregion

        #region commands

        public ICommand SelectIconCommand
        {
            get
            {
                return this.selectIconCommand ?? (this.selectIconCommand = new CommandHandler(item =>
                {
                    this.ExecuteSelectIconCommand((POICategoryViewModel)item);
                }, () => { return true; }));
            }
        }

        private void ExecuteSelectIconCommand(POICategoryViewModel item)
        {
            try
            {
                var selectIconDialog = new OpenFileDialog
                {
                    Title = Resources.Title_SelectCategoryIcon,
                    Filter = Resources.Text_FilterBitmapPngBmpAllFiles,
                    DefaultExt = "png",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ShowReadOnly = true,
                    Multiselect = false       
                };
                if (CommonDialogHelper.ShowDialog(selectIconDialog) == true)
                {
                    // The chosen icon is copied into the POI icons folder only when no file of
                    // that name is already there. An existing same-named icon is kept, and the
                    // icon manager is refreshed only after a copy.
                    if(System.IO.File.Exists(selectIconDialog.FileName))
                    {
                        var iconFolder = PathHelper.GetPoiIconsFolder();

                        var destinationFile = System.IO.Path.Combine(iconFolder, System.IO.Path.GetFileName(selectIconDialog.FileName));

                        if (!System.IO.File.Exists(destinationFile))
                        {
                            System.IO.File.Copy(selectIconDialog.FileName, destinationFile);

                            POIIconManager.Current.Refresh();
                        }
                    }

                    // Only the file name is stored. Choosing star.png from any folder sets
                    // ThumbnailName to star.png, which then refers to the file of that name in the
                    // icons folder.
                    item.ThumbnailName = System.IO.Path.GetFileName(selectIconDialog.FileName);

                    item.RefreshIcon();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ChangeIconCommand
        {
            get
            {
                return this.changeIconCommand ?? (this.changeIconCommand = new CommandHandler(item =>
                {
                    this.ExecuteChangeIconCommand((POICategoryViewModel)item);
                }, () => { return true; }));
            }
        }

        private void ExecuteChangeIconCommand(POICategoryViewModel item)
        {
            try
            {
                // Works as a toggle: a category without an icon gets one from the selector dialog,
                // and one with an icon has it cleared. Cancelling leaves the name empty, while
                // confirming with no selection sets it to null.
                if (string.IsNullOrEmpty(item.ThumbnailName))
                {
                    var dialog = new IconSelectorView();
                    var vm = new IconSelectorViewModel(this.MainViewModel);
                    dialog.DataContext = vm;
                    dialog.Owner = this.View;
                    if(dialog.ShowDialog() == true)
                    {
                        item.ThumbnailName = vm.SelectedIcon?.Name;
                    }
                }
                else
                {
                    item.ThumbnailName = null;
                }
                item.RefreshIcon();

                // Reloads icons globally and then refreshes every category, not only the edited
                // one.
                POIIconManager.Current.RefreshAllIcons();

                foreach (var category in this.Categories)
                {
                    category.RefreshIcon();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return this.deleteCommand ?? (this.deleteCommand = new CommandHandler(item =>
                {
                    this.ExecuteDeleteCommand((POICategoryViewModel)item);
                }, () => { return true; }));
            }
        }

        private void ExecuteDeleteCommand(POICategoryViewModel item)
        {
            try
            {
                // An unused category is only removed from the context and the list here. No
                // SaveChanges runs on this path, so the deletion stays pending until changes are
                // saved.
                if (this.Categories.Contains(item) && item.UsageCount == 0)
                {
                    var category = DB.POICategories.FirstOrDefault(t => t.Id == item.POICategory.Id);
                    if (category != null)
                    {
                        DB.POICategories.Remove(category);

                        this.Categories.Remove(item);
                    }
                }
                else if (this.Categories.Contains(item) && 
                    item.UsageCount > 0 &&
                    MessageBoxEx.Show(Resources.Text_DeleteCategoryAndAllReferencedPOIs, 
                    Resources.Text_Caution, MessageBoxButton.OKCancel, MessageBoxImage.Stop) == MessageBoxResult.OK)
                {
                    // Reached only after the user confirms deleting a used category together with
                    // its POIs.
                    var category = DB.POICategories.FirstOrDefault(t => t.Id == item.POICategory.Id);
                    if (category != null)
                    {
                        // Collects every POI that references this category. If the query finds
                        // none, nothing is removed, not even the category, even though UsageCount
                        // was above zero.
                        var toBeRemoved = DB.POIs.Where(p => p.POICategory!= null && p.POICategory.Id == item.POICategory.Id).ToList();
                        if (toBeRemoved != null && toBeRemoved.Any())
                        {
                            foreach (var pOI in toBeRemoved)
                            {
                                // Each POI's map pin and stored image files are removed by GUID
                                // before the database rows are removed.
                                MainViewModel.Current.Map.TryRemovePOIByGUID(pOI.GUID);

                                DatabaseFileHelper.DeletePoiImages(pOI.Attachment, pOI.GUID);
                            }

                            DB.POIs.RemoveRange(toBeRemoved);
                            DB.POICategories.Remove(category);
                            this.Categories.Remove(item);
                     
                            // Unlike the unused case, this path saves at once, so the POIs and the
                            // category leave the database without a separate commit.
                            DB.SaveChanges();
                        }
                    }
                }
                // Runs on every path, including when the user cancelled or nothing was deleted.
                POICategoryManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand AddNewCommand
        {
            get
            {
                return this.addNewCommand ?? (this.addNewCommand = new CommandHandler(() =>
                {
                    this.ExecuteAddNewCommand();
                }, () => { return true; }));
            }
        }

        private void ExecuteAddNewCommand()
        {
            try
            {
                // The dialog receives the current category names, with null for any view model
                // that has no category.
                var dlg = new NewPOIItemDialog() 
                { 
                    Owner = this.View, 
                    DialogTitle = Resources.Text_NewCategory, 
                    MainViewModel = this.MainViewModel ,
                    ExistingNames = this.Categories.Select(c => c.POICategory?.Name).ToList()
                };

                if (dlg.ShowDialog() != true)
                    return;

                // The entity is created and attached to the context before its fields are filled.
                // SaveChanges then stores it right away, independent of the commit command.
                var poiCategory = DB.POICategories.Create();

                DB.POICategories.Add(poiCategory);

                poiCategory.Name = dlg.ItemName;
                poiCategory.ThumbnailName = dlg.ThumbnailName;

                this.MainViewModel.DB.SaveChanges();

                //--- refresh the POI menu
                POICategoryManager.Current.Refresh();

                var newViewModel = new POICategoryViewModel(DB, poiCategory);
                //--- add the new POI Category to list
                this.Categories.Add(newViewModel);

                // The new item is appended, the whole list is re-sorted by name, and the new entry
                // is selected. Through OnPropertyChanged, the selection also assigns the new
                // category to the POI being edited.
                SortCategories();

                this.CurrentCategory = newViewModel;
            }
            catch (DbUpdateConcurrencyException ex)
            {
                // On a concurrency conflict the single conflicting entry is reloaded from the
                // database and no message is shown. The new category is not added to the list on
                // this path.
                ex.Entries.Single().Reload();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand ImportPOICategoryDefaultsCommand
        {
            get
            {
                return this.importPOICategoryDefaultsCommand ?? (this.importPOICategoryDefaultsCommand = new CommandHandler(() =>
                {
                    this.ExecuteImportPOICategoryDefaultsCommand();
                }, () => { return true; }));
            }
        }

        private void ExecuteImportPOICategoryDefaultsCommand()
        {
            try
            {
                // Inserts the default categories into the context. The manager is refreshed before
                // RefreshView because the view is rebuilt from the manager's items.
                Configuration.InsertPOICategories(this.MainViewModel.DB);

                POICategoryManager.Current.Refresh();

                RefreshView();
                
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand DeleteUnusedCategoriesCommand
        {
            get
            {
                return this.deleteUnusedCategoriesCommand ?? (this.deleteUnusedCategoriesCommand = new CommandHandler(() =>
                {
                    this.ExecuteDeleteUnusedCategoriesCommand();
                }, () => { return true; }));
            }
        }

        private void ExecuteDeleteUnusedCategoriesCommand()
        {
            try
            {
                if (MessageBoxEx.Show(Resources.Hint_DeleteUnusedPOICatgories, Resources.Text_Caution, MessageBoxButton.OKCancel, MessageBoxImage.Stop) == MessageBoxResult.OK)
                {
                    // A deferred query that the foreach evaluates once. Removing entities from the
                    // context leaves Categories unchanged, so the removals do not disturb the
                    // enumeration.
                    var unusedCollection = this.Categories.Where(c => c.UsageCount == 0);
                    foreach (var item in unusedCollection)
                    {
                        MainViewModel.DB.POICategories.Remove(item.POICategory);
                    }
                    // Saves immediately, then rebuilds the manager and the list so the deleted
                    // categories disappear.
                    MainViewModel.DB.SaveChanges();

                    POICategoryManager.Current.Refresh();

                    RefreshView();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CommitChangesCommand
        {
            get
            {
                return this.commitChangesCommand ?? (this.commitChangesCommand = new CommandHandler(() =>
                {
                    this.ExecuteCommitChangesCommand();
                }, () => { return true; }));
            }
        }

        private void ExecuteCommitChangesCommand()
        {
            try
            {
                // Commit runs first so the manager and the map read the saved state. The map
                // update receives only the current category.
                this.Commit();

                POICategoryManager.Current.Refresh();

                MainViewModel.Current.Map.TryUpdatePOIs(CurrentCategory);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand RollbackChangesCommand
        {
            get
            {
                return this.rollbackChangesCommand ?? (this.rollbackChangesCommand = new CommandHandler(() =>
                {
                    this.ExecuteRollbackChangesCommand();
                }, () => { return true; }));
            }
        }

        private void ExecuteRollbackChangesCommand()
        {
            try
            {
                // Only the manager is refreshed. Categories is not rebuilt here, so the list keeps
                // its current view models.
                this.Rollback();

                POICategoryManager.Current.Refresh();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand AcceptCommand
        {
            get
            {
                // Executable only when the editor was opened for a POI.
                return acceptCommand ?? (acceptCommand = new CommandHandler(item =>
                {
                    ExecuteAcceptCommand((POICategoryViewModel)item);
                }, () => { return this.POI != null; }));
            }
        }

        private void ExecuteAcceptCommand(POICategoryViewModel item)
        {
            try
            {
                // Selecting the item first lets OnPropertyChanged write it into the POI, so the
                // commit below includes the POI's new category.
                this.CurrentCategory = item;

                this.Commit();

                POICategoryManager.Current.Refresh();
                MainViewModel.Current.Map.TryUpdatePOIs(CurrentCategory);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
