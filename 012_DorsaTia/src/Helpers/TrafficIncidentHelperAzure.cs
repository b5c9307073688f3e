/*
 * Maps a traffic-incident category to the WPF ControlTemplate used to draw its map pushpin,
 * looking each template up by string key in the application's resources. The enum is nested in the
 * static class, and GetTemplateByType switches over it, pairing each member with one key constant.
 * The templates must be defined in resources reachable from Application.Current before the first
 * call.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Helpers
{
    public static class TrafficIncidentHelperAzure
    {
        /// <summary>
        /// Each constant is a resource key, so its text must match the key of a resource in the
        /// application's resources exactly; renaming one here without renaming the resource makes
        /// the lookup fail at run time.
        /// </summary>
        public const string PushpinTemplateTrafficIncidentUnknown = "TrafficIncidentUnknown";
        public const string PushpinTemplateTrafficIncidentAccident = "TrafficIncidentAccident";
        public const string PushpinTemplateTrafficIncidentFog = "TrafficIncidentFog";
        public const string PushpinTemplateTrafficIncidentDangerousConditions = "TrafficIncidentFog";
        public const string PushpinTemplateTrafficIncidentRain = "TrafficIncidentRain";
        public const string PushpinTemplateTrafficIncidentIce = "TrafficIncidentIce";
        public const string PushpinTemplateTrafficIncidentJam = "TrafficIncidentJam";
        public const string PushpinTemplateTrafficIncidentLaneClosed = "TrafficIncidentLaneClosed";
        public const string PushpinTemplateTrafficIncidentRoadClosed = "TrafficIncidentRoadClosed";
        public const string PushpinTemplateTrafficIncidentRoadWorks = "TrafficIncidentRoadWorks";
        public const string PushpinTemplateTrafficIncidentWind = "TrafficIncidentWind";
        public const string PushpinTemplateTrafficIncidentFlooding = "TrafficIncidentFlooding";
        public const string PushpinTemplateTrafficIncidentDetour = "TrafficIncidentDetour";
        public const string PushpinTemplateTrafficIncidentCluster = "TrafficIncidentCluster";

        /// <summary>
        /// FindResource throws if the key is absent, and the cast throws if the resource found is
        /// not a ControlTemplate. Nothing is cached, so each call repeats the lookup.
        /// </summary>
        public static ControlTemplate GetTemplateByType(TrafficIncidentType type)
        {
            // Application.Current is read on each call; it is null outside a running WPF
            // application, and then the FindResource call fails.
            var App = Application.Current;
            switch (type)
            {
                case TrafficIncidentType.Unknown:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentUnknown);
                case TrafficIncidentType.Accident:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentAccident);
                case TrafficIncidentType.Fog:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentFog);
                case TrafficIncidentType.DangerousConditions:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentDangerousConditions);
                case TrafficIncidentType.Rain:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentRain);
                case TrafficIncidentType.Ice:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentIce);
                case TrafficIncidentType.Jam:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentJam);
                case TrafficIncidentType.LaneClosed:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentLaneClosed);
                case TrafficIncidentType.RoadClosed:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentRoadClosed);
                case TrafficIncidentType.RoadWorks:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentRoadWorks);
                case TrafficIncidentType.Wind:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentWind);
                case TrafficIncidentType.Flooding:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentFlooding);
                case TrafficIncidentType.Detour:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentDetour);
                case TrafficIncidentType.Cluster:
                    return (ControlTemplate)App.FindResource(PushpinTemplateTrafficIncidentCluster);
                // Reached only by values outside the declared members, such as
                // (TrafficIncidentType)14 cast from an integer; the exception message then carries
                // the number 14.
                default:
                    throw new NotSupportedException(type.ToString());
            }
        }

        /// <summary>
        /// Members carry explicit values 0 to 13, so an integer incident code converts to the
        /// matching member by a plain cast. A new member needs both a key constant and a case
        /// above, or it falls to the default branch and throws.
        /// </summary>
        public enum TrafficIncidentType
        {
            Unknown = 0,
            Accident = 1,
            Fog = 2,
            DangerousConditions = 3,
            Rain = 4,
            Ice = 5,
            Jam = 6,
            LaneClosed = 7,
            RoadClosed = 8,
            RoadWorks = 9,
            Wind = 10,
            Flooding = 11,
            Detour = 12,
            Cluster = 13
        }
    }
}
