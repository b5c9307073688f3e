/*
 * Maps route maneuver types from the Bing Maps REST toolkit to the file names of the direction
 * icons shown beside each instruction. GetIconNameFromManeuverType is a plain switch with no
 * state. Many maneuvers share one icon, and compound maneuvers mostly take the icon of their first
 * movement. Transit steps, Unknown and any unlisted value yield null, so callers must handle a
 * missing icon.
 */
using BingMapsRESTToolkit;

using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Models;

using System.Windows;

namespace DorsaTia.Managers
{
    public class DirectionsManager
    {
       
        /// <summary>
        /// Returns a bare file name with no folder, or null when the maneuver has no icon.
        /// </summary>
        public static string GetIconNameFromManeuverType(ManeuverType maneuverType)
        {
            switch (maneuverType)
            {                
                // Final and intermediate arrivals share the same arrive icon.
                case ManeuverType.ArriveFinish:
                    return $"direction_arrive.png";
                case ManeuverType.ArriveIntermediate:
                    return $"direction_arrive.png"; ;
                // A plain BearLeft uses the off-ramp slight-left icon, while every BearLeftThen
                // variant below uses the fork slight-left icon.
                case ManeuverType.BearLeft:
                    return $"direction_off_ramp_slight_left.png";
                case ManeuverType.BearLeftThenBearLeft:
                    return $"direction_off_ramp_slight_left.png";
                case ManeuverType.BearLeftThenBearRight:
                    return $"direction_fork_slight_left.png";
                case ManeuverType.BearLeftThenTurnLeft:
                    return $"direction_fork_slight_left.png";                    
                case ManeuverType.BearLeftThenTurnRight:
                    return $"direction_fork_slight_left.png";
                // BearRight and all four BearRightThen variants share the fork slight-right icon.
                case ManeuverType.BearRight:
                    return $"direction_fork_slight_right.png";
                case ManeuverType.BearRightThenBearLeft:
                    return $"direction_fork_slight_right.png";
                case ManeuverType.BearRightThenBearRight:
                    return $"direction_fork_slight_right.png";
                case ManeuverType.BearRightThenTurnLeft:
                    return $"direction_fork_slight_right.png";
                case ManeuverType.BearRightThenTurnRight:
                    return $"direction_fork_slight_right.png";
                // Keeping or merging after a bear is shown as a straight fork.
                case ManeuverType.BearThenKeep:
                    return $"direction_fork_straight.png";   
                case ManeuverType.BearThenMerge:
                    return $"direction_fork_straight.png";  
                case ManeuverType.Continue:
                    return $"direction_continue.png";
                // All three departure kinds use the straight depart icon, unlike RoadNameChange
                // and Take, which use direction_depart.png.
                case ManeuverType.DepartIntermediateStop:
                    return $"direction_depart_straight.png";
                case ManeuverType.DepartIntermediateStopReturning:
                    return $"direction_depart_straight.png";
                case ManeuverType.DepartStart:
                    return $"direction_depart_straight.png";
                // Entering, leaving or passing through a roundabout all show the same straight
                // roundabout icon, so the exit direction is not shown.
                case ManeuverType.EnterRoundabout:
                    return $"direction_roundabout_straight.png";
                case ManeuverType.ExitRoundabout:
                    return $"direction_roundabout_straight.png"; 
                case ManeuverType.EnterThenExitRoundabout:
                    return $"direction_roundabout_straight.png";
                // Keep and ramp maneuvers to the left share the fork slight-left icon.
                case ManeuverType.KeepLeft:
                    return $"direction_fork_slight_left.png";
                case ManeuverType.KeepOnRampLeft:
                    return $"direction_fork_slight_left.png";

                case ManeuverType.KeepOnRampRight:
                    return $"direction_fork_slight_right.png";
                // Straight-ahead ramp keeping uses the slight-right icon, as TakeRampStraight does
                // further down.
                case ManeuverType.KeepOnRampStraight:
                    return $"direction_fork_slight_right.png";
                case ManeuverType.KeepRight:
                    return $"direction_fork_slight_right.png";
                case ManeuverType.KeepStraight:
                    return $"direction_fork_straight.png";
                case ManeuverType.KeepToStayLeft:
                    return $"direction_fork_slight_left.png";
                // KeepToStayRight shows the continue icon rather than a right-hand one, the same
                // as KeepToStayStraight.
                case ManeuverType.KeepToStayRight:
                    return $"direction_continue.png";  
                case ManeuverType.KeepToStayStraight:
                    return $"direction_continue.png";
                // Merges and ramp-to-highway steps on either side use the straight fork icon.
                case ManeuverType.Merge:
                    return $"direction_fork_straight.png";
                case ManeuverType.None:
                    return $"direction_continue.png";
                case ManeuverType.RampThenHighwayLeft:
                    return $"direction_fork_straight.png";
                case ManeuverType.RampThenHighwayRight:
                    return $"direction_fork_straight.png";
                case ManeuverType.RampThenHighwayStraight:
                    return $"direction_fork_straight.png";
                // Road name changes and Take share the plain depart icon.
                case ManeuverType.RoadNameChange:
                    return $"direction_depart.png";
                case ManeuverType.Take:
                    return $"direction_depart.png";
                case ManeuverType.TakeRampLeft:
                    return $"direction_fork_slight_left.png";
                case ManeuverType.TakeRampRight:
                    return $"direction_fork_slight_right.png";
                case ManeuverType.TakeRampStraight:
                    return $"direction_fork_slight_right.png";
                // Transit steps have no icon and return null.
                case ManeuverType.TakeTransit:
                    return null;
                case ManeuverType.Transfer:
                    return null;
                case ManeuverType.TransitArrive:
                    return null;
                case ManeuverType.TransitDepart:
                    return null;
                // TurnBack and UTurn share the U-turn icon.
                case ManeuverType.TurnBack:
                    return $"direction_uturn.png";
                // Every turn beginning with a left turn shows the turn-left icon whatever follows;
                // for example, TurnLeftThenTurnRight gives direction_turn_left.png. The TurnRight
                // group works the same way.
                case ManeuverType.TurnLeft:
                    return $"direction_turn_left.png";
                case ManeuverType.TurnLeftThenBearLeft:
                    return $"direction_turn_left.png";
                case ManeuverType.TurnLeftThenBearRight:
                    return $"direction_turn_left.png";
                case ManeuverType.TurnLeftThenTurnLeft:
                    return $"direction_turn_left.png";
                case ManeuverType.TurnLeftThenTurnRight:
                    return $"direction_turn_left.png";
                case ManeuverType.TurnRight:
                    return $"direction_turn_right.png";
                case ManeuverType.TurnRightThenBearLeft:
                    return $"direction_turn_right.png";
                case ManeuverType.TurnRightThenBearRight:
                    return $"direction_turn_right.png";
                case ManeuverType.TurnRightThenTurnLeft:
                    return $"direction_turn_right.png";
                case ManeuverType.TurnRightThenTurnRight:
                    return $"direction_turn_right.png";
                // TurnThenMerge is the only case that uses the merge-left icon.
                case ManeuverType.TurnThenMerge:
                    return $"direction_merge_left.png";
                case ManeuverType.TurnToStayLeft:
                    return $"direction_turn_left.png";

                case ManeuverType.TurnToStayRight:
                    return $"direction_turn_right.png";

                // Unknown returns null like the transit cases.
                case ManeuverType.Unknown:
                    return null;

                case ManeuverType.UTurn:
                    return $"direction_uturn.png";

                // Waiting and walking both show the straight notification icon.
                case ManeuverType.Wait:
                    return $"direction_notification_straight.png";
                case ManeuverType.Walk:
                    return $"direction_notification_straight.png";
                                                                                                                                                                                            
            }

            // Reached only for enum values without a case, which also get null.
            return null;
        }
    }
}
