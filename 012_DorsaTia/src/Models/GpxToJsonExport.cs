/*
 * Holds GPX waypoints, routes and tracks for export as JSON. HasData is true when at least one of
 * the lists is non-null and non-empty.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Models
{
    public class GpxToJsonExport
    {
        public List<GpxWayPoint> WayPoints { get; set; }

        public List<GpxRoute> Routes { get; set; }

        public List<GpxTrack> Tracks { get; set; }

        public bool HasData => this.WayPoints?.Any() == true || this.Routes?.Any() == true || this.Tracks?.Any() == true;

    }
}
