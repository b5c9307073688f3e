/*
 * Turns a route into Google Maps directions URLs and delivers them either through instant sharing
 * or as a file chosen in a save dialog. RunExportAsync clears the export file name, dispatches on
 * the export target, then opens whatever file name the chosen path left in the settings in a
 * browser window. With auto-split on instant sharing, the route is first cut into numbered
 * segments, and each segment becomes its own URL. RefreshUI and ValidateSettings keep the
 * auto-split and auto-reduce options and the split distance consistent between this provider and
 * the settings object. Each export method opens and closes its own progress dialog, keyed by a
 * name string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Export
{
    public class GoogleMapsExportProvider : ExportProviderBase
    {
        /// <summary>
        /// Built on first access and cached, so every caller gets the same dictionary instance.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;

        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

        /// <summary>
        /// Keys are the numbers compared against route distances in the split loop; each label is
        /// the number followed by the minimum-distance text.
        /// </summary>
        private Dictionary<int, string> autoSplitMinDistanceList;

        /// <summary>
        /// Zero means no distance has been chosen yet; ValidateSettings then fills it from the
        /// settings or falls back to 100.
        /// </summary>
        private int autoSplitMinDistance;

        private bool isCheckBoxAutoReduceEnabled;

        private bool isCheckBoxAutoSplitEnabled;

        private bool isOfflineSupported;

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.GoogleMaps;

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                if (supportedExportFormats == null)
                {
                    supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    supportedExportFormats.Add(ExportRouteFormatEnum.GoogleMaps, Resources.ExportRouteFormat_GoogleMaps);
                }

                return supportedExportFormats;
            }
        }

        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                if (supportedExportTargets == null)
                {
                    supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                    supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                }

                return supportedExportTargets;
            }
        }

        public override Dictionary<int, string> AutoSplitMinDistanceList
        {
            get
            {
                if (autoSplitMinDistanceList == null)
                {
                    autoSplitMinDistanceList = new Dictionary<int, string>();
                    autoSplitMinDistanceList.Add(10, "10 " + Resources.Text_KmMinimumDistance);
                    autoSplitMinDistanceList.Add(20, "20 " + Resources.Text_KmMinimumDistance);
                    autoSplitMinDistanceList.Add(50, "50 " + Resources.Text_KmMinimumDistance);
                    autoSplitMinDistanceList.Add(75, "75 " + Resources.Text_KmMinimumDistance);
                    autoSplitMinDistanceList.Add(100, "100 " + Resources.Text_KmMinimumDistance);
                    autoSplitMinDistanceList.Add(150, "150 " + Resources.Text_KmMinimumDistance);
                    autoSplitMinDistanceList.Add(200, "200 " + Resources.Text_KmMinimumDistance);
                    autoSplitMinDistanceList.Add(300, "300 " + Resources.Text_KmMinimumDistance);
                    autoSplitMinDistanceList.Add(400, "400 " + Resources.Text_KmMinimumDistance);
                    autoSplitMinDistanceList.Add(500, "500 " + Resources.Text_KmMinimumDistance);
                }

                return autoSplitMinDistanceList;
            }
        }

        public override bool IsOpenAfterExportSupported => true;

        public override int AutoSplitMinDistance
        {
            get
            {
                return autoSplitMinDistance;
            }
            set
            {
                SetProperty(ref autoSplitMinDistance, value, "AutoSplitMinDistance");
            }
        }

        public override bool IsAutoReduceSupported => true;

        public bool IsCheckBoxAutoReduceEnabled
        {
            get
            {
                return isCheckBoxAutoReduceEnabled;
            }
            set
            {
                SetProperty(ref isCheckBoxAutoReduceEnabled, value, "IsCheckBoxAutoReduceEnabled");
            }
        }

        public override bool IsAutoSplitSupported => true;

        public override bool IsARSupported => false;

        public bool IsCheckBoxAutoSplitEnabled
        {
            get
            {
                return isCheckBoxAutoSplitEnabled;
            }
            set
            {
                SetProperty(ref isCheckBoxAutoSplitEnabled, value, "IsCheckBoxAutoSplitEnabled");
            }
        }

        public override bool IsOfflineSupported
        {
            get
            {
                return isOfflineSupported;
            }
            set
            {
                SetProperty(ref isOfflineSupported, value, "IsOfflineSupported");
            }
        }

        /// <summary>
        /// Makes the two checkboxes mutually exclusive. For example, with auto-split on and
        /// auto-reduce off, the reduce box is disabled and the split box stays enabled. With both
        /// off, both boxes are enabled.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            if (settings.IsAutoSplitEnabled)
            {
                IsCheckBoxAutoReduceEnabled = false;
            }
            else
            {
                IsCheckBoxAutoReduceEnabled = true;
            }

            if (settings.IsAutoReduceEnabled)
            {
                IsCheckBoxAutoSplitEnabled = false;
            }
            else
            {
                IsCheckBoxAutoSplitEnabled = true;
            }

            // ExportSettings may be null, in which case only this provider's checkbox flags are
            // updated.
            ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            // Offline support is reported only while auto-split is off.
            IsOfflineSupported = ! settings.IsAutoSplitEnabled;

            // On the first validation the provider adopts the settings value, or 100 if that is
            // not positive. Afterwards the provider value wins and is written back. For example, a
            // provider value of 0 and a settings value of 0 give 100; if the provider later holds
            // 50, settings.AutoSplitMinDistance becomes 50.
            if (AutoSplitMinDistance == 0)
            {
                AutoSplitMinDistance = ((settings.AutoSplitMinDistance > 0) ? settings.AutoSplitMinDistance : 100);
            }
            else
            {
                settings.AutoSplitMinDistance = AutoSplitMinDistance;
            }

            return ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            var ret = false;
            // Cleared so ShowExportResult only sees a file name produced by this run, not one left
            // over from an earlier export.
            settings.ExportFilename = null;
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.FileSystem:
                    ret = ExportRouteToFilesystem(parent, route, settings);
                    break;
                case ExportRouteTargetEnum.InstantSharing:
                    // Auto-split is honoured only for instant sharing; the file-system path always
                    // writes the whole route.
                    if (settings.IsAutoSplitEnabled)
                    {
                        ret = await ExportAutoSplitToInstantSharing(parent, route, settings);
                    }
                    else
                    {
                        ret = ExportRouteToInstantSharing(parent, route, settings);
                    }

                    break;
                default:
                    throw new NotSupportedException($"Export target not supported: {settings.ExportRouteTarget}");
            }

            // Runs whatever ret is, including after a cancel or a failure; in those cases the file
            // name may still be null.
            ShowExportResult(parent, route, settings);
            return ret;
        }

        private static void ShowExportResult(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                new ModalBrowserView2("GoogleMapsExportProvider")
                {
                    Owner = MainViewModel.GetMainWindow(),
                    Title = route.Name,
                    Url = new Uri(settings.ExportFilename).AbsoluteUri
                }.Show();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GoogleMapsExportProvider.ShowExportResult failed: {ex}", "Error");
            }
        }

        private async Task<bool> ExportAutoSplitToInstantSharing(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                // The progress range set here is provisional; SetMaximum resets it once the number
                // of segments is known.
                ProgressInfoManager.Current.Open(parent, 0, 10, 1, Resources.Progress_GoogleMapsExport, 500,
                    nameof(ExportAutoSplitToInstantSharing));
                // Splitting needs DistanceFromStart on every point and the total route.Distance,
                // so metrics are calculated first. A cancel during that step returns false, and
                // finally still closes the progress dialog.
                if (!route.HasRouteMetrics)
                {
                    await route.CalculateMetricsAsync();
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return false;
                    }
                }

                // Falls back to a single-URL export when metrics are still missing or the route is
                // not longer than the split distance. For example, a route of 80 with a minimum of
                // 100 is exported whole.
                if (route.HasRouteMetrics && settings.IsAutoSplitEnabled && settings.AutoSplitMinDistance > 0 && settings.AutoSplitMinDistance < route.Distance)
                {
                    var splitColl = new List<RoutePointPair>();
                    var currentDistance = 0.0;
                    var start = route.RoutePoints.First();
                    while (true)
                    {
                        // The search always starts from the first point and picks the first point
                        // at least one split distance beyond the current segment start. It ends
                        // the loop when no point reaches that threshold.
                        var nextPoint = route.RoutePoints.FirstOrDefault(p => p.DistanceFromStart.Value >= currentDistance + settings.AutoSplitMinDistance);
                        if (nextPoint == null)
                        {
                            break;
                        }

                        var indexStart = route.RoutePoints.IndexOf(start);
                        var indexNext = route.RoutePoints.IndexOf(nextPoint);
                        var coverage = indexNext - indexStart;
                        // Caps a segment's index span. For example, if start is at index 0 and the
                        // qualifying point is at index 40, the span is 40 > 16, so the segment
                        // ends at index 15. The next search then measures from that point's
                        // distance.
                        if (coverage > 16)
                        {
                            nextPoint = route.RoutePoints.ElementAt(indexStart + 15);
                        }

                        splitColl.Add(new RoutePointPair
                        {
                            A = start,
                            B = nextPoint
                        });
                        // Moving currentDistance to the chosen point's own distance keeps the next
                        // segment relative to where this one really ended, even after a cap.
                        currentDistance = nextPoint.DistanceFromStart.Value;
                        start = nextPoint;
                    }

                    // Points after the last split point, which lie less than one split distance
                    // from the end, form a final segment. This happens only if at least one split
                    // was found.
                    var endPoint = route.RoutePoints.LastOrDefault();
                    if (!splitColl.Any(s => s.B == endPoint))
                    {
                        var lastPair = splitColl.LastOrDefault();
                        if (lastPair != null)
                        {
                            var start2 = lastPair.B;
                            splitColl.Add(new RoutePointPair
                            {
                                A = start2,
                                B = endPoint
                            });
                        }
                    }

                    // The new maximum is one more than the number of segments, and each segment
                    // below increments the progress once.
                    ProgressInfoManager.Current.SetMaximum(splitColl.Count + 1, 0, "ExportAutoSplitToInstantSharing");
                    var exportIndex = 1;
                    var routeList = new List<RouteViewModel>();
                    foreach (var pair in splitColl)
                    {
                        ProgressInfoManager.Current.IncrementProgress("ExportAutoSplitToInstantSharing");
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return false;
                        }

                        var indexStart = route.RoutePoints.IndexOf(pair.A);
                        var indexEnd = route.RoutePoints.IndexOf(pair.B);
                        // The count includes both endpoints, so neighbouring segments share their
                        // boundary point. For example, A at index 15 and B at index 30 give a
                        // count of 16.
                        var routePart = route.GetPartialClone(indexStart, indexEnd - indexStart + 1, 0);
                        if (routePart != null)
                        {
                            await routePart.CalculateMetricsAsync();
                            // Segments are numbered from 1 in route order; the counter only
                            // advances for clones that are not null.
                            routePart.Name = $"{route.Name} #{exportIndex++}";
                            // Segments with fewer than 16 points go through
                            // RouteHelper.RefineRouteCore with 16 before export; longer segments
                            // are exported as cut.
                            if (routePart.RoutePoints.Count < 16)
                            {
                                var refinedRoute = await RouteHelper.RefineRouteCore(routePart, 16);
                                routeList.Add(refinedRoute);
                            }
                            else
                            {
                                routeList.Add(routePart);
                            }
                        }
                    }

                    // If every clone came back null, nothing is shared and ExportFilename stays
                    // null.
                    if (routeList.Any())
                    {
                        ExportRoutesToInstantSharing(parent, route.Name, routeList, settings);
                    }
                }
                else
                {
                    ExportRouteToInstantSharing(parent, route, settings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GoogleMapsExportProvider.ExportAutoSplitToInstantSharing failed: {ex}", "Error");
                // Unlike the single-route export, errors here propagate to RunExportAsync after
                // tracing; finally still closes the progress dialog.
                throw;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportAutoSplitToInstantSharing");
            }

            // Reached whenever there was no cancel and no exception, whatever the inner export
            // method returned.
            return true;
        }

        private bool ExportRouteToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // When instant sharing is off, the user is told and false is returned without
                // building a URL.
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Resources.Hint_InstantSharingNotEnabled, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // The progress range is the number of points plus 3; URL building advances the bar
                // once per point.
                ProgressInfoManager.Current.Open(parent, 0, routeViewModel.RoutePoints.Count + 3, 0,
                    Resources.Text_Exporting + " " + routeViewModel.Name, 500, "ExportRouteToInstantSharing");
                var map = MainViewModel.Current.Map;
                var googleMapURL = CreateGoogleMapsURL(routeViewModel, settings, map);
                // Only URLs accepted by UrlHelper.CanCreateRouteFromGoogleMaps are shared.
                // Otherwise ExportFilename stays null, and the method still returns true.
                if (UrlHelper.CanCreateRouteFromGoogleMaps(googleMapURL))
                {
                    settings.ExportFilename = GoogleMapsHelper.ExportRouteToInstantSharing(parent, routeViewModel, googleMapURL);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GoogleMapsExportProvider.ExportRouteToInstantSharing failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportRouteToInstantSharing");
            }

            return true;
        }

        private static string CreateGoogleMapsURL(RouteViewModel routeViewModel, ExportRouteSettings settings, Map map)
        {
            // Works on a ToList copy. With auto-reduce on, RandomReduce is applied with 16 to that
            // copy.
            var routePoints = (settings.IsAutoReduceEnabled
                ? routeViewModel.RoutePoints.ToList().RandomReduce(16)
                : routeViewModel.RoutePoints.ToList());

            var sb = new StringBuilder();
            foreach (var routePoint in routePoints)
            {
                ProgressInfoManager.Current.IncrementProgress("CreateGoogleMapsURL");
                // Blocks the calling thread for 50 ms per point, so 200 points take about 10
                // seconds.
                Thread.Sleep(50);
                sb.Append(routePoint.GetLocation().ToFormattedString());
                sb.Append("/");
            }

            // The zoom is rounded to two decimals and formatted with the invariant culture, so
            // 12.3456 becomes 12.35z with a dot on any system locale.
            sb.Append("@" + map.Center.ToFormattedString() + "," + Math.Round(map.ZoomLevel, 2).ToString("0.00", CultureInfo.InvariantCulture) + "z");
            return $"https://www.google.com/maps/dir/{sb}";
        }

        /// <summary>
        /// Builds one URL per segment the same way CreateGoogleMapsURL does, all using the map's
        /// current centre and zoom, and shares them together.
        /// </summary>
        private bool ExportRoutesToInstantSharing(Window parent, string routeName, List<RouteViewModel> routeViewModels,
            ExportRouteSettings settings)
        {
            try
            {
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Resources.Hint_InstantSharingNotEnabled, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                var map = MainViewModel.Current.Map;
                // First() needs a non-empty list; ExportAutoSplitToInstantSharing only calls this
                // after checking routeList.Any().
                ProgressInfoManager.Current.Open(parent, 0, routeViewModels.Select(r => r.RoutePoints.Count).Sum() + 3, 0,
                    Resources.Text_Exporting + " " + routeViewModels.First().Name, 500, "ExportRoutesToInstantSharing");
                var googleMapURLs = new List<string>();
                foreach (var routeViewModel in routeViewModels)
                {
                    var routePoints = (settings.IsAutoReduceEnabled
                        ? routeViewModel.RoutePoints.ToList().RandomReduce(16)
                        : routeViewModel.RoutePoints.ToList());

                    var sb = new StringBuilder();
                    foreach (var routePoint in routePoints)
                    {
                        ProgressInfoManager.Current.IncrementProgress("ExportRoutesToInstantSharing");
                        Thread.Sleep(50);
                        sb.Append(routePoint.GetLocation().ToFormattedString());
                        sb.Append("/");
                    }

                    sb.Append("@" + map.Center.ToFormattedString() + "," + Math.Round(map.ZoomLevel, 2).ToString("0.00", CultureInfo.InvariantCulture) + "z");

                    var googleMapURL = $"https://www.google.com/maps/dir/{sb}";
                    // A segment whose URL fails the check is left out of the URL list, and the
                    // loop continues with the next segment.
                    if (UrlHelper.CanCreateRouteFromGoogleMaps(googleMapURL))
                    {
                        googleMapURLs.Add(googleMapURL);
                    }
                }

                // The helper is called only when at least one URL passed; otherwise ExportFilename
                // stays null.
                if (googleMapURLs.Any())
                {
                    settings.ExportFilename = GoogleMapsHelper.ExportRoutesToInstantSharing(parent, routeName, routeViewModels, googleMapURLs);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GoogleMapsExportProvider.ExportRoutesToInstantSharing failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportRoutesToInstantSharing");
            }

            return true;
        }

        /// <summary>
        /// Public and static, so it can be used without a provider instance. Its errors propagate
        /// to the caller after tracing.
        /// </summary>
        public static bool ExportRouteToFilesystem(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // Falls back to the app data folder when no folder is remembered or the remembered
                // folder no longer exists.
                if (string.IsNullOrEmpty(Settings.Default.LastGoogleMapsExportFolder) || !System.IO.Directory.Exists(Settings.Default.LastGoogleMapsExportFolder))
                {
                    Settings.Default.LastGoogleMapsExportFolder = Helpers.PathHelper.GetAppDataFolder();
                }

                // The suggested name is the route's HTML file name with the configured prefix
                // added by FilenameHelper.
                var defaultFilename = FilenameHelper.AddPrefix(routeViewModel.FilenameHTML, settings.ExportFilenamePrefix);
                var dialog = new SaveFileDialog
                {
                    Title = Resources.Title_ExportToScenicApp,
                    Filter = Resources.Filter_GPXFiles,
                    DefaultExt = "gpx",
                    FileName = defaultFilename,
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastGoogleMapsExportFolder)
                };

                // Only an explicit true from the dialog proceeds; a cancel returns false and
                // leaves ExportFilename null.
                if (CommonDialogHelper.ShowDialog(dialog) == true)
                {
                    // The chosen folder is saved before the file is written, so it is remembered
                    // even if writing fails.
                    Settings.Default.LastGoogleMapsExportFolder = System.IO.Path.GetDirectoryName(dialog.FileName);
                    Settings.Default.Save();

                    var map = MainViewModel.Current.Map;
                    // The HTML is built from the same URL as instant sharing, including
                    // auto-reduce and the current map view. The returned name is what
                    // ShowExportResult opens.
                    settings.ExportFilename = GoogleMapsHelper.ExportRouteToHTML(routeViewModel, CreateGoogleMapsURL(routeViewModel, settings, map), dialog.FileName, true);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GoogleMapsExportProvider.ExportRouteToFilesystem failed: {ex}", "Error");
                throw;
            }

            return true;
        }
    }
}
