/*
 * Maps each point-of-interest column format to its localized caption, in one dictionary built on
 * the first read of Items and shared afterwards.
 */
namespace DorsaTia.Models
{
    using System.Collections.Generic;
    using DorsaTia.Properties;

    public class POIColumnFormats : Dictionary<POIColumnFormatEnum, string>
    {
        #region Singleton
        private static POIColumnFormats? items;
        public static POIColumnFormats Items => items ??= new POIColumnFormats();
        #endregion

        #region Construction
        /// <summary>
        /// Private, so every caller shares the one instance returned by Items, and anything added
        /// to it later is seen by all of them.
        /// </summary>
        private POIColumnFormats()
        {
            // Undefined gets an empty caption, so a column without an assigned format shows a
            // blank label rather than failing the lookup.
            base.Add(POIColumnFormatEnum.Undefined, string.Empty);
            base.Add(POIColumnFormatEnum.Latitude, Resources.Text_Latitude);
            base.Add(POIColumnFormatEnum.Longitude, Resources.Text_Longitude);
            base.Add(POIColumnFormatEnum.Elevation, Resources.Text_Elevation);
            base.Add(POIColumnFormatEnum.Name, Resources.Text_Name);
            base.Add(POIColumnFormatEnum.Address, Resources.Text_Address);
            base.Add(POIColumnFormatEnum.Description, Resources.Text_Description);
            base.Add(POIColumnFormatEnum.Phone, Resources.Text_Phone);
            base.Add(POIColumnFormatEnum.Type, Resources.Text_Type);
            base.Add(POIColumnFormatEnum.Category, Resources.Text_Category);
            base.Add(POIColumnFormatEnum.Comment, Resources.Text_Comment);
            base.Add(POIColumnFormatEnum.Hyperlink, Resources.Text_Hyperlink);
        }
        #endregion
    }
}
