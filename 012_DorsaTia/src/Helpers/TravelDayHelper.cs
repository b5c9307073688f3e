/*
 * Splits a calculated route into several day-long routes and builds the previews that describe
 * such a split. Both SplitRoute overloads use the same loop: clone the route as a "tail", cut off
 * its first stretch at a distance threshold with SplitRouteAtGpxRoutePointAsync, re-measure the
 * remaining tail so its distances restart at zero, and repeat. The resulting pieces get
 * consecutive start days and are appended to the main view model's route list, while the original
 * route stays current. One overload takes per-day distances from previews built by
 * CalculateSplittedRoutes; the other derives a single daily distance from a TravelDayOption.
 * Cutting a leg relies on ProcessTail and ProcessHead, which attach a copy of the cut leg and trim
 * it with CutTail or CutHead.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;
using DorsaTia.Routing;
using DorsaTia.Views;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Holds only static methods and no fields, so no state is kept between calls.
    /// </summary>
    public class TravelDayHelper
    {
        /// <summary>
        /// Splits the route at the per-day distances of the previews, in list order, and appends
        /// every non-empty piece to mainViewModel.Routes as a separate dated day route.
        /// </summary>
        public static async Task SplitRoute(MainViewModel mainViewModel, RouteViewModel route, List<SplittedRoutePreview> splittedRoutePreviews)
        {
            try
            {
                // One waypoint without a calculated leg is tolerated; with two or more the method
                // returns without splitting and without opening the progress dialog.
                if (route.RoutePoints.Count(p => !p.HasCalculatedRoute) > 1)
                {
                    // Routes splitting with auto-fix not implemented yet
                    return;
                }

                if (splittedRoutePreviews.IsNullOrEmpty())
                {
                    return;
                }

                // Every calculated point must carry a time; otherwise the method returns before
                // any work is done.
                if (route.CalculatedPoints.Any(p => !p.Time.HasValue))
                {
                    return;
                }

                // The progress dialog is keyed "SplitRoute"; the same key is used by
                // IncrementProgress and by Close in the finally block, so the dialog is closed
                // even when a later step throws.
                ProgressInfoManager.Current.Open(mainViewModel.Parent as Window,
                    0, 50, 1, Properties.Resources.Text_ProcessingRoutes, null, "SplitRoute");

                List<RouteViewModel> partialRoutes = new List<RouteViewModel>();
                // Splitting works on a clone, so the original route remains unchanged in the list.
                // Metrics are computed first so that DistanceFromStart is measured from the
                // clone's own start.
                RouteViewModel tail = route.Clone(null);
                await tail.CalculateMetricsAsync();

                foreach (SplittedRoutePreview splittedPreview in splittedRoutePreviews)
                {
                    // Each preview Distance is a single day's length, not a cumulative one. This
                    // works because the tail is re-measured after every cut. Example: previews
                    // 300, 300 and 350 on a 950 km route cut at about 300 km, then about 300 km
                    // into the remaining 650 km.
                    GpxRoutePoint splitPoint = tail.CalculatedPoints.FirstOrDefault(p => p.DistanceFromStart >= splittedPreview.Distance);
                    if (splitPoint != null)
                    {
                        Tuple<RouteViewModel, RouteViewModel> splitRoutes = await SplitRouteAtGpxRoutePointAsync(tail, splitPoint);
                        if (splitRoutes != null)
                        {
                            partialRoutes.Add(splitRoutes.Item1);
                            tail = splitRoutes.Item2;
                            // Re-measuring resets DistanceFromStart on the new tail. Without it,
                            // the next preview distance would be compared against distances from
                            // the original start.
                            await tail.CalculateMetricsAsync();

                            ProgressInfoManager.Current.IncrementProgress("SplitRoute");
                        }
                    }
                    else
                    {
                        // No point reaches the preview distance, so the remaining tail is shorter
                        // than this day; it is kept as the last piece if it has any length.
                        if (tail.Distance > 0)
                        {
                            partialRoutes.Add(tail);
                        }
                    }
                }
                // Contains prevents adding the tail a second time when the else branch above
                // already added it.
                if (tail.Distance > 0 && !partialRoutes.Contains(tail))
                {
                    partialRoutes.Add(tail);
                }

                // StartDate is static state of the options view model; .Value throws when it is
                // unset, and that exception ends in the catch below.
                DateTime startDate = TraveldayOptionsViewModel.StartDate.Value;
                int n = 1;

                // Pieces without calculated points are skipped, so they receive no name, date or
                // colour and are not added.
                foreach (RouteViewModel routeVM in partialRoutes.Where(r => r.HasCalculatedPoints))
                {
                    routeVM.CalculatedPoints.ToList().ForEach(p => p.Elevation = null);

                    await routeVM.CalculateMetricsAsync();
                    routeVM.UpdateDuration();
                    // The first piece departs on startDate, and each following piece one day
                    // later, because startDate advances at the end of the loop.
                    routeVM.SetStart(startDate, GpxTimeType.Departure);

                    // n++ is evaluated inside this Name format, so the Description on the next
                    // line receives n already advanced by one.
                    routeVM.Name = string.Format("{0} - {1} - #{2}", route.Name, routeVM.Start.Value.Date.ToShortDateString(), n++);
                    routeVM.Description = string.Format("Route: {0}\nDay {1} of {2}\nStart:{3} - {4}",
                        route.Name, n, partialRoutes.Count, routeVM.Start.Value.ToShortDateString(), routeVM.Start.Value.ToShortTimeString());
                    routeVM.SortingId = MainViewModel.Current.GetRouteNextSortingId();

                    // The colour is chosen against the current route list before this piece is
                    // added, so each piece is picked with the previously added pieces already in
                    // the list.
                    routeVM.Color = ColorHelper.GetNewRouteColor(mainViewModel.Routes);
                    mainViewModel.Routes.Add(routeVM);
                    startDate = startDate.AddDays(1);
                }

                // After all pieces are added, selection is cleared and the original route is made
                // current again. The property-change notification refreshes anything bound to the
                // route sorting.
                RouteViewModel.ClearSelection(mainViewModel.Routes);
                mainViewModel.CurrentRoute = route;
                mainViewModel.OnPropertyChanged("SelectedRouteSorting");
            }
            catch (Exception ex)
            {
                // Exceptions are only traced, not rethrown, so callers always see a completed
                // task.
                Trace.WriteLine(string.Format("TravelDayHelper.SplitRoute failed. {0}", ex), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "SplitRoute");
            }
        }

        /// <summary>
        /// Builds TravelDay entries from one, two or three integer distances parsed from a string.
        /// Every start and end point is looked up on the reference points from GetReferencePoints
        /// by their cumulative DistanceFromStart.
        /// </summary>
        private static List<TravelDay> GetTravelDays(RouteViewModel route, string splittingValues)
        {
            List<TravelDay> travelDays = new List<TravelDay>();
            List<double> splittingList = new List<double>();

            // Unlike GetSplitValues, '/' also counts as a separator here. Entries that are not
            // integers are dropped.
            string[] splittedString = splittingValues.Split(new char[] { ',', '|', ' ', '/', ':', ';', '-' }, StringSplitOptions.RemoveEmptyEntries);
            if (splittedString.Length > 0)
            {
                foreach (string s in splittedString)
                {
                    int n = 0;
                    if (int.TryParse(s, out n))
                    {
                        splittingList.Add(n);
                    }
                }
            }
            // The number of parsed values chooses the scheme; four or more values match no case,
            // and an empty list is returned.
            switch (splittingList.Count)
            {
                case 0:
                    // No parseable integer was found.
                    throw new InvalidCastException();
                case 1:
                    // With a single value, every day has that length. Example: 950 km with 300
                    // gives Ceiling(3.17) = 4 days; day 4 ends at or beyond 1200 km, so no point
                    // is found and the fallback below applies.
                    int numberOfTravelDays = (int)Math.Ceiling(route.Distance / splittingList.First());
                    int dayIndex = 1;
                    while (numberOfTravelDays-- > 0)
                    {
                        TravelDay travelDay = new TravelDay()
                        {
                            DayNumber = dayIndex,
                            Name = string.Format("{0} #{1}", route.Name, dayIndex),
                            Distance = splittingList.First(),
                            StartPoint = GetReferencePoints(route).FirstOrDefault(p => p.DistanceFromStart >= (dayIndex - 1) * splittingList.First()),
                            EndPoint = GetReferencePoints(route).FirstOrDefault(p => p.DistanceFromStart >= dayIndex * splittingList.First())
                        };
                        // A day whose end distance lies past the route's last reference point ends
                        // at the last calculated point.
                        if (travelDay.EndPoint == null)
                        {
                            travelDay.EndPoint = route.CalculatedPoints.Last();
                        }

                        travelDays.Add(travelDay);
                        dayIndex++;
                    }
                    break;
                // Two values give exactly two days. The first day runs from the first calculated
                // point to the first reference point at or beyond the first value.
                case 2:
                    travelDays.Add(new TravelDay()
                    {
                        DayNumber = 1,
                        Name = string.Format("{0} #{1}", route.Name, 1),
                        Distance = splittingList.First(),
                        StartPoint = route.CalculatedPoints.First(),
                        EndPoint = GetReferencePoints(route).FirstOrDefault(p => p.DistanceFromStart >= splittingList.First())
                    });
                    travelDays.Add(new TravelDay()
                    {
                        DayNumber = 2,
                        Name = string.Format("{0} #{1}", route.Name, 2),
                        Distance = splittingList.Last(),
                        StartPoint = GetReferencePoints(route).FirstOrDefault(p => p.DistanceFromStart >= splittingList.First()),
                        EndPoint = GetReferencePoints(route).LastOrDefault(p => p.DistanceFromStart >= splittingList.Sum())
                    });
                    break;
                case 3:
                    // With three values: a first day, middle days and a last day. Example: 1000 km
                    // with 200/250/150 leaves 650 km, Ceiling(650 / 250) = 3 middle days, so 5
                    // days in total.
                    double remainingDistance = route.Distance - (splittingList.First() + splittingList.Last());
                    int numberOfTravelDaysBetween = (int)Math.Ceiling(remainingDistance / splittingList.ElementAt(1)) + 2;
                    // n keeps the total day count so that the loop can recognise the last day,
                    // since numberOfTravelDaysBetween counts down.
                    int n = numberOfTravelDaysBetween;

                    dayIndex = 1;
                    while (numberOfTravelDaysBetween-- > 0)
                    {
                        TravelDay travelDay = null;
                        double splitValue = 0.0;
                        if (dayIndex == 1)
                        {
                            splitValue = splittingList.First();
                            travelDay = new TravelDay()
                            {
                                DayNumber = dayIndex,
                                Name = string.Format("{0} #{1}", route.Name, dayIndex),
                                Distance = splitValue,
                                StartPoint = GetReferencePoints(route).FirstOrDefault(p => p.DistanceFromStart >= (dayIndex - 1) * splitValue),
                                EndPoint = GetReferencePoints(route).FirstOrDefault(p => p.DistanceFromStart >= dayIndex * splitValue)
                            };
                        }
                        else if (dayIndex > 1 && dayIndex < n)
                        {
                            // Middle days use the second value. Their bounds are multiples of it
                            // offset by the distance at which the first day ended.
                            splitValue = splittingList.ElementAt(1);
                            travelDay = new TravelDay()
                            {
                                DayNumber = dayIndex,
                                Name = string.Format("{0} #{1}", route.Name, dayIndex),
                                Distance = splitValue,
                                StartPoint = GetReferencePoints(route).FirstOrDefault(p => p.DistanceFromStart >= ((dayIndex - 1) * splitValue) + travelDays.First().EndPoint.DistanceFromStart),
                                EndPoint = GetReferencePoints(route).FirstOrDefault(p => p.DistanceFromStart >= (dayIndex * splitValue) + travelDays.First().EndPoint.DistanceFromStart)
                            };
                        }
                        else if (dayIndex == n)
                        {
                            // The last day is anchored to the route end: it starts at the first
                            // reference point within the last value of the end and finishes at the
                            // final reference point.
                            splitValue = splittingList.Last();
                            travelDay = new TravelDay()
                            {
                                DayNumber = dayIndex,
                                Name = string.Format("{0} #{1}", route.Name, dayIndex),
                                Distance = splitValue,
                                StartPoint = GetReferencePoints(route).FirstOrDefault(p => p.DistanceFromStart >= route.Distance - splitValue),
                                EndPoint = GetReferencePoints(route).LastOrDefault()
                            };
                        }
                        else
                        {
                            // dayIndex runs from 1 to n, and each such value is matched by one of
                            // the branches above.
                            throw new InvalidProgramException();
                        }

                        // Same fallback as in the single-value case, applied to every day of this
                        // scheme.
                        if (travelDay.EndPoint == null)
                        {
                            travelDay.EndPoint = route.CalculatedPoints.Last();
                        }

                        travelDays.Add(travelDay);
                        dayIndex++;
                    }
                    break;
            }

            return travelDays;
        }

        /// <summary>
        /// Parses integers separated by comma, pipe, space, colon, semicolon or hyphen. Non-integer
        /// entries are dropped; null or empty input gives an empty list. Example: "300, 250;x"
        /// gives [300, 250].
        /// </summary>
        private static List<int> GetSplitValues(string splittingValues)
        {
            List<int> values = new List<int>();
            if (!string.IsNullOrEmpty(splittingValues))
            {
                string[] splittedString = splittingValues.Split(new char[] { ',', '|', ' ', ':', ';', '-' }, StringSplitOptions.RemoveEmptyEntries);
                if (splittedString.Length > 0)
                {
                    foreach (string s in splittedString)
                    {
                        int number = 0;
                        if (int.TryParse(s, out number))
                        {
                            values.Add(number);
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Splits the route into day routes of a single daily distance derived from the option,
        /// continuing until the remaining tail fits into one day.
        /// </summary>
        public static async Task SplitRoute(MainViewModel mainViewModel, RouteViewModel route, TravelDayOption travelDayOption)
        {
            try
            {
                if (route.RoutePoints.Count(p => !p.HasCalculatedRoute) > 1)
                {
                    // Routes splitting with auto-fix not implemented yet
                    return;
                }

                // A set maximum distance longer than the route shows a hint and ends without
                // splitting.
                if (travelDayOption.MaxDistance is double maxDistance && route.Distance < maxDistance)
                {
                    MessageDialog.Show(Properties.Resources.Hint_RouteTooShort);
                    return;
                }

                // When a maximum duration is set, the route must have a duration, and its
                // estimated driving time must exceed the limit. This estimate uses
                // MainViewModel.AverageDrivingSpeed, while the day count below uses the speed from
                // the settings.
                if (travelDayOption.MaxDuration is double maxDuration)
                {
                    if (!route.Duration.HasValue)
                    {
                        return;
                    }
                    // Example: 900 km at 90 gives 10 hours; with a MaxDuration of 10 the route
                    // fits into one day and the method returns silently.
                    double drivingTime = route.Distance / MainViewModel.AverageDrivingSpeed;
                    if (drivingTime <= travelDayOption.MaxDuration.Value)
                    {
                        return;
                    }
                }

                if (route.CalculatedPoints.Any(p => !p.Time.HasValue))
                {
                    return;
                }

                // maxDays is only used to detect a route too short to split; the loop below is
                // driven by dailyDistance.
                int maxDays = CalculateNumberOfTravelDays(route, travelDayOption, Properties.Settings.Default.AverageDrivingSpeed);
                if (maxDays == 0)
                {
                    MessageDialog.Show(Properties.Resources.Messages_TravelDaySplittingRouteTooShort);
                    Trace.WriteLine("TravelDayHelper.SplitRoute failed: The route cannot be splitted because it is too short.", "Warning");
                    return;
                }
                double? dailyDistance = travelDayOption.GetDailyDistance(Properties.Settings.Default.AverageDrivingSpeed);

                ProgressInfoManager.Current.Open(mainViewModel.Parent as Window,
                    0, 50, 1, Properties.Resources.Text_ProcessingRoutes, null, "SplitRoute");

                List<RouteViewModel> partialRoutes = new List<RouteViewModel>();
                // As in the preview-based overload, splitting works on a measured clone so that
                // the original route is left as it is.
                RouteViewModel tail = route.Clone(null);
                await tail.CalculateMetricsAsync();

                while (true)
                {
                    // dailyDistance is a nullable double; if it is null the comparison is always
                    // false, no split point is found and the loop stops, leaving the tail as the
                    // last day.
                    GpxRoutePoint splitPoint = tail.CalculatedPoints.FirstOrDefault(p => p.DistanceFromStart >= dailyDistance);
                    if (splitPoint != null)
                    {
                        var splitRoutes = await SplitRouteAtGpxRoutePointAsync(tail, splitPoint);
                        if (splitRoutes != null)
                        {
                            partialRoutes.Add(splitRoutes.Item1);
                            tail = splitRoutes.Item2;
                            await tail.CalculateMetricsAsync();

                            ProgressInfoManager.Current.IncrementProgress("SplitRoute");

                            // Stops once the re-measured remainder fits into one day. The
                            // remainder is then added as the last piece after the loop.
                            if (tail.Distance <= dailyDistance)
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // The final tail is added unconditionally; a tail without calculated points is
                // filtered out by the loop below.
                partialRoutes.Add(tail);

                DateTime startDate = TraveldayOptionsViewModel.StartDate.Value;
                int n = 1;

                // Unlike the preview-based overload, elevation is not reset and metrics are not
                // recomputed here. Each piece was already measured during splitting.
                foreach (RouteViewModel routeVM in partialRoutes.Where(r => r.HasCalculatedPoints))
                {
                    routeVM.UpdateDuration();
                    routeVM.SetStart(startDate, GpxTimeType.Departure);

                    routeVM.Name = string.Format("{0} - {1} - #{2}", route.Name, routeVM.Start.Value.Date.ToShortDateString(), n++);
                    routeVM.Description = string.Format("Route: {0}\nDay {1} of {2}\nStart:{3} - {4}",
                        route.Name, n, partialRoutes.Count, routeVM.Start.Value.ToShortDateString(), routeVM.Start.Value.ToShortTimeString());
                    routeVM.SortingId = MainViewModel.Current.GetRouteNextSortingId();

                    routeVM.Color = ColorHelper.GetNewRouteColor(mainViewModel.Routes);
                    mainViewModel.Routes.Add(routeVM);
                    startDate = startDate.AddDays(1);
                }

                RouteViewModel.ClearSelection(mainViewModel.Routes);
                mainViewModel.CurrentRoute = route;
                mainViewModel.OnPropertyChanged("SelectedRouteSorting");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TravelDayHelper.SplitRoute failed. {0}", ex), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "SplitRoute");
            }
        }

        /// <summary>
        /// Flattens the route into each waypoint followed by the points of its current calculated
        /// leg, using Clone() results. It then assigns cumulative distances from the first point.
        /// </summary>
        private static List<GpxRoutePoint> GetReferencePoints(RouteViewModel route)
        {
            List<GpxRoutePoint> points = new List<GpxRoutePoint>();
            foreach (EditGpxRoutePointViewModel pvm in route.RoutePoints)
            {
                points.Add(pvm.RoutePoint.Clone());
                if (pvm.HasCalculatedRoute)
                {
                    foreach (GpxRoutePoint p in pvm.CurrentCalculatedRoute.RoutePoints)
                    {
                        points.Add(p.Clone());
                    }
                }
            }

            double distance = 0;

            // First() throws when the route has no waypoints.
            GpxRoutePoint previousPoint = points.First();
            previousPoint.DistanceFromStart = 0;
            previousPoint.DistanceFromPrevious = 0;

            foreach (GpxRoutePoint point in points.Skip(1))
            {
                // Distances add up along the list. Example: steps of 5 and 7 give
                // DistanceFromStart values of 0, 5 and 12.
                double d = point.GetDistanceFrom(previousPoint);
                distance += d;
                point.DistanceFromPrevious = d;
                point.DistanceFromStart = distance;

                previousPoint = point;
            }

            return points;
        }

        /// <summary>
        /// Cuts a route in two at splitPoint and returns (head, tail). It returns null when no
        /// calculated point or owning leg is found, or when either partial clone fails.
        /// </summary>
        private static async Task<Tuple<RouteViewModel, RouteViewModel>> SplitRouteAtGpxRoutePointAsync(RouteViewModel route, GpxRoutePoint splitPoint)
        {
            Tuple<RouteViewModel, RouteViewModel> splitRoutes = null;
            if (splitPoint != null)
            {
                // Resolves the split distance to a point of this route's own calculated points,
                // which the leg lookup below needs for Contains.
                GpxRoutePoint calculatedSplitpoint = route.CalculatedPoints
                    .FirstOrDefault(p => p.DistanceFromStart >= splitPoint.DistanceFromStart);

                if (calculatedSplitpoint != null)
                {
                    // The waypoint whose current leg contains that point is the start of the leg
                    // being cut.
                    EditGpxRoutePointViewModel splitRoutePoint = route.RoutePoints
                        .FirstOrDefault(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute.RoutePoints.Contains(calculatedSplitpoint));

                    if (splitRoutePoint == null)
                    {
                        return null;
                    }

                    // get route point name by reverse geocoding
                    await TryFindRoutePointNameAsync(splitPoint, splitRoutePoint);

                    // Example: with waypoints A, B, C and D and the cut on leg B→C, s = 1. The
                    // head copies A and B, and the tail copies B, C and D.
                    int s = route.RoutePoints.ToList().IndexOf(splitRoutePoint);
                    // The two clones take the next two sorting ids after the source route.
                    int n = route.SortingId;

                    RouteViewModel cloneA = route.GetPartialClone(0, s + 1, ++n);
                    RouteViewModel cloneB = route.GetPartialClone(s, route.RoutePoints.Count - s, ++n);

                    if (cloneA == null || cloneB == null)
                    {
                        return null;
                    }

                    //
                    // tail...
                    //
                    ProcessTail(cloneA, splitPoint, route);

                    // The split point becomes the head's new final waypoint, named after the cut
                    // leg's waypoint; the head is then A, B, X.
                    cloneA.RoutePoints.Add(new EditGpxRoutePointViewModel(splitPoint.Clone(), cloneA.RoutePoints.Count + 1,
                        splitRoutePoint.Name, ColorHelper.GetColor(cloneA.RoutePoints.Count)));
                    await cloneA.CalculateMetricsAsync();

                    //
                    // head...
                    //
                    cloneB.RoutePoints.RemoveAt(0);
                    // The tail's copy of the leg's start waypoint is replaced by the split point,
                    // giving X, C, D. ProcessHead then attaches the remainder of the cut leg to X,
                    // which is now StartPoint.
                    cloneB.RoutePoints.Insert(0, new EditGpxRoutePointViewModel(splitPoint.Clone(), 1,
                        splitRoutePoint.Name, ColorHelper.GetColor(0)));
                    ProcessHead(cloneB, splitPoint, route);
                    await cloneB.CalculateMetricsAsync();

                    // Numbers and colours are reassigned after waypoints were added or replaced.
                    cloneA.UpdateRoutePointColorsAndNumbers();
                    cloneB.UpdateRoutePointColorsAndNumbers();

                    splitRoutes = new Tuple<RouteViewModel, RouteViewModel>(cloneA, cloneB);
                }
            }
            return splitRoutes;
        }

        /// <summary>
        /// Reverse geocoding runs only when the point already has a non-empty name; otherwise
        /// routePoint keeps its existing name.
        /// </summary>
        private static async Task TryFindRoutePointNameAsync(GpxRoutePoint point, EditGpxRoutePointViewModel routePoint)
        {
            if (!string.IsNullOrEmpty(point.Name))
            {
                routePoint.Name = await new WayPointResolver().TryFindLocationNameAsync(point.Latitude, point.Longitude);
            }
        }

        /// <summary>
        /// Gives the tail's first waypoint a single leg copied from the valid leg containing the
        /// cut, then removes the part before the cut. Failures are only traced.
        /// </summary>
        private static void ProcessHead(RouteViewModel cloneB, GpxRoutePoint cuttingPoint, RouteViewModel route)
        {
            try
            {
                if (cuttingPoint != null)
                {
                    GpxRoutePoint matchingCalculatedPoint = route.CalculatedPoints
                        .FirstOrDefault(p => p.DistanceFromStart >= cuttingPoint.DistanceFromStart);
                    if (matchingCalculatedPoint != null)
                    {
                        EditGpxRoutePointViewModel calculatedRouteVM = route.RoutePoints
                            .FirstOrDefault(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute.IsValid &&
                                p.CurrentCalculatedRoute.RoutePoints.Contains(matchingCalculatedPoint));
                        if (calculatedRouteVM != null)
                        {
                            CalculatedRouteViewModel clone = calculatedRouteVM.CurrentCalculatedRoute;
                            // Existing alternatives on the start waypoint are dropped, so the
                            // trimmed copy is its only and current leg.
                            cloneB.StartPoint.CalculatedRoutes.Clear();
                            cloneB.StartPoint.CalculatedRoutes.Add(clone.Clone());
                            cloneB.StartPoint.CurrentCalculatedRoute = cloneB.StartPoint.CalculatedRoutes.First();

                            CutHead(cloneB.StartPoint.CurrentCalculatedRoute.RoutePoints, cuttingPoint);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TravelDayHelper.ProcessTail failed: {0}", ex), "Fehler");
            }
        }

        /// <summary>
        /// Removes every point closer to the start than the cutting point; a point at exactly the
        /// cutting distance is kept. Removal works on a ToList snapshot, so the collection is not
        /// changed while it is enumerated.
        /// </summary>
        public static void CutHead(GpxPointCollection<GpxRoutePoint> points, GpxRoutePoint cuttingPoint)
        {
            if (points.Any(p => p.DistanceFromStart < cuttingPoint.DistanceFromStart))
            {
                foreach (GpxRoutePoint p in points.Where(
                    p => p.DistanceFromStart < cuttingPoint.DistanceFromStart).ToList())
                {
                    points.Remove(p);
                }
            }
        }

        /// <summary>
        /// Mirror of ProcessHead for the head route: its last waypoint gets a copy of the cut leg,
        /// trimmed after the cut. Failures are only traced.
        /// </summary>
        private static void ProcessTail(RouteViewModel cloneA, GpxRoutePoint cuttingPoint, RouteViewModel route)
        {
            try
            {
                if (cuttingPoint != null)
                {
                    GpxRoutePoint matchingCalculatedPoint = route.CalculatedPoints
                        .FirstOrDefault(p => p.DistanceFromStart >= cuttingPoint.DistanceFromStart);
                    if (matchingCalculatedPoint != null)
                    {
                        EditGpxRoutePointViewModel calculatedRouteVM = route.RoutePoints
                            .FirstOrDefault(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute.IsValid &&
                                p.CurrentCalculatedRoute.RoutePoints.Contains(matchingCalculatedPoint));
                        if (calculatedRouteVM != null)
                        {
                            CalculatedRouteViewModel clone = calculatedRouteVM.CurrentCalculatedRoute;
                            if (clone != null)
                            {
                                cloneA.EndPoint.CalculatedRoutes.Clear();
                                cloneA.EndPoint.CalculatedRoutes.Add(clone.Clone());
                                cloneA.EndPoint.CurrentCalculatedRoute = cloneA.EndPoint.CalculatedRoutes.First();

                                // Trimming after the cut leaves the leg ending at the split point
                                // that is appended as the head's final waypoint.
                                CutTail(cloneA.EndPoint.CurrentCalculatedRoute.RoutePoints, cuttingPoint);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TravelDayHelper.ProcessTail failed: {0}", ex), "Fehler");
            }
        }

        /// <summary>
        /// Removes every point beyond the cutting distance and keeps a point lying exactly at it.
        /// If no point reaches the cutting distance, nothing is removed.
        /// </summary>
        public static void CutTail(GpxPointCollection<GpxRoutePoint> points, GpxRoutePoint cuttingPoint)
        {
            if (points.Any(p => p.DistanceFromStart >= cuttingPoint.DistanceFromStart))
            {
                foreach (GpxRoutePoint p in points.Where(p => p.DistanceFromStart > cuttingPoint.DistanceFromStart).ToList())
                {
                    points.Remove(p);
                }
            }
        }

        /// <summary>
        /// Rebuilds the preview list from the given per-day distances. A remainder day is added
        /// when those distances do not cover the whole route. Each preview also gets its start
        /// date, driving time and cumulative distance.
        /// </summary>
        public static void CalculateSplittedRoutes(RouteViewModel route,
            DateTime? currentStartTime,
            string splittingValues,
            ObservableCollection<SplittedRoutePreview> splittedRoutes)
        {
            splittedRoutes.Clear();

            if (string.IsNullOrEmpty(splittingValues))
            {
                return;
            }

            List<int> splittingList = GetSplitValues(splittingValues);
            if (!splittingList.IsNullOrEmpty())
            {
                // Example: 950.7 km with 300 and 300 sums to 600, so (int)350.7 = 350 is appended
                // as a third day. When the values already reach the route length, no remainder is
                // added.
                if (splittingList.Sum() < route.Distance)
                {
                    splittingList.Add((int)(route.Distance - splittingList.Sum()));
                }

                double startKm = 0;
                int id = 1;
                foreach (int value in splittingList)
                {
                    SplittedRoutePreview preview = new SplittedRoutePreview()
                    {
                        Id = id,
                        Name = string.Format("{0} - #{1}", route.Name, id),
                        Distance = value,
                        Color = ColorHelper.GetColor(id - 1)
                    };

                    id++;
                    // id was incremented just above, so id - 2 is 0 for the first preview, which
                    // therefore departs on currentStartTime itself.
                    DateTime? departureTime = currentStartTime?.AddDays(id - 2);
                    if (departureTime.HasValue)
                    {
                        preview.DepartureTime = departureTime.Value.ToShortDateString() ?? "";
                    }
                    // The speed check avoids dividing by zero; with no positive speed, DrivingTime
                    // is left unset.
                    if (Properties.Settings.Default.AverageDrivingSpeed > 0)
                    {
                        // Example: 350 km at 70 gives 5 hours, shown as "5h 0m".
                        TimeSpan drivingTime = TimeSpan.FromHours(value / Properties.Settings.Default.AverageDrivingSpeed);
                        preview.DrivingTime = string.Format("{0}h {1}m", (int)drivingTime.TotalHours, drivingTime.Minutes);
                    }

                    // DistanceFromStart is cumulative and marks where each day ends, while
                    // Distance stays the single day's length.
                    startKm += value;
                    preview.DistanceFromStart = startKm;

                    splittedRoutes.Add(preview);
                }
            }
        }

        /// <summary>
        /// Returns Ceiling(route distance / daily maximum). The daily maximum is MaxDistance when
        /// set, otherwise MaxDuration times averageSpeed.
        /// </summary>
        public static int CalculateNumberOfTravelDays(RouteViewModel route, TravelDayOption option, double? averageSpeed)
        {
            double? maxDistance = option.MaxDistance;
            if (!maxDistance.HasValue)
            {
                // Throws when MaxDuration or averageSpeed is null in this fallback.
                maxDistance = option.MaxDuration.Value * averageSpeed.Value;
            }
            // In miles mode the route distance is converted before dividing. Example: 1000 km
            // converts to about 621 miles, and a maximum of 300 gives Ceiling(2.07) = 3 days.
            return option.DistanceUnitEnum == GpxDistanceUnit.Miles ?
                (int)Math.Ceiling(route.Distance.KilometresToMiles() / maxDistance.Value) :
                (int)Math.Ceiling(route.Distance / maxDistance.Value);
        }
    }
}
