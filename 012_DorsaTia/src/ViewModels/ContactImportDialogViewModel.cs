/*
 * Dialog model for choosing which POI type and POI category imported contacts receive by default.
 * The constructor looks up the previously saved names in the settings against the type and
 * category managers' items. Each selector view model is created on first access and seeded with
 * that lookup result. OK copies each selector's current choice name back into the settings before
 * closing, and Cancel leaves the settings untouched. Both buttons end by invoking an action that
 * the hosting window supplies.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.DataModel;
using DorsaTia.Managers;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class ContactImportDialogViewModel : ViewModelBase
    {
        #region Private Fields

        private POITypeSelectorViewModel poiTypeSelectorViewModel;
        private POIType contacPOIType;

        private POICategorySelectorViewModel poiCategorySelectorViewModel;
        private POICategory contacPOICategory;

        private ICommand okCommand;
        private ICommand cancelCommand;

        #endregion

        #region Actions

        public Action CloseAction { get; set; }

        public Action CancelAction { get; set; }
        #endregion

        #region Public Properties

        private MainViewModel MainViewModel { get; }

        public ContactImportDialogViewModel(Window view, MainViewModel mainViewModel)
        {
            this.View = view;
            this.MainViewModel = mainViewModel;

            // An empty or missing saved name skips the lookup and leaves ContactPOIType null. A
            // name with no matching type also gives null through FirstOrDefault.
            if (!string.IsNullOrEmpty(Settings.Default.ContactDefaultPOITypeName))
            {
                this.ContactPOIType = POITypeManager.Current.Items.FirstOrDefault(t => t.Name == Settings.Default.ContactDefaultPOITypeName);
            }

            if (!string.IsNullOrEmpty(Settings.Default.ContactDefaultPOICategoryName))
            {
                // Same rule for categories: with no saved name, or no category of that name,
                // ContactPOICategory stays null.
                this.ContactPOICategory = POICategoryManager.Current.Items.FirstOrDefault(t => t.Name == Settings.Default.ContactDefaultPOICategoryName);
            }
        }
        #endregion

        #region POITypeSelectorViewModel

        public POITypeSelectorViewModel POITypeSelectorViewModel
        {
            get
            {
                if (this.poiTypeSelectorViewModel == null)
                {
                    // Built once with whatever ContactPOIType holds at first access. Later
                    // assignments to ContactPOIType do not reach an existing selector.
                    this.poiTypeSelectorViewModel = new POITypeSelectorViewModel(this.View, this.MainViewModel, this.ContactPOIType);
                }

                return this.poiTypeSelectorViewModel;
            }
        }

        public POIType ContactPOIType
        {
            get => this.contacPOIType;
            set => this.SetProperty(ref this.contacPOIType, value);
        }

        #endregion
 
        #region POICategorySelectorViewModel

        public POICategorySelectorViewModel POICategorySelectorViewModel
        {
            get
            {
                if (this.poiCategorySelectorViewModel == null)
                {
                    // Seeded once from ContactPOICategory, in the same way as the type selector.
                    this.poiCategorySelectorViewModel = new POICategorySelectorViewModel(this.View, this.MainViewModel, this.ContactPOICategory);
                }

                return this.poiCategorySelectorViewModel;
            }
        }

        public POICategory ContactPOICategory
        {
            get => this.contacPOICategory;
            set => this.SetProperty(ref this.contacPOICategory, value);
        }

        #endregion


        #region OkCommand

        public ICommand OkCommand
        {
            get { return this.okCommand ?? (this.okCommand = new CommandHandler(() => this.ExecuteOkCommand(), () => true)); }
        }

        private void ExecuteOkCommand()
        {
            // Reading these properties creates the selectors if the view never did. With no
            // current choice, the stored name becomes null, which the constructor later treats as
            // empty and skips.
            Settings.Default.ContactDefaultPOITypeName = this.POITypeSelectorViewModel.CurrentPOIType?.Name;
            Settings.Default.ContactDefaultPOICategoryName = this.POICategorySelectorViewModel.CurrentPOICategory?.Name;

            // Runs after both settings are assigned, so whatever CloseAction does sees the new
            // defaults.
            this.CloseAction.Invoke();
        }
        #endregion

        #region CancelCommand

        public ICommand CancelCommand
        {
            get { return this.cancelCommand ?? (this.cancelCommand = new CommandHandler(() => this.ExecuteCancelCommand(), () => true)); }
        }

        private void ExecuteCancelCommand()
        {
            this.CancelAction.Invoke();
        }
        #endregion
    }
}
