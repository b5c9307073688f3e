/*
 * Backs a dialog that moves POI records from one POI type to another, either among the POIs handed
 * to the constructor or across every POI in the database. The constructor refreshes the icon, type
 * and category manager caches. It then fills the source list with the types that POIs actually
 * use, and the target list with every type behind a blank entry, before choosing the starting
 * selections. Changing SourcePOIType, TargetPOIType or IsUpdateAllTypesEnabled goes through the
 * OnPropertyChanged override, which recounts the affected POIs, resets the info texts and enable
 * flags and makes WPF requery the commands. The update commands write POITypeId values through
 * MainViewModel.DB, save, and then call CloseAction. A source or target that is null or has Id 0
 * is treated throughout as "no type", which matches or writes a null POITypeId.
 */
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
    public class ChangePOITypeDialogViewModel : ViewModelBase
    {
        #region private variables

        /// <summary>
        /// Created on first access by SourceTypes and never replaced, so bindings keep one
        /// collection that refreshes clear and refill in place.
        /// </summary>
        private ObservableCollection<POIType> sourceTypes;
        private ObservableCollection<POIType> targetTypes;
        private bool isUpdateAllEnabled;
        private bool isUpdateSelectedEnabled;
        private string infoTextUpdateAll;
        /// <summary>
        /// Backing field of InfoTextUpdateSelected.
        /// </summary>
        private string infoTextUpdateAllSelected;
        private POIType sourcePOIType;
        private bool isUpdateAllTypesEnabled;
        private POIType targetPOIType;
        /// <summary>
        /// Null when no list was passed; HasPOIs is derived from this field.
        /// </summary>
        private List<POI> selectedPOIs;
        private ICommand editTypeCommand;
        private ICommand updateSelectedItemsCommand;
        private ICommand updateAllItemsCommand;
        private ICommand refreshSourcePOITypesCommand;
        private ICommand refreshTargetPOITypesCommand;

        #endregion

        #region public properties

        /// <summary>
        /// Invoked without a null check after a successful update, so the owner has to assign it
        /// before either update command runs.
        /// </summary>
        public System.Action CloseAction { get; set; }

        #endregion

        #region private properties

        private MainViewModel MainViewModel { get; }
        /// <summary>
        /// Placeholder shown in SourceTypes for POIs whose POITypeId is null; the same instance is
        /// added on every source refresh.
        /// </summary>
        private POIType EmptyType { get; } = new();

        #endregion

        #region constructor

        /// <summary>
        /// Starts with SelectedPOIs assigned first, because setting SourcePOIType inside
        /// ReadPOITypes triggers the recount, and that recount reads the selected list.
        /// </summary>
        public ChangePOITypeDialogViewModel(MainViewModel mainViewModel, List<POI> pois)
        {
            MainViewModel = mainViewModel;

            SelectedPOIs = pois;

            //reset all caches
            POIIconManager.Current.RefreshAllIcons();
            POITypeManager.Current.Refresh();
            POICategoryManager.Current.Refresh();

            ReadPOITypes(MainViewModel);

            // The first target entry is the blank POIType that RefreshTargetPOITypes puts at the
            // front, so the default target means "no type"; this assignment runs the recount
            // again.
            TargetPOIType = TargetTypes.FirstOrDefault();
        }

        #endregion

        #region private helper functions

        /// <summary>
        /// Fills both lists and then picks the source selection. When any selected POI has a type,
        /// it looks up the first selected POI's POITypeId in TargetTypes, even if only a later POI
        /// is typed. When nothing matches, SourcePOIType becomes null, which the counting and
        /// update code treat like the empty type.
        /// </summary>
        private void ReadPOITypes(MainViewModel mainViewModel)
        {
            RefreshSourcePOITypes(mainViewModel);
            RefreshTargetPOITypes();

            if (HasPOIs && SelectedPOIs.Any(p => p.POIType != null))
                SourcePOIType = TargetTypes.FirstOrDefault(c => c.Id == SelectedPOIs.First().POITypeId);
            else
                SourcePOIType = TargetTypes.FirstOrDefault();
        }

        /// <summary>
        /// Lists only types that some POI uses, ordered by type name. For example, POIs with type
        /// ids 3, 3 and 7 plus one untyped POI give EmptyType, then types 3 and 7.
        /// </summary>
        private void RefreshSourcePOITypes(MainViewModel mainViewModel)
        {
            SourceTypes.Clear();
            if (MainViewModel.DB.POIs.Any(p => p.POITypeId == null))
                SourceTypes.Add(EmptyType);

            // Collects type ids in the query; each id is then resolved to its entity from
            // DB.POITypes, and the Contains check keeps duplicates out.
            var ids = MainViewModel.DB.POIs.Where(p => p.POITypeId != null).OrderBy(p => p.POIType.Name).Select(c => c.POITypeId).Distinct().ToList();
            foreach (var id in ids)
            {
                POIType type = mainViewModel.DB.POITypes.FirstOrDefault(c => c.Id == id);
                if (type != null && !SourceTypes.Contains(type))
                    SourceTypes.Add(type);
            }
        }

        /// <summary>
        /// Lists every type by name behind a new blank POIType, so the user can choose to clear the
        /// type; the update commands write null for an entry whose Id is 0.
        /// </summary>
        private void RefreshTargetPOITypes()
        {
            TargetTypes.Clear();
            TargetTypes.Add(new POIType());
            foreach (var type in MainViewModel.DB.POITypes.OrderBy(c => c.Name).ToList())
                TargetTypes.Add(type);
        }

        /// <summary>
        /// Sets the text and the enable flag for the database-wide update, which is the only input
        /// to UpdateAllItemsCommand's CanExecute. When IsUpdateAllTypesEnabled is on, the text says
        /// only selected POIs will change and the flag goes off. Otherwise it counts POIs in the
        /// whole database, either the untyped ones or those matching the source id.
        /// </summary>
        public void RefreshInfoTextUpdateAll()
        {
            if (IsUpdateAllTypesEnabled)
            {
                InfoTextUpdateAll = Resources.Text_OnlySelectedPOIsWillBeUpdated;
                IsUpdateAllEnabled = false;
            }
            else if (SourcePOIType == null || SourcePOIType.Id == 0)
            {
                var count = MainViewModel.DB.POIs.Count(p => p.POITypeId == null);
                if (count == 0)
                {
                    InfoTextUpdateAll = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateAllEnabled = false;
                }
                else
                {
                    InfoTextUpdateAll = $"{Resources.Text_AffectedPOIs}: {count}";
                    IsUpdateAllEnabled = true;
                }
            }
            else
            {
                // Worked example: source type Id 5 held by 12 POIs gives the affected text with 12
                // and enables the update; no matches give the no-affected text and disable it.
                var count = MainViewModel.DB.POIs.Count(p => p.POITypeId == SourcePOIType.Id);

                if (count == 0)
                {
                    InfoTextUpdateAll = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateAllEnabled = false;
                }
                else
                {
                    InfoTextUpdateAll = $"{Resources.Text_AffectedPOIs}: {count}";
                    IsUpdateAllEnabled = true;
                }
            }
        }

        /// <summary>
        /// Follows the same scheme as RefreshInfoTextUpdateAll, but counts only within
        /// SelectedPOIs. With IsUpdateAllTypesEnabled every selected POI counts whatever its type.
        /// For example, four selected POIs with one untyped and an empty source give a count of 1.
        /// </summary>
        public void RefreshInfoTextUpdateSelected()
        {
            if (IsUpdateAllTypesEnabled)
            {
                var count = SelectedPOIs.Count();
                if (count == 0)
                {
                    InfoTextUpdateSelected = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateSelectedEnabled = false;
                }
                else
                {
                    InfoTextUpdateSelected = $"{Resources.Text_AffectedPOIs}: {count}";
                    IsUpdateSelectedEnabled = true;
                }
            }
            else if (SourcePOIType == null || SourcePOIType.Id == 0)
            {
                var count = SelectedPOIs.Count(p => p.POITypeId == null);
                if (count == 0)
                {
                    InfoTextUpdateSelected = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateSelectedEnabled = false;
                }
                else
                {
                    InfoTextUpdateSelected = $"{Resources.Text_AffectedPOIs}: {count}";
                    IsUpdateSelectedEnabled = true;
                }
            }
            else
            {
                var count = SelectedPOIs.Count(p => p.POITypeId == SourcePOIType.Id);

                if (count == 0)
                {
                    InfoTextUpdateSelected = Resources.Text_NoAffectedPOIsFound;
                    IsUpdateSelectedEnabled = false;
                }
                else
                {
                    InfoTextUpdateSelected = $"{Resources.Text_AffectedPOIs}: {count}";
                    IsUpdateSelectedEnabled = true;
                }
            }
        }

        #endregion

        #region public properties / binding properties

        /// <summary>
        /// Creates the collection lazily on first read.
        /// </summary>
        public ObservableCollection<POIType> SourceTypes
        {
            get
            {
                if (sourceTypes == null)
                    sourceTypes = new ObservableCollection<POIType>();

                return sourceTypes;
            }
        }

        public ObservableCollection<POIType> TargetTypes
        {
            get
            {
                if (targetTypes == null)
                    targetTypes = new ObservableCollection<POIType>();

                return targetTypes;
            }
        }

        public bool IsUpdateAllEnabled
        {
            get => isUpdateAllEnabled;
            set => SetProperty(ref isUpdateAllEnabled, value);
        }

        public bool IsUpdateSelectedEnabled
        {
            get => isUpdateSelectedEnabled;
            set => SetProperty(ref isUpdateSelectedEnabled, value);
        }

        public string InfoTextUpdateAll
        {
            get => infoTextUpdateAll;
            set => SetProperty(ref infoTextUpdateAll, value);
        }

        public string InfoTextUpdateSelected
        {
            get => infoTextUpdateAllSelected;
            set => SetProperty(ref infoTextUpdateAllSelected, value);
        }

        public POIType SourcePOIType
        {
            get => sourcePOIType;
            set => SetProperty(ref sourcePOIType, value);
        }

        public bool IsUpdateAllTypesEnabled
        {
            get => isUpdateAllTypesEnabled;
            set => SetProperty(ref isUpdateAllTypesEnabled, value);
        }

        public POIType TargetPOIType
        {
            get => targetPOIType;
            set => SetProperty(ref targetPOIType, value);
        }

        public List<POI> SelectedPOIs
        {
            get => selectedPOIs;
            // Also raises HasPOIs, since that property is computed from the field and has no
            // setter of its own.
            set
            {
                SetProperty(ref selectedPOIs, value);
                OnPropertyChanged(nameof(HasPOIs));
            }
        }

        public bool HasPOIs => selectedPOIs != null;

        #endregion

        #region commands / command functions

        public ICommand EditTypeCommand
        {
            get
            {
                // Always enabled.
                return editTypeCommand ??= new CommandHandler(() => ExecuteEditTypeCommand(),
                    () =>
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// Opens the type editor modally, owned by this dialog's View, with null passed to the
        /// editor's view model. After a true result both lists are rebuilt, and the earlier
        /// selections are put back where the lists still contain them.
        /// </summary>
        private void ExecuteEditTypeCommand()
        {
            POITypeEditView dlg = new()
            {
                Owner = View,
                DataContext = new POITypeEditViewModel(MainViewModel.Current, null)
            };

            if (dlg.ShowDialog() == true)
            {
                // Captured before ReadPOITypes, because that call overwrites SourcePOIType with
                // its own default choice.
                var oldSourceType = SourcePOIType;
                var oldTargetType = TargetPOIType;

                ReadPOITypes(MainViewModel);

                if (oldSourceType != null && SourceTypes.Contains(oldSourceType))
                    SourcePOIType = oldSourceType;

                if (oldTargetType != null && SourceTypes.Contains(oldTargetType))
                    TargetPOIType = oldTargetType;
            }
        }

        public ICommand UpdateSelectedItemsCommand
        {
            get
            {
                return updateSelectedItemsCommand ??= new CommandHandler(() => ExecuteUpdateSelectedItemsCommand(),
                    () =>
                    {
                        // Evaluated again whenever the override calls InvalidateRequerySuggested
                        // after a recount changes isUpdateSelectedEnabled.
                        return HasPOIs && isUpdateSelectedEnabled;
                    });
            }
        }

        /// <summary>
        /// Rewrites only the selected POIs and saves them in one SaveChanges call. Early returns
        /// for a null or empty list still run the finally block, which resets the cursor.
        /// </summary>
        private void ExecuteUpdateSelectedItemsCommand()
        {
            try
            {
                if (SelectedPOIs == null)
                    return;

                if (!SelectedPOIs.Any())
                    return;

                Mouse.OverrideCursor = Cursors.Wait;

                // In this mode every selected POI gets the target type, whatever its current type.
                if (IsUpdateAllTypesEnabled)
                {
                    foreach (var poi in SelectedPOIs)
                    {
                        if (TargetPOIType == null || TargetPOIType.Id == 0)
                            poi.POITypeId = null;
                        else
                            poi.POITypeId = TargetPOIType.Id;
                    }
                }
                else
                {
                    if (SourcePOIType == null || SourcePOIType.Id == 0)
                    {
                        // Without the all-types mode, only selected POIs whose type matches the
                        // source change. For example, source 5, target 8 and selected types 5, 5
                        // and 2 turn two POIs into type 8.
                        foreach (var poi in SelectedPOIs.Where(p => p.POITypeId == null).ToList())
                        {
                            if (TargetPOIType == null || TargetPOIType.Id == 0)
                                poi.POITypeId = null;
                            else
                                poi.POITypeId = TargetPOIType.Id;
                        }
                    }
                    else if (SourcePOIType != null || SourcePOIType.Id > 0)
                    {
                        foreach (var poi in SelectedPOIs.Where(p => p.POITypeId == SourcePOIType.Id).ToList())
                        {
                            if (TargetPOIType == null || TargetPOIType.Id == 0)
                                poi.POITypeId = null;
                            else
                                poi.POITypeId = TargetPOIType.Id;
                        }
                    }
                }

                MainViewModel.DB.SaveChanges();

                CloseAction();
            }
            catch (DbUpdateConcurrencyException ex)
            {
                // On a concurrency conflict the conflicting entry is reloaded from the database,
                // no message is shown and the dialog stays open.
                ex.Entries.Single().Reload();
            }
            catch (System.Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageDialog.Show($"{Resources.Text_UpdatingThePOITypeFailed}: {ex.GetRootMessage()}");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        public ICommand UpdateAllItemsCommand
        {
            get
            {
                return updateAllItemsCommand ??= new CommandHandler(() => ExecuteUpdateAllItemsCommand(),
                    () =>
                    {
                        // This flag is turned off by RefreshInfoTextUpdateAll whenever the
                        // all-types mode is on, so the database-wide update is unavailable in that
                        // mode.
                        return IsUpdateAllEnabled;
                    });
            }
        }

        /// <summary>
        /// Changes every POI in the database that matches the source, not just the selected ones,
        /// and only after the user confirms the warning; answering No does nothing.
        /// </summary>
        private void ExecuteUpdateAllItemsCommand()
        {
            try
            {
                if (CustomControls.MessageBoxEx.Show(Resources.Text_SureUpdateAllItems,
                        Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
                    MessageBoxResult.Yes)
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    List<POI> pois = null;

                    // An empty or id-0 source selects the untyped POIs, matching how the counts
                    // were made.
                    if (SourcePOIType == null || SourcePOIType.Id == 0)
                        pois = MainViewModel.DB.POIs.Where(p => p.POITypeId == null).ToList();
                    else
                        pois = MainViewModel.DB.POIs.Where(p =>
                            p.POITypeId == SourcePOIType.Id).ToList();

                    if (pois != null && pois.Count > 0)
                    {
                        foreach (var poi in pois)
                        {
                            if (TargetPOIType == null || TargetPOIType.Id == 0)
                                poi.POITypeId = null;
                            else
                                poi.POITypeId = TargetPOIType.Id;

                            // SaveChanges runs once per POI inside the loop, so POIs saved before
                            // a later save throws stay changed in the database.
                            MainViewModel.DB.SaveChanges();
                        }

                        CloseAction();
                    }
                    else
                    {
                        // Reached when no POI matches the source; the dialog stays open.
                        MessageDialog.Show(Resources.Text_SelectAValidPOIType);
                    }
                }
            }
            catch (DbUpdateConcurrencyException ex)
            {
                ex.Entries.Single().Reload();
            }
            catch (System.Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageDialog.Show($"{Resources.Text_UpdatingThePOITypeFailed}: {ex.GetRootMessage()}");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        public ICommand RefreshSourcePOITypesCommand
        {
            get
            {
                // Always enabled; rebuilds only the source list, leaving SourcePOIType as it is.
                return refreshSourcePOITypesCommand ??= new CommandHandler(() => ExecuteRefreshSourcePOITypesCommand(),
                    () =>
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// Any exception is swallowed, so a failing query leaves the list cleared or partly
        /// refilled with no message.
        /// </summary>
        private void ExecuteRefreshSourcePOITypesCommand()
        {
            try
            {
                RefreshSourcePOITypes(MainViewModel.Current);
            }
            catch (System.Exception)
            {
            }
        }

        public ICommand RefreshTargetPOITypesCommand
        {
            get
            {
                return refreshTargetPOITypesCommand ??= new CommandHandler(() => ExecuteRefreshTargetPOITypesCommand(),
                    () =>
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// Any exception is swallowed in the same way; because the list is cleared first, a failure
        /// can leave it empty or partly filled.
        /// </summary>
        private void ExecuteRefreshTargetPOITypesCommand()
        {
            try
            {
                RefreshTargetPOITypes();
            }
            catch (System.Exception)
            {
            }
        }

        #endregion

        #region overrides

        /// <summary>
        /// Only the three selection inputs trigger a recount and a command requery, and this
        /// happens before the base raises the change. The info texts and enable flags that the
        /// refresh methods set are not among these names, so they pass straight to the base without
        /// re-entering the recount.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(SourcePOIType))
            {
                RefreshInfoTextUpdateAll();
                RefreshInfoTextUpdateSelected();

                CommandManager.InvalidateRequerySuggested();
            }

            if (propertyName == nameof(TargetPOIType))
            {
                RefreshInfoTextUpdateAll();
                RefreshInfoTextUpdateSelected();

                CommandManager.InvalidateRequerySuggested();
            }

            if (propertyName == nameof(IsUpdateAllTypesEnabled))
            {
                RefreshInfoTextUpdateAll();
                RefreshInfoTextUpdateSelected();

                CommandManager.InvalidateRequerySuggested();
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion
    }
}
