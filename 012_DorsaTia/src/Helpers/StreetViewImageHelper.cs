/*
 * Stores an image as the JPG attachment of the POI whose GUID matches the view model and records
 * the source URL on both the database entity and the view model.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using DorsaTia.DataModel;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class StreetViewImageHelper
    {
        public static void AddImageToPOI(PoiViewModel poiViewModel, BitmapImage image, string url)
        {
            try
            {
                if (poiViewModel == null)
                    return;

                // When no stored POI has this GUID, nothing is written.
                POI poi = MainViewModel.Current.DB.POIs.Where(p => p.GUID == poiViewModel.GUID).FirstOrDefault();
                if (poi != null)
                {
                    poi.Attachment = poiViewModel.GUID + ".jpg";
                    poi.WebSite = url;
                    poiViewModel.Attachment = poi.Attachment;
                    poiViewModel.WebSite = poi.WebSite;
                    string fileName = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.Attachment);
                    // The file is written before SaveChanges, with the image's Width and Height
                    // truncated to int for the output size.
                    ImageHelper.SaveBitmapSourceToJPG(image, fileName, (int)image.Width, (int)image.Height);
                    MainViewModel.Current.DB.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Errors, including those from a null image, are only traced.
                System.Diagnostics.Trace.WriteLine($"StreetSideImageHelper.TryFindStreetSideImage failed: {ex}", "Error");
            }
        }
    }
}
