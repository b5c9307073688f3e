/*
 * Downloads street-level photos from the Google Street View image service for a location or POI,
 * and rotates an attached photo by fetching it again with a new heading. The heading used is
 * written into the POI's ExifInfo through the GoogleStreetViewHeadingInfo format, and RegexHeading
 * reads it back so RotateStreetSideImage can turn in 20-degree steps.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Input;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class StreetSideImageHelper
    {
        /// <summary>
        /// Format text whose Heading= part RegexHeading parses again; heading 40 gives "Google
        /// Streetview - Heading=40°".
        /// </summary>
        public static string GoogleStreetViewHeadingInfo = "Google Streetview - Heading={0}°";
        /// <summary>
        /// Matches Heading= followed by any run of digits and minus signs, possibly an empty one.
        /// </summary>
        static Regex RegexHeading = new Regex(@"Heading=[\-0-9]*");

        /// <summary>
        /// Fetches a 600x400 image with a field of view of 120 into fileName and returns the
        /// heading text on success or null on any failure; the wait cursor covers the blocking
        /// download and is reset to the arrow in finally.
        /// </summary>
        public static string TryFindStreetSideImage(Location location, string fileName, int zoom, int heading, int pitch)
        {
            string webSite = null;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                var apiKey = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);
                string url = $"https://maps.googleapis.com/maps/api/streetview?size=600x400&location={location.ToFormattedString()}&fov=120&heading={heading}&pitch={pitch}&key={apiKey}";
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(url, fileName);
                    webSite = string.Format(GoogleStreetViewHeadingInfo, heading);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"StreetSideImageHelper.TryFindStreetSideImage failed: {ex}", "Error");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            return webSite;
        }

        public static bool TryFindStreetSideImage(POI poi)
        {
            bool result = false;
            try
            {
                if (poi == null)
                    return result;

                string fileName = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.GUID + ".jpg");
                string webSite = TryFindStreetSideImage(poi.GetLocation(), fileName, 1, 0, 0);
                // Success is judged by the file being present rather than by the returned text, so
                // a file left by an earlier download also counts.
                if (File.Exists(fileName))
                {
                    poi.Attachment = poi.GUID + ".jpg";
                    poi.ExifInfo = webSite;
                    result = true;
                }
                // Changes are saved whether or not an image was found.
                MainViewModel.Current.DB.SaveChanges();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"StreetSideImageHelper.TryFindStreetSideImage failed: {ex}", "Error");
            }
            return result;
        }

        /// <summary>
        /// Same download as above with heading 0, but the POI changes are not saved here, so the
        /// caller has to call SaveChanges.
        /// </summary>
        public static bool TryFindStreetSideImageByGUID(POI poi)
        {
            try
            {
                if (poi == null)
                    return false;

                string fileName = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.GUID + ".jpg");
                _ = TryFindStreetSideImage(poi.GetLocation(), fileName, 1, 0, 0);
                if (File.Exists(fileName))
                {
                    poi.Attachment = poi.GUID + ".jpg";
                    poi.ExifInfo = string.Format(GoogleStreetViewHeadingInfo, "0");
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"StreetSideImageHelper.TryFindStreetSideImage failed: {ex}", "Error");
            }
            return false;
        }

        public enum RotateDirectionEnum
        {
            Left,
            Right
        }

        public static void RotateStreetSideImage(POI poi, RotateDirectionEnum direction)
        {
            try
            {
                // Falls back to Infos when ExifInfo is null; if both are null, IsMatch throws and
                // the catch below traces it.
                string exifInfo = poi.ExifInfo != null ? poi.ExifInfo : poi.Infos;
                if (RegexHeading.IsMatch(exifInfo))
                {
                    int heading = 0;
                    // Splitting the match on '=' gives the number as the second entry; a bare
                    // Heading= yields one entry and the heading stays 0.
                    string[] arr = RegexHeading.Match(exifInfo).Value.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (arr != null && arr.Length == 2)
                    {
                        heading = int.Parse(arr[1]);
                    }

                    heading += (direction == RotateDirectionEnum.Right ? 20 : -20);
                    // Wraps the heading back into 0 to 359: 0 turned left gives -20, then 340; 340
                    // turned right gives 360, then 0. Any result of 360 or more becomes 0, so 350
                    // turned right also gives 0.
                    if (heading < 0)
                        heading = 360 - Math.Abs(heading);
                    if (heading >= 360)
                        heading = 0;

                    string fileName = CachedFileHelper.GetAttachedPicturePath(poi.Attachment);
                    // The photo is downloaded again with the new heading into a temporary file,
                    // which then replaces the existing attachment file.
                    string tempFileName = fileName + ".tmp";
                    string webSite = TryFindStreetSideImage(poi.GetLocation(), tempFileName, 1, heading, 0);
                    // The heading text comes back only when the download succeeded, so the
                    // attachment is replaced and saved only then, while the temporary file is
                    // removed in either case.
                    if (!string.IsNullOrEmpty(webSite))
                    {
                        File.Copy(tempFileName, fileName, true);
                        poi.ExifInfo = webSite;
                        MainViewModel.Current.DB.SaveChanges();
                    }
                    if (File.Exists(tempFileName))
                        File.Delete(tempFileName);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"StreetSideImageHelper.RotateStreetSideImage failed: {ex}", "Error");
            }
        }
    }
}
