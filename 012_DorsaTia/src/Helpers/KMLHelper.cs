/*
 * Imports KML and KMZ files as tracks on the main view model, and checks files for placemarks.
 * TryImportKMLFiles parses each file and turns every placemark that has LineString points into a
 * TrackViewModel. It gives that track the next color, awaits its metrics and then adds it to
 * mainViewModel.Tracks. The ContainsPlacemark overloads only probe files, and the array form stops
 * at the first file whose KML tree holds a Placemark. Every method catches its exceptions and
 * writes them to Trace, so callers see false or a partial import instead of an error.
 */
using DorsaTia.Core.Gpx;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using System;
using System.Diagnostics;
using System.IO;
using DorsaTia.ViewModels;
using System.Linq;
using DorsaTia.Helpers;

namespace DorsaTia.Helpers
{
    public class KMLHelper
    {
        public static async System.Threading.Tasks.Task TryImportKMLFiles(MainViewModel mainViewModel, string[] filenames)
        {
            // One try block wraps the whole loop, so an exception in any file ends the import;
            // tracks already added from earlier files stay in mainViewModel.Tracks.
            try
            {
                foreach (var filename in filenames)
                {
                    var parser = new Parser();
                    Kml kml;
                    // The extension test is case-insensitive, so .KMZ also takes the archive
                    // branch; every other extension is read as plain KML text.
                    if (Path.GetExtension(filename).ToLowerInvariant() == ".kmz")
                    {
                        using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                        {
                            // A KMZ is a zip archive; its default KML file is used, and when there
                            // is none the null-conditional yields null, which is skipped below.
                            kml = KmzFile.Open(stream).GetDefaultKmlFile()?.Root as Kml;
                        }
                    }
                    else
                    {
                        // Reads the whole file as text for plain KML.
                        parser.ParseString(File.ReadAllText(filename), false);

                        kml = parser.Root as Kml;
                    }

                    if (kml == null)
                        continue;

                    if (kml.Feature != null)
                    {
                        // Flatten walks every descendant, so placemarks nested inside folders or
                        // documents are imported too; each placemark becomes its own track.
                        foreach (var item in kml.Flatten().OfType<Placemark>())
                        {
                            var name = item.Name;

                            var geos = item.Flatten().OfType<Geometry>();
                            if (geos == null)
                                continue;

                            var track = new TrackViewModel();
                            track.Name = name;

                            var lines = geos.OfType<LineString>().OfType<LineString>();
                            // Coordinates of all LineStrings in one placemark go in order into a
                            // single segment, so with two lines the last point of the first is
                            // followed directly by the first point of the second.
                            foreach (LineString coords in lines)
                            {                                
                                foreach (var coord in coords.Coordinates)
                                {
                                    track.Segment.TrackPoints.Add(new GpxTrackPoint()
                                    {
                                        Latitude = coord.Latitude,
                                        Longitude = coord.Longitude,
                                        Elevation = coord.Altitude
                                    });
                                }
                            }

                            // Placemarks without LineString points, such as plain point markers,
                            // are dropped.
                            if (track.Segment.TrackPoints.Any())
                            {
                                // The color index is the track count before adding, so importing
                                // into an empty list gives the first track color 0, the next 1,
                                // and so on.
                                track.Color = ColorHelper.GetColor(mainViewModel.Tracks.Count);

                                await track.CalculateMetrics();

                                mainViewModel.Tracks.Add(track);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"KMLHelper.TryImportKMLFiles failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Null or empty input returns false; otherwise missing paths are skipped and true is
        /// returned as soon as one file holds a placemark.
        /// </summary>
        public static bool ContainsPlacemark(string[] filenames)
        {
            try
            {
                if (!filenames?.Any() ?? true)
                    return false;

                foreach (var filename in filenames)
                {
                    if (!File.Exists(filename))
                        continue;

                    if (ContainsPlacemark(filename))
                        return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"KMLHelper.ContainsPlacemark failed: {ex}", "Error");
            }

            return false;
        }

        /// <summary>
        /// Returns true when the KML tree holds at least one Placemark at any depth; any exception
        /// while opening or parsing is traced with the filename and gives false.
        /// </summary>
        public static bool ContainsPlacemark(string filename)
        {
            var isKmz = Path.GetExtension(filename).ToLowerInvariant() == ".kmz";

            try
            {
                using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    KmlFile kmlFile = null;
                    if (isKmz)
                    {
                        kmlFile = KmzFile.Open(stream).GetDefaultKmlFile();
                    }
                    else
                    {
                        kmlFile = KmlFile.Load(stream);
                    }

                    Kml kml = kmlFile.Root as Kml;
                    if (kml != null)
                    {
                        if (kml.Flatten().OfType<Placemark>().Any())
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"KMLHelper.ContainsPlacemark failed: Filename: {filename} Error: {ex}");
            }

            return false;
        }
    }
}
