/*
 * Carries one MapModeEnum value, given to the constructor and settable afterward.
 */
using DorsaTia.Models;

namespace DorsaTia.Messages
{
    public class MapModeChangedMessage
    {
        public MapModeEnum MapMode { get; set; }
        public MapModeChangedMessage(MapModeEnum mapMode)
        {
            MapMode = mapMode;
        }
    }
}
