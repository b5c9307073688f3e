/*
 * Has two shapes: a single track and route GUID pair, or a list of track GUIDs; whichever
 * constructor is used leaves the other members null.
 */
using System.Collections.Generic;

namespace DorsaTia.Messages
{
    public class ElevationProfileUpdatedMessage
    {
        public string TrackGUID { get; }
        public string RouteGUID { get; }
        public List<string> TrackGUIDs { get; }
        public ElevationProfileUpdatedMessage(string trackGUID, string routeGUID) 
        {
            TrackGUID = trackGUID;
            RouteGUID = routeGUID;
        }
        /// <summary>
        /// The list reference is stored as given, so later changes the caller makes to that list
        /// show through here.
        /// </summary>
        public ElevationProfileUpdatedMessage(List<string> trackGUIDs)
        {
            TrackGUIDs = trackGUIDs;
        }
    }
}
