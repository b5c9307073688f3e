/*
 * Keeps a list of eight elevation bands that a view can show as a legend, and rebuilds it when the
 * selected track or route changes or the user switches between absolute and relative mapping.
 * Messenger handlers and both commands end in RefreshElevationList, which clears the shared
 * ElevationDeltas collection and refills it. In absolute mode the bands are fixed. In relative
 * mode they split the range from zero to the highest elevation of the current points into equal
 * steps. The mode lives in application settings, so it is read fresh on every refresh rather than
 * held in a field.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Properties;
using CommandHandler = DorsaTia.Commands.CommandHandler;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// One elevation band from Lower to Upper metres, used as one row of the legend.
    /// </summary>
    public class ElevationDeltaItem
    {
        public double Lower { get; set; }
        public double Upper { get; set; }
        public string DisplayText
        {
            get
            {
                // double.MaxValue marks the open-ended top band, so Lower 2000 shows as "> 2000m",
                // while a closed band such as 500 to 750 shows as "500-750m".
                if (Upper == double.MaxValue)
                    return string.Format("> {0}m", Lower);
                else
                    return string.Format("{0}-{1}m", Lower, Upper);
            }
        }
    }

    public class ElevationInfoViewModel : ViewModelBase
    {
        private ObservableCollection<ElevationDeltaItem> elevationDeltas;
        private ICommand enableAbsoluteMappingCommand;
        private ICommand enableRelativeMappingCommand;

        private MainViewModel MainViewModel { get; }

        public ElevationInfoViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            // Either handler runs when a selection message is sent on the default messenger, and
            // it rebuilds the bands from the new selection's points.
            Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
            Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
        }

        private void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
        {
            // A null route or missing calculated points passes null. In absolute mode that still
            // yields the fixed bands; in relative mode it leaves the list empty.
            RefreshElevationList(message.Route?.CalculatedPoints?.Cast<GpxPoint>().ToList() ?? null);
        }

        private void OnSelectedTrackChanged(SelectedTrackChangedMessage message)
        {
            RefreshElevationList(message.CurrentTrack?.TrackPoints?.Cast<GpxPoint>().ToList() ?? null);
        }

        /// <summary>
        /// Errors are caught and traced here, so a failure can leave the list partly filled but
        /// does not reach the message handler or command that called this.
        /// </summary>
        private void RefreshElevationList(List<GpxPoint> points)
        {
            try
            {
                // Clearing first keeps the list from growing on repeated refreshes. The same
                // collection instance is reused, so bindings to it stay attached.
                ElevationDeltas.Clear();

                if (IsAbsoluteElevationMappingEnabled)
                {
                    ElevationDeltas.Add(new ElevationDeltaItem { Lower = 0, Upper = 100 });
                    ElevationDeltas.Add(new ElevationDeltaItem { Lower = 100, Upper = 250 });
                    ElevationDeltas.Add(new ElevationDeltaItem { Lower = 250, Upper = 500 });
                    ElevationDeltas.Add(new ElevationDeltaItem { Lower = 500, Upper = 750 });
                    ElevationDeltas.Add(new ElevationDeltaItem { Lower = 750, Upper = 1000 });
                    ElevationDeltas.Add(new ElevationDeltaItem { Lower = 1000, Upper = 1500 });
                    ElevationDeltas.Add(new ElevationDeltaItem { Lower = 1500, Upper = 2000 });
                    // Absolute bands ignore the points entirely, and the last band has no upper
                    // limit.
                    ElevationDeltas.Add(new ElevationDeltaItem { Lower = 2000, Upper = double.MaxValue });
                }
                else if (!points.IsNullOrEmpty())
                {
                    // Max over nullable elevations skips nulls and returns null only when no point
                    // has an elevation; in that case no bands are added.
                    var maxElevation = points.Select(p => p.Elevation).Max();

                    if (maxElevation.HasValue)
                    {
                        // Example: a highest point of 1000 m gives a delta of 125, so the bands
                        // run 0-125, 125-250 and so on up to 875-1000.
                        var delta = Math.Round(maxElevation.Value / 8, MidpointRounding.AwayFromZero);
                        double lower = 0;
                        double upper = delta;

                        // Each band starts where the previous one ended, so the eight bands are
                        // contiguous.
                        for (int i = 0; i < 8; i++)
                        {
                            var item = new ElevationDeltaItem { Lower = lower, Upper = upper };
                            ElevationDeltas.Add(item);

                            lower = upper;
                            upper = upper + delta;
                        }
                    }
                }

                // Raised after the refill, in addition to the collection's own change events.
                OnPropertyChanged("ElevationDeltas");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ElevationInfoViewModel.RefreshElevationList failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Reads and writes the stored setting directly, so every instance sees the same mode. A
        /// change notification is raised only when the value actually differs.
        /// </summary>
        public bool IsAbsoluteElevationMappingEnabled
        {
            get
            {
                return Settings.Default.IsAbsoluteElevationMappingEnabled;
            }
            set
            {
                if (Settings.Default.IsAbsoluteElevationMappingEnabled != value)
                {
                    Settings.Default.IsAbsoluteElevationMappingEnabled = value;
                    OnPropertyChanged("IsAbsoluteElevationMappingEnabled");
                }
            }
        }

        public ObservableCollection<ElevationDeltaItem> ElevationDeltas
        {
            get
            {
                if (elevationDeltas == null)
                    elevationDeltas = new ObservableCollection<ElevationDeltaItem>();

                return elevationDeltas;
            }
        }

        public ICommand EnableAbsoluteMappingCommand
        {
            get
            {
                if (enableAbsoluteMappingCommand == null)
                    enableAbsoluteMappingCommand = new CommandHandler(() => ExecuteEnableAbsoluteMappingCommand(), () => !IsAbsoluteElevationMappingEnabled);

                return enableAbsoluteMappingCommand;
            }
        }

        private void ExecuteEnableAbsoluteMappingCommand()
        {
            IsAbsoluteElevationMappingEnabled = true;
            // Rebuilds the bands and redraws the current selection on the map under the new mode.
            Refresh();
        }

        public ICommand EnableRelativeMappingCommand
        {
            get
            {
                if (enableRelativeMappingCommand == null)
                    enableRelativeMappingCommand = new CommandHandler(() => ExecuteEnableRelativeMappingCommand(), () => IsAbsoluteElevationMappingEnabled);

                return enableRelativeMappingCommand;
            }
        }

        private void ExecuteEnableRelativeMappingCommand()
        {
            try
            {
                IsAbsoluteElevationMappingEnabled = false;
                Refresh();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ElevationInfoViewModel.ExecuteEnableRelativeMappingCommand failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// A selected track takes precedence over a selected route. With neither, the list is
        /// rebuilt from null, which still fills the fixed bands in absolute mode.
        /// </summary>
        private void Refresh()
        {
            if (MainViewModel.CurrentTrack != null)
            {
                RefreshElevationList(MainViewModel?.CurrentTrack?.TrackPoints?.Cast<GpxPoint>().ToList() ?? null);
                MainViewModel.DisplayTrackOnMapCore(MainViewModel?.CurrentTrack, true, false);
            }
            else if (MainViewModel.CurrentRoute != null)
            {
                RefreshElevationList(MainViewModel?.CurrentRoute?.CalculatedPoints?.Cast<GpxPoint>().ToList() ?? null);
                MainViewModel.DisplayRouteOnMap(MainViewModel?.CurrentRoute, true, false);
            }
            else
            {
                RefreshElevationList(null);
            }
        }
    }
}
