/*
 * Plain classes for map JSON: a root holding a list of elements, each with a type, id, string tags
 * and a geometry of latitude and longitude points.
 */
using System;
using System.Collections.Generic;

namespace DorsaTia.Core.Maps
{
    public class OsmRoot
    {
        public List<OsmWay>? Elements { get; set; }
    }

    public class OsmWay
    {
        public string? Type { get; set; }
        public long Id { get; set; }
        /// <summary>
        /// All collection properties are nullable, so elements without tags or geometry leave them
        /// null.
        /// </summary>
        public Dictionary<string, string>? Tags { get; set; }
        public List<OsmPoint>? Geometry { get; set; }
    }
    public class OsmPoint
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
    }
}
