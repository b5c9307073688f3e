/*
 * Builds the list of POI types that a selector window binds to, with a blank entry at its head.
 * The constructor refreshes the icon, type and category managers before filling the list, and only
 * then applies the initial selection. The edit command opens a modal type editor over the owner
 * window. The refresh command rebuilds the list on demand.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.DataModel;
using DorsaTia.Managers;
using DorsaTia.Views;

namespace DorsaTia.ViewModels {
    public class POITypeSelectorViewModel : ViewModelBase {
        #region Private Members
        private ObservableCollection<POIType> poiTypes;
        private POIType currentPOIType;
        #endregion

        private MainViewModel MainViewModel { get; }
        private Window Owner { get; }
        /// <summary>
        /// A blank POIType kept for the life of this view model and inserted as the first list
        /// entry, so every rebuild reuses the same instance.
        /// </summary>
        private POIType EmptyType { get; } = new POIType();

        #region Constructor
        public POITypeSelectorViewModel(Window owner, MainViewModel mainViewModel, POIType poiType) {
            this.Owner = owner;
            MainViewModel = mainViewModel;
            POIIconManager.Current.RefreshAllIcons();
            POITypeManager.Current.Refresh();
            POICategoryManager.Current.Refresh();
            // Must run after the three manager refreshes, because it reads
            // POITypeManager.Current.Items; the selection below is set only once the list holds
            // its entries.
            RefreshPOITypes(MainViewModel);

            CurrentPOIType = poiType;
        }

        #endregion // Constructor


        #region Properties
        /// <summary>
        /// Created on first read and kept afterwards. Rebuilds clear and refill this same instance
        /// rather than replacing it, so views bound to it keep their collection.
        /// </summary>
        public ObservableCollection<POIType> POITypes {
            get {
                if (poiTypes == null) {
                    poiTypes = new ObservableCollection<POIType>();
                }

                return poiTypes;
            }
        }

        #region CurrentPOIType
        public POIType CurrentPOIType {
            get { return currentPOIType; }
            set {
                SetProperty(ref currentPOIType, value, nameof(CurrentPOIType));
            }
        }
        #endregion

        #endregion // Properties

        #region EditTypeCommand
        #region Private Members
        private ICommand editTypeCommand;
        #endregion // Private Members

        #region Public Properties
        public ICommand EditTypeCommand {
            get {
                return editTypeCommand ?? (editTypeCommand = new CommandHandler(() => this.ExecuteEditTypeCommand(), () => { return true; }));
            }
        }

        #endregion // Public Properties

        #region Private Helpers
        /// <summary>
        /// Opens the editor modally with no type passed in. ShowDialog blocks until the editor
        /// closes, and then the type manager is refreshed. POITypes itself changes only when
        /// RefreshPOITypes runs again.
        /// </summary>
        private void ExecuteEditTypeCommand() {
            POITypeEditViewModel viewModel = new POITypeEditViewModel(MainViewModel.Current, null);
            POITypeEditView window = new POITypeEditView() { Owner = this.Owner, DataContext = viewModel };
            window.ShowDialog();
            POITypeManager.Current.Refresh();
        }
        #endregion // Private Helpers
        #endregion

        #region Private Helpers
        private void RefreshPOITypes(MainViewModel mainViewModel) {
            POITypes.Clear();

            // The list stays empty, without even the blank entry, when the database holds no POI
            // types. Otherwise the blank entry comes first, followed by the manager's items in
            // their order.
            if (MainViewModel.DB.POITypes.Any()) {
                POITypes.Add(this.EmptyType);
                foreach (POIType poiType in POITypeManager.Current.Items) {
                    POITypes.Add(poiType);
                }
            }
        }

        #region RefreshPOITypesCommand

        #region Private Members

        private ICommand refreshPOITypesCommand;

        #endregion // Private Members

        #region Public Properties
        public ICommand RefreshPOITypesCommand {
            get {
                return refreshPOITypesCommand ?? (refreshPOITypesCommand = new CommandHandler(() => this.ExecuteRefreshPOITypesCommand(), () => { return true; }));
            }
        }
        #endregion // Public Properties

        #region Private Helpers

        /// <summary>
        /// Any exception from the rebuild is caught and dropped, so the list keeps whatever state
        /// it reached, which may be cleared or only partly filled.
        /// </summary>
        private void ExecuteRefreshPOITypesCommand() {
            try {
                RefreshPOITypes(MainViewModel);
            } catch (Exception) {
            }
        }

        #endregion // Private Helpers

        #endregion
        #endregion // Private Helpers
    }
}
