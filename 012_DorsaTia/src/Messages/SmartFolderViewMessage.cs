/*
 * Carries one action from the nested ActionEnum, whose only member is Undock; the static using
 * brings that enum into scope.
 */
using System;
using static DorsaTia.Messages.SmartFolderViewMessage;

namespace DorsaTia.Messages
{
    public class SmartFolderViewMessage
    {
        public enum ActionEnum
        {
            Undock
        }
        public ActionEnum Action { get; set; }  
        public SmartFolderViewMessage(ActionEnum action) 
        {
            Action = action;
        }
    }
}
