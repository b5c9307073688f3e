/*
 * Holds one entry of a route's version history: a route, the action that produced the entry, the
 * time it was taken, its version number and its point counts. The public constructor stores a
 * clone of the route, and the internal one wraps an existing route without cloning it.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Linq;
using System.Windows;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class RouteVersionViewModel : ViewModelBase
    {
        /// <summary>
        /// Kopie der Route, die beim Erstellen der Version geklont wurde
        /// </summary>
        public RouteViewModel Route { get; set; }

        public RouteVersionViewModel(RouteViewModel route, string action)
        {
            // The version number is read from the clone, while both point counts come from the
            // route passed in; a null point list counts as 0.
            Route = route.Clone();

            VersionNumber = Route.VersionNumber;
            TimeStamp = DateTime.Now;
            Action = action;
            Points = route.RoutePoints?.Count ?? 0;

            // When the clone has no calculated points, CalculatedPoints keeps its default of 0.
            if (Route.HasCalculatedPoints)
            {
                CalculatedPoints = route.CalculatedPoints.Count();
            }
        }

        /// <summary>
        /// Version zu einer bereits vorhandenen Route, ohne diese zu klonen
        /// </summary>        
        internal RouteVersionViewModel(RouteViewModel shell, string action, int points)
        {
            // No clone is made and CalculatedPoints stays 0; Points comes from the caller, not
            // from the route.
            Route = shell;

            VersionNumber = shell.VersionNumber;
            TimeStamp = DateTime.Now;
            Action = action;
            Points = points;
        }

        private string action;
        public string Action
        {
            get { return action; }
            set { SetProperty(ref action, value); }
        }

        private DateTime timeStamp;
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { SetProperty(ref timeStamp, value); }
        }

        private int points;
        public int Points
        {
            get { return points; }
            set { SetProperty(ref points, value); }
        }

        private int calculatedPoints;
        public int CalculatedPoints
        {
            get { return calculatedPoints; }
            set { SetProperty(ref calculatedPoints, value); }
        }

        private int versionNumber;
        public int VersionNumber
        {
            get { return versionNumber; }
            set { SetProperty(ref versionNumber, value); }
        }

        /// <summary>
        /// Anzeige Zeitstempel
        /// </summary>
        public string TimeStampDisplayText
        {
            // Formats the stored time with the current culture's default date and time pattern.
            get { return TimeStamp.ToLocalTime().ToString(); }
        }

        public override string ToString()
        {
            // Any exception while building the text, for example from the route's own ToString,
            // makes the method return the type name instead.
            try
            {
                return $"{Action} {TimeStamp} {VersionNumber} {Route} {CalculatedPoints}";
            }
            catch (Exception)
            {

            }
            return "RouteVersionViewModel";
        }
    }
}
