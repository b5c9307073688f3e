/*
 * Translates maneuver codes from Google, HERE and Azure Maps into the BingMapsRESTToolkit
 * ManeuverType enum. The Google path first resolves the string to a ManeuverTypeEnum member by
 * substring search and then maps that member in a switch. HERE actions are matched on their action
 * string and, for exits, turns and ramps, also on their direction. Azure Maps codes are compared
 * directly as strings. Many distinct source maneuvers collapse into one Bing value, and codes that
 * are not matched give Unknown or None rather than an exception.
 */
using BingMapsRESTToolkit;
using System;
using DorsaTia.Extensions;

namespace DorsaTia.Helpers
{
    public static class ManeuverTypeHelper
    {
        /// <summary>
        /// Walks the enum members in declaration order and returns the first whose name contains
        /// the input, case-sensitively. Because this is a substring test, an input like RAMP_LEFT
        /// also matches longer names such as OFFRAMP_LEFT or RAMP_FORK_LEFT if one is declared
        /// first. An empty string is contained in every name and returns the first member; no match
        /// returns None.
        /// </summary>
        public static DorsaTia.GoogleMaps.Api.ManeuverTypeEnum TryParseGoogleManeuverType(string maneuverType)
        {
            foreach (var item in (DorsaTia.GoogleMaps.Api.ManeuverTypeEnum[])Enum.GetValues(typeof(DorsaTia.GoogleMaps.Api.ManeuverTypeEnum)))
            {
                if (item.ToString().Contains(maneuverType))
                    return item;
            }

            return DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.None;
        }

