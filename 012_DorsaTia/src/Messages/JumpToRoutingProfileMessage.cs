/*
 * Carries a Prev or Next direction and a routing profile GUID; the static using lets DirectionEnum
 * be named without qualification.
 */
using static DorsaTia.Messages.JumpToRoutingProfileMessage;

namespace DorsaTia.Messages
{
    public class JumpToRoutingProfileMessage
    {
        public enum DirectionEnum
        {
            Prev, Next
        }
        public DirectionEnum Direction { get; set; }    
        /// <summary>
        /// The constructor replaces this empty-string default, storing even a null argument as
        /// given.
        /// </summary>
        public string RoutingProfileGUID { get; set; }  = string.Empty;
        public JumpToRoutingProfileMessage(DirectionEnum direction, string routingProfileGUID)
        {
            Direction = direction;
            RoutingProfileGUID = routingProfileGUID;    
        }
    }
}
