/*
 * Describes one track, route or waypoint entry found in a cache, with its file name, name, type
 * and a display name for the type.
 */
using DorsaTia.Helpers;
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class CacheSubItemInfo
    {
        public enum TypeEnum
        {
            Track,
            Route,
            WayPoint
        }

        /// <summary>
        /// All three flags are derived from Type, so exactly one is true for any defined TypeEnum
        /// value.
        /// </summary>
        public bool IsTrack { get { return Type == TypeEnum.Track; } }
        public bool IsRoute { get { return Type == TypeEnum.Route; } }
        public bool IsWayPoints { get { return Type == TypeEnum.WayPoint; } }

        public string FileName { get; set; }
        public string Name { get; set; }
        public TypeEnum Type { get; set; }

        public string TypeDisplayName { get; set; }
        public CacheSubItemInfo()
        {

        }
    }
}
