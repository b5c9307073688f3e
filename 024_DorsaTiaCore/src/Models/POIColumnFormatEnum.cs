using System;

namespace DorsaTia.Core.Models
{
    public enum POIColumnFormatEnum
    {
        /// <summary>
        /// Values are fixed numbers that may be stored, so keep them stable.
        /// </summary>
        Undefined = 0,
        /// <summary>No format chosen (the POI import's name for <see cref="Undefined"/>).</summary>
        None = Undefined,
        Latitude = 1,
        Longitude = 2,
        Elevation = 3,
        Name = 4,
        Address = 5,
        Description = 6,
        Phone = 7,
        Type = 8,
        Category = 9,
        Comment = 10,
        Hyperlink = 11
    }
}
