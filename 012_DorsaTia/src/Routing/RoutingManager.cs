/*
 * Coordinates route calculation for the route editor. It picks a routing provider from a routing
 * profile and asks it for route legs, then cuts each leg's calculated track into the stretches
 * between consecutive waypoints. Each stretch is attached to the first waypoint of its pair as a
 * calculated route. Requests made through CalculateRouteQueued are collected in a queue and run
 * one after another when a 200 ms timer fires. Open must be called first: it supplies the
 * MainViewModel that most methods read, and it registers for the completion message CalculateRoute
 * sends from its finally block. Matching problems are collected per run and turned into waypoint
 * warnings at the end.
 */
using Microsoft.Maps.MapControl.WPF;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.Controls;
using DorsaTia.Exceptions;
using DorsaTia.Helpers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Messages;
using DorsaTia.Extensions;
using System.Device.Location;

namespace DorsaTia.Routing
{
    /// <summary>
    /// A single shared instance is reached through Current, and the private constructor keeps other
    /// code from creating more. The queue, the timer, the open flag and the route time settings
    /// held here are therefore shared by every caller.
    /// </summary>
    public class RoutingManager : ViewModelBase
    {
        /// <summary>
        /// Largest gap, in metres, at which a calculated track point counts as matching a waypoint.
        /// The same 1000 is also used below as the factor that turns the kilometre results of
        /// GetDistanceFrom into metres (0.35 km * 1000 = 350 m) and metres back into kilometres, so
        /// changing it changes both uses.
        /// </summary>
        private const double RoutePointMatchMaxDistanceMeters = 1000d;
        /// <summary>
        /// Smallest length, in kilometres, that a stretch between two waypoints must have (0.01 km
        /// = 10 m). Shorter stretches are reported as SegmentTooShort and are not attached.
        /// </summary>
        private const double MinimumRangeDistanceKilometres = 0.01;
        /// <summary>
        /// Upper limit, in metres, for bridging a leg's first or last waypoint to the start or end
        /// of the calculated track when no point lies within RoutePointMatchMaxDistanceMeters.
        /// TryMatchLegBoundary contains a diagnostic switch that overrides this limit.
        /// </summary>
        private const double RoutePointMatchFallbackMaxDistanceMeters = 2000d;

        private System.Windows.Threading.DispatcherTimer calculateRouteTimer;
        /// <summary>
        /// Created on first use with a 200 ms interval. CalculateRouteQueued stops and restarts the
        /// timer on every request, so the tick, and with it the calculation, only happens once 200
        /// ms pass without a new request.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer CalculateRouteTimer
        {
            get
            {
                if (calculateRouteTimer == null)
                {
                    calculateRouteTimer = new System.Windows.Threading.DispatcherTimer();
                    calculateRouteTimer.Interval = TimeSpan.FromMilliseconds(200);
                    calculateRouteTimer.Tick += CalculateRouteTimer_Tick;
                }
                return calculateRouteTimer;
            }
        }

        private List<IRoutingProvider> routingProviders;
        /// <summary>
        /// Built lazily with one instance each of six providers. Lookups take the first entry whose
        /// RoutingType equals the requested type, so list order decides which provider wins if two
        /// share a type.
        /// </summary>
        public List<IRoutingProvider> RoutingProviders
        {
            get
            {
                if (routingProviders == null)
                {
                    routingProviders = new List<IRoutingProvider>() { new RoutingProviderAzure(),
                                                                      new RoutingProviderHere(),
                                                                      new RoutingProviderGoogle(),
                                                                      new RoutingProviderGraphHopper(),
                                                                      new RoutingProviderTheCrowFlies(),
                                                                      new RoutingProviderValhalla()

                                                                    };
                }

                return routingProviders;
            }
        }

        /// <summary>
        /// Set by Open and cleared by Close. Several methods dereference it without a null check,
        /// so they rely on Open having run.
        /// </summary>
        public MainViewModel MainViewModel { get; private set; }
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Public flag. CalculateRoute sets it false at the start of its try block, true just
        /// before the progress dialog opens, and false again in its finally block.
        /// </summary>
        public bool IsCalculateRouteActive { get; set; }

        private static RoutingManager current;
        /// <summary>
        /// Creates the single instance on first access and returns that same object on every later
        /// access.
        /// </summary>
        public static RoutingManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new RoutingManager();
                }

