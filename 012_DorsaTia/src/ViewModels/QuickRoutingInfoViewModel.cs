/*
 * Keeps the quick-routing panel's distance, estimated driving time and point count current from
 * three Messenger messages registered in the constructor. A route message stores distance and
 * points, derives minutes from the saved average speed setting and refreshes both texts; a speed
 * change recomputes minutes and the duration text; a unit change only reformats the stored values.
 * Distance is held in kilometres and converted for display when the routing unit isn't kilometres.
 * The two commands forward to MainViewModel and write failures only to the trace.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight.Messaging;

using DorsaTia.Messages;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Commands;
using DorsaTia.Properties;
using DorsaTia.CustomControls;

namespace DorsaTia.ViewModels
{
    public class QuickRoutingInfoViewModel : ViewModelBase
    {
        #region private members

        private string distanceDisplayText;
        private string durationDisplayText;

        private double distance;
        private double minutes;
        private int points;

        #endregion

        #region common instancies

        private MainViewModel MainViewModel { get; }

        #endregion

        public QuickRoutingInfoViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            // This instance is the recipient; each handler runs whenever any sender broadcasts
            // that message type.
            Messenger.Default.Register<QuickRoutingInfoMessage>(this, OnQuickRoutingInfoChanged);
            Messenger.Default.Register<AverageDrivingSpeedChangedMessage>(this, OnAverageDrivingSpeedChanged);
            Messenger.Default.Register<RoutingUnitChangedMessage>(this, OnRoutingUnitChanged);
        }

        #region private members

        /// <summary>
        /// The duration text comes from the minutes argument, the distance text from the Distance
        /// property. Only kilometres is tested; any other unit multiplies by KilometresToMiles.
        /// Both branches round to two decimals, so 3.14159 shows as 3.14.
        /// </summary>
        private void UpdateDisplayText(double distance, double minutes)
        {
            DurationDisplayText = TimeCalculationsHelper.GetDisplayTextFromTimeSpan(TimeSpan.FromMinutes(minutes), false); 

            if (Settings.Default.RoutingUnit == DistanceUnits.Kilometres)
            {
                DistanceDisplayText = $"{Math.Round(Distance, 2)} {Settings.Default.RoutingUnit}";
            }
            else
            {
                DistanceDisplayText = $"{Math.Round(Distance * DistanceUnits.KilometresToMiles, 2)} {Settings.Default.RoutingUnit}";
            }
        }

        #endregion

        #region messenger

        /// <summary>
        /// Distance must be stored before Minutes is derived from it, and both before
        /// UpdateDisplayText formats them.
        /// </summary>
        private void OnQuickRoutingInfoChanged(QuickRoutingInfoMessage message)
        {
            Distance = message.Distance;
            Minutes = AverageSpeed.GetMinutes(Distance, Settings.Default.AverageDrivingSpeedUnit);
            Points = message.Points;
            UpdateDisplayText(Distance, Minutes);
        }

        /// <summary>
        /// Recomputes Minutes from the stored (new) speed setting and updates the duration text,
        /// so a later unit change keeps the new duration.
        /// </summary>
        private void OnAverageDrivingSpeedChanged(AverageDrivingSpeedChangedMessage message)
        {
            Minutes = AverageSpeed.GetMinutes(Distance, Settings.Default.AverageDrivingSpeedUnit);
            // The duration text uses the speed carried in the message, while Minutes uses the
            // stored setting.
            DurationDisplayText = TimeCalculationsHelper.GetAverageDrivingTime(Distance, message.AverageDrivingSpeed);
        }

        private void OnRoutingUnitChanged(RoutingUnitChangedMessage message)
        {
            // Nothing is recalculated: the stored Distance and Minutes are only formatted again
            // for the new unit.
            UpdateDisplayText(Distance, Minutes);
        }

        #endregion

        #region public properties

        public string DistanceDisplayText
        {
            get => distanceDisplayText;
            set => SetProperty(ref distanceDisplayText, value);
        }

        public string DurationDisplayText
        {
            get => durationDisplayText;
            set => SetProperty(ref durationDisplayText, value);
        }

        public double Distance
        {
            get => distance;
            set => SetProperty(ref distance, value);
        }

        public double Minutes
        {
            get => minutes;
            set => SetProperty(ref minutes, value);
        }

        public int Points
        {
            get => points;
            set => SetProperty(ref points, value);
        }

        #endregion

        #region command handling

        private ICommand openInspectorCommand;
        private ICommand changeMapModeCommand;

        public ICommand OpenInspectorCommand => openInspectorCommand ?? (openInspectorCommand = new CommandHandler(() => ExecuteOpenInspectorCommand(), () => true));

        /// <summary>
        /// A failure is written to the trace under the "Error" category and not shown to the user;
        /// the map mode command does the same.
        /// </summary>
        private void ExecuteOpenInspectorCommand()
        {
            try
            {
                MainViewModel.ToggleInspector();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"QuickRoutingInfoViewModel.ExecuteOpenInspectorCommand failed: {ex}", "Error");
            }
        }

        public ICommand ChangeMapModeCommand => changeMapModeCommand ?? (changeMapModeCommand = new CommandHandler(() => ExecuteChangeMapModeCommand(), () => true));

        private void ExecuteChangeMapModeCommand()
        {
            try
            {
                MainViewModel.MapModesViewModel.ManageMaps();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"QuickRoutingInfoViewModel.ExecuteChangeMapModeCommand failed: {ex}", "Error");
            }
        }

        #endregion
    }
}
