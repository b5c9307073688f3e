/*
 * Drives the route version history window. It lists the versions kept by RouteVersioningManager
 * and lets the user preview, restore or remove one, or clear them all. The window follows the
 * IsVisible property: setting it shows or closes the view and restores or saves its position. The
 * view's close message and the close command both go through that property. A shutdown message
 * also saves the position.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class RouteVersionsViewModel : ViewModelBase, IWindowPersistance
    {
        #region IWindowPersistance

        /// <summary>
        /// The window title is used as the key for the saved position; without a view it is null.
        /// </summary>
        string IWindowPersistance.PersistanceName { get { return View?.Title; } }

        #endregion

        public System.Action CloseAction { get; set; }

        private MainViewModel MainViewModel { get; }

        public RouteVersionsViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            // The close message resets IsVisible when the window is closed by other means, and the
            // shutdown message saves the position even while the window is still open.
            Messenger.Default.Register<RouteVersionsViewClosedMessage>(this, RouteVersionsViewClosed);
            Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
        }

        private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
        {
            PersistWindowPosition();
        }

        private void RouteVersionsViewClosed(RouteVersionsViewClosedMessage obj)
        {
            IsVisible = false;
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(IsVisible))
            {
                // Checking the view's actual visibility makes a branch run only on a real change.
                // A close message for a window that is already closed neither saves the position
                // again nor closes it twice.
                if (IsVisible == true && View.IsVisible == false)
                {
                    RestoreWindowPosition();
                    View.Show();
                }
                else if (IsVisible == false && View.IsVisible == true)
                {
                    PersistWindowPosition();
                    View.Close();
                }
            }
            else if (propertyName == nameof(SelectedVersion))
            {
                // Selecting a version previews it on the map; clearing the selection to null does
                // nothing.
                if (SelectedVersion != null && ViewRouteCommand.CanExecute(null))
                {
                    ViewRouteCommand.Execute(SelectedVersion);
                }
            }
            base.OnPropertyChanged(propertyName);
        }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        public ObservableCollection<RouteVersionViewModel> Versions
        {
            // Returns the collection held by RouteVersioningManager.Current, so changes made here,
            // such as Clear, act on that shared history.
            get { return RouteVersioningManager.Current.RouteVersions; }
        }

        private RouteVersionViewModel selectedVersion;
        public RouteVersionViewModel SelectedVersion
        {
            get { return selectedVersion; }
            set
            {
                SetProperty(ref selectedVersion, value);
                // HasSelectedVersion is derived from SelectedVersion, so its change is announced
                // here by hand.
                OnPropertyChanged(nameof(HasSelectedVersion));
            }
        }

        public bool HasSelectedVersion
        {
            get { return SelectedVersion != null; }
        }

        private ICommand viewRouteCommand;
        public ICommand ViewRouteCommand
        {
            // The command parameter must be a RouteVersionViewModel, since it is cast without a
            // check; CanExecute is always true.
            get { return viewRouteCommand ?? (viewRouteCommand = new CommandHandler((version) => ExecuteViewRouteCommand((RouteVersionViewModel)version), () => { return true; })); }
        }

        private void ExecuteViewRouteCommand(RouteVersionViewModel version)
        {
            SelectedVersion = version;
            MainViewModel.PreviewRouteOnMap(version.Route);
        }

        private ICommand restoreRouteCommand;
        public ICommand RestoreRouteCommand
        {
            get { return restoreRouteCommand ?? (restoreRouteCommand = new CommandHandler((version) => ExecuteRestoreRouteCommand((RouteVersionViewModel)version), () => { return true; })); }
        }

        private void ExecuteRestoreRouteCommand(RouteVersionViewModel version)
        {
            SelectedVersion = version;

            // ich muss sicherstellen, dass die Identifier der Routen aktuell sind
            foreach (var route in MainViewModel.Routes)
            {
                // Identifiers are refreshed before the comparison below so that it matches each
                // open route's current state.
                route.UpdateIdentifier();
            }

            // falls noch nicht in den Routen vorhanden, wird die im RouteVersionViewModel enthaltene Route zurueck geschrieben
            if (!MainViewModel.Routes.Any(r => r.Identifier == version.Route.Identifier))
            {
                // die versionierte Route ist nur Dehydriert - hydrieren passiert beim Klonen
                var route = version.Route.Clone();
                // A null clone, or one that is not hydrated, is logged as a source file that could
                // not be reloaded and reported to the main view model, and nothing is added.
                if (route == null || !route.IsHydrated)
                {
                    Trace.WriteLine($"RouteVersionsViewModel.ExecuteRestoreRouteCommand: '{version.Route.Name}' wurde NICHT wiederhergestellt - die Quelldatei liess sich nicht nachladen: {version.Route.GpxSourceFilePath}", "Error");
                    MainViewModel.ReportFailedHydration(version.Route.Name);
                    return;
                }

                // Clearing the other selections first leaves the restored route as the only
                // selected one. If an open route already has the same identifier, none of this
                // runs and only the list selection changes.
                RouteViewModel.ClearSelection(MainViewModel.Routes);
                MainViewModel.Routes.Add(route);
                route.IsSelected = true;
            }
        }

        private ICommand removeRouteCommand;
        public ICommand RemoveRouteCommand
        {
            get { return removeRouteCommand ?? (removeRouteCommand = new CommandHandler((version) => ExecuteRemoveRouteCommand((RouteVersionViewModel)version), () => { return true; })); }
        }

        private void ExecuteRemoveRouteCommand(RouteVersionViewModel version)
        {
            // Removal is handed to the manager, which holds the collection shown in the list.
            RouteVersioningManager.Current.Remove(version);
        }

        private ICommand clearCommand;
        public ICommand ClearCommand
        {
            get { return clearCommand ?? (clearCommand = new CommandHandler(() => ExecuteClearCommand(), () => { return true; })); }
        }

        private void ExecuteClearCommand()
        {
            // Clears the manager's collection directly rather than through its Remove method.
            Versions.Clear();
        }

        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get { return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => { return true; })); }
        }

        private void ExecuteCloseCommand()
        {
            // Setting IsVisible first saves the position and closes the view through
            // OnPropertyChanged; CloseAction must be assigned before this command runs.
            IsVisible = false;

            CloseAction.Invoke();
        }
    }
}
