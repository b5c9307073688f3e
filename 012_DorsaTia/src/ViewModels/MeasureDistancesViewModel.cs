/*
 * Backs a modeless window that collects pairs of map locations into distance measurements and lets
 * the user preview them, delete them or turn them into real routes. ShowDialog creates the window
 * once, sets this view model as its DataContext and reuses it afterwards. IsVisible follows show
 * and hide and gates the Show and Hide commands. Measurements arrive as MeasurementMessage, but
 * only after OnViewChanged sees a view while IsVisible is already true. Each completed measurement
 * holds a route that MainViewModel can preview, or that is cloned and calculated before it is
 * added to MainViewModel.Routes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class MeasureDistancesViewModel : ViewModelBase, IWindowPersistance
    {
        #region IWindowPersistance Members

        string IWindowPersistance.PersistanceName
        {
            // Uses the view's title as the persistence key; it is null while no view is attached.
            get { return View?.Title; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Invoked without a null check by the hide command, so the view has to set it first.
        /// </summary>
        public Action CloseAction { get; set; }

        public MeasureDistancesView MeasureDistancesView { get; set; }

        #endregion

        #region Constructors

        public MainViewModel MainViewModel { get; }

        public MeasureDistancesViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        public override void BeforeClose(object parameter = null)
        {
            PersistWindowPosition();
            base.BeforeClose(parameter);
        }

        /// <summary>
        /// The saved position is restored and the messenger subscription made only when a non-null
        /// view arrives while the window is marked visible.
        /// </summary>
        public override void OnViewChanged(Window view)
        {
            if (view != null)
            {
                if (IsVisible)
                {
                    RestoreWindowPosition();

                    Messenger.Default.Register<MeasurementMessage>(this, OnMeasurement);
                }
            }

            base.OnViewChanged(view);
        }

        /// <summary>
        /// Map clicks are paired up: a click starts a new measurement unless one is still missing
        /// its end point, in which case it completes the last one. With clicks P1, P2 and P3 on an
        /// empty list, P1 creates measurement 0 with color GetColor(0), P2 becomes its To, and P3
        /// starts measurement 1 with GetColor(1).
        /// </summary>
        void OnMeasurement(MeasurementMessage message)
        {
            if (Measurements.IsNullOrEmpty())
            {
                Measurements.Add(new MeasureDistanceViewModel(message.Location, ColorHelper.GetColor(Measurements.Count)));
            }
            else
            {
                if (Measurements.Any(m => m.To == null))
                {
                    Measurements.Last().To = message.Location;
                }
                else
                {
                    Measurements.Add(new MeasureDistanceViewModel(message.Location, ColorHelper.GetColor(Measurements.Count)));
                }
            }
        }

        ObservableCollection<MeasureDistanceViewModel> measurements;

        public ObservableCollection<MeasureDistanceViewModel> Measurements
        {
            get { return measurements ?? (measurements = new ObservableCollection<MeasureDistanceViewModel>()); }
        }

        public Location MapCenter
        {
            // Null when there is no main view model or no map.
            get { return MainViewModel?.Map?.Center; }
        }

        protected override void OnViewClosed(object sender, EventArgs e)
        {
            base.OnViewClosed(sender, e);
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }

        bool isVisible;

        public bool IsVisible
        {
            get { return isVisible; }
            set { SetProperty(ref isVisible, value); }
        }

        private ICommand showCommand;
        public ICommand ShowCommand
        {
            get
            {
                return showCommand ??
                       (showCommand = new CommandHandler(() => ExecuteShowCommand(), () => !IsVisible));
            }
        }

        private void ExecuteShowCommand()
        {
            try
            {
                ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        void ShowDialog()
        {
            try
            {
                // Set before the window is shown, so the Show and Hide commands already reflect
                // the new state. If creating or showing the window throws, the flag is reset and
                // the exception is rethrown, and ExecuteShowCommand reports it in a message box.
                IsVisible = true;

                // The view is created only once and owned by the main window; later calls show the
                // same instance again.
                if (MeasureDistancesView == null)
                {
                    MeasureDistancesView = new MeasureDistancesView
                    {
                        Owner = MainViewModel.Parent,
                        DataContext = this,
                    };
                }
                MeasureDistancesView.Show();
            }
            catch (Exception)
            {
                IsVisible = false;
                throw;
            }
        }

        private ICommand hideCommand;
        public ICommand HideCommand
        {
            get
            {
                return hideCommand ??
                       (hideCommand = new CommandHandler(() => ExecuteHideCommand(), () => IsVisible));
            }
        }

        private void ExecuteHideCommand()
        {
            // The view reference is kept, so the next Show goes back to the same
            // MeasureDistancesView instance.
            CloseAction();

            IsVisible = false;
        }

        private ICommand createRouteCommand;
        public ICommand CreateRouteCommand
        {
            get
            {
                return createRouteCommand ??
                       (createRouteCommand =
                           new CommandHandler(async (measurement) => await ExecuteCreateRouteCommand((MeasureDistanceViewModel)measurement), 
                               () => true));
            }
        }

        /// <summary>
        /// A null parameter does nothing.
        /// </summary>
        private async Task ExecuteCreateRouteCommand(MeasureDistanceViewModel measurement)
        {
            if (measurement == null)
                return;

            try
            {
                Messenger.Default.Send(new ClosePreviewMessage());

                // Works on a clone, so the measurement keeps its own route. The clone is ordered
                // after the existing routes, for example SortingId 4 when three routes exist, and
                // gets a color chosen from the routes already present.
                var clone = measurement.Route.Clone();
                clone.SortingId = MainViewModel.Routes.Count + 1;
                clone.Color = ColorHelper.GetNewRouteColor(MainViewModel.Routes);

                // The route is calculated before it is added to MainViewModel.Routes. If the
                // calculation throws, the catch traces the failure and the clone is never added or
                // selected.
                await RoutingManager.Current.CalculateRoute(clone);

                MainViewModel.Routes.Add(clone);

                clone.IsSelected = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(MeasureDistancesViewModel)}.{nameof(ExecuteCreateRouteCommand)} failed: {ex}", "Error");
            }
        }

        private ICommand deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return deleteCommand ??
                       (deleteCommand =
                           new CommandHandler((measurement) => ExecuteDeleteCommand((MeasureDistanceViewModel)measurement), 
                               () => true));
            }
        }

        private void ExecuteDeleteCommand(MeasureDistanceViewModel measurement)
        {
            if (measurement == null)
                return;

            try
            {
                // Remove any preview (if there is one)
                var measureRoutes = MainViewModel.Map.Children.OfType<MapPolyline>();
                if (!measureRoutes.IsNullOrEmpty())
                {
                    // Iterates over a copy, so the loop stays valid if closing the preview removes
                    // the polyline from Map.Children.
                    foreach (var measureRoute in measureRoutes.ToList())
                    {
                        if (measurement.FitsPolyLine(measureRoute))
                        {
                            Messenger.Default.Send(new ClosePreviewMessage());
                        }
                    }
                }

                if (Measurements.Contains(measurement))
                    Measurements.Remove(measurement);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(MeasureDistancesViewModel)}.{nameof(ExecuteDeleteCommand)} failed: {ex}", "Error");
            }
        }

        private ICommand previewCommand;
        public ICommand PreviewCommand
        {
            get { return previewCommand ??
                       (previewCommand =
                           new CommandHandler((measurement) => ExecutePreviewCommand((MeasureDistanceViewModel)measurement), 
                               () => true)); }
        }

        private void ExecutePreviewCommand(MeasureDistanceViewModel measurement)
        {
            if (measurement == null)
                return;

            try
            {
                // Only a measurement with a positive distance is previewed; a zero distance does
                // nothing.
                if (measurement.Distance > 0.0)
                {
                    MainViewModel.PreviewRouteOnMap(measurement.Route);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(MeasureDistancesViewModel)}.{nameof(ExecutePreviewCommand)} failed: {ex}", "Error");
            }
        }

        #endregion
    }
}
