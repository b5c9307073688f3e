/*
 * Builds a straight-line route through the given points, which works without a network connection.
 * The public method picks an average speed and derives the total duration from the total distance.
 * It then densifies the points by repeatedly inserting middle points, and stamps each point with a
 * time based on its distance from the previous point. Any failure after the argument checks is
 * traced, and the caller gets an empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.Core.Gpx;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using Trace = System.Diagnostics.Trace;

namespace DorsaTia.Routing;

public class RoutingProviderTheCrowFlies : RoutingProviderBase
{
	#region Properties

	public override RoutingTypeEnum RoutingType => RoutingTypeEnum.AsTheCrowFlies;
	public override bool CanCalculateWithoutInternet => true;

	#endregion

	#region Methods

	public override async Task<List<GpxRouteEx>> CalculateRouteLegsSpecificProviderAsync(List<GpxRoutePoint> points,
		RoutingProfileViewModel routingProfile,
		DateTime? time, GpxTimeType timeType, bool isRetry = false)
    {
        if (points == null)
        {
            throw new ArgumentNullException(nameof(points));
        }

        if (points.Count < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(points));
        }

        var result = new List<GpxRouteEx>();

        try
        {
            // The speed is in kilometres per hour, because the total distance divided by it is
            // used as hours.
            var speedInKilometersPerHour = routingProfile.HasUserDefinedAverageSpeed
                ? routingProfile.RoutingAverageDrivingSpeed!.Value
                : Properties.Settings.Default.AverageDrivingSpeed;

        // A zero or negative speed falls back to 50, which keeps the division below from producing
        // infinite or negative durations.
        if (speedInKilometersPerHour <= 0)
        {
            speedInKilometersPerHour = 50.0;
        }

        var totalDistance = GpxHelper.GetTotalDistance(points);
        var totalDurationInHours = totalDistance / speedInKilometersPerHour;

        var artificialRoute = new GpxRouteEx(routingProfile.RoutingDistanceUnit, time, timeType,
            totalDurationInHours, totalDurationInHours);

        // One densification pass per 0.25 of distance, capped at five passes. For example, 0.6
        // gives ceil(2.4) = 3 passes, while 10 gives 40 and is capped to 5.
        var numberOfSubdivisions = (int)Math.Ceiling(totalDistance / 0.25);
        if (numberOfSubdivisions > 5)
        {
            numberOfSubdivisions = 5;
        }

        artificialRoute.RoutePoints.AddRange(GetArtificialRoutePoints(points,
                numberOfSubdivisions,
                speedInKilometersPerHour));//we create intermediate points for the computation to be precise 
        artificialRoute.Start = time;
        artificialRoute.Duration = TimeSpan.FromHours(totalDurationInHours);
        artificialRoute.DurationWithTraffic = artificialRoute.Duration;
        artificialRoute.End = artificialRoute.Start + artificialRoute.Duration;

        // The times set in the helper are recomputed here from the route start. If time is null,
        // every point's time stays null through the null-conditional call.
        var previousPoint = artificialRoute.RoutePoints.FirstOrDefault();
        previousPoint.Time = artificialRoute.Start;

        foreach (var routePoint in artificialRoute.RoutePoints.Skip(1))
        {
            var distanceToPreviousPoint = routePoint.GetDistanceFrom(previousPoint);
            // Converts hours to seconds. For example, 1 km at 50 km/h gives 0.02 h, which is 72
            // seconds.
            var timeAtLastPoint = distanceToPreviousPoint / speedInKilometersPerHour * 3600;
            routePoint.Time = previousPoint.Time?.AddSeconds(timeAtLastPoint);
            previousPoint = routePoint;
        }

        result.Add(artificialRoute);
        }
        catch (Exception ex)
        {
            // The exception is swallowed, so the caller receives the empty result list.
            Trace.WriteLine($"RouteResolver.CalculateRouteAsTheCrowFlies failed: {ex}", "Error");
        }
        return result;
	}

	/// <summary>
	/// Clones the input points so the passes and time stamping do not alter the caller's list.
	/// Times and speed are assigned only when the first point already carries a time.
	/// </summary>
	private static List<GpxRoutePoint> GetArtificialRoutePoints(List<GpxRoutePoint> points, int number,
		double speed)
	{
		var artificialPoints = new List<GpxRoutePoint>();

		foreach (var gpxRoutePoint in points)
		{
			artificialPoints.Add(gpxRoutePoint.Clone());
		}

		for (var i = 0; i < number; i++)
		{
			artificialPoints = GetArtificialRoutePoints(artificialPoints);
		}

        var previousPoint = artificialPoints.First();
        if (previousPoint.Time.HasValue)
        {
            previousPoint.Speed = speed;
            foreach (var gpxRoutePoint in artificialPoints.Skip(1))
            {
                var distanceToPreviousPoint = gpxRoutePoint.GetDistanceFrom(previousPoint);
                // For example, 0.5 km at 50 km/h adds 0.01 h, which is 36 seconds, to the previous
                // point's time.
                gpxRoutePoint.Time = previousPoint.Time!.Value.AddHours(distanceToPreviousPoint / speed);
                gpxRoutePoint.Speed = speed;
                previousPoint = gpxRoutePoint;
            }
        }

        return artificialPoints;
	}

    /// <summary>
    /// Performs one densification pass: each triplet contributes its left point, its middle point
    /// and its right point, in that order.
    /// </summary>
    private static List<GpxRoutePoint> GetArtificialRoutePoints(List<GpxRoutePoint> points)
    {
        var result = new List<GpxRoutePoint>();
        var gpxRoutePointTriplets = GpxPointHelper.GetTriplets(points);
        foreach (var gpxRoutePointTriplet in gpxRoutePointTriplets)
        {
            result.TryAdd(gpxRoutePointTriplet.Left);
            result.TryAdd(gpxRoutePointTriplet.GetMiddle());
            result.TryAdd(gpxRoutePointTriplet.Right);
        }

        return result;
    }

    #endregion
}
