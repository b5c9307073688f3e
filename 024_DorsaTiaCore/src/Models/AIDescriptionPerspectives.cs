/*
 * Maps each perspective value to a text label: GetDisplayName reads a localized string from the
 * resource class, and GetDisplayNameEnglish returns a literal written into the code. Both switch
 * over the same seven values and share no state. Neither depends on the other, so they can be
 * called in any order.
 */
using System;

namespace DorsaTia.Core.Models
{
    using Resources = DorsaTia.Core.Resources.DorsaTiaResources;

    /// <summary>
    /// Holds only static lookups and no fields, so callers never need an instance.
    /// </summary>
    public class AIDescriptionPerspectives
    {
        /// <summary>
        /// Returns the localized label for a perspective; a value not listed throws, so new enum
        /// members need a case here.
        /// </summary>
        public static string? GetDisplayName(AIDescriptionPerspectiveEnum value)
        {
            // The label is read from the resource property on each call and is not cached here.
            switch (value)
            {
                case AIDescriptionPerspectiveEnum.Tourist:
                    return Resources.Text_Tourist;
                case AIDescriptionPerspectiveEnum.Cyclist:
                    return Resources.Text_Cyclist;
                case AIDescriptionPerspectiveEnum.Motorist:
                    return Resources.Text_Motorist;
                case AIDescriptionPerspectiveEnum.Motorcyclist:
                    return Resources.Text_Motorcyclist;
                case AIDescriptionPerspectiveEnum.TourOperator:
                    return Resources.Text_TourOperator;
                case AIDescriptionPerspectiveEnum.TourGuide:
                    return Resources.Text_TourGuide;
                case AIDescriptionPerspectiveEnum.Hiker:
                    return Resources.Text_Hiker;
                default:
                    // The message is the enum's ToString text, so a cast integer with no named
                    // member, such as (AIDescriptionPerspectiveEnum)99, yields "99".
                    throw new NotImplementedException($"{value}");
            }
        }
        /// <summary>
        /// Returns fixed English labels that do not change with the UI language; unlisted values
        /// throw like GetDisplayName.
        /// </summary>
        public static string? GetDisplayNameEnglish(AIDescriptionPerspectiveEnum value)
        {
            // The cases mirror GetDisplayName one for one, so a new perspective needs a case in
            // both switches.
            switch (value)
            {
                case AIDescriptionPerspectiveEnum.Tourist:
                    return "Tourist";
                case AIDescriptionPerspectiveEnum.Cyclist:
                    return "Ccylist";
                case AIDescriptionPerspectiveEnum.Motorist:
                    return "Motorist";
                case AIDescriptionPerspectiveEnum.Motorcyclist:
                    return "Motorcyclist";
                case AIDescriptionPerspectiveEnum.TourOperator:
                    return "Tour operator";
                case AIDescriptionPerspectiveEnum.TourGuide:
                    return "Tour guide";
                case AIDescriptionPerspectiveEnum.Hiker:
                    return "Hiker";
                default:
                    throw new NotImplementedException($"{value}");
            }
        }
    }
}
