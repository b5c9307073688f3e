/*
 * Edits the POIs of one POIType. RefreshPOIList loads that type's POIs from MainViewModel.DB,
 * sorted by name, into POIs and FilteredPOIs, and collects the categories they use into
 * POICategories. The OnPropertyChanged override drives the rest: setting CurrentPOICategoryFilter
 * rebuilds FilteredPOIs, and setting CurrentPOI moves one shared Pushpin on Map and centres the
 * map on it. Commands reload the list, remove one POI or every filtered POI from the database, and
 * import .kak files through a dialog that may switch the type and category. Map must be set before
 * CurrentPOI changes, because the override uses it directly.
 */
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class KakListEditorViewModel : ViewModelBase
    {
        #region Properties, Indexers
        public Action CloseAction { get; set; }

        public Action CommitAction { get; set; }

        public Action CancelAction { get; set; }

        private MainViewModel MainViewModel { get; }

        /// <summary>
        /// When OnPropertyChanged is raised for Map, the override centres the map on
        /// MainViewModel.Current.MyLocation.
        /// </summary>
        private CustomMap map;

        /// <summary>
        /// Gets or sets the map.
        /// </summary>
        public CustomMap Map
        {
            get
            {
                return map;
            }
            set
            {
                SetProperty(ref map, value);
            }
        }

        /// <summary>
        /// One pushpin serves every selected POI; it is added to and removed from Map rather than
        /// created again.
        /// </summary>
        private Pushpin pushpin;

        public Pushpin Pushpin
        {
            get
            {
                if (pushpin == null)
                {
                    pushpin = new Pushpin();
                    // Location is created up front so the pushpin always has a position; the
                    // selection handler assigns a new Location for each selected POI.
                    Pushpin.Location = new Location();
                }
                return pushpin;
            }
        }

        /// <summary>
        /// Holds every loaded POI of the current POIType. FilteredPOIs is always rebuilt from this
        /// list.
        /// </summary>
        private ObservableCollection<POI> pois;

        /// <summary>
        /// Gets the POIs.
        /// </summary>
        public ObservableCollection<POI> POIs
        {
            get
            {
                if (pois == null)
                {
                    pois = new ObservableCollection<POI>();
                }
                return pois;
            }
        }

        private ObservableCollection<POI> filteredpois;

        /// <summary>
        /// Gets or sets the filteres POIs.
        /// </summary>
        public ObservableCollection<POI> FilteredPOIs
        {
            get
            {
                if (filteredpois == null)
                {
                    filteredpois = new ObservableCollection<POI>();
                }
                return filteredpois;
            }
        }

        private POI currentPOI;

        /// <summary>
        /// Gets or sets the current POI.
        /// </summary>
        public POI CurrentPOI
        {
            get
            {
                return currentPOI;
            }
            set
            {
                SetProperty(ref currentPOI, value);
            }
        }

        private string poiCategory;

        public string POICategory
        {
            get
            {
                return poiCategory;
            }
            set
            {
                SetProperty(ref poiCategory, value);
            }
        }

        private POIType poiType;

        /// <summary>
        /// Gets or sets the type of POI.
        /// </summary>
        public POIType POIType
        {
            get
            {
                return poiType;
            }
            set
            {
                SetProperty(ref poiType, value);
            }
        }

        private ObservableCollection<POICategory> poiCategories;

        /// <summary>
        /// Gets the poi categories.
        /// </summary>
        public ObservableCollection<POICategory> POICategories
        {
            get
            {
                if (poiCategories == null)
                {
                    poiCategories = new ObservableCollection<POICategory>();
                }
                return poiCategories;
            }
        }

        /// <summary>
        /// A null value means no filter; the override then copies every POI back into FilteredPOIs.
        /// </summary>
        private POICategory currentPOICateegoryFilter;

        /// <summary>
        /// Gets or sets the current POI category.
        /// </summary>
        public POICategory CurrentPOICategoryFilter
        {
            get
            {
                return currentPOICateegoryFilter;
            }
            set
            {
                SetProperty(ref currentPOICateegoryFilter, value);
            }
        }

        private List<POICategoryViewModel> poiCategoryViewModels;
        /// <summary>
        /// Gets the POI category view models.
        /// </summary>
        public List<POICategoryViewModel> POICategoryViewModels
        {
            get
            {
                // Built once on first read. An entry made with the parameterless constructor comes
                // first, then one for each category in POICategoryManager.Current.Items, each
                // given MainViewModel.DB. The list is cached, so categories added later are not
                // picked up.
                if (poiCategoryViewModels == null)
                {
                    // Categories.
                    poiCategoryViewModels = new List<POICategoryViewModel>();
                    poiCategoryViewModels.Add(new POICategoryViewModel());
                    foreach (POICategory category in POICategoryManager.Current.Items)
                    {
                        poiCategoryViewModels.Add(new POICategoryViewModel(MainViewModel.DB, category));
                    }
                }
                return poiCategoryViewModels;
            }
        }
        #endregion //Properties, Indexers

        #region Ctor

        public KakListEditorViewModel(MainViewModel mainViewModel, POIType poiType)
        {
            this.MainViewModel = mainViewModel;
            // POIType is set before RefreshPOIList runs, because a null POIType makes that method
            // only raise notices.
            POIType = poiType;
            RefreshPOIList();
        }

        private void RefreshPOIList()
        {
            // With no POIType the three lists keep their old contents, and only the notices at the
            // end are raised.
            if (POIType != null)
            {
                POIs.Clear();
                FilteredPOIs.Clear();
                POICategories.Clear();

                // Both lists start with every POI of the type, ordered by Name. The list is
                // therefore unfiltered after a refresh, even when CurrentPOICategoryFilter still
                // holds a category.
                foreach (POI p in MainViewModel.DB.POIs.Where(p => (p.POITypeId == POIType.Id)).OrderBy(p=>p.Name))
                {
                    POIs.Add(p);
                    FilteredPOIs.Add(p);
                }

                //Get the categories for the POIs of this type.
                var categories = POIs.Where(p => (p.POITypeId == POIType.Id)).Select(p => p.POICategoryId).Distinct();
                if (categories != null)
                {
                    foreach (int? categoryId in categories)
                    {
                        POICategory category = MainViewModel.DB.POICategories.FirstOrDefault(c => (c.Id == categoryId));
                        if (category != null)
                        {
                            POICategories.Add(category);
                        }
                    }
                }

            }
            // These notices are raised even when nothing was reloaded.
            OnPropertyChanged(nameof(POICategories));
            OnPropertyChanged(nameof(FilteredPOIs));
            OnPropertyChanged(nameof(POIs));
        }
        #endregion//Ctor

        #region OnPropertyChanged
        /// <summary>
        /// Called after a property value was changed.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public override void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            if (propertyName == nameof(Map))
            {
                Map.Center = MainViewModel.Current.MyLocation;
            }

            if (propertyName == nameof(CurrentPOICategoryFilter))
            {
                // A null filter restores the full list; any other value keeps only that category's
                // POIs.
                if (CurrentPOICategoryFilter == null)
                {
                    ClearPOIFilter();
                }
                else
                {
                    SetPOIFilter();
                }
            }

            if (propertyName == nameof(CurrentPOI))
            {
                // Clearing the selection takes the pushpin off the map.
                if (CurrentPOI == null)
                {
                    Map.TryRemovePushpin(Pushpin);
                }

                if (CurrentPOI != null)
                {

                    // A POI that lacks either coordinate leaves the pushpin as it was: it is not
                    // added, moved or removed.
                    if (CurrentPOI.Latitude.HasValue)
                    {
                        if (CurrentPOI.Longitude.HasValue)
                        {
                            // The pin is added on every selection, then given the POI's point, and
                            // the map centres there. A POI at 48.1, 11.5 moves the pin to that
                            // point and centres the map on it.
                            Map.TryAddPushPin(Pushpin);
                            Pushpin.Location = new Location(CurrentPOI.Latitude.Value, CurrentPOI.Longitude.Value);
                            Map.Center = Pushpin.Location;
                        }
                    }
                }
            }

            // The base notification is raised last, after the map and filter side effects have
            // run.
            base.OnPropertyChanged(propertyName);
        }
        #endregion//OnPropertyChanged

        #region SetPOIFilter
        private void SetPOIFilter()
        {
            try
            {
                FilteredPOIs.Clear();
                // Keeps the POIs whose POICategory is the selected filter object. A failure is
                // traced and leaves whatever had been added up to that point.
                foreach (POI p in POIs.Where(p => (p.POICategory == CurrentPOICategoryFilter)))
                {
                    FilteredPOIs.Add(p);
                }
            }
            catch (Exception err)
            {
                Trace.WriteLine("KakListEditorViewModel: Filtering the POIs failed: " + err.Message, "Error");
            }
        }
        #endregion //SetPOIFilter

        #region ClearPOIFilter
        private void ClearPOIFilter()
        {
            try
            {
                FilteredPOIs.Clear();
                foreach (POI p in POIs)
                {
                    FilteredPOIs.Add(p);
                }
            }
            catch (Exception err)
            {
                Trace.WriteLine("KakListEditorViewModel: Clearing the POI filter failed: " + err.Message, "Error");
            }
        }
        #endregion //ClearPOIFilter

        #region RefreshCommamnd
        private ICommand refreshCommand;

        /// <summary>
        /// Gets the refresh poi list command.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new CommandHandler(() => ExecuteRefreshCommand(), () => { return true; }));
            }
        }

        private void ExecuteRefreshCommand()
        {
            RefreshPOIList();
        }
        #endregion //RefreshCommand

        #region RemoveFromDatabaseCommand

        private ICommand removeFromDatabaseCommand;

        /// <summary>
        /// Gets the remove from database command.
        /// </summary>
        public ICommand RemoveFromDatabaseCommand
        {
            get
            {
                // The parameter is cast to POI inside the lambda, outside the method's try block.
                return removeFromDatabaseCommand ?? (removeFromDatabaseCommand = new CommandHandler((poi) => ExecuteRemoveFromDatabaseCommand((POI)poi), () =>
                {
                    return true;
                }));
            }
        }

        private void ExecuteRemoveFromDatabaseCommand(POI poi)
        {
            RemoveFromDatabaseCore(poi);
        }

        private void RemoveFromDatabaseCore(POI poi)
        {
            try
            {
                // The POI is removed from the database only if one with the same Id is stored
                // there. Its images are deleted first, and then the removal is saved.
                if (MainViewModel.DB.POIs.Any(p => (p.Id == poi.Id)))
                {
                    DatabaseFileHelper.DeletePoiImages(poi.Attachment, poi.GUID);

                    MainViewModel.DB.POIs.Remove(poi);
                    MainViewModel.DB.SaveChanges();
                }

                // The in-memory lists are updated whether or not a database row was found.
                if (POIs.Contains(poi))
                {
                    POIs.Remove(poi);
                }
                if (FilteredPOIs.Contains(poi))
                {
                    FilteredPOIs.Remove(poi);
                }
            }
            catch (Exception err)
            {
                // Errors are only traced, so during bulk deletion a failed POI does not stop the
                // loop.
                Trace.WriteLine("KakListEditorViewModel.ExecuteRemoveFromDatabaseCommand failed: " + err.Message, "Error");
            }
        }
        #endregion //RemoveFromDatabaseCommand

        #region ImportKAKsCommand

        private ICommand importKAKsCommand;

        /// <summary>
        /// Gets the import KAKs command.
        /// </summary>
        public ICommand ImportKAKsCommand
        {
            get
            {
                return importKAKsCommand ?? (importKAKsCommand = new CommandHandler(() => ExecuteImportKAKsCommand(), () => { return true; }));
            }
        }

        private void ExecuteImportKAKsCommand()
        {
            try
            {
                // Several .kak files can be picked at once, starting in the folder derived from
                // MainViewModel.LastGpxDataFolder.
                OpenFileDialog dlg = new OpenFileDialog
                {
                    Title = Properties.Resources.Title_ALLANEXSuperPOIImport,
                    Filter = "ALLANEX POIs|*.kak",
                    DefaultExt = "kak",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ShowReadOnly = true,
                    Multiselect = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(MainViewModel.LastGpxDataFolder)
                };
                if (CommonDialogHelper.ShowDialog(dlg).GetValueOrDefault())
                {
                    POIImportView importview = new POIImportView();
                    importview.Owner = this.View;
                    // The import view model receives the chosen files, the KAK file type and the
                    // current POIType.
                    importview.DataContext = new POIImportViewModel(MainViewModel, dlg.FileNames, POIImportFileTypeEnum.KAK, this.POIType);
                    // On success the dialog's POIType and POICategory replace this editor's.
                    // ClearPOIFilter and RefreshPOIList then run whether or not it succeeded, so
                    // the list ends up reloaded and unfiltered.
                    if (importview.ShowDialog().GetValueOrDefault())
                    {
                        this.POIType = importview.DataContext.POIType;
                        this.CurrentPOICategoryFilter = importview.DataContext.POICategory;
                    }
                    ClearPOIFilter();
                    RefreshPOIList();
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show("Failed to import POIs: " + err.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion //ImportKAKsCommand

        #region DeleteKAKsCommand

        private ICommand deleteKAKsCommand;

        /// <summary>
        /// Gets the delete KAKs command.
        /// </summary>
        public ICommand DeleteKAKsCommand
        {
            get
            {
                // The command is enabled only while FilteredPOIs has entries.
                return deleteKAKsCommand ?? (deleteKAKsCommand = new CommandHandler(() => ExecuteDeleteKAKsCommand(), () => FilteredPOIs.Any()));
            }
        }

        private void ExecuteDeleteKAKsCommand()
        {
            try
            {
                // Nothing is deleted unless the user answers OK.
                if (MessageBoxEx.Show(
                    Properties.Resources.Text_DeleteAllKAKs, Properties.Resources.Settings_Question, MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.OK)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Works on a copy, because RemoveFromDatabaseCore removes items from
                    // FilteredPOIs during the loop. Only the filtered POIs are deleted, not every
                    // POI of the type.
                    foreach (POI p in FilteredPOIs.ToList())
                    {
                        RemoveFromDatabaseCore(p);
                    }
                    ClearPOIFilter();
                    RefreshPOIList();
                }
            }
            catch (Exception err)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show("Failed to delete POIs: " + err.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Puts the normal cursor back on every path, including after a confirmed delete.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        #endregion //DeleteKAKsCommand
    }
}
