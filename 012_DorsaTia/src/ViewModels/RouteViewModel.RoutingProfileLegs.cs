using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public partial class RouteViewModel : ViewModelBase, IInfoProvider
    {
        internal List<RouteLeg> RouteLegsGroupedByRoutingProfile()
        {
            List<RouteLeg> mergedRouteLegs = new List<RouteLeg>();

            try
            {
                List<RouteLeg> input = GetRouteLegsAll();

                if (!input.IsNullOrEmpty())
                {
                    //is there only a single internal routing profile used
                    if(input.GroupBy(x => x.RoutingProfile).Count() == 1)
                    {
                        RouteLeg newRouteLeg = RouteLeg.MergeRouteLegs(input);
                        if(newRouteLeg != null)
                            mergedRouteLegs.Add(newRouteLeg);
                    }
                    else
                    {
                        // Groups are built in place: prev is added first and later legs are merged
                        // into it, so the entry in the list grows. Only neighbouring legs merge,
                        // so profiles A, B, A give three groups, not two.
                        RouteLeg prev = input.First();
                        mergedRouteLegs.Add(prev);

                        foreach (RouteLeg curr in input.SkipFirst())
                        {
                            //is the current leg using the same profile as the previous leg
                            if (curr.RoutingProfile == prev.RoutingProfile)
                            {
                                //merge leg
                                prev.MergeLeg(curr);
                            }
                            else
                            {
                                //make current leg the new previous leg
                                prev = curr;

                                //add leg to new group
                                mergedRouteLegs.Add(prev);
                            }
                        }
                    }
                }
                else
                {
                    // Null or empty input is passed back unchanged, so callers may get null here.
                    return input;
                }

                return mergedRouteLegs;
            }
            catch (Exception e) 
            {
                Trace.WriteLine($"RouteViewModel.RouteLegsGroupedByRoutingProfile failed: {e}", "Error");
            }

            // After an exception, whatever groups were already built are returned, possibly only
            // some of them.
            return mergedRouteLegs;
        }

        internal void ProcessUserDefinedSpeed()
        {
            try
            {
                //only if the user has defined a custom average speed in the routing profile. 
                if (MainViewModel.RoutingOptionsViewModel?.SelectedRoutingProfile?.HasUserDefinedAverageSpeed != true)
                    return;

                // At least two calculated points and two route points are needed, plus a duration,
                // distance and start and end times. Otherwise nothing is changed.
                if (CalculatedPoints.IsNullOrEmpty() ||
                    CalculatedPoints.Count() < 2 ||
                    RoutePoints.IsNullOrEmpty() ||
                    RoutePoints.Count < 2 ||
                    !Duration.HasValue                         ||
                    !Distance.IsValid() ||
                    !Start.HasValue ||
                    !End.HasValue)
                    return;

                //Do the calculation ourselves, because there is no other option for retrieving the start and end times of calculated routes in current HERE API implementation.
                
                if (TimeType != GpxTimeType.Arrival)
                {
                    DateTime start = Start.Value;
                    DateTime end = End.Value;

                    //use the average driving speed of the selected routing profile to calculate the times
                    double averageSpeedKmH = MainViewModel.RoutingOptionsViewModel?.SelectedRoutingProfile?.RoutingAverageDrivingSpeed ?? 50;

                    GpxRoutePoint previousPoint = CalculatedPoints.First();

                    //update the calculated points to reflect the new speed
                    foreach (GpxRoutePoint currentPoint in CalculatedPoints.SkipFirst().ToList())
                    {
                        double distanceInKm = currentPoint.GetDistanceFrom(previousPoint);
                        double hours = distanceInKm / averageSpeedKmH;
                        double prevAverageSpeed = distanceInKm / ((currentPoint.Time.Value - previousPoint.Time.Value).TotalHours);

                        // The time is set before the speed is worked out, so the speed below comes
                        // out as the chosen average speed for every segment.
                        currentPoint.Time = previousPoint.Time.Value.AddHours(hours);
                        double speed = (distanceInKm / ((currentPoint.Time.Value - previousPoint.Time.Value).TotalHours));
                        currentPoint.Speed = speed;
                        
                        // Each point is timed from the one before it, not from the route start, so
                        // times add up along the route. For example, 2 km at 40 km/h puts a point
                        // 0.05 h (3 min) after the previous one.
                        previousPoint = currentPoint;
                    }

                    //update the routepoints to support other roting purposes
                    foreach (EditGpxRoutePointViewModel routePoint in RoutePoints.Where(p => p.HasCalculatedRoute))
                    {
                        // A route point takes the time of the first calculated point of its own
                        // segment.
                        routePoint.Time = routePoint.CurrentCalculatedRoute.RoutePoints.FirstOrDefault()?.Time;

                        // The segment's duration is the span from its first to its last
                        // recalculated time. The traffic duration is set to the same value,
                        // because the fixed speed ignores traffic.
                        var tt = routePoint.CurrentCalculatedRoute.RoutePoints.Last().Time - routePoint.CurrentCalculatedRoute.RoutePoints.First().Time;
                        double newtimeInHRs = tt.Value.TotalHours;
                        routePoint.CurrentCalculatedRoute.Route.Duration = TimeSpan.FromHours(newtimeInHRs);
                        routePoint.CurrentCalculatedRoute.Route.DurationWithTraffic = TimeSpan.FromHours(newtimeInHRs);
                    }

                    // The final route point takes the last recalculated time, which is the new
                    // arrival.
                    RoutePoints.Last().Time = CalculatedPoints.Last().Time;

                    //update the route duration
                    var newTotTime = (CalculatedPoints.Last().Time - CalculatedPoints.First().Time);
                    double newTotTimeInHrs = newTotTime.Value.TotalHours;

                    //update the route metric for duration
                    RouteMetrics.Duration = newTotTimeInHrs;
                    // Every segment runs at the chosen speed, so that speed is the route average.
                    RouteMetrics.AverageSpeed = averageSpeedKmH;
                }
            }
            catch (Exception e) 
            {
                Trace.WriteLine($"RouteViewModel.ProcessUserDefinedSpeed failed: {e}", "Error");
            }
        }
    }
}
