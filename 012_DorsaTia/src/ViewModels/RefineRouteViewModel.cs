/*
 * Backs a modal dialog where the user picks a maximum number of route points for refining a route,
 * or picks the individual option and types a count. The chosen key and the individual count are
 * kept in application settings and saved on every change, so the dialog holds little state of its
 * own. While open it listens to the main view model. When the shaping point option changes it
 * rebuilds the option list, because the 102 entry is offered only when shaping points are not
 * disabled. BeforeClose must run to detach that listener.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using Settings = DorsaTia.Properties.Settings;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Views;
using System.Windows;
using System.Collections.ObjectModel;
using DorsaTia.Models;
using System.Windows.Interop;

namespace DorsaTia.ViewModels
{
    public class RefineRouteViewModel : ViewModelBase
    {
        #region -- Kommandos --

        /// <summary>
        /// ShowDialog sets this static flag to false before each opening, so a value left by an
        /// earlier dialog does not carry over.
        /// </summary>
        public static bool IsResetRequested { get; set; } = false;

        /// <summary>
        /// Opens the dialog modally, owned by the main window, and returns the nullable result of
        /// Window.ShowDialog.
        /// </summary>
        public static bool? ShowDialog(MainViewModel mainViewModel)
        {
            IsResetRequested = false;

            var vm = new RefineRouteViewModel(mainViewModel);
            var view = new RefineRouteView()
            {
                Owner = mainViewModel.Parent,
                DataContext = vm
            };

            return view.ShowDialog();
        }

        public MainViewModel MainViewModel { get; }

        public RefineRouteViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            // The subscription keeps this instance reachable from the main view model until
            // BeforeClose removes it.
            MainViewModel.PropertyChanged += MainViewModel_PropertyChanged;

            IndividualNumber = Settings.Default.RefinementIndividualNumber;
            // Key 0 is the individual option in both lists, so the free-count input starts enabled
            // only when that option is the saved one.
            IsIndividualNumberEnabled = (Settings.Default.RefineRouteMaxNumber == 0);
        }

        public override void BeforeClose(object parameter = null)
        {
            // This removes the handler added in the constructor; without it, a later shaping
            // option change would still rebuild the list of this closed dialog.
            MainViewModel.PropertyChanged -= MainViewModel_PropertyChanged;
            base.BeforeClose(parameter);
        }

        private void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.ShapingPointOption))
            {
                UpdateRoutePointNumbers();
            }
        }

        /// <summary>
        /// Keeps derived state in step before notifying. A new route point key decides again
        /// whether the individual count may be edited. A new individual count is written to
        /// settings and saved at once.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(RoutePointNumber))
            {
                IsIndividualNumberEnabled = (RoutePointNumber == 0);
            }
            else if (propertyName == nameof(IndividualNumber))
            {
                Settings.Default.RefinementIndividualNumber = IndividualNumber;
                Settings.Default.Save();
            }
            base.OnPropertyChanged(propertyName);
        }

        private ObservableCollection<RefineRouteOption> routePointNumbers;

        public ObservableCollection<RefineRouteOption> RoutePointNumbers
        {
            get
            {
                // The field is assigned before UpdateRoutePointNumbers runs because that method
                // reads this property again; filling the field first keeps it from entering the
                // null branch a second time.
                if (routePointNumbers == null)
                {
                    routePointNumbers = new ObservableCollection<RefineRouteOption>();
                    UpdateRoutePointNumbers();
                }
                return routePointNumbers;
            }
        }

        private void UpdateRoutePointNumbers()
        {
            // The current key is read from settings before the list is cleared so it can be
            // written back once the new options exist. For example, a saved 25 is present in both
            // lists, so it is reassigned, which saves it and raises a change for the bound
            // selector.
            int routePointNumberTemp = RoutePointNumber;

            // ich muss zuerst Clear rufen, da ich die Optionen in Abhaengigkeit von ShapingPointOption ermittele
            RoutePointNumbers.Clear();

            // The two lists differ only in the entry 102, which is offered just when
            // ShapingPointOption is not Disabled.
            if (MainViewModel.ShapingPointOption == ShapingPointOptionEnum.Disabled)
            {
                RoutePointNumbers.Add(new RefineRouteOption(0, Resources.Text_RefineRouteMaxPoints_Individual));
                RoutePointNumbers.Add(new RefineRouteOption(2, Resources.Text_RefineRouteMaxPoints_2));
                RoutePointNumbers.Add(new RefineRouteOption(10, Resources.Text_RefineRouteMaxPoints_10));
                RoutePointNumbers.Add(new RefineRouteOption(16, Resources.Text_RefineRouteMaxPoints_16));
                RoutePointNumbers.Add(new RefineRouteOption(25, Resources.Text_RefineRouteMaxPoints_25));
                RoutePointNumbers.Add(new RefineRouteOption(29, Resources.Text_RefineRouteMaxPoints_29));
                RoutePointNumbers.Add(new RefineRouteOption(49, Resources.Text_RefineRouteMaxPoints_49));
                RoutePointNumbers.Add(new RefineRouteOption(100, Resources.Text_RefineRouteMaxPoints_100));
                RoutePointNumbers.Add(new RefineRouteOption(256, Resources.Text_RefineRouteMaxPoints_256));
            }
            else
            {
                RoutePointNumbers.Add(new RefineRouteOption(0, Resources.Text_RefineRouteMaxPoints_Individual));
                RoutePointNumbers.Add(new RefineRouteOption(2, Resources.Text_RefineRouteMaxPoints_2));
                RoutePointNumbers.Add(new RefineRouteOption(10, Resources.Text_RefineRouteMaxPoints_10));
                RoutePointNumbers.Add(new RefineRouteOption(16, Resources.Text_RefineRouteMaxPoints_16));
                RoutePointNumbers.Add(new RefineRouteOption(25, Resources.Text_RefineRouteMaxPoints_25));
                RoutePointNumbers.Add(new RefineRouteOption(29, Resources.Text_RefineRouteMaxPoints_29));
                RoutePointNumbers.Add(new RefineRouteOption(49, Resources.Text_RefineRouteMaxPoints_49));
                RoutePointNumbers.Add(new RefineRouteOption(100, Resources.Text_RefineRouteMaxPoints_100));
                RoutePointNumbers.Add(new RefineRouteOption(102, Resources.Text_RefineRouteMaxPoints_102));
                RoutePointNumbers.Add(new RefineRouteOption(256, Resources.Text_RefineRouteMaxPoints_256));
            }

            // Reassigned only when the old key still exists in the new list, e.g. 102 saved and
            // the option switched to Disabled leaves the value as the binding set it.
            if (RoutePointNumbers.Any(n => n.Key == routePointNumberTemp))
            {
                RoutePointNumber = routePointNumberTemp;
            }
        }

        public int RoutePointNumber
        {
            // ich ermittele den Wert aus den Einstellungen
            get
            {
                // There is no backing field; the value lives only in settings, so every instance
                // reads the same saved key.
                return Settings.Default.RefineRouteMaxNumber;
            }
            set
            {
                // Every assignment saves and raises a change, even when the value is the same.
                // This lets UpdateRoutePointNumbers announce the same key again after rebuilding
                // the list.
                Settings.Default.RefineRouteMaxNumber = value;
                Settings.Default.Save();
                OnPropertyChanged(nameof(RoutePointNumber));
            }
        }

        private int individualNumber;
        /// <summary>
        /// Starts from the saved individual count; OnPropertyChanged writes each later change back
        /// to settings.
        /// </summary>
        public int IndividualNumber
        {
            get { return individualNumber; }
            set { SetProperty(ref individualNumber, value); }
        }

        private bool isIndividualNumberEnabled;
        public bool IsIndividualNumberEnabled
        {
            get { return isIndividualNumberEnabled; }
            set { SetProperty(ref isIndividualNumberEnabled, value); }
        }

        #endregion

        #region -- Kontextkommandos --

        private ICommand showOnlineHelpCommand;
        public ICommand ShowOnlineHelpCommand
        {
            // Created on first access and always executable; it opens the refine-route help topic
            // through HelpManager.
            get { return showOnlineHelpCommand ?? (showOnlineHelpCommand = new CommandHandler(() => ExecuteShowOnlineHelpCommand(), () => { return true; })); }
        }

        private void ExecuteShowOnlineHelpCommand()
        {
            HelpManager.DisplayHelpTopic("https://help.routeplanner.example/refine-route");
        }

        #endregion
    }
}
