/*
 * Wraps one traffic incident Poi so that a map pushpin can use it as its DataContext. Its details
 * command hands the incident to the shared TrafficIncidentPopupViewModel, whose delete command
 * later finds pushpins by this IncidentData's id.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

using DorsaTia.AzureMaps.Api;
using DorsaTia.Commands;

namespace DorsaTia.ViewModels
{
    public class TrafficIncidentViewModel : ViewModelBase
    {
        #region Public properties

        public Poi IncidentData { get; }

        #endregion

        #region Construction

        public TrafficIncidentViewModel(Poi incidentData)
        {
            IncidentData = incidentData;
        }

        #endregion

        #region ShowDetails

        private ICommand showDetailsCommand;
        public ICommand ShowDetailsCommand { get { return showDetailsCommand ?? (showDetailsCommand = new CommandHandler(() => ExecuteShowDetailsCommand(), () => { return true; })); } }
        private void ExecuteShowDetailsCommand()
        {
            try
            {
                // IncidentData is assigned before IsOpen, so the popup's Refresh has filled its
                // display properties by the time it opens.
                MainViewModel.Current.TrafficIncidentPopupViewModel.IncidentData = IncidentData;
                MainViewModel.Current.TrafficIncidentPopupViewModel.IsOpen = true;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("TrafficIncidentViewModel.ExecuteShowDetailsCommand failed: {0}", exc), "Error");
            }
        }

        #endregion
    }
}
