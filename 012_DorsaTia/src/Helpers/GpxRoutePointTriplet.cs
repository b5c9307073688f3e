/*
 * Groups up to three route points and derives a point halfway between the outer two. GetMiddle
 * returns a new point at LocationHelper's midpoint but does not store it in Middle.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System.Collections.Generic;
using DorsaTia.Extensions;
namespace DorsaTia.Helpers
{
  public class GpxRoutePointTriplet
  {
    public GpxRoutePoint Left { get; set; }
    public GpxRoutePoint Middle { get; set; }
    public GpxRoutePoint Right { get; set; }

    public GpxRoutePointTriplet(GpxRoutePoint left, GpxRoutePoint right)
    {
      Left = left;
      Right = right;
    }

    public GpxRoutePointTriplet(GpxRoutePoint left, GpxRoutePoint middle, GpxRoutePoint right)
    {
      Left = left;
      Middle = middle;
      Right = right;
    }

    /// <summary>
    /// Always three entries in Left, Middle, Right order; unset members appear as nulls.
    /// </summary>
    public List<GpxRoutePoint> GetPoints()
    {
      return new List<GpxRoutePoint> { Left, Middle, Right };
    }

    public GpxRoutePoint GetMiddle()
    {
      // Needs Left and Right non-null; Middle is ignored here.
      Location loc = LocationHelper.GetMidPoint(Left.GetLocation(), Right.GetLocation());

      GpxRoutePoint middle = new GpxRoutePoint(loc.Latitude, loc.Longitude);

      // Elevation is left unset unless both ends have one; Left and Right are not changed.
      if (Left.Elevation.HasValue && Right.Elevation.HasValue)
      {
        middle.Elevation = (Left.Elevation.Value + Right.Elevation.Value) / 2;
      }

      if (Left.Time.HasValue && Right.Time.HasValue)
      {
        // Halves the time span, so Left 10:00:00 and Right 10:00:10 give 10:00:05.
        middle.Time = Left.Time.Value.AddMilliseconds((Right.Time.Value - Left.Time.Value).TotalMilliseconds / 2.0);
      }
      return middle;
    }

    public override string ToString()
    {
      // Null-conditional access lets this run when Middle was never set.
      return string.Format("Left:{0}:{1} - Middle:{2}:{3} - Right:{4}:{5}",
        Left?.Name, Left?.GetLocation(),
        Middle?.Name, Middle?.GetLocation(),
        Right?.Name, Right?.GetLocation());
    }
  }
}
