/*
 * Seven viewpoints, Tourist (0) through TourGuide (6), numbered by declaration order.
 */
namespace DorsaTia.Core.Models
{
    public enum AIDescriptionPerspectiveEnum
    {
        Tourist,
        Hiker,
        Cyclist,
        Motorist,
        Motorcyclist,
        TourOperator,
        TourGuide
    }
}
