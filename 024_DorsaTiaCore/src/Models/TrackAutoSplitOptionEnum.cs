/*
 * Split options whose Display GroupName sorts them into Auto (values 1 to 3) and Track (4 to 11);
 * Undefined (0) has its own group. Every Description equals its member name.
 */
using System.ComponentModel.DataAnnotations;

namespace DorsaTia.Core.Models
{
    public enum TrackAutoSplitOptionEnum
    {
        [Display(GroupName = "Undefined", Description = "Undefined")]
        Undefined = 0,
        [Display(GroupName = "Auto", Description = "AllRoutePoints")]
        AllRoutePoints = 1,
        [Display(GroupName = "Auto", Description = "ViaPoints")]
        ViaPoints = 2,
        [Display(GroupName = "Auto", Description = "POIs")]
        POIs = 3,
        /// <summary>
        /// From value 4 on, value v names 25 × (v − 3), e.g. MinDistance100 = 7 gives 25 × 4 = 100,
        /// up to MinDistance200 = 11.
        /// </summary>
        [Display(GroupName = "Track", Description = "MinDistance25")]
        MinDistance25 = 4,
        [Display(GroupName = "Track", Description = "MinDistance50")]
        MinDistance50 = 5,
        [Display(GroupName = "Track", Description = "MinDistance75")]
        MinDistance75 = 6,
        [Display(GroupName = "Track", Description = "MinDistance100")]
        MinDistance100 = 7,
        [Display(GroupName = "Track", Description = "MinDistance125")]
        MinDistance125 = 8,
        [Display(GroupName = "Track", Description = "MinDistance150")]
        MinDistance150 = 9,
        [Display(GroupName = "Track", Description = "MinDistance175")]
        MinDistance175 = 10,
        [Display(GroupName = "Track", Description = "MinDistance200")]
        MinDistance200 = 11
    }
}
