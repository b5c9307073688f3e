/*
 * Backs a popup that shows one POI from a power search and offers actions on it. Import and delete
 * are handed to the parent search view model's commands, with the current POI as the parameter.
 * Open-location builds a Google Maps address from the POI coordinates and opens it in
 * ModalBrowserView2. Close only clears IsPopupOpen. POI and IsPopupOpen are set from outside, so
 * POI has to be assigned before the commands run.
 */
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Properties;
using DorsaTia.Views;
using Settings = DorsaTia.Properties.Settings;

namespace DorsaTia.ViewModels
{
    public class POIPowerSearchPopupViewModel : ViewModelBase, IPopupCommandProvider
    {
        public POIPowerSearchPopupViewModel(POIPowerSearchViewModel parent)
        {
            Parent = parent;
        }

        public POIPowerSearchViewModel Parent { get; }

        private bool isPopupOpen;
        public bool IsPopupOpen
        {
            get => isPopupOpen;
            set
            {
                SetProperty(ref isPopupOpen, value);
            }
        }

        private PoiViewModel poi;
        public PoiViewModel POI
        {
            get => poi;
            set
            {
                SetProperty(ref poi, value);
            }
        }

        #region OpenLocationCommand
        private ICommand openLocationCommand;
        public ICommand OpenLocationCommand => openLocationCommand ?? (openLocationCommand = new CommandHandler(() => ExecuteOpenLocationCommand(), () => true));
        private void ExecuteOpenLocationCommand()
        {
            try
            {
                // A null POI or Location throws here and ends in the error message box below; a
                // location that fails IsValid does nothing.
                if(POI.Location.IsValid())
                {
                    

                    // Each non-empty part carries its own " - " suffix. For example, type "Fuel",
                    // an empty name and category "Station" give the title "POI: Fuel - Station - "
                    // followed by the formatted location.
                    var type = !string.IsNullOrEmpty(POI.Type) ? POI.Type + " - " : "";
                    var name = !string.IsNullOrEmpty(POI.Name) ? POI.Name + " - " : "";
                    var category = !string.IsNullOrEmpty(POI.Category) ? POI.Category + " - " : "";

                    // Invariant culture keeps a dot as the decimal mark and the format fixes six
                    // decimals, so 48.1234567 becomes "48.123457". Latitude and longitude are then
                    // joined by a comma.
                    string googleLocation = POI.Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + POI.Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                    string locationURL = "https://maps.google.com?cbll=" + googleLocation + "&cbp=11,0,0,0,0&layer=c";

                    ModalBrowserView2.NavigateTo(
                            "POI: "+ type + name + category + POI.Location.ToFormattedString(),
                            locationURL, false, false, false, nameof(POIPowerSearchViewModel));
                }
            }
            catch (Exception e)
            {
                MessageBoxEx.Show("Failed to open the location: "+ e.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }
        #endregion

        #region ImportPOICommand

        private ICommand importPOICommand;
        public ICommand ImportPOICommand => importPOICommand ?? (importPOICommand = new CommandHandler(() => ExecuteImportPOICommand(), () => true));
        private void ExecuteImportPOICommand()
        {
            // CanExecute is asked with null while Execute gets the POI, so the parent's guard
            // cannot depend on which POI is shown.
            if(Parent.ImportPOICommand.CanExecute(null))
            {
                Parent.ImportPOICommand.Execute(this.POI);
            }
        }
        #endregion

        #region DeletePOICommand

        private ICommand deletePOICommand;
        public ICommand DeletePOICommand => deletePOICommand ?? (deletePOICommand = new CommandHandler(() => ExecuteDeletePOICommand(), () => true));
        private void ExecuteDeletePOICommand()
        {
            if (Parent.DeletePOICommand.CanExecute(null))
            {
                Parent.DeletePOICommand.Execute(this.POI);
            }
        }
        #endregion

        #region CloseCommand

        private ICommand closeCommand;
        public ICommand CloseCommand => closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));
        private void ExecuteCloseCommand()
        {
            // Closing only clears the flag; the shown POI is kept for the next opening.
            IsPopupOpen = false;
        }
        #endregion
    }
}
