/*
 * Carries a System.Type, fixed at construction, naming the view model type to navigate to.
 */
using System;

namespace DorsaTia.Messages
{
    public class LicenseUtilityNavigateToMessage
    {
        public Type TargetViewModelType { get; }
        public LicenseUtilityNavigateToMessage(Type targetType) 
        {
            TargetViewModelType = targetType;
        }
    }
}
