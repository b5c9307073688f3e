using System;
using System.Collections.Generic;

namespace DorsaTia.HERE.Api
{
    /// <summary>
    /// Answer of the HERE Routing API v8 (router.hereapi.com/v8/routes), read with Json.NET. An
    /// error answer fills status and cause instead of routes.
    /// </summary>
    public class RoutingResponse
    {
        public List<Route> routes { get; set; }

        /// <summary>HTTP status of an error answer (400, 401, 403 ...).</summary>
        public int status { get; set; }

        public string title { get; set; }

        public string cause { get; set; }
    }

    /// <summary>One route of a routing answer: the sections between the waypoints.</summary>
    public class Route
    {
        public string id { get; set; }

        public List<Section> sections { get; set; }

        public class Section
        {
            public string id { get; set; }

            public string type { get; set; }

            public Place departure { get; set; }

            public Place arrival { get; set; }

            /// <summary>HERE flexible polyline (decode with PolylineEncoderDecoder).</summary>
            public string polyline { get; set; }

            public List<Notice> notices { get; set; }

            public List<Action> actions { get; set; }
        }

        /// <summary>Departure or arrival of a section.</summary>
        public class Place
        {
            public DateTimeOffset time { get; set; }
        }

        public class Notice
        {
            public string title { get; set; }

            public string code { get; set; }

            /// <summary>critical or info.</summary>
            public string severity { get; set; }
        }
    }

    /// <summary>A maneuver of a route section (return=actions / turnByTurnActions).</summary>
    public class Action
    {
        /// <summary>depart, arrive, continue, turn, keep, exit, ramp, roundaboutEnter ...</summary>
        public string action { get; set; }

        /// <summary>left, right or middle, where the action has one.</summary>
        public string direction { get; set; }

        public string severity { get; set; }

        /// <summary>Duration in seconds.</summary>
        public int duration { get; set; }

        /// <summary>Length in metres.</summary>
        public int length { get; set; }

        public string instruction { get; set; }

        /// <summary>Index of the polyline point the action starts at.</summary>
        public int offset { get; set; }
    }
}
