/*
 * Opens the main map's current view in an in-app Google Maps window, and exports routes as HTML
 * pages built from templates in the assets folder. The instant-sharing methods write one copy for
 * each enabled sharing folder (OneDrive, Google Drive, iCloud Drive) that exists on disk. Each
 * copy goes through ExportRouteToHTML or ExportRoutesToHTML without overwriting, and the written
 * paths can then be listed in a dialog. The HTML exporters replace @-delimited placeholders in the
 * template text. On failure they trace the error and show a dialog, returning null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using Resources = DorsaTia.Properties.Resources;

namespace DorsaTia.Helpers
{
    public static class GoogleMapsHelper
    {
        /// <summary>
        /// Looks up an altitude in meters in Terrain3DViewModel.AltitudeMap for the zoom level
        /// truncated to an integer; for example, zoom 12.7 looks up key 12. When no entry matches,
        /// the default pair has a null value and "100000" is used.
        /// </summary>
        public static void OpenGoogleMaps()
        {
            try
            {
                var km = Terrain3DViewModel.AltitudeMap.FirstOrDefault(i => i.Key == (int)MainViewModel.Current.Map.ZoomLevel).Value ?? "100000";
                // The window is owned by the main window and opened with Show, so this method
                // returns at once. Route, POI and copy-URL actions are switched off, and the view
                // binds to itself.
                var browser = new ModalBrowserView2("GoogleMapsView") { Owner = MainViewModel.GetMainWindow() };
                browser.Title = "Google Maps";
                // The URL is the center as formatted by ToFormattedString, then the altitude with
                // an "m" suffix, then a fixed data segment.
                browser.Url = "www.google.com/maps/@" + MainViewModel.Current.Map.Center.ToFormattedString() + "," + km + "m/data=!3m1!1e3";
                browser.IsCopyUrlAndExitEnabled = false;
                browser.IsCreatePOIEnabled = false;
                browser.CanStartOrEndRoute = false;
                browser.DataContext = browser;
                browser.Show();
            }
            catch (Exception ex)
            {
                // Any exception while building or showing the window goes to a message box instead
                // of propagating.
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the path written to the first enabled sharing folder. It returns null when no
        /// folder is enabled and present, or when that first export failed.
        /// </summary>
        public static string ExportRouteToInstantSharing(Window window, RouteViewModel route, string googleMapsRouteUrl, bool showSuccessMessageBox = true)
        {
            // The generic "yyyy-MM-dd-Route.html" name is kept when route is null or its name
            // already contains the current year. Otherwise the name becomes the date, a space and
            // the route name, with invalid filename characters removed.
            var filename = DateTime.Now.ToString("yyyy-MM-dd") + "-Route.html";
            if (route != null)
            {
                if (!route.Name.Contains(DateTime.Today.Year.ToString()))
                {
                    filename = FilenameHelper.RemoveInvalidCharactersFromFilename(DateTime.Now.ToString("yyyy-MM-dd") + " " + route.Name + ".html");
                }
            }

            var pathToFile = new List<string>();
            
            // Folders that are enabled but missing are skipped silently. Because overwrite is
            // false, an existing file keeps its name and FileHelper.GetUniqueFilename picks the
            // target, so the returned path is the one collected.
            if (Properties.Settings.Default.IsInstantSharingEnabledOneDrive && Directory.Exists(Properties.Settings.Default.InstantSharingLocationOneDrive))
            {
                var filepath = Path.Combine(Properties.Settings.Default.InstantSharingLocationOneDrive, filename);
                var result = ExportRouteToHTML(route, googleMapsRouteUrl, filepath, false);
                pathToFile.Add(result);
            }
            if (Properties.Settings.Default.IsInstantSharingEnabledGoogleDrive && Directory.Exists(Properties.Settings.Default.InstantSharingLocationGoogleDrive))
            {
                var filepath = Path.Combine(Properties.Settings.Default.InstantSharingLocationGoogleDrive, filename);
                var result = ExportRouteToHTML(route, googleMapsRouteUrl, filepath, false);
                pathToFile.Add(result);
            }
            if (Properties.Settings.Default.IsInstantSharingEnabledICloudDrive && Directory.Exists(Properties.Settings.Default.InstantSharingLocationICloudDrive))
            {
                var filepath = Path.Combine(Properties.Settings.Default.InstantSharingLocationICloudDrive, filename);
                var result = ExportRouteToHTML(route, googleMapsRouteUrl, filepath, false);
                pathToFile.Add(result);
            }

            // A failed export adds an empty entry. Entries are separated by newlines, with no
            // separator after the entry that IsLast reports as last.
            var stringBuilder = new StringBuilder();
            foreach (var result in pathToFile)
            {
                stringBuilder.Append((result ?? ""));
                if (!pathToFile.IsLast(result))
                {
                    stringBuilder.Append(Environment.NewLine);
                }
            }
            
            if (showSuccessMessageBox)
            {
                // The dialog also appears when nothing was written, showing only the finished
                // text.
                MessageDialog.Show(window, $"{Resources.Text_ExportFinished}{Environment.NewLine}{Environment.NewLine}{stringBuilder} ");
            }
            
            return pathToFile.FirstOrDefault();
        }
        /// <summary>
        /// Follows the same flow as ExportRouteToInstantSharing, but writes one combined page for
        /// all routes. The file is always named from the date and routeName; for example, "Tour"
        /// gives "yyyy-MM-dd Tour.html" after invalid characters are removed.
        /// </summary>
        public static string ExportRoutesToInstantSharing(Window window, string routeName, List<RouteViewModel> routes, List<string> googleMapsRouteUrls, bool showSuccessMessageBox = true)
        {
            var filename = FilenameHelper.RemoveInvalidCharactersFromFilename(DateTime.Now.ToString("yyyy-MM-dd") + " " + routeName + ".html");

            var pathToFile = new List<string>();
            
            if (Properties.Settings.Default.IsInstantSharingEnabledOneDrive && Directory.Exists(Properties.Settings.Default.InstantSharingLocationOneDrive))
            {
                var filepath = Path.Combine(Properties.Settings.Default.InstantSharingLocationOneDrive, filename);
                var result = ExportRoutesToHTML(routes, googleMapsRouteUrls, filepath, false);
                pathToFile.Add(result);
            }
            if (Properties.Settings.Default.IsInstantSharingEnabledGoogleDrive && Directory.Exists(Properties.Settings.Default.InstantSharingLocationGoogleDrive))
            {
                var filepath = Path.Combine(Properties.Settings.Default.InstantSharingLocationGoogleDrive, filename);
                var result =  ExportRoutesToHTML(routes, googleMapsRouteUrls, filepath, false);
                pathToFile.Add(result);
            }
            if (Properties.Settings.Default.IsInstantSharingEnabledICloudDrive && Directory.Exists(Properties.Settings.Default.InstantSharingLocationICloudDrive))
            {
                var filepath = Path.Combine(Properties.Settings.Default.InstantSharingLocationICloudDrive, filename);
                var result =  ExportRoutesToHTML(routes, googleMapsRouteUrls, filepath, false);
                pathToFile.Add(result);
            }

            var stringBuilder = new StringBuilder();
            foreach (var result in pathToFile)
            {
                stringBuilder.Append((result ?? ""));
                if (!pathToFile.IsLast(result))
                {
                    stringBuilder.Append(Environment.NewLine);
                }
            }
            
            if (showSuccessMessageBox)
            {
                MessageDialog.Show(window, $"{Resources.Text_ExportFinished}{Environment.NewLine}{Environment.NewLine}{stringBuilder} ");
            }
            

            return pathToFile.FirstOrDefault();
        }

        public static string ExportRouteToHTML(RouteViewModel route, string googleMapsRouteUrl, string filename, bool overwrite)
        {
            try
            {
                var pathToFile = Path.Combine(PathHelper.GetAssetsFolder(), "GoogleMapsRouteTemplate.html");
                var html = File.ReadAllText(pathToFile);
                {
                    html = html.Replace("@URL@", googleMapsRouteUrl);
                    if (!string.IsNullOrEmpty(route?.DescriptionHTML))
                    {
                        html = html.Replace("@DETAILS@", Resources.Text_Details);
                        html = html.Replace("@DESCRIPTION@", route.DescriptionHTML);
                    }
                    else
                    {
                        html = html.Replace("@DETAILS@", string.Empty);
                        html = html.Replace("@DESCRIPTION@", string.Empty);
                    }
                }

                // With overwrite, filename is written exactly and any existing file is replaced.
                // Without overwrite, FileHelper.GetUniqueFilename chooses the target, so callers
                // must use the returned path rather than filename.
                if (overwrite)
                {
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                    File.WriteAllText(filename, html);
                    return filename;
                }
                
                var file = FileHelper.GetUniqueFilename(filename);
                File.WriteAllText(file, html);
                return file;
            }
            catch (Exception ex)
            {
                // Any read, replace or write error is traced and shown in a dialog, and the method
                // falls through to return null.
                System.Diagnostics.Trace.WriteLine($"GoogleMapsHelper.ExportRouteToHTML failed: {ex}", "Error");
                MessageDialog.Show("SharingView the Google Maps route failed: " + ex.Message);
            }

            return null;
        }
        public static string ExportRoutesToHTML(List<RouteViewModel> routes, List<string> urlList, string filename, bool overwrite)
        {
            try
            {
                var pathToFile = Path.Combine(PathHelper.GetAssetsFolder(), "GoogleMapsRoutesTemplate.html");
                var cnt = 1;
                var sb = new StringBuilder();
                foreach (var route in routes)
                {
                    // cnt starts at 1, so urlList[cnt - 1] pairs the first route with the first
                    // URL. Route names are HTML-encoded and the URL is attribute-encoded.
                    sb.Append("<H1>" + HttpUtility.HtmlEncode(route.Name) + ": <a href=\"" + HttpUtility.HtmlAttributeEncode(urlList[cnt - 1]) + "\">" + Resources.Text_ClickToStart + "</a></H1>" + Environment.NewLine);
                    // Distance is rounded to two decimals and given a km suffix; for example,
                    // 12.3456 becomes 12.35km.
                    sb.Append($"<p>{Math.Round(route.Distance, 2)}km - {HttpUtility.HtmlEncode(route.StartPoint.Name)} - {HttpUtility.HtmlEncode(route.EndPoint.Name)}{Environment.NewLine}");
                    sb.Append("<br/>" + Environment.NewLine);
                    cnt++;
                }
                var html = File.ReadAllText(pathToFile);
                {
                    html = html.Replace("@ROUTES@", sb.ToString());
                    // Only the first route with a non-empty DescriptionHTML supplies the
                    // description.
                    if (routes.Any(r => !string.IsNullOrEmpty(r.DescriptionHTML)))
                    {
                        html = html.Replace("@DETAILS@", Resources.Text_Details);
                        html = html.Replace("@DESCRIPTION@", routes.First(r => !string.IsNullOrEmpty(r.DescriptionHTML)).DescriptionHTML);
                    }
                    else
                    {
                        html = html.Replace("@DETAILS@", string.Empty);
                        html = html.Replace("@DESCRIPTION@", string.Empty);
                    }
                }

                if (overwrite)
                {
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                    File.WriteAllText(filename, html);
                    return filename;
                }
                
                var file = FileHelper.GetUniqueFilename(filename);
                File.WriteAllText(file, html);
                return file;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GoogleMapsHelper.ExportRouteToHTML failed: {ex}", "Error");
                MessageDialog.Show("SharingView the Google Maps route failed: " + ex.Message);
            }

            return null;
        }
    }
}
