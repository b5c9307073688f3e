/*
 * Carries one action from a nested enum that lists quick-route editing and calculation events,
 * chosen at construction.
 */
using System;

namespace DorsaTia.Messages
{
    public class QuickRouteChangedMessage
    {
        /// <summary>
        /// The members use default numbering, so inserting one in the middle shifts the numeric
        /// value of every member after it.
        /// </summary>
        public enum ActionEnum
        {
            Reset,
            Clear,
            New,
            Undo,
            PointAdded,
            PointMoved,
            Start,
            Cancel,
            UndoAll,
            WaypointDeleted,
            Finish,
            Saved,
            Close,
            Calculate,
            CalculateStarted,
            CalculateFinished,
            CalculateCanceled,
        }
        public ActionEnum Action { get; set; }
        public QuickRouteChangedMessage(ActionEnum action) 
        {
            Action = action;
        }
    }
}
