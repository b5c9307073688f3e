/*
 * Backs a dialog for editing the description of the currently selected track or route, with at
 * most one of the two held at a time. Selection-change messages from the Messenger swap the target
 * and reload Description. Any change to Description is copied straight into the held track or
 * route. Setting IsVisible creates and shows the view, or closes it. The AI commands fill
 * Description from AIManager and are enabled only online, outside the free edition, and for items
 * with at least two points.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class TrackOrRouteDescriptionDialogViewModel : ViewModelBase, IWindowPersistance
    {
        private bool isVisible;
        private TrackViewModel track;
        private RouteViewModel route;
        private string description;
        private ICommand createAiTrackDescriptionCommand;
        private ICommand createAiRoutePromptCommand;
        private ICommand createAiRouteDescriptionCommand;
        private ICommand deleteDescriptionCommand;
        private ICommand closeCommand;

        /// <summary>
        /// Fixed name under which IWindowPersistance identifies this dialog.
        /// </summary>
        string IWindowPersistance.PersistanceName
        {
            get
            {
                return "TrackOrRouteDescriptionDialogView";
            }
        }

        public MainViewModel MainViewModel { get; }

        public TrackOrRouteDescriptionDialogViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            // Registration means the dialog follows the selection even while hidden, so its Track,
            // Route and Description are already current when it opens.
            Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
            Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
        }

        public override void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName == "IsVisible")
            {
                UpdateView(IsVisible);
            }

            // This write-back is why Track or Route must be assigned before Description is set:
            // otherwise the new text would land on the previously held item.
            if (propertyName == "Description")
            {
                if (Route != null)
                {
                    Route.Description = Description;
                }
                if (Track != null)
                {
                    Track.Description = Description;
                }
            }

            // IsEmpty is computed from Track and Route, so it is re-announced whenever either
            // changes.
            if (propertyName == "Track" || propertyName == "Route")
            {
                OnPropertyChanged("IsEmpty");
            }

            base.OnPropertyChanged(propertyName);
        }

        private void UpdateView(bool isVisible)
        {
            try
            {
                if (isVisible == true)
                {
                    TrackOrRouteDescriptionDialogView view = new TrackOrRouteDescriptionDialogView();
                    view.Owner = MainViewModel.Parent;
                    view.DataContext = this;
                    // CurrentRoute is checked after CurrentTrack, so if both are set, the route
                    // wins and Track ends up null.
                    if (MainViewModel.CurrentTrack != null)
                    {
                        Track = MainViewModel.CurrentTrack.TrackViewModels.First();
                        Route = null;
                    }
                    if (MainViewModel.CurrentRoute != null)
                    {
                        Route = MainViewModel.CurrentRoute;
                        Track = null;
                    }
                    // Description is loaded only after the target is chosen, so the write-back in
                    // OnPropertyChanged stores the same text on that same item.
                    if (Track != null)
                    {
                        Description = Track.Description;
                    }
                    if (Route != null)
                    {
                        Description = Route.Description;
                    }
                    view.Show();
                }
                else
                {
                    // Closing acts on the View property, not on the view created above.
                    if (View != null)
                    {
                        View.Close();
                        View = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackOrRouteDescriptionDialogViewModel.UpdateView failed: {ex}", "Error");
            }
        }

        private void OnSelectedTrackChanged(SelectedTrackChangedMessage message)
        {
            // Route is cleared first, so setting Description afterwards cannot write the track's
            // text into the old route. A null message or a track without view models leaves Track
            // and Description null.
            Route = null;
            Track = message?.CurrentTrack?.TrackViewModels?.FirstOrDefault();
            Description = Track?.Description;

            // Raising Track and Route explicitly also raises IsEmpty through the OnPropertyChanged
            // override.
            OnPropertyChanged("Track");
            OnPropertyChanged("Route");
        }

        private void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
        {
            // Mirrors OnSelectedTrackChanged: Track is cleared before the new Route and its
            // Description are assigned.
            Track = null;
            Route = message?.Route;
            Description = Route?.Description;

            OnPropertyChanged("Track");
            OnPropertyChanged("Route");
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }

        public bool IsEmpty
        {
            get
            {
                return Track == null && Route == null;
            }
        }

        public TrackViewModel Track
        {
            get
            {
                return track;
            }
            set
            {
                SetProperty(ref track, value);
            }
        }

        public RouteViewModel Route
        {
            get
            {
                return route;
            }
            set
            {
                SetProperty(ref route, value);
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                SetProperty(ref description, value);
            }
        }

        public ICommand CreateAiTrackDescriptionCommand
        {
            get
            {
                return createAiTrackDescriptionCommand ?? (createAiTrackDescriptionCommand = new CommandHandler(() => ExecuteCreateAiTrackDescriptionCommand(), () =>
                {
                    // The property pattern fails for a null Track or null TrackPoints, so a
                    // missing track disables the command instead of throwing.
                    return (MainViewModel.IsOfflineModeActive == false && LicenseManager.Current.IsFreeEdition == false && Track?.TrackPoints is { } trackPoints && trackPoints.Count >= 2) ? true : false;
                }));
            }
        }

        private async void ExecuteCreateAiTrackDescriptionCommand()
        {
            try
            {
                // The AI manager is opened on demand with the main view model before any request.
                if (AIManager.Current.IsOpen == false)
                {
                    AIManager.Current.Open(MainViewModel);
                }
                AIItemViewModel aiItemViewModel = await AIManager.Current.GetAiTrackDescriptionItem(View, Track);
                // A null result, for example a cancelled request, leaves the existing description
                // untouched.
                if (aiItemViewModel != null)
                {
                    Description = aiItemViewModel.Result;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TrackOrRouteDescriptionDialogViewModel.ExecuteCreateAiTrackDescriptionCommand failed: {ex}", "Error");
            }
        }

        public ICommand CreateAiRoutePromptCommand
        {
            get
            {
                // The handler awaits the Task, so the prompt is written back only after AIManager
                // finishes.
                return createAiRoutePromptCommand ?? (createAiRoutePromptCommand = new CommandHandler(async () => await ExecuteCreateAiRoutePromptCommand(), () =>
                {
                    return (MainViewModel.IsOfflineModeActive == false && LicenseManager.Current.IsFreeEdition == false && Route != null && Route.RoutePoints.Count >= 2) ? true : false;
                }));
            }
        }

        private async Task ExecuteCreateAiRoutePromptCommand()
        {
            string prompt = await AIManager.CreateAiRoutePrompt(MainViewModel, Route);
            // A null prompt keeps the current description.
            if (prompt != null)
            {
                Description = prompt;
            }
        }

        public ICommand CreateAiRouteDescriptionCommand
        {
            get
            {
                return createAiRouteDescriptionCommand ?? (createAiRouteDescriptionCommand = new CommandHandler(() => ExecuteCreateAiRouteDescriptionCommand(), () =>
                {
                    return (MainViewModel.IsOfflineModeActive == false && LicenseManager.Current.IsFreeEdition == false && Route != null && Route.RoutePoints.Count >= 2) ? true : false;
                }));
            }
        }

        private async void ExecuteCreateAiRouteDescriptionCommand()
        {
            // Unlike the track variant, this one does not open the AI manager first and has no
            // local exception handling.
            string description = await AIManager.CreateAiRouteDescriptionAsync(MainViewModel, View, Route);
            if (description != null)
            {
                Description = description;
            }
        }

        public ICommand DeleteDescriptionCommand
        {
            get
            {
                return deleteDescriptionCommand ?? (deleteDescriptionCommand = new CommandHandler(() => ExecuteDeleteDescriptionCommand(), () =>
                {
                    return string.IsNullOrEmpty(Description) == false;
                }));
            }
        }

        /// <summary>
        /// Description = null already clears the held item through the write-back; the direct
        /// assignments also clear it here.
        /// </summary>
        private void ExecuteDeleteDescriptionCommand()
        {
            try
            {
                Description = null;
                if (Track != null)
                {
                    Track.Description = null;
                }
                if (Route != null)
                {
                    Route.Description = null;
                }
            }
            catch (Exception)
            {
                Trace.WriteLine("", "Error");
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () =>
                {
                    return true;
                }));
            }
        }

        private void ExecuteCloseCommand()
        {
            // Closing only clears IsVisible; the OnPropertyChanged override then closes the view.
            IsVisible = false;
        }
    }
}