        /// <summary>
        /// We have many more options than BingMaps has
        /// </summary>
        /// <param name="maneuverType">The google maneuver type</param>
        /// <returns></returns>
        public static ManeuverType BingMapsManeuverTypeFromGoogle(string maneuverType)
        {
            // Null or empty codes return Unknown before the substring search, which would treat an
            // empty string as matching the first enum member.
            if (string.IsNullOrEmpty(maneuverType))
                return ManeuverType.Unknown;

            var enType = TryParseGoogleManeuverType(maneuverType);
            // There are two fallbacks. None from the parser, meaning no member name contained the
            // code, becomes Unknown. A matched member that has no case here reaches default and
            // becomes None.
            switch (enType)
            {
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.None:
                    return ManeuverType.Unknown;
                // Arriving on either side collapses to ArriveFinish; the side is not kept.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.DEPART:
                    return ManeuverType.DepartStart;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ARRIVE:
                    return ManeuverType.ArriveFinish;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ARRIVE_LEFT:
                    return ManeuverType.ArriveFinish;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ARRIVE_RIGHT:
                    return ManeuverType.ArriveFinish;

                // Ferry and ferry-train both become TakeTransit.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.FERRY:
                    return ManeuverType.TakeTransit;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.FERRY_TRAIN:
                    return ManeuverType.TakeTransit;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.KEEP_LEFT:
                    return ManeuverType.KeepLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.KEEP_RIGHT:
                    return ManeuverType.KeepRight;

                // Merging to a side maps to the paired BearThenBear values, while plain MERGE maps
                // to Merge.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.MERGE_LEFT:
                    return ManeuverType.BearLeftThenBearLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.MERGE_RIGHT:
                    return ManeuverType.BearRightThenBearRight;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.MERGE:
                    return ManeuverType.Merge;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.NAME_CHANGE:
                    return ManeuverType.RoadNameChange;

                // Ramp, fork and ramp-fork maneuvers on a side become KeepOnRamp values, whereas
                // motorway, exit, highway and offramp maneuvers on a side become TakeRamp values.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.RAMP_LEFT:
                    return ManeuverType.KeepOnRampLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.RAMP_RIGHT:
                    return ManeuverType.KeepOnRampRight;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.MOTORWAY_LEFT:
                    return ManeuverType.TakeRampLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.MOTORWAY_RIGHT:
                    return ManeuverType.TakeRampRight;

                // Turnpike turns map to ordinary turns.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURNPIKE_LEFT:
                    return ManeuverType.TurnLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURNPIKE_RIGHT:
                    return ManeuverType.TurnRight;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.FORK_LEFT:
                    return ManeuverType.KeepOnRampLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.FORK_RIGHT:
                    return ManeuverType.KeepOnRampRight;

                // Straight forks and highway or motorway merges share KeepOnRampStraight.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.FORK_STRAIGHT:
                    return ManeuverType.KeepOnRampStraight;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.HIGHWAY_MERGE:
                    return ManeuverType.KeepOnRampStraight;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.MOTORWAY_MERGE:
                    return ManeuverType.KeepOnRampStraight;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.RAMP_FORK_LEFT:
                    return ManeuverType.KeepOnRampLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.RAMP_FORK_RIGHT:
                    return ManeuverType.KeepOnRampRight;

                // Exits
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.EXIT_LEFT:
                    return ManeuverType.TakeRampLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.EXIT_RIGHT:
                    return ManeuverType.TakeRampRight;

                // Highway exits
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.HIGHWAY_LEFT:
                    return ManeuverType.TakeRampLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.HIGHWAY_RIGHT:
                    return ManeuverType.TakeRampRight;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.OFFRAMP_LEFT:
                    return ManeuverType.TakeRampLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.OFFRAMP_RIGHT:
                    return ManeuverType.TakeRampRight;

                // Straight ramp, offramp and highway maneuvers share TakeRampStraight.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.RAMP_STRAIGHT:
                    return ManeuverType.TakeRampStraight;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.OFFRAMP_STRAIGHT:
                    return ManeuverType.TakeRampStraight;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.HIGHWAY_STRAIGHT:
                    return ManeuverType.TakeRampStraight;

                // Roundabout entries on either side and every numbered exit from 1 through 12 map
                // to EnterRoundabout, so the exit number is not carried into the result; only the
                // leave variants map to ExitRoundabout.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_LEFT:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_RIGHT:
                    return ManeuverType.EnterRoundabout;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_LEAVE_LEFT:
                    return ManeuverType.ExitRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_LEAVE_RIGHT:
                    return ManeuverType.ExitRoundabout;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_1:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_2:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_3:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_4:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_9:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_10:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_11:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_12:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_5:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_6:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_7:
                    return ManeuverType.EnterRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.ROUNDABOUT_EXIT_8:
                    return ManeuverType.EnterRoundabout;

                // Ring maneuvers on either side become EnterThenExitRoundabout.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.RING_LEFT:
                    return ManeuverType.EnterThenExitRoundabout;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.RING_RIGHT:
                    return ManeuverType.EnterThenExitRoundabout;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.UTURN_LEFT:
                    return ManeuverType.UTurn;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.UTURN_RIGHT:
                    return ManeuverType.UTurn;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.STRAIGHT:
                    return ManeuverType.KeepStraight;

                // Slight turns and bears share the KeepToStayLeft and KeepToStayRight values.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURN_SLIGHT_LEFT:
                    return ManeuverType.KeepToStayLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURN_SLIGHT_RIGHT:
                    return ManeuverType.KeepToStayRight;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURN_LEFT:
                    return ManeuverType.TurnLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURN_RIGHT:
                    return ManeuverType.TurnRight;

                // Sharp turns fall back to plain TurnLeft and TurnRight, so the sharpness is not
                // kept.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURN_SHARP_LEFT:
                    return ManeuverType.TurnLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURN_SHARP_RIGHT:
                    return ManeuverType.TurnRight;

                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.BEAR_LEFT:
                    return ManeuverType.KeepToStayLeft;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.BEAR_RIGHT:
                    return ManeuverType.KeepToStayRight;

                // Both continue codes map to KeepToStayStraight, while STRAIGHT above maps to
                // KeepStraight.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.CONTINUE:
                    return ManeuverType.KeepToStayStraight;
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.CONTINUE_STRAIGHT:
                    return ManeuverType.KeepToStayStraight;

                // Every U-turn spelling, including the sided ones above, ends in UTurn.
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.UTURN:
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURN_BACK:
                case DorsaTia.GoogleMaps.Api.ManeuverTypeEnum.TURN_AROUND:
                    return ManeuverType.UTurn;

                // Enum members with no case here return None.
                default:
                    return ManeuverType.None;
            }
        }

        /// <summary>
        /// Matches action.action exactly and case-sensitively, so "uturn" does not match "uTurn". A
        /// null or unmatched action string leaves the switch and returns None. The action object
        /// itself must not be null, because its fields are read directly.
        /// </summary>
        public static ManeuverType BingMapsManeuverTypeHereAction(HERE.Api.Action action)
        {
            switch (action.action)
            {
                case "depart":
                    return ManeuverType.DepartStart;

                case "continue":
                    return ManeuverType.Continue;

                // For exit, turn and ramp only the directions right and left are mapped; any other
                // direction, including null, returns None.
                case "exit":

                    switch (action.direction)
                    {
                        case "right":
                            return ManeuverType.TakeRampRight;
                        case "left":
                            return ManeuverType.TakeRampLeft;
                        default:
                            return ManeuverType.None;
                    }

                // Turns keep only their side; no slight or sharp distinction is made here.
                case "turn":

                    switch (action.direction)
                    {
                        case "right":
                            return ManeuverType.TurnRight;
                        case "left":
                            return ManeuverType.TurnLeft;
                        default:
                            return ManeuverType.None;
                    }
               
                // Ramps map exactly like exits, to the TakeRamp values.
                case "ramp":

                    switch (action.direction)
                    {
                        case "right":
                            return ManeuverType.TakeRampRight;
                        case "left":
                            return ManeuverType.TakeRampLeft;
                        default:
                            return ManeuverType.None;
                    }

                case "roundaboutEnter":
                    return ManeuverType.EnterRoundabout;

                // Leaving a roundabout and passing through one both map to
                // EnterThenExitRoundabout.
                case "roundaboutExit":
                    return ManeuverType.EnterThenExitRoundabout;

                case "arrive":
                    return ManeuverType.ArriveFinish;

                // keep maps to KeepStraight whatever action.direction holds.
                case "keep":
                    return ManeuverType.KeepStraight;

                case "roundaboutPass":
                    return ManeuverType.EnterThenExitRoundabout;

                case "uTurn":
                    return ManeuverType.UTurn;
            }

            return ManeuverType.None;
        }

