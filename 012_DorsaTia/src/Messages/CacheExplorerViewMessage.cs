/*
 * Carries one action from the nested ActionEnum, whose only member is Undock, chosen when the
 * object is constructed.
 */
using System;
using static DorsaTia.Messages.CacheExplorerViewMessage;

namespace DorsaTia.Messages
{
    public class CacheExplorerViewMessage
    {
        public enum ActionEnum
        {
            Undock
        }
        public ActionEnum Action { get; set; }
        public CacheExplorerViewMessage(ActionEnum action)
        {
            Action = action;
        }
    }
}
