/*
 * Backs a dialog that reassigns points of interest from one category to another, either across the
 * whole database or within a list of POIs passed in by the caller. The constructor refreshes the
 * icon, type and category managers. It then fills the source list with the categories POIs
 * actually use and the target list with every category plus a blank entry, and preselects both.
 * Changing the source, the target or the selected-only flag recomputes the affected-POI counts,
 * and those counts enable or disable the two update commands. Both update paths write through
 * MainViewModel.DB and treat a null or Id 0 category as "no category".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The dialog binds to this view model; it reads and writes POIs and categories directly
    /// through the database context held by MainViewModel.
    /// </summary>
    public class ChangePOICategoryDialogViewModel : ViewModelBase
    {
        private ObservableCollection<POICategory> sourceCategories;
        private ObservableCollection<POICategory> targetCategories;
        private bool isUpdateAllEnabled;
        private bool isUpdateSelectedEnabled;
        private string infoTextUpdateAll;
        private string infoTextUpdateAllSelected;
        private POICategory sourcePOICategory;
        private bool isUpdateAllCategoriesEnabled;
        private POICategory targetPOICategory;
        /// <summary>
        /// The caller's POIs that the selected-only update acts on; HasPOIs reports false when this
        /// is null or empty.
        /// </summary>
        private List<POI> selectedPOIs;
        private ICommand editCategoryCommand;
        private ICommand updateSelectedItemsCommand;
        private ICommand updateAllItemsCommand;
        private ICommand refreshSourcePOICategoriesCommand;
        private ICommand refreshTargetPOICategoriesCommand;

        /// <summary>
        /// Invoked after a successful update to close the dialog; the opener must assign it,
        /// because both update commands call it without a null check.
        /// </summary>
        public Action CloseAction { get; set; }

        private MainViewModel MainViewModel { get; }

        /// <summary>
        /// One placeholder instance meaning "no category" in the source list; reusing the same
        /// object lets the edit-category flow find it again in SourceCategories after the lists are
        /// rebuilt.
        /// </summary>
        private POICategory EmptyCategory { get; } = new POICategory();

        public ChangePOICategoryDialogViewModel(MainViewModel mainViewModel,List<POI> pois)
        {
            MainViewModel = mainViewModel;

            // Assigned before the categories are read, because setting SourcePOICategory there
            // triggers the info-text refresh, which counts over SelectedPOIs.
            SelectedPOIs = pois;
            POIIconManager.Current.RefreshAllIcons();
            POITypeManager.Current.Refresh();
            POICategoryManager.Current.Refresh();
            ReadPOICategories(MainViewModel);

            // The first target entry is the blank placeholder added by RefreshTargetPOICategories,
            // so the default target clears the category.
            TargetPOICategory = TargetCategories.FirstOrDefault();
        }

        /// <summary>
        /// Rebuilds both lists and picks a source category, replacing any current
        /// SourcePOICategory; callers that want to keep a selection must save and restore it, as
        /// ExecuteEditCategoryCommand does.
        /// </summary>
        private void ReadPOICategories(MainViewModel mainViewModel)
        {   
            RefreshSourcePOICategories(mainViewModel);
            RefreshTargetPOICategories();

            // When at least one passed-in POI has a category, the source becomes the category
            // matching the first passed-in POI's POICategoryId. Otherwise it falls back to the
            // first list entry, which is EmptyCategory whenever some POI in the database has no
            // category.
            if (HasPOIs && SelectedPOIs.Any(p => p.POICategory != null))
            {
                SourcePOICategory = SourceCategories.FirstOrDefault(c => c.Id == SelectedPOIs.First().POICategoryId);
            }
            else
            {
                SourcePOICategory = SourceCategories.FirstOrDefault();
            }
        }

        /// <summary>
        /// Lists only categories that at least one POI used when the list was built. Example: POIs
        /// in "Food" (Id 3) and "Fuel" (Id 5) plus one uncategorised POI give EmptyCategory, Food
        /// and Fuel.
        /// </summary>
        private void RefreshSourcePOICategories(MainViewModel mainViewModel)
        {
            SourceCategories.Clear();
            
            // EmptyCategory is included only when at least one POI in the database has no
            // category.
            if (MainViewModel.DB.POIs.Any(p => p.POICategoryId == null))
            {
                SourceCategories.Add(EmptyCategory);
            }

            // Takes the distinct category ids of categorised POIs, ordered by category name, and
            // resolves each to its entity; the Contains check keeps an entity from being listed
            // twice.
            foreach (var id in MainViewModel.DB.POIs.Where(p => p.POICategoryId != null).OrderBy(p => p.POICategory.Name).Select(c => c.POICategoryId).Distinct().ToList())
            {
                var poiCategory = mainViewModel.DB.POICategories.FirstOrDefault(c => c.Id == id);
                if (poiCategory != null && !SourceCategories.Contains(poiCategory))
                {
                    SourceCategories.Add(poiCategory);
                }
            }
        }

        /// <summary>
        /// Offers every category in the database by name, led by a new blank POICategory instance
        /// created on each refresh; the update code treats a null target or one with Id 0 as
        /// clearing the category.
        /// </summary>
        private void RefreshTargetPOICategories()
        {
            TargetCategories.Clear();
            TargetCategories.Add(new POICategory());
            foreach (var POICategory in MainViewModel.DB.POICategories.OrderBy(c => c.Name).ToList())
            {
                TargetCategories.Add(POICategory);
            }
        }

        /// <summary>
        /// The three properties that change which POIs an update would touch each recompute both
        /// info texts and enable flags. They then ask WPF to re-query command availability so the
        /// update buttons follow the new flags. base.OnPropertyChanged still runs for every
        /// property.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(SourcePOICategory))
            {
                RefreshInfoTextUpdateAll();
                RefreshInfoTextUpdateSelected();
                CommandManager.InvalidateRequerySuggested();
            }

            if (propertyName == nameof(TargetPOICategory))
            {
                RefreshInfoTextUpdateAll();
                RefreshInfoTextUpdateSelected();
                CommandManager.InvalidateRequerySuggested();
            }

            if (propertyName == nameof(IsUpdateAllCategoriesEnabled))
            {
                RefreshInfoTextUpdateAll();
                RefreshInfoTextUpdateSelected();
                CommandManager.InvalidateRequerySuggested();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Created on first access and never replaced, so bindings keep the same collection while
        /// refreshes clear and refill it.
        /// </summary>
        public ObservableCollection<POICategory> SourceCategories
        {
            get
            {
                if (sourceCategories == null)
                {
                    sourceCategories = new ObservableCollection<POICategory>();
                }
                return sourceCategories;
            }
        }

        public ObservableCollection<POICategory> TargetCategories
        {
            get
            {
                if (targetCategories == null)
                {
                    targetCategories = new ObservableCollection<POICategory>();
                }
                return targetCategories;
            }
        }

        public bool IsUpdateAllEnabled
        {
            get { return isUpdateAllEnabled; }
            set { SetProperty(ref isUpdateAllEnabled, value); }
        }

        public bool IsUpdateSelectedEnabled
        {
            get { return isUpdateSelectedEnabled; }
            set { SetProperty(ref isUpdateSelectedEnabled, value); }
        }

        public string InfoTextUpdateAll
        {
            get { return infoTextUpdateAll; }
            set { SetProperty(ref infoTextUpdateAll, value); }
        }

        /// <summary>
        /// Computes the whole-database count shown for "update all" and the flag its command
        /// checks. Selected-only mode disables the whole-database update outright. Otherwise it
        /// counts POIs whose POICategoryId matches the source. Example: 12 POIs in category 3 give
        /// Text_AffectedPOIs followed by ": 12" and enable the command, while 0 shows
        /// Text_NoAffectedPOIsFound and disables it.
        /// </summary>
        public void RefreshInfoTextUpdateAll()
        {
            if (IsUpdateAllCategoriesEnabled)
            {
                InfoTextUpdateAll = Resources.Text_OnlySelectedPOIsWillBeUpdated;
                IsUpdateAllEnabled = false;
                return;
            }

            // A null source or one with Id 0, such as EmptyCategory, stands for uncategorised
            // POIs.
            if (SourcePOICategory == null || SourcePOICategory.Id == 0)
            {
                var c = MainViewModel.DB.POIs.Count(p => p.POICategoryId == null);
                if (c == 0)
                {
                    InfoTextUpdateAll = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateAllEnabled = false;
                }
                else
                {
                    InfoTextUpdateAll = $"{Resources.Text_AffectedPOIs}: {c}";
                    IsUpdateAllEnabled = true;
                }
            }
            else
            {
                var c = MainViewModel.DB.POIs.Count(p => p.POICategoryId == SourcePOICategory.Id);
                if (c == 0)
                {
                    InfoTextUpdateAll = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateAllEnabled = false;
                }
                else
                {
                    InfoTextUpdateAll = $"{Resources.Text_AffectedPOIs}: {c}";
                    IsUpdateAllEnabled = true; ;
                }
            }
        }
        
        public string InfoTextUpdateSelected
        {
            get { return infoTextUpdateAllSelected; }
            set { SetProperty(ref infoTextUpdateAllSelected, value); }
        }

        /// <summary>
        /// Follows the same pattern as RefreshInfoTextUpdateAll but counts over SelectedPOIs only.
        /// In selected-only mode every selected POI counts regardless of its category; otherwise
        /// only those matching the source count. Example: 5 selected POIs, 2 of them in category 3,
        /// with source Id 3 give 2, or 5 with the flag set.
        /// </summary>
        public void RefreshInfoTextUpdateSelected()
        {
            if (IsUpdateAllCategoriesEnabled)
            {
                var c = SelectedPOIs.Count();
                if (c == 0)
                {
                    InfoTextUpdateSelected = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateSelectedEnabled = false;
                }
                else
                {
                    InfoTextUpdateSelected = $"{Resources.Text_AffectedPOIs}: {c}";
                    IsUpdateSelectedEnabled = true;
                }
                return;
            }

            if (SourcePOICategory == null || SourcePOICategory.Id == 0)
            {
                var c = SelectedPOIs.Count(p => p.POICategoryId == null);
                if (c == 0)
                {
                    InfoTextUpdateSelected = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateSelectedEnabled = false;
                }
                else
                {
                    InfoTextUpdateSelected = $"{Resources.Text_AffectedPOIs}: {c}";
                    IsUpdateSelectedEnabled = true;
                }
            }
            else
            {
                var c = SelectedPOIs.Count(p => p.POICategoryId == SourcePOICategory.Id);
                if (c == 0)
                {
                    InfoTextUpdateSelected = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateSelectedEnabled = false;
                }
                else
                {
                    InfoTextUpdateSelected = $"{Resources.Text_AffectedPOIs}: {c}";
                    IsUpdateSelectedEnabled = true; ;
                }
            }
        }
       
        public POICategory SourcePOICategory
        {
            get { return sourcePOICategory; }
            set { SetProperty(ref sourcePOICategory, value); }
        }

        public bool IsUpdateAllCategoriesEnabled
        {
            get { return isUpdateAllCategoriesEnabled; }
            set { SetProperty(ref isUpdateAllCategoriesEnabled, value); }
        }

        public POICategory TargetPOICategory
        {
            get { return targetPOICategory; }
            set { SetProperty(ref targetPOICategory, value); }
        }

        public List<POI> SelectedPOIs
        {
            get { return selectedPOIs; }
            // HasPOIs is derived from this list, so its change notification is raised here as
            // well.
            set { SetProperty(ref selectedPOIs, value); OnPropertyChanged(nameof(HasPOIs)); }
        }

        public bool HasPOIs
        {
            get { return selectedPOIs != null && selectedPOIs.Any(); }
        }
        
        //EditCategoryCommand
        public ICommand EditCategoryCommand
        {
            // Built once and cached in the field; it can always execute.
            get
            {
                return editCategoryCommand ?? (editCategoryCommand = new CommandHandler(() =>
                {
                    ExecuteEditCategoryCommand();
                },
                () =>
                {
                    return true;
                }));
            }
        }


        /// <summary>
        /// Opens the category editor modally over this dialog. Only when the editor returns true
        /// are both lists rebuilt. The previous source and target are then put back if the rebuilt
        /// lists still contain them, since ReadPOICategories otherwise overwrites the source
        /// choice.
        /// </summary>
        private void ExecuteEditCategoryCommand()
        {
            var dialog = new POICategoryEditView() { Owner = View, DataContext = new POICategoryEditViewModel(MainViewModel.Current, null) };
            var result = dialog.ShowDialog();
            if (result.GetValueOrDefault())
            {
                var poiCategory = SourcePOICategory;
                var targetPoiCategory = TargetPOICategory;
                ReadPOICategories(MainViewModel);
                if (poiCategory != null && SourceCategories.Contains(poiCategory))
                {
                    SourcePOICategory = poiCategory;
                }
                if (targetPoiCategory != null && TargetCategories.Contains(targetPoiCategory))
                {
                    TargetPOICategory = targetPoiCategory;
                }
            }
        }

        //UpdateSelectedItemsCommand
        public ICommand UpdateSelectedItemsCommand
        {
            // Available only with a non-empty passed-in list and a non-zero selected count from
            // RefreshInfoTextUpdateSelected.
            get
            {
                return updateSelectedItemsCommand ?? (updateSelectedItemsCommand = new CommandHandler(() =>
                {
                    ExecuteUpdateSelectedItemsCommand();
                },
                () =>
                {
                    return HasPOIs && IsUpdateSelectedEnabled;
                }));
            }
        }


        /// <summary>
        /// Reassigns categories on the passed-in POIs in memory, then saves once and closes. With
        /// IsUpdateAllCategoriesEnabled every selected POI gets the target. Otherwise only POIs in
        /// the source category change, or uncategorised ones for a null or Id 0 source. A null or
        /// Id 0 target clears POICategoryId.
        /// </summary>
        private void ExecuteUpdateSelectedItemsCommand()
        {
            try
            {
                if (SelectedPOIs == null || !SelectedPOIs.Any())
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                if (IsUpdateAllCategoriesEnabled)
                {
                    foreach (var poi in SelectedPOIs)
                    {
                        if (TargetPOICategory == null || TargetPOICategory.Id == 0)
                        {
                            poi.POICategoryId = null;
                        }
                        else
                        {
                            poi.POICategoryId = TargetPOICategory.Id;
                        }
                    }
                }
                else
                {
                    if (SourcePOICategory == null || SourcePOICategory.Id == 0)
                    {
                        // Matching POIs are copied to a list first because the loop changes the
                        // same key the filter tests.
                        foreach (var poi in SelectedPOIs.Where(p => p.POICategoryId == null).ToList())
                        {
                            if (TargetPOICategory == null || TargetPOICategory.Id == 0)
                            {
                                poi.POICategoryId = null;
                            }
                            else
                            {
                                poi.POICategoryId = TargetPOICategory.Id;
                            }
                        }
                    }
                    else if (SourcePOICategory != null || SourcePOICategory.Id > 0)
                    {
                        foreach (var poi in SelectedPOIs.Where(p => p.POICategoryId == SourcePOICategory.Id).ToList())
                        {
                            if (TargetPOICategory == null || TargetPOICategory.Id == 0)
                            {
                                poi.POICategoryId = null;
                            }
                            else
                            {
                                poi.POICategoryId = TargetPOICategory.Id;
                            }
                        }
                    }
                }

                // One save covers all reassigned POIs, and CloseAction runs only when the save
                // succeeds.
                MainViewModel.DB.SaveChanges();
                CloseAction();
            }
            catch (DbUpdateConcurrencyException dbException)
            {
                // On a concurrency conflict the affected entry is reloaded from the database; the
                // dialog stays open and no message is shown.
                var entry = dbException.Entries.Single();
                entry.Reload();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                // Shows the root cause of the failure while the dialog stays open; the in-memory
                // reassignments are not undone here.
                MessageDialog.Show(string.Format("{0}: {1}", Resources.Text_UpdatingThePOICategoryFailed, ex.GetRootMessage()));
            }
            finally
            {
                // Runs on every exit, including the early return, so the wait cursor does not
                // outlive the command.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        //UpdateAllItemsCommand
        public ICommand UpdateAllItemsCommand
        {
            // Enabled only by IsUpdateAllEnabled, which is false in selected-only mode or when no
            // POI has the source category.
            get
            {
                return updateAllItemsCommand ?? (updateAllItemsCommand = new CommandHandler(() =>
                {
                    ExecuteUpdateAllItemsCommand();
                },
                () =>
                {
                    return IsUpdateAllEnabled;
                }));
            }
        }


        /// <summary>
        /// Asks for confirmation, then loads every POI in the database with the source category, or
        /// with none for a null or Id 0 source, and moves each one to the target. Example: 4
        /// uncategorised POIs and a target with Id 7 end with POICategoryId 7, after which
        /// CloseAction runs.
        /// </summary>
        private void ExecuteUpdateAllItemsCommand()
        { 
            try
            {
                if (MessageBoxEx.Show(Resources.Text_SureUpdateAllItems, new object[] { Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Exclamation }) != MessageBoxResult.Yes)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                List<POI> pois = null;

                if (SourcePOICategory == null || SourcePOICategory.Id == 0)
                {
                    pois = MainViewModel.DB.POIs.Where(p => p.POICategoryId == null).ToList();
                }
                else
                {
                    pois = MainViewModel.DB.POIs.Where(p => p.POICategoryId == SourcePOICategory.Id).ToList();
                }

                if (pois != null && pois.Count() > 0)
                {
                    foreach (var poi in pois)
                    {
                        if (TargetPOICategory == null || TargetPOICategory.Id == 0)
                        {
                            poi.POICategoryId = null;
                        }
                        else
                        {
                            poi.POICategoryId = TargetPOICategory.Id;
                        }

                        // Saves after each POI, so if a later save fails, the POIs already
                        // processed keep their new category; 4 POIs mean four SaveChanges calls.
                        MainViewModel.DB.SaveChanges();
                    }

                    CloseAction();
                }
                else
                {
                    // Reached when the query finds no POIs for the source category; the dialog
                    // stays open.
                    MessageDialog.Show(Resources.Text_SelectAValidPOICategpory);
                }
            }
            catch (DbUpdateConcurrencyException dbException)
            {
                var entry = dbException.Entries.Single();
                entry.Reload();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageDialog.Show(string.Format("{0}: {1}", Resources.Text_UpdatingThePOICategoryFailed, ex.GetRootMessage()));
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        //RefreshSourcePOICategoriesCommand
        public ICommand RefreshSourcePOICategoriesCommand
        {
            // Built once and cached in the field; it can always execute.
            get
            {
                return refreshSourcePOICategoriesCommand ?? (refreshSourcePOICategoriesCommand = new CommandHandler(() =>
                {
                    ExecuteRefreshSourcePOICategoriesCommand();
                },
                () =>
                {
                    return true;
                }));
            }
        }


        /// <summary>
        /// Rebuilds only the source list and leaves SourcePOICategory as it was, even if the
        /// rebuilt list no longer contains it. Any exception is swallowed, so the list may be left
        /// partly filled.
        /// </summary>
        private void ExecuteRefreshSourcePOICategoriesCommand()
        {
            try
            {
                RefreshSourcePOICategories(MainViewModel.Current);
            }
            catch (Exception)
            {
            }
        }

        //RefreshTargetPOICategoriesCommand
        public ICommand RefreshTargetPOICategoriesCommand
        {
            // Built once and cached in the field; it can always execute.
            get
            {
                return refreshTargetPOICategoriesCommand ?? (refreshTargetPOICategoriesCommand = new CommandHandler(() =>
                {
                    ExecuteRefreshTargetPOICategoriesCommand();
                },
                () =>
                {
                    return true;
                }));
            }
        }


        /// <summary>
        /// Rebuilds the target list with a new blank entry without reassigning TargetPOICategory;
        /// exceptions are swallowed here too.
        /// </summary>
        private void ExecuteRefreshTargetPOICategoriesCommand()
        {
            try
            {
                RefreshTargetPOICategories();
            }
            catch (Exception)
            {
            }
        }
    }
}