        /// <summary>
        /// Compares the code with fixed uppercase strings using ordinal, case-sensitive equality
        /// from top to bottom. Null or empty returns Unknown, and any code not listed returns None,
        /// so lowercase turn_left returns None.
        /// </summary>
        public static ManeuverType BingMapsManeuverTypeFromAzureMaps(string maneuverType)
        {
            if (string.IsNullOrEmpty(maneuverType))
                return ManeuverType.Unknown;

            if (maneuverType == "ARRIVE" ||
                maneuverType == "ARRIVE_LEFT" ||
                maneuverType == "ARRIVE_RIGHT")
            {
                return ManeuverType.ArriveFinish;
            }

            else if (maneuverType == "DEPART")
            {
                return ManeuverType.DepartStart;
            }

            // Turns
            else if (maneuverType == "TURN_LEFT")
            {
                return ManeuverType.TurnLeft;
            }
            else if (maneuverType == "TURN_RIGHT")
            {
                return ManeuverType.TurnRight;
            }

            else if (maneuverType == "KEEP_RIGHT")
            {
                return ManeuverType.KeepRight;
            }

            else if (maneuverType == "FOLLOW" ||
                maneuverType == "STRAIGHT")
            {
                return ManeuverType.KeepStraight;
            }

            // Roundabout
            else if (maneuverType == "ROUNDABOUT_CROSS")
            {
                return ManeuverType.EnterThenExitRoundabout;
            }
            else if (maneuverType == "ROUNDABOUT_LEFT")
            {
                return ManeuverType.ExitRoundabout;
            }
            else if (maneuverType == "ROUNDABOUT_RIGHT")
            {
                return ManeuverType.ExitRoundabout;
            }
            else if (maneuverType == "ROUNDABOUT_BACK")
            {
                return ManeuverType.ExitRoundabout;
            }

            // Bear left/right
            else if (maneuverType == "BEAR_LEFT")
            {
                return ManeuverType.BearLeft;
            }
            else if (maneuverType == "BEAR_RIGHT")
            {
                return ManeuverType.BearRight;
            }
            else if (maneuverType == "KEEP_LEFT")
            {
                return ManeuverType.KeepLeft;
            }

            // Exits
            else if (maneuverType == "TAKE_EXIT")
            {
                return ManeuverType.Take;
            }

            // Sharp turns
            else if (maneuverType == "SHARP_RIGHT")
            {
                return ManeuverType.TurnRight;
            }
            else if (maneuverType == "SHARP_LEFT")
            {
                return ManeuverType.TurnLeft;
            }

            // Enter motorway
            else if (maneuverType == "ENTER_MOTORWAY")
            {
                return ManeuverType.RampThenHighwayStraight;
            }

            // Waypoints
            else if (maneuverType == "WAYPOINT_REACHED")
            {
                return ManeuverType.ArriveIntermediate;
            }
            else if (maneuverType == "WAYPOINT_RIGHT")
            {
                return ManeuverType.ArriveIntermediate;
            }
            else if (maneuverType == "WAYPOINT_LEFT")
            {
                return ManeuverType.ArriveIntermediate;
            }

            // Take ferry
            else if (maneuverType == "TAKE_FERRY")
            {
                return ManeuverType.TransitArrive;
            }

            // Uturn
            else if (maneuverType == "MAKE_UTURN" ||
                maneuverType == "TRY_MAKE_UTURN")
            {
                return ManeuverType.UTurn;
            }

            // Motorway exit left
            else if (maneuverType == "MOTORWAY_EXIT_LEFT")
            {
                return ManeuverType.TakeRampLeft;
            }

            // Motorway exit right
            else if (maneuverType == "MOTORWAY_EXIT_RIGHT")
            {
                return ManeuverType.TakeRampRight;
            }

            return ManeuverType.None;
        }
    }
}