                return current;
            }
        }

        /// <summary>
        /// Pending route requests, filled by CalculateRouteQueued and drained by the timer tick. A
        /// route is skipped only when it equals the last queued item, so the sequence A, B, A keeps
        /// three entries.
        /// </summary>
        private List<Models.CalculateRouteQueueItem> CalculateRouteQueue = new List<Models.CalculateRouteQueueItem>();

        private RoutingManager()
        {
        }

        /// <summary>
        /// A second call while open is ignored, so the first MainViewModel stays in place and the
        /// handler is registered only once. The registration connects OnCalculateSegmentComplete to
        /// the message that the first CalculateRoute overload sends from its finally block.
        /// </summary>
        public void Open(MainViewModel mainViewModel)
        {
            if (IsOpen == false)
            {
                IsOpen = true;
                MainViewModel = mainViewModel;
                Messenger.Default.Register<CalculateSegmentCompleteMessage>(this, OnCalculateSegmentComplete);
            }
        }

        /// <summary>
        /// Reverses Open. Afterwards MainViewModel is null, so code paths that read it, such as
        /// CalculateRouteQueued and OnCalculateSegmentComplete, depend on Open being called again.
        /// </summary>
        public void Close()
        {
            if (IsOpen == true)
            {
                IsOpen = false;
                MainViewModel = null;
                Messenger.Default.Unregister<CalculateSegmentCompleteMessage>(this);
            }
        }
        private DorsaTia.Core.Gpx.GpxTimeType currentRouteTimeType;
        /// <summary>
        /// Time type that ValidateRoutingSegments passes to the route when a calculation completes.
        /// </summary>
        public DorsaTia.Core.Gpx.GpxTimeType CurrentRouteTimeType
        {
            get 
            {
                return currentRouteTimeType;
            }
            set 
            {
                SetProperty(ref currentRouteTimeType, value);
            }
        }

        private DateTime? currentRouteTime;
        public DateTime? CurrentRouteTime
        {
            get
            {
                return currentRouteTime;
            }
            set
            {
                SetProperty(ref currentRouteTime, value);
            }
        }
        #region Calculate Route

        /// <summary>
        /// Recalculates the route after a change at one waypoint. The point with the given GUID
        /// loses its calculated routes, then the whole route is calculated again by CalculateRoute.
        /// If no point has that GUID, nothing happens. Any exception, including those
        /// CalculateRoute rethrows, is written to the trace and not passed on.
        /// </summary>
        public async Task CalculateSegment(RouteViewModel routeViewModel, string previousRoutePointGuid)
        {
            try
            {
                // In the free edition without credits the call ends silently.
                if (Managers.LicenseManager.Current.CheckFreeEditionAndCredits() == true)
                {
                    return;
                }

                var routePoint = routeViewModel.RoutePoints.FirstOrDefault(p => p.GUID == previousRoutePointGuid);
                if (routePoint != null)
                {
                    routePoint.ClearCalculatedRoutes();
                    await CalculateRoute(routeViewModel);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("RoutingManager.CalculateSegment failed: {0}", ex), "Error");
            }
        }

        public void CalculateRouteQueued(RouteViewModel route, bool missingLegsOnly = false)
        {
            // While the main view model is still initialising, requests are dropped rather than
            // queued.
            if (MainViewModel.IsInitializing == true)
            {
                return;
            }

            // Weniger als zwei Wegpunkte mit gueltigen Koordinaten: Es gibt nichts zu rechnen.
            if (route == null || route.RoutePoints.Count(p => p.Location != null && p.Location.IsValid()) < 2)
            {
                return;
            }

            // Only this entry point shows the free-edition notice; CalculateSegment and
            // CalculateRoute return silently on the same check.
            if (Managers.LicenseManager.Current.CheckFreeEditionAndCredits() == true)
            {
                MainViewModel.ShowInteractionNotification(Resources.Text_FreeEdition, Resources.Text_FunctionNotAvailable, Resources.Hint_PleaseBuyAProLicense);
                return;
            }

            // The duplicate check compares only against the newest entry. Queuing the same route
            // twice in a row adds it once, but the timer restart below still happens on the second
            // call.
            if (CalculateRouteQueue.Any() == false)
            {
                CalculateRouteQueue.Add(new DorsaTia.Models.CalculateRouteQueueItem(route));
            }
            else
            {
                // Prevent two adding the same route twice
                if (CalculateRouteQueue.Last().Route != route)
                {
                    CalculateRouteQueue.Add(new DorsaTia.Models.CalculateRouteQueueItem(route));
                }
            }

            // Stop followed by Start resets the 200 ms wait, so a burst of requests collapses into
            // one tick that processes all of them.
            CalculateRouteTimer.Stop();
            CalculateRouteTimer.Start();
        }

        /// <summary>
        /// Runs once per quiet period. The timer is stopped first so it does not fire again while
        /// the awaited calculations run. The queue is copied and cleared so that requests arriving
        /// meanwhile start a new batch, and the copied routes are then calculated one after
        /// another. An exception from CalculateRoute ends the loop and is only traced; routes later
        /// in that copy are not calculated, because they have already left the queue.
        /// </summary>
        private async void CalculateRouteTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                CalculateRouteTimer.Stop();
                if (CalculateRouteQueue.Any() == true)
                {
                    var calculateRouteQueue = CalculateRouteQueue.ToList();
                    CalculateRouteQueue.Clear();

                    foreach (var item in calculateRouteQueue)
                    {
                        await CalculateRoute(item.Route);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("RoutingManager.CalculateRouteTimer_Tick failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Decides whether offline mode still allows a calculation. The given profile, or the
        /// currently selected one, is mapped to its provider by RoutingType, and that provider's
        /// CanCalculateWithoutInternet flag is the answer. A missing profile, an unknown type or
        /// any exception yields false, which blocks the calculation in CalculateRoute.
        /// </summary>
        private bool CanCalculateWithoutInternet(RoutingProfileViewModel routingProfileViewModel)
        {
            try
            {
                RoutingProfileViewModel routingProfile = routingProfileViewModel ?? MainViewModel?.RoutingOptionsViewModel?.SelectedRoutingProfile;
                if (routingProfile == null)
                {
                    return false;
                }

                IRoutingProvider routingProvider = RoutingProviders.FirstOrDefault(r => r.RoutingType == routingProfile.RoutingType);
                return routingProvider != null && routingProvider.CanCalculateWithoutInternet;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("RoutingManager.CanCalculateWithoutInternet failed: {0}", ex), "Error");
                return false;
            }
        }

        /// <summary>
        /// Main calculation run. It checks the license and offline rules, snaps waypoints to roads,
        /// asks the provider for route legs and adds elevation data. The provider is chosen by the
        /// profile, or is the crow-flies provider when offline data do not cover the waypoints. It
        /// then attaches each stretch between consecutive waypoints to the first waypoint of the
        /// pair. Once the try block is entered, the finally block sends
        /// CalculateSegmentCompleteMessage even after cancellation or failure, which triggers
        /// validation in OnCalculateSegmentComplete.
        /// </summary>
        public async Task CalculateRoute(RouteViewModel routeViewModel, RoutingProfileViewModel routingProfileViewModel = null, VehicleViewModel vehicleViewModel = null)
        {
            if (Managers.LicenseManager.Current.CheckFreeEditionAndCredits() == true)
            {
                return;
            }

            // The route is marked dirty before the offline and point-count checks, so even a call
            // that calculates nothing leaves IsDirty set.
            routeViewModel.IsDirty = true;

            // Im Offlinemodus wird nur gerechnet, wenn der Routing-Dienst ohne Internetverbindung auskommt.
            if (ViewModels.MainViewModel.Current?.IsOfflineModeActive == true && CanCalculateWithoutInternet(routingProfileViewModel) == false)
            {
                return;
            }

            if (routeViewModel == null || routeViewModel.RoutePoints.Count < 2)
            {
                return;
            }

            try
            {
                IsCalculateRouteActive = false;
                Messenger.Default.Send(new CalculateRouteProgressMessage(routeViewModel, CalculateRouteStatus.Active));
                // When HasMissingLegs is true, the existing calculated routes are kept and new
                // ones are added beside them, with duplicates filtered by Matches later on.
                // Otherwise every calculated route is removed before recalculating.
                if (routeViewModel.HasMissingLegs == false)
                {
                    routeViewModel.ClearCalculatedRoutes();
                }

                if (routeViewModel == null || routeViewModel.RoutePoints.Count == 0)
                {
                    return;
                }

                // Explicit arguments take precedence over the selection in the routing options.
                // The GUIDs of the chosen profile and vehicle are stored on the route.
                RoutingProfileViewModel routingProfile = routingProfileViewModel != null ? routingProfileViewModel : MainViewModel.RoutingOptionsViewModel.SelectedRoutingProfile;

                routeViewModel.RoutingProfileId = (routingProfileViewModel != null) ? routingProfileViewModel.GUID : MainViewModel.RoutingOptionsViewModel.SelectedRoutingProfile.GUID;
                routeViewModel.VehicleId = (vehicleViewModel != null) ? vehicleViewModel.GUID : MainViewModel.RoutingOptionsViewModel.SelectedVehicle.GUID;

                // Old warnings are cleared before matching starts, so the warnings that
                // AddWarningsTo adds below are not mixed with those from an earlier run.
                routeViewModel.ClearWarnings();

                bool useCrowFliesFallback = false;

                // Valhalla rechnet mit dem installierten Offline-Kartenmaterial: Ob die Wegpunkte davon abgedeckt
                // sind, wird vorab geprueft. Wenn nicht, wird stattdessen die Luftlinie gezogen.
                if (routingProfile.RoutingType == RoutingTypeEnum.Valhalla)
                {
                    // Only the gate's verdict is stored here. The provider is swapped after the
                    // regular provider has been looked up, so an unknown routing type still fails
                    // even when the fallback would apply.
                    Helpers.OfflineRoutingDecision decision = await Helpers.OfflineRoutingGate.EvaluateAsync(routeViewModel);
                    useCrowFliesFallback = (decision == Helpers.OfflineRoutingDecision.CrowFlies);
                }

                IsCalculateRouteActive = true;
                // Progress runs from 0 to 3 under the key "CalculateRoute", the same key that
                // Close in the finally block uses. Only the step after snapping is counted in this
                // method.
                Managers.ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, 3, 0, Resources.RoutingProgress_CalculatingRoute, true, "CalculateRoute");

                await RoutingHelper.SnapToRoadAsync(routeViewModel, routingProfile);
                Managers.ProgressInfoManager.Current.IncrementProgress("CalculateRoute");
                // Cancellation is checked only at this point. Returning from inside the try block
                // still runs the finally block, so listeners get CalculateSegmentCompleteMessage
                // but neither a success nor a failure progress message.
                if (Managers.ProgressInfoManager.Current.IsCancellationRequested == true)
                {
                    return;
                }

                // A routing type without a provider throws NotSupportedException. The general
                // catch below logs it and reports Failed without rethrowing.
                IRoutingProvider routingProvider = RoutingProviders.FirstOrDefault(r => r.RoutingType == routingProfile.RoutingType);
                if (routingProvider == null)
                {
                    throw new NotSupportedException(string.Format("Route resolver not found: {0}", routingProfile.RoutingType));
                }

                // Deckt das Offline-Kartenmaterial die Wegpunkte nicht ab, rechnet der Luftlinien-Dienst.
                if (useCrowFliesFallback == true)
                {
                    // If no crow-flies provider is registered, the originally selected provider is
                    // kept and the calculation continues with it.
                    IRoutingProvider crowFliesProvider = RoutingProviders.FirstOrDefault(r => r.RoutingType == RoutingTypeEnum.AsTheCrowFlies);
                    if (crowFliesProvider != null)
                    {
                        System.Diagnostics.Trace.WriteLine("RoutingManager: Das Offline-Kartenmaterial deckt die Route nicht ab - es wird die Luftlinie gezogen.", "Info");
                        routingProvider = crowFliesProvider;
                    }
                }

                List<Models.RouteLeg> routeLegs = await routingProvider.CalculateRouteLegsAsync(routeViewModel, routingProfile, routeViewModel.Start, DorsaTia.Core.Gpx.GpxTimeType.Departure);

                await Helpers.ElevationHelper.CalculateElevationData(routeLegs);

                if (routeLegs.IsNullOrEmpty() == false)
                {
                    // Correctly map the routepoints to the calculated route
                    RoutePointRangeIssues rangeIssues = new RoutePointRangeIssues();

                    foreach (var routeLeg in routeLegs)
                    {
                        // The tracker is created once per leg and shared by all waypoint pairs of
                        // that leg. For each calculated track, the search for a pair therefore
                        // starts where the previous pair's stretch ended.
                        Models.RoutePointRangeTracker tracker = new Models.RoutePointRangeTracker(routeLeg.Routes);
                        foreach (EditGpxRoutePointViewModel currentPoint in routeLeg.RoutePoints)
                        {
                            // The leg's last waypoint has no successor and gets no stretch of its
                            // own; its position only serves as the end point searched for the pair
                            // before it.
                            EditGpxRoutePointViewModel nextPoint = routeLeg.RoutePoints.GetNext(currentPoint);
                            if (nextPoint != null)
                            {
                                // Each alternative track of the leg is matched separately, and
                                // every track that yields a stretch becomes a further calculated
                                // route of currentPoint.
                                foreach (var calculatedRoute in routeLeg.Routes)
                                {
                                    var calculatedRoutePointsList = GetRoutePointRangeIterativeSearch(currentPoint, nextPoint, calculatedRoute, tracker, routeViewModel, routeLeg, rangeIssues);

                                    // Run this only if there is a something in the list
                                    if (calculatedRoutePointsList.IsNullOrEmpty() == false)
                                    {
                                        // Start time and duration come from the first and last
                                        // point of the stretch. For example, points stamped
                                        // 10:00:00 and 10:12:30 give 750 seconds, which is passed
                                        // as both duration arguments of GpxRouteEx. Time.Value
                                        // requires both points to carry a time; without one, an
                                        // InvalidOperationException reaches the general catch.
                                        DateTime startTime = calculatedRoutePointsList.FirstOrDefault().Time.Value;
                                        double totalSeconds = (calculatedRoutePointsList.LastOrDefault().Time.Value - startTime).TotalSeconds;
                                        GpxRouteEx fullCalculatedRoute = new GpxRouteEx(
                                                calculatedRoutePointsList,
                                                routingProfile.RoutingDistanceUnit,
                                                startTime,
                                                calculatedRoute.TimeType.HasValue == true ? calculatedRoute.TimeType.Value : default(GpxTimeType),
                                                totalSeconds,
                                                totalSeconds);

                                        // Anweisungsliste durchreichen, sofern der Dienst eine mitliefert
                                        fullCalculatedRoute.ItineraryItemsBase64 = calculatedRoute.ItineraryItemsBase64;

                                        // The stretch is drawn in the colour of the waypoint it
                                        // starts at.
                                        CalculatedRouteViewModel calculatedRouteViewModel = new CalculatedRouteViewModel(fullCalculatedRoute, null, currentPoint.Color);

                                        // Matches filters out a stretch equal to one already
                                        // attached. If CalculatedRoutes is null, the comparison
                                        // yields null rather than false, so nothing is added.
                                        if (currentPoint.CalculatedRoutes?.Any(r => r.Matches(calculatedRouteViewModel)) == false)
                                        {
                                            currentPoint.CalculatedRoutes.Add(calculatedRouteViewModel);
                                        }

                                        // The first attached route becomes the selected one only
                                        // when nothing is selected yet, so a selection kept from
                                        // an earlier run, for example when legs were missing,
                                        // stays in place.
                                        if (currentPoint.CurrentCalculatedRoute == null)
                                        {
                                            currentPoint.CurrentCalculatedRoute = currentPoint.CalculatedRoutes.FirstOrDefault();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Die gesammelten Faelle als Warnungen an die Wegpunkte uebertragen.
                    rangeIssues.AddWarningsTo(routeViewModel);
                }

                // Berechnete Routen neu nummerieren, danach Ankunft, Abfahrt und Geschwindigkeiten neu verarbeiten.
                routeViewModel.RenumberCalculatedRoutes();
                // These steps also run when the provider returned no legs, so departure, arrival
                // and speeds are reprocessed on every pass that reaches this point.
                routeViewModel.ProcessDepartureArrival();
                routeViewModel.ProcessUserDefinedSpeed();

                // Success is sent only when the whole try block finished. A
                // RouteAssignmentException from the range search skips it and leads to the catch
                // below.
                Messenger.Default.Send(new CalculateRouteProgressMessage(routeViewModel, CalculateRouteStatus.Success));
            }
            catch (RouteAssignmentException raex)
            {
                // Assignment failures come from GetRoutePointRangeIterativeSearch when a stretch's
                // end does not lie after its start. They are shown to the user and reported as
                // Failed but not rethrown, so queued callers carry on with the next route.
                MainViewModel.ShowInteractionNotification(Resources.Title_RoutingError, Resources.Error_RouteAssignmentFailed, Resources.Hint_ReduceNumberOfWaypoints);
                Messenger.Default.Send(new CalculateRouteProgressMessage(routeViewModel, CalculateRouteStatus.Failed, raex));
            }
            catch (NotAuthorizedException naex)
            {
                // Authorisation, routing and timeout errors are reported as Failed and then
                // rethrown. The finally block still runs before the exception leaves the method,
                // and CalculateSegment and the timer tick catch it.
                System.Diagnostics.Trace.WriteLine(string.Format("CalculateRoute failed: {0}", naex), "Error");
                Messenger.Default.Send(new CalculateRouteProgressMessage(routeViewModel, CalculateRouteStatus.Failed, naex));
                throw;
            }
            catch (RoutingErrorException ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("CalculateRoute failed: {0}", ex), "Error");
                Messenger.Default.Send(new CalculateRouteProgressMessage(routeViewModel, CalculateRouteStatus.Failed, ex));
                throw;
            }
            catch (RoutingTimeOutException rtex)
            {
                Messenger.Default.Send(new CalculateRouteProgressMessage(routeViewModel, CalculateRouteStatus.Failed, rtex));
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and reported as Failed without rethrowing.
                System.Diagnostics.Trace.WriteLine(string.Format("CalculateRoute failed: {0}", ex), "Error");
                Messenger.Default.Send(new CalculateRouteProgressMessage(routeViewModel, CalculateRouteStatus.Failed, ex));
            }
            finally
            {
                // Runs on every exit from the try block, including cancellation and rethrown
                // exceptions. The active flag is cleared, the completion message starts validation
                // and warning display, and the progress entry opened under "CalculateRoute" is
                // closed.
                IsCalculateRouteActive = false;
                Messenger.Default.Send(new CalculateSegmentCompleteMessage(routeViewModel));
                Managers.ProgressInfoManager.Current.Close(false, "CalculateRoute");
            }
        }

        /// <summary>
        /// Attaches the whole calculated track, unsplit and drawn in red, as one more calculated
        /// route of the given waypoint. Start time and time span are taken from the first and last
        /// track point, as in CalculateRoute; a null or empty route adds nothing.
        /// </summary>
        private void DebugAddAllPointsToFirstRoutePoint(EditGpxRoutePointViewModel point, GpxRouteEx route)
        {
            if (route == null || route.RoutePoints.Any() == false)
            {
                return;
            }

            DateTime anchorTime = route.RoutePoints.FirstOrDefault().Time.Value;
            double totalSeconds = (route.RoutePoints.LastOrDefault().Time.Value - anchorTime).TotalSeconds;
            CalculatedRouteViewModel calculatedRoute = new CalculatedRouteViewModel(new GpxRouteEx(route.RoutePoints.ToList(), route.DistanceUnit.ToString(),
                anchorTime,
                route.TimeType.HasValue ? route.TimeType.Value : default(GpxTimeType),
                totalSeconds,
                totalSeconds) { ItineraryItemsBase64 = route.ItineraryItemsBase64 }, null, System.Windows.Media.Color.FromRgb(255, 0, 0));

            point.CalculatedRoutes.Add(calculatedRoute);
        }

        // Der kleinste Abstand eines der uebergebenen Punkte zum Wegpunkt in Metern. NaN, wenn nichts gemessen werden kann.
        private static double GetMinimumDistanceMeters(IEnumerable<GpxRoutePoint> points, EditGpxRoutePointViewModel wayPoint)
        {
            if (points == null || wayPoint == null || wayPoint.RoutePoint == null)
            {
                return double.NaN;
            }

            // NaN means nothing has been measured yet. The first non-null point always replaces it
            // and later points replace it only when closer, so a list holding only nulls still
            // returns NaN.
            double minDistance = double.NaN;
            foreach (GpxRoutePoint point in points)
            {
                if (point == null)
                {
                    continue;
                }

                // For example, 1.8 km from GetDistanceFrom becomes 1800 m.
                double distance = point.GetDistanceFrom(wayPoint.RoutePoint) * RoutePointMatchMaxDistanceMeters;
                if (double.IsNaN(minDistance) || distance < minDistance)
                {
                    minDistance = distance;
                }
            }

            return minDistance;
        }

        // Nur Distanzen, die etwas taugen: NaN und Abstaende bis zum zulaessigen Maximum (1000 m) werden nicht gemeldet.
        private static double GetReportableDistanceMeters(double measuredMeters)
        {
            // For example, 850 m gives NaN while 1450 m is returned unchanged. A NaN stored this
            // way is later shown by FormatDistanceText as "> 1000 m".
            if (double.IsNaN(measuredMeters) || measuredMeters <= RoutePointMatchMaxDistanceMeters)
            {
                return double.NaN;
            }
            return measuredMeters;
        }

        /// <summary>
        /// Distance in metres between one calculated point and a waypoint. It is NaN when either
        /// side or the waypoint's location is missing, which callers read as not measurable.
        /// </summary>
        private static double GetDistanceMeters(GpxRoutePoint routePoint, EditGpxRoutePointViewModel wayPoint)
        {
            if (routePoint == null || wayPoint == null || wayPoint.RoutePoint == null)
            {
                return double.NaN;
            }

            return routePoint.GetDistanceFrom(wayPoint.RoutePoint) * RoutePointMatchMaxDistanceMeters;
        }

        /// <summary>
        /// Whole metres in invariant culture for trace output, e.g. 1234.6 becomes "1235 m". NaN
        /// and infinity become a fixed text.
        /// </summary>
        private static string FormatMeters(double meters)
        {
            if (double.IsNaN(meters) || double.IsInfinity(meters))
            {
                return "nicht messbar";
            }

            return meters.ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " m";
        }

        /// <summary>
        /// Trace label made of the waypoint number, an optional trimmed name and coordinates to six
        /// decimals, in invariant culture so the log reads the same under every UI culture.
        /// </summary>
        private static string DescribeWayPointForTrace(EditGpxRoutePointViewModel wayPoint)
        {
            if (wayPoint == null)
            {
                return "Wegpunkt (unbekannt)";
            }

            GpxRoutePoint rp = wayPoint.RoutePoint;
            string koordinaten = rp == null ? "ohne Lage" : rp.Latitude.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture) + "/" + rp.Longitude.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);
            string name = string.IsNullOrWhiteSpace(wayPoint.Name) ? string.Empty : " '" + wayPoint.Name.Trim() + "'";
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Wegpunkt {0}{1} ({2})", wayPoint.Number, name, koordinaten);
        }

        /// <summary>
        /// Trace label giving the point count and the last point's DistanceFromStart in kilometres
        /// with three decimals, which is the track's total length once distances are calculated.
        /// </summary>
        private static string DescribeRouteForTrace(GpxRouteEx route)
        {
            if (route == null || route.RoutePoints == null || route.RoutePoints.Count == 0)
            {
                return "berechnete Strecke: keine Punkte";
            }

            GpxRoutePoint last = route.RoutePoints.Last();
            string laenge = last == null || last.DistanceFromStart.HasValue == false ? "Laenge unbekannt" : last.DistanceFromStart.Value.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + " km";
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "berechnete Strecke: {0} Punkte, {1}", route.RoutePoints.Count, laenge);
        }

        /// <summary>
        /// Writes one warning line to the trace explaining why a waypoint could not be matched. The
        /// permitted limit is appended only when limitMeters is a finite number; callers pass NaN
        /// when no limit applies. Exceptions while formatting are caught here, so tracing does not
        /// interrupt the calculation.
        /// </summary>
        private static void TraceRangeFailure(string reason, EditGpxRoutePointViewModel wayPoint, GpxRouteEx route, double measuredMeters, double limitMeters)
        {
            try
            {
                string limit = double.IsNaN(limitMeters) || double.IsInfinity(limitMeters) == true ? string.Empty : string.Format(System.Globalization.CultureInfo.InvariantCulture, "; zulaessig sind {0} m", limitMeters.ToString("0", System.Globalization.CultureInfo.InvariantCulture));
                System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                                 "RoutingManager.GetRoutePointRangeIterativeSearch: {0}. Betroffen: {1}. Kleinster gemessener Abstand zur berechneten Strecke: {2}{3}. {4}.",
                                                                 reason,
                                                                 DescribeWayPointForTrace(wayPoint),
                                                                 FormatMeters(measuredMeters),
                                                                 limit,
                                                                 DescribeRouteForTrace(route)), "Warning");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("RoutingManager.TraceRangeFailure failed: " + ex, "Error");
            }
        }

        // Prueft, ob der Wegpunkt der erste bzw. letzte Wegpunkt des Teilstuecks ist. Nur dann darf auf
        // Anfang bzw. Schluss der berechneten Strecke zurueckgegriffen werden.
        private static bool IsLegBoundaryWayPoint(Models.RouteLeg routeLeg, EditGpxRoutePointViewModel wayPoint, bool isLegStart)
        {
            // Legs with fewer than two waypoints have no separate boundaries, so no fallback is
            // allowed for them. Reference equality is used, so an equal but distinct waypoint
            // object does not count as the boundary.
            if (routeLeg == null || wayPoint == null || routeLeg.RoutePoints == null || routeLeg.RoutePoints.Count < 2)
            {
                return false;
            }

            EditGpxRoutePointViewModel boundary = isLegStart ? routeLeg.RoutePoints.First() : routeLeg.RoutePoints.Last();
            return ReferenceEquals(boundary, wayPoint);
        }

        // Diagnose: Die Strecke wird auch dann zugeordnet, wenn die Schranke fuer den Rueckfall ueberschritten ist.
        private const bool DiagnoseAssignCalculatedRouteRegardlessOfDistance = true;

        // Rueckfall, wenn kein Punkt der berechneten Strecke nahe genug am Wegpunkt liegt: Ist der Wegpunkt Anfang bzw. Schluss
        // des Teilstuecks, wird der Anfang bzw. Schluss der berechneten Strecke genommen und die Luecke gemeldet.
        private static GpxRoutePoint TryMatchLegBoundary(GpxRouteEx route, IReadOnlyList<GpxRoutePoint> searchedPoints, Models.RouteLeg routeLeg, EditGpxRoutePointViewModel wayPoint, bool isLegStart, RoutePointRangeIssues issues)
        {
            // The nearest distance over the searched points is measured up front because both
            // refusal paths below report it.
            double nearestMeters = GetMinimumDistanceMeters(searchedPoints, wayPoint);
            if (IsLegBoundaryWayPoint(routeLeg, wayPoint, isLegStart) == true)
            {

                GpxRoutePoint boundary = isLegStart ? route.RoutePoints.First() : route.RoutePoints.Last();


                // Distance from the waypoint to the track's first or last point. For example, a
                // point 1.4 km away gives 1400 m and is bridged because it lies within 2000 m.
                double legyDistanceNew = GetDistanceMeters(boundary, wayPoint);
                bool withinFallback = !double.IsNaN(legyDistanceNew) && legyDistanceNew <= RoutePointMatchFallbackMaxDistanceMeters;
                // With the diagnostic switch set to true, any measurable distance above 2000 m is
                // accepted too. The refusal trace after the next if is then reached only when the
                // boundary distance is NaN.
                if (DiagnoseAssignCalculatedRouteRegardlessOfDistance == true && withinFallback == false && double.IsNaN(legyDistanceNew) == false)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "*** DIAGNOSE AKTIV *** Die Schranke von {0} m wird UEBERGANGEN: {1} liegt {2} vom {3} der berechneten Strecke entfernt, die Strecke wird trotzdem zugeordnet und gezeichnet. Das ist KEIN gueltiges Ergebnis - die gezeichnete Linie beginnt dort, wo die Routing-Engine mangels Kartenmaterial die naechste bekannte Strasse gefunden hat, nicht beim Wegpunkt. Schalter: RoutingManager.DiagnoseAssignCalculatedRouteRegardlessOfDistance.",
                        RoutePointMatchFallbackMaxDistanceMeters.ToString("0", System.Globalization.CultureInfo.InvariantCulture),
                        DescribeWayPointForTrace(wayPoint),
                        FormatMeters(legyDistanceNew),
                        isLegStart ? "Anfang" : "Schluss"), "Warning");
                    withinFallback = true;
                }
                if (withinFallback)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                  "RoutingManager.GetRoutePointRangeIterativeSearch: Kein Punkt des durchsuchten Teils der berechneten Strecke liegt naeher als {1} m an {0}. Weil er der {2} des Teilstuecks ist, fuer das gerechnet wurde, wird der {2} der berechneten Strecke genommen - ueberbrueckt werden {3} (erlaubt bis {4} m). Der Wegpunkt selbst bleibt unveraendert; die Luecke wird dem Nutzer gemeldet. {5}.",
                                                  DescribeWayPointForTrace(wayPoint),
                                                  RoutePointMatchMaxDistanceMeters.ToString("0", System.Globalization.CultureInfo.InvariantCulture),
                                                  isLegStart ? "Anfang" : "Schluss",
                                                  FormatMeters(legyDistanceNew),
                                                  RoutePointMatchFallbackMaxDistanceMeters.ToString("0", System.Globalization.CultureInfo.InvariantCulture),
                                                  DescribeRouteForTrace(route)), "Warning");
                    // A bridged boundary is recorded with the bridged distance, and the method
                    // returns before the WayPointTooFarFromRoute entry at the end is added.
                    if (issues != null)
                    {
                        issues.Add(isLegStart == true ? RoutePointRangeFailure.WayPointBridgedToRouteStart : RoutePointRangeFailure.WayPointBridgedToRouteEnd, wayPoint, legyDistanceNew);
                    }
                    return boundary;
                }
                TraceRangeFailure(string.Format("Der Rueckfall auf den {0} der berechneten Strecke greift NICHT: zu ueberbruecken waeren {1}, erlaubt sind hoechstens {2} m. Die Routing-Engine hat den Wegpunkt an einer weit entfernten Strasse gefangen - die installierten Routingdaten decken seine Umgebung offenbar nicht ab (typisch, wenn der Wegpunkt in einem Land liegt, dessen Kartenpaket nicht installiert ist)", isLegStart ? "Anfang" : "Schluss", FormatMeters(GetDistanceMeters(isLegStart ? route.RoutePoints.First() : route.RoutePoints.Last(), wayPoint)), RoutePointMatchFallbackMaxDistanceMeters.ToString("0", System.Globalization.CultureInfo.InvariantCulture)), wayPoint, route, nearestMeters, RoutePointMatchMaxDistanceMeters);
            }
            else
            {
                TraceRangeFailure("Kein Punkt des durchsuchten Teils der berechneten Strecke liegt nahe genug an diesem Wegpunkt, und ein Rueckfall auf Anfang oder Schluss der Strecke ist hier NICHT zulaessig: Der Wegpunkt ist ein ZWISCHENwegpunkt des Teilstuecks, ueber seine Lage sagt der Anfang der Strecke nichts aus", wayPoint, route, nearestMeters, RoutePointMatchMaxDistanceMeters);
            }

            // Ohne Ersatz wird der Fall mit dem kleinsten gemessenen Abstand gemeldet.
            if (issues != null)
            {
                // Both refusal paths end here. The waypoint is recorded as too far away with its
                // nearest distance, which GetReportableDistanceMeters turns into NaN when it is
                // 1000 m or less.
                issues.Add(RoutePointRangeFailure.WayPointTooFarFromRoute, wayPoint, GetReportableDistanceMeters(nearestMeters));
            }

            // Null tells the caller to give up on this waypoint pair.
            return null;
        }

        /// <summary>
        /// Cuts out of one calculated track the points between currentPoint and nextPoint. The
        /// start is the track point nearest currentPoint, searched from where the tracker's last
        /// assigned stretch ended. The end is searched for nextPoint from an estimated position
        /// further along, then over the whole track, then through the boundary fallback. The found
        /// range is stored in the tracker so the next pair continues behind it. Null means no
        /// stretch for this pair; a range whose end does not lie after its start throws
        /// RouteAssignmentException.
        /// </summary>
        private static List<GpxRoutePoint> GetRoutePointRangeIterativeSearch(EditGpxRoutePointViewModel currentPoint,
                                                                             EditGpxRoutePointViewModel nextPoint,
                                                                             GpxRouteEx route,
                                                                             Models.RoutePointRangeTracker tracker,
                                                                             RouteViewModel routeViewModel,
                                                                             Models.RouteLeg routeLeg,
                                                                             RoutePointRangeIssues issues)
        {
            // Fewer than two points cannot form a stretch; this returns null without recording any
            // issue.
            if (route == null || route.RoutePoints.Any() == false || route.RoutePoints.Count < 2)
            {
                return null;
            }

            // Make sure that the distances from start are calculated
            if (route.RoutePoints.Any(p => p.DistanceFromStart.HasValue == false) == true)
            {
                route.CalculateDistanceFromStart();
            }

            // Always make sure that the route point indexes are created (needed for GetClosestPoint calculation)
            if (route.RoutePoints.Any(p => p.Index.HasValue == false) == true)
            {
                route.CreateRoutePointIndexes();
            }

            // Distance already assigned on this track, as stored in the tracker by SetDistance for
            // an earlier pair. It is compared in kilometres with the track's total length.
            double distance = tracker.GetDistance(route);
            if (distance > route.RoutePoints.Last().DistanceFromStart)
            {
                // Die bereits zugeordnete Strecke reicht weiter als der ganze berechnete Verlauf,
                // das naechste Teilstueck kann darin also nicht mehr vorkommen.
                TraceRangeFailure(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Die bereits zugeordnete Strecke ({0} km) ist laenger als die berechnete Strecke insgesamt ({1} km) - der Wegpunkt kann darin nicht mehr vorkommen. Das ist KEINE fehlende Kartenabdeckung, sondern eine Ungereimtheit zwischen Wegpunktliste und berechnetem Verlauf", distance.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture), route.RoutePoints.Last().DistanceFromStart.Value.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)), currentPoint, route, GetMinimumDistanceMeters(route.RoutePoints, currentPoint), double.NaN);
                // Recorded for currentPoint without a distance. AddWarningsTo turns all such cases
                // into one combined warning.
                issues?.Add(RoutePointRangeFailure.DistanceBeyondRouteEnd, currentPoint);
                return null;
            }

            // Continue the search behind the range that has already been assigned
            GpxRoutePoint lowerBound = tracker.GetUpperBound(route);
            // When the tracker returns no bound, the search starts at the track's first point.
            if (lowerBound == null)
            {
                lowerBound = route.RoutePoints.First();
            }

            // Skip uses the bound's Index as its position in RoutePoints, so the bound point
            // itself is searched again. For example, index 57 skips points 0 to 56.
            List<GpxRoutePoint> lowerBoundSearchPoints = route.RoutePoints.Skip(lowerBound.Index.Value).ToList();
            var lowerBoundComponentResult = lowerBoundSearchPoints.GetClosestPointIterativeSearch(currentPoint.RoutePoint, RoutePointMatchMaxDistanceMeters);
            // No point lies within 1000 m. Only a leg's first waypoint may be bridged to the track
            // start; in every other case the pair is abandoned.
            if (lowerBoundComponentResult == null)
            {
                lowerBoundComponentResult = TryMatchLegBoundary(route, lowerBoundSearchPoints, routeLeg, currentPoint, isLegStart: true, issues: issues);
                if (lowerBoundComponentResult == null)
                {
                    return null;
                }
            }
            lowerBound = lowerBoundComponentResult;

            // Straight-line gap between the two waypoints in kilometres, used to estimate how far
            // along the track the next waypoint lies.
            double distanceToUpperBound = Math.Abs(nextPoint.GetDistanceFrom(currentPoint));

            // First point at least that far beyond lowerBound. For example, a lowerBound at 3.2 km
            // and a gap of 1.5 km select the first point at or past 4.7 km. If no point is that
            // far along, upperBound is null and the search below covers the whole track.
            GpxRoutePoint upperBound = route.RoutePoints.FirstOrDefault(p => p.DistanceFromStart >= (lowerBound.DistanceFromStart + distanceToUpperBound));
            var upperBoundComponentResult = route.RoutePoints.Skip(upperBound == null ? 0 : upperBound.Index.Value).ToList().GetClosestPointIterativeSearch(nextPoint.RoutePoint, RoutePointMatchMaxDistanceMeters);
            if (upperBoundComponentResult == null)
            {
                // Ohne Treffer wird die ganze Strecke durchsucht, danach der Rueckfall versucht
                upperBoundComponentResult = route.RoutePoints.GetClosestPoint(nextPoint.RoutePoint, RoutePointMatchMaxDistanceMeters);
                if (upperBoundComponentResult == null)
                {
                    // Only the leg's last waypoint may be bridged, and only to the track end.
                    upperBoundComponentResult = TryMatchLegBoundary(route, route.RoutePoints.ToList(), routeLeg, nextPoint, isLegStart: false, issues: issues);
                    if (upperBoundComponentResult == null)
                    {
                        return null;
                    }
                }
            }
            upperBound = upperBoundComponentResult;

            // Liegt der Schluss nicht hinter dem Anfang, bricht der Rechenlauf ab (RouteAssignmentException)
            if (lowerBound.Index >= upperBound.Index || upperBound.GetDistanceFrom(lowerBound) <= 0)
            {
                TraceRangeFailure(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Die Zuordnung ergibt keinen gueltigen Abschnitt: Anfang liegt bei Punkt {0} ({1} km), Schluss bei Punkt {2} ({3} km), Abstand zwischen beiden {4}. Der Rechenlauf wird mit RouteAssignmentException abgebrochen",
                                                                 lowerBound.Index,
                                                                 lowerBound.DistanceFromStart.HasValue == false ? "?" : lowerBound.DistanceFromStart.Value.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                                                                 upperBound.Index,
                                                                 upperBound.DistanceFromStart.HasValue == false ? "?" : upperBound.DistanceFromStart.Value.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture),
                                                                 FormatMeters(upperBound.GetDistanceFrom(lowerBound) * RoutePointMatchMaxDistanceMeters)), currentPoint, route, GetMinimumDistanceMeters(route.RoutePoints, currentPoint), double.NaN);
                throw new RouteAssignmentException();
            }

            // Stores the end of this stretch for the track, where the next pair's GetDistance and
            // GetUpperBound read it back. This happens before the length check, so even a stretch
            // that is too short moves the search forward.
            tracker.SetDistance(route, upperBound.DistanceFromStart.Value, lowerBound, upperBound);

            // The range includes both bounds, so consecutive stretches can share their boundary
            // point.
            var calculatedPointsList = route.RoutePoints.GetRangeInclUpper(lowerBound.Index.Value, upperBound.Index.Value);
            if (calculatedPointsList.IsNullOrEmpty() == false)
            {
                double totalDistance = Helpers.GpxPointHelper.GetTotalDistance(calculatedPointsList);
                // For example, a stretch totalling 0.004 km (4 m) is reported as SegmentTooShort
                // and not attached.
                if (totalDistance < MinimumRangeDistanceKilometres)
                {
                    TraceRangeFailure(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Zwischen diesem und dem folgenden Wegpunkt liegen nur {0} berechnete Strecke - weniger als die geforderten {1} m. Die beiden Wegpunkte liegen vermutlich uebereinander", FormatMeters(totalDistance * RoutePointMatchMaxDistanceMeters), 10.0.ToString("0", System.Globalization.CultureInfo.InvariantCulture)), currentPoint, route, GetMinimumDistanceMeters(route.RoutePoints, currentPoint), double.NaN);
                    issues?.Add(RoutePointRangeFailure.SegmentTooShort, currentPoint);
                    return null;
                }

                return calculatedPointsList;
            }

            return null;
        }

        /// <summary>
        /// Calculates curved route based on the selected points.
        /// </summary>
        public async Task CalculateRoute(RouteViewModel routeViewModel, RoutingTypeEnum routingType, TravelModeEnum travelMode, RoutingPreferenceEnum routingPreference, string avoids, int averageSpeed)
        {
            // Calculation driven by explicit routing settings instead of a stored profile. A
            // temporary profile is built from the arguments, departure is the current time, and
            // stretches are matched as in the main overload. It skips snapping, elevation, the
            // offline checks and the completion message, and every exception, including assignment
            // failures, is only traced.
            if (routeViewModel == null || routeViewModel.RoutePoints.Count < 2)
            {
                return;
            }

            try
            {
                if(Managers.LicenseManager.Current.CheckFreeEditionAndCredits() == true)
                {
                    return;
                }

                // The progress maximum is the number of waypoint pairs, so 5 waypoints give a
                // maximum of 4.
                Managers.ProgressInfoManager.Current.Open(MainViewModel.Parent, 0, routeViewModel.RoutePoints.Count - 1, 0, Properties.Resources.Progress_CalculatingCurvyRoute ?? "", true, "CalculateRoute");
                routeViewModel.ClearWarnings();

                RoutingProfileViewModel routingProfile = new RoutingProfileViewModel()
                {
                    RoutingType = routingType,
                    RoutingTravelMode = travelMode,
                    RoutingPreferenceEnum = routingPreference,
                    RoutingAverageDrivingSpeed = averageSpeed,
                    RoutingAvoids = avoids,
                };

                IRoutingProvider routingProvider = RoutingProviders.FirstOrDefault(r => r.RoutingType == routingProfile.RoutingType);
                if (routingProvider == null)
                {
                    throw new NotSupportedException(string.Format("Route resolver not found: {0}", routingProfile.RoutingType));
                }

                // The route's own time type is passed on, with the default used when the route has
                // none.
                GpxTimeType timeType = routeViewModel.TimeType.HasValue == true ? routeViewModel.TimeType.Value : default(GpxTimeType);

                // Berechnung ab dem aktuellen Zeitpunkt
                List<Models.RouteLeg> routeLegs = await routingProvider.CalculateRouteLegsAsync(routeViewModel, routingProfile, DateTime.Now, timeType);

                if (routeLegs.IsNullOrEmpty() == false)
                {
                    RoutePointRangeIssues rangeIssues = new RoutePointRangeIssues();
                    foreach (var routeLeg in routeLegs)
                    {
                        foreach (EditGpxRoutePointViewModel routePoint in routeLeg.RoutePoints)
                        {
                            EditGpxRoutePointViewModel nextPoint = routeLeg.RoutePoints.GetNext(routePoint);
                            if (nextPoint != null)
                            {
                                // A new tracker is created for every waypoint pair here, so no end
                                // position from an earlier pair is carried over into the next
                                // search.
                                Models.RoutePointRangeTracker tracker = new Models.RoutePointRangeTracker(routeLeg.Routes);
                                foreach (var calculatedRoute in routeLeg.Routes)
                                {
                                    var calculatedRoutePointsList = GetRoutePointRangeIterativeSearch(routePoint, nextPoint, calculatedRoute, tracker, routeViewModel, routeLeg, rangeIssues);

                                    // Run this only if there is a something in the list
                                    if (calculatedRoutePointsList.IsNullOrEmpty() == false)
                                    {
                                        // The start time is the stretch's first point time, or the
                                        // default date when it has none. The durations are those
                                        // of the whole calculated track, or zero when they are
                                        // absent.
                                        GpxRouteEx fullCalculatedRoute = new GpxRouteEx(
                                            calculatedRoutePointsList,
                                            routingProfile.RoutingDistanceUnit,
                                            calculatedRoutePointsList.FirstOrDefault().Time.HasValue == true ? calculatedRoutePointsList.First().Time.Value : default(DateTime),
                                            calculatedRoute.TimeType.HasValue == true ? calculatedRoute.TimeType.Value : default(GpxTimeType),
                                            calculatedRoute.Duration.HasValue == true ? calculatedRoute.Duration.Value.TotalSeconds : 0,
                                            calculatedRoute.DurationWithTraffic.HasValue == true ? calculatedRoute.DurationWithTraffic.Value.TotalSeconds : 0);

                                        CalculatedRouteViewModel calculatedRouteViewModel = new CalculatedRouteViewModel(fullCalculatedRoute, null, routePoint.Color);

                                        // As in the main overload, stretches equal to an attached
                                        // one are skipped, and a null CalculatedRoutes list adds
                                        // nothing.
                                        if (routePoint.CalculatedRoutes?.Any(r => r.Matches(calculatedRouteViewModel)) == false)
                                        {
                                            routePoint.CalculatedRoutes.Add(calculatedRouteViewModel);
                                        }

                                        if (routePoint.CurrentCalculatedRoute == null)
                                        {
                                            routePoint.CurrentCalculatedRoute = routePoint.CalculatedRoutes.FirstOrDefault();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Die gesammelten Faelle als Warnungen an die Wegpunkte uebertragen.
                    rangeIssues.AddWarningsTo(routeViewModel);
                }

                // Berechnete Routen neu nummerieren.
                routeViewModel.RenumberCalculatedRoutes();

                // Only success is reported here; failures are traced in the catch and send no
                // progress message.
                Messenger.Default.Send(new CalculateRouteProgressMessage(routeViewModel, CalculateRouteStatus.Success));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("RouteEditorViewModel.CalculateCurvedRoute failed: {0}", ex), "Error");
            }
            finally
            {
                Managers.ProgressInfoManager.Current.Close(false, "CalculateRoute");
            }
        }

        /// <summary>
        /// Handles the completion message sent by CalculateRoute's finally block. It validates the
        /// route against CurrentRouteTimeType, then works on the main window's dispatcher. Warnings
        /// are shown only when routing results are enabled and either the results view is visible
        /// or validation found nothing calculated; a route without warnings closes an unpinned
        /// results view. Finally it raises change notifications for the route properties that
        /// depend on the calculated routes.
        /// </summary>
        private void OnCalculateSegmentComplete(CalculateSegmentCompleteMessage message)
        {
            ValidateRoutingSegments(message.Route);

            // When results are disabled but warnings exist, neither branch runs and the results
            // view is left as it is.
            if (MainViewModel.IsShowRoutingResultsEnabled == true && message.Route.HasWarnings == true)
            {
                bool nothingCalculated = message.Route.LastValidationFoundNothingCalculated;
                MainViewModel.GetMainWindow().Dispatcher.Invoke(new Action(() =>
                {
                    if (MainViewModel.RoutingResultsViewModel.IsVisible == true || nothingCalculated == true)
                    {
                        MainViewModel.RoutingResultsViewModel.ShowWarnings(message.Route);
                    }
                }));
            }
            else if (message.Route.HasWarnings == false)
            {
                MainViewModel.GetMainWindow().Dispatcher.Invoke(new Action(() =>
                {
                    if (MainViewModel.RoutingResultsViewModel.IsPinned == false)
                    {
                        MainViewModel.RoutingResultsViewModel.CloseView();
                    }
                }));
            }

            message.Route.OnPropertyChanged(nameof(RouteViewModel.HasWarnings));
            message.Route.OnPropertyChanged(nameof(RouteViewModel.CanCreateRoutingOverlay));
            message.Route.OnPropertyChanged(nameof(RouteViewModel.Arrival));
            message.Route.OnPropertyChanged(nameof(RouteViewModel.ArrivalDisplayText));
            message.Route.OnPropertyChanged(nameof(RouteViewModel.AlternativeRoutesCount));
            message.Route.OnPropertyChanged(nameof(RouteViewModel.HasAlternatives));
            message.Route.OnPropertyChanged(nameof(RouteViewModel.AlternativeRouteIndexDisplayText));
        }



        /// <summary>
        /// Uses whatever time type is currently set on the manager.
        /// </summary>
        private void ValidateRoutingSegments(RouteViewModel route)
        {
            route.ValidateRoutingSegments(CurrentRouteTimeType);
        }

        /// <summary>
        /// Sammelt die Abweichungen zwischen Wegpunkten und berechnetem Verlauf und uebertraegt sie als Warnungen an die Wegpunkte.
        /// </summary>
        private class RoutePointRangeIssues
        {
            /// <summary>
            /// One entry per failure kind and waypoint object. It is filled during matching and
            /// read once by AddWarningsTo at the end of a run.
            /// </summary>
            private readonly List<RoutePointRangeIssue> entries = new List<RoutePointRangeIssue>();

            /// <summary>
            /// Overload for failures without a distance; NaN marks the distance as unknown.
            /// </summary>
            public void Add(RoutingManager.RoutePointRangeFailure failure, EditGpxRoutePointViewModel routePoint)
            {
                Add(failure, routePoint, double.NaN);
            }

            // Derselbe Fall am selben Wegpunkt wird nur einmal gesammelt; der groesste Abstand wird behalten.
            public void Add(RoutingManager.RoutePointRangeFailure failure, EditGpxRoutePointViewModel routePoint, double distanceMeters)
            {
                if (routePoint == null)
                {
                    return;
                }

                // A repeated report of the same kind for the same waypoint only updates the
                // distance. For example, 1500 then 2300 keeps 2300, and a later 1800 or NaN leaves
                // it unchanged; an existing NaN is replaced by any number.
                var existing = entries.FirstOrDefault(e => e.Failure == failure && ReferenceEquals(e.RoutePoint, routePoint));
                if (existing != null)
                {
                    if (double.IsNaN(distanceMeters) == false && (double.IsNaN(existing.DistanceMeters) == true || distanceMeters > existing.DistanceMeters))
                    {
                        existing.DistanceMeters = distanceMeters;
                    }
                }
                else
                {
                    entries.Add(new RoutePointRangeIssue { Failure = failure, RoutePoint = routePoint, DistanceMeters = distanceMeters });
                }
            }

            /// <summary>
            /// Turns the collected entries into warnings in a fixed order of failure kinds, and
            /// waypoints that already have persisted warnings get nothing. The three distance kinds
            /// give each waypoint its own warning. DistanceBeyondRouteEnd and SegmentTooShort each
            /// give one combined warning, naming every affected waypoint and attached to the
            /// lowest-numbered one. An exception is traced and ends the remaining kinds.
            /// </summary>
            public void AddWarningsTo(RouteViewModel routeViewModel)
            {
                if (routeViewModel == null || entries.Count == 0)
                {
                    return;
                }

                try
                {
                    // This order decides the sequence in which warnings are added to a waypoint
                    // affected by several kinds.
                    RoutingManager.RoutePointRangeFailure[] order =
                    {
                        RoutingManager.RoutePointRangeFailure.WayPointTooFarFromRoute,
                        RoutingManager.RoutePointRangeFailure.WayPointBridgedToRouteStart,
                        RoutingManager.RoutePointRangeFailure.WayPointBridgedToRouteEnd,
                        RoutingManager.RoutePointRangeFailure.DistanceBeyondRouteEnd,
                        RoutingManager.RoutePointRangeFailure.SegmentTooShort
                    };

                    foreach (RoutingManager.RoutePointRangeFailure failure in order)
                    {
                        // Nur Wegpunkte, die noch keine gespeicherten Warnungen haben.
                        var affected = entries.Where(e => e.Failure == failure && e.RoutePoint.PersistedWarnings.Count == 0).OrderBy(e => e.RoutePoint.Number).ToList();
                        if (affected.Count == 0)
                        {
                            continue;
                        }

                        if (HasOwnDistance(failure) == true)
                        {
                            // Je betroffenen Wegpunkt ein eigener Eintrag - mit seiner eigenen Entfernungsangabe.
                            foreach (RoutingManager.RoutePointRangeIssues.RoutePointRangeIssue entry in affected)
                            {
                                entry.RoutePoint.AddWarning(BuildText(entry), BuildHint(failure));
                            }
                            continue;
                        }

                        // Sammeleintrag am ersten betroffenen Wegpunkt.
                        affected.First().RoutePoint.AddWarning(BuildText(failure, affected), BuildHint(failure));
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("RoutePointRangeIssues.AddWarningsTo failed: {0}", ex), "Error");
                }
            }

            /// <summary>
            /// True for the kinds whose text carries a per-waypoint distance, namely the ones that
            /// get one warning per waypoint.
            /// </summary>
            private static bool HasOwnDistance(RoutingManager.RoutePointRangeFailure failure)
            {
                return failure == RoutingManager.RoutePointRangeFailure.WayPointTooFarFromRoute || failure == RoutingManager.RoutePointRangeFailure.WayPointBridgedToRouteStart || failure == RoutingManager.RoutePointRangeFailure.WayPointBridgedToRouteEnd;
            }

            /// <summary>
            /// A waypoint without a location is described with latitude and longitude 0.
            /// </summary>
            private static DorsaTia.Helpers.OfflineWaypoint ToWaypoint(RoutingManager.RoutePointRangeIssues.RoutePointRangeIssue entry)
            {
                var routePoint = entry.RoutePoint;
                var point = routePoint.RoutePoint;
                return DorsaTia.Helpers.OfflineRoutingCoverage.FromRoutePoint(routePoint.Number, routePoint.Name, point != null ? point.Latitude : 0d, point != null ? point.Longitude : 0d);
            }

            /// <summary>
            /// Text for a single waypoint. Bridged kinds show the bridged distance; any other kind,
            /// which here can only be WayPointTooFarFromRoute, shows the 1000 m limit and the
            /// measured distance.
            /// </summary>
            private static string BuildText(RoutingManager.RoutePointRangeIssues.RoutePointRangeIssue entry)
            {
                var point = DorsaTia.Helpers.OfflineRoutingCoverage.Describe(ToWaypoint(entry));
                switch (entry.Failure)
                {
                    case RoutingManager.RoutePointRangeFailure.WayPointBridgedToRouteStart:
                        return String.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Routing_WayPointBridgedToRouteStart, point, FormatBridgedDistanceText(entry.DistanceMeters));
                    case RoutingManager.RoutePointRangeFailure.WayPointBridgedToRouteEnd:
                        return String.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Routing_WayPointBridgedToRouteEnd, point, FormatBridgedDistanceText(entry.DistanceMeters));
                    default:
                        return String.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Routing_WayPointNotOnCalculatedRoute, point, RoutePointMatchMaxDistanceMeters.ToString("0", System.Globalization.CultureInfo.CurrentCulture), FormatDistanceText(entry.DistanceMeters));
                }
            }

            // Der Sammeleintrag fuehrt die betroffenen Wegpunkte namentlich auf.
            private static string BuildText(RoutingManager.RoutePointRangeFailure failure, IReadOnlyList<RoutingManager.RoutePointRangeIssues.RoutePointRangeIssue> affected)
            {
                // Waypoints are listed in the order given, which AddWarningsTo sorts by number.
                // Any kind other than SegmentTooShort gets the route-mismatch text.
                var points = new List<DorsaTia.Helpers.OfflineWaypoint>();
                foreach (RoutingManager.RoutePointRangeIssues.RoutePointRangeIssue entry in affected)
                {
                    points.Add(ToWaypoint(entry));
                }
                var names = DorsaTia.Helpers.OfflineRoutingCoverage.Join(points);

                if (failure == RoutingManager.RoutePointRangeFailure.SegmentTooShort)
                {
                    return String.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Routing_SegmentTooShort, names);
                }

                return String.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Routing_RouteDoesNotMatchWayPoints, names);
            }

            // Abstand lesbar formatiert: unter 10 km in Metern, sonst in Kilometern. Null, wenn nicht messbar.
            private static string FormatDistanceOrNull(double meters)
            {
                // Examples: 850 gives "850 m"; 9999.6 gives "10000 m" because the test uses the
                // unrounded value; 15000 gives "15.0 km" with the current culture's separator.
                // Negative values return null.
                if (double.IsNaN(meters) || double.IsInfinity(meters) || meters < 0)
                {
                    return null;
                }

                if (meters < 10000)
                {
                    return meters.ToString("0", System.Globalization.CultureInfo.CurrentCulture) + " m";
                }

                return (meters / RoutePointMatchMaxDistanceMeters).ToString("0.0", System.Globalization.CultureInfo.CurrentCulture) + " km";
            }

            /// <summary>
            /// Unknown distances appear in the warning as "&gt; 1000 m".
            /// </summary>
            private static string FormatDistanceText(double meters)
            {
                string formatted = FormatDistanceOrNull(meters);
                if (formatted != null)
                {
                    return formatted;
                }
                return String.Format(System.Globalization.CultureInfo.CurrentCulture, "> {0} m", RoutePointMatchMaxDistanceMeters.ToString("0", System.Globalization.CultureInfo.CurrentCulture));
            }

            /// <summary>
            /// Unknown bridged distances appear as "&lt; 2000 m", the fallback limit.
            /// </summary>
            private static string FormatBridgedDistanceText(double meters)
            {
                string formatted = FormatDistanceOrNull(meters);
                if (formatted != null)
                {
                    return formatted;
                }
                return String.Format(System.Globalization.CultureInfo.CurrentCulture, "< {0} m", RoutePointMatchFallbackMaxDistanceMeters.ToString("0", System.Globalization.CultureInfo.CurrentCulture));
            }

            /// <summary>
            /// SegmentTooShort has no hint (null), and WayPointTooFarFromRoute falls through to the
            /// default hint.
            /// </summary>
            private static string BuildHint(RoutingManager.RoutePointRangeFailure failure)
            {
                switch (failure)
                {
                    case RoutingManager.RoutePointRangeFailure.DistanceBeyondRouteEnd:
                        return Resources.Hint_ReduceNumberOfWaypoints;
                    case RoutingManager.RoutePointRangeFailure.SegmentTooShort:
                        return null;
                    case RoutingManager.RoutePointRangeFailure.WayPointBridgedToRouteStart:
                    case RoutingManager.RoutePointRangeFailure.WayPointBridgedToRouteEnd:
                        return Resources.Routing_WayPointBridgedToRoute_Hint;
                    default:
                        return Resources.Routing_WayPointNotOnCalculatedRoute_Hint;
                }
            }

            /// <summary>
            /// Mutable record of one collected case. DistanceMeters is NaN when nothing was
            /// measured.
            /// </summary>
            private class RoutePointRangeIssue
            {
                public RoutingManager.RoutePointRangeFailure Failure { get; set; }

                public EditGpxRoutePointViewModel RoutePoint { get; set; }

                public double DistanceMeters { get; set; }
            }
        }

        /// <summary>
        /// Kinds of matching failure. Their numeric values follow the same sequence as the order
        /// array in AddWarningsTo.
        /// </summary>
        private enum RoutePointRangeFailure
        {
            WayPointTooFarFromRoute = 0,
            WayPointBridgedToRouteStart = 1,
            WayPointBridgedToRouteEnd = 2,
            DistanceBeyondRouteEnd = 3,
            SegmentTooShort = 4,
        }
        #endregion
    }
}
