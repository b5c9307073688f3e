/*
 * Tells the map controls under a named parent to perform an action, optionally with a map mode or
 * a heading for that action.
 */
using DorsaTia.Models;

namespace DorsaTia.Messages
{
    public class MapControlsMessage
    {
        #region Public Constructors

        public MapControlsMessage(string parentName, MapControlsAction actionName)
        {
            ParentName = parentName;
            ActionName = actionName;
        }

        public MapControlsMessage(string parentName, MapControlsAction actionName, MapModeEnum mapModeEnum)
        {
            ParentName = parentName;
            ActionName = actionName;
            MapModeEnum = mapModeEnum;
        }

        public MapControlsMessage(string parentName, MapControlsAction actionName, double heading)
        {
            ParentName = parentName;
            ActionName = actionName;
            Heading = heading;
        }

        #endregion Public Constructors

        #region Public Properties

        public string ParentName { get; }
        public MapControlsAction ActionName { get; }

        /// <summary>
        /// Nullable, so it stays null unless the map mode constructor was used.
        /// </summary>
        public MapModeEnum? MapModeEnum { get; }

        /// <summary>
        /// A plain double, so it is 0 when no heading was given and cannot be told apart from a
        /// real heading of 0.
        /// </summary>
        public double Heading { get; }
        #endregion Public Properties
    }
}
