/*
 * Converts routes to and from an XML delivery-package format packed into TAR.GZ archives. Export
 * rejects routes that cannot be hydrated or have no points. It builds a DeliveryPackage object
 * graph with one entry point and one waypoint per route point, serializes it as UTF-8 XML, and
 * packs it with a PNG into an archive before deleting the loose files. Import extracts the
 * archive, deserializes each contained .xml file, and turns each valid Route into a
 * RouteViewModel. Errors are traced: export then returns null, while import returns whatever it
 * had collected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models.Bimmer;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class BimmerHelper
    {
        /// <summary>
        /// Returns the XML path, with the prefix applied when one is configured; the .tar.gz name
        /// is derived from it in the same folder. Null means nothing was exported.
        /// </summary>
        public static async Task<string> ExportRouteBMWBimmerXmlCoreAsync(RouteViewModel routeViewModel,
            string filename)
        {
            try
            {
                // Das XML/TAR.GZ wird unten aus routeViewModel.RoutePoints gebaut. Eine schmale (lazily
                // geladene) Quelle darf NIE einfach so geschrieben werden - wir laden sie vorher nach.
                if (routeViewModel == null || !routeViewModel.EnsureHydrated())
                {
                    Trace.WriteLine(
                        $"BimmerHelper.ExportRouteBMWBimmerXmlCoreAsync: '{routeViewModel?.Name}' wurde NICHT geschrieben - die Quelldatei liess sich nicht nachladen: {routeViewModel?.GpxSourceFilePath}",
                        "Error");
                    // The null-conditional skips the report when there is no current main view
                    // model.
                    MainViewModel.Current?.ReportFailedHydration(routeViewModel?.Name);
                    return null;
                }

                // Während der Hydration kann der Parser auch leere/unleserliche Dateien akzeptieren - dann
                // schreibt TDM gerne eine ~460-Byte-Hülle OHNE einen einzigen Routenpunkt (z.B. bei
                // altersgeschützten Routen). Das wäre ein unbrauchbarer, aber "erfolgreich" wirkender Export.
                if (routeViewModel.RoutePoints == null || routeViewModel.RoutePoints.Count == 0)
                {
                    Trace.WriteLine(
                        $"BimmerHelper.ExportRouteBMWBimmerXmlCoreAsync: '{routeViewModel.Name}' wurde NICHT geschrieben - die Route hat keinen einzigen Punkt: {routeViewModel.GpxSourceFilePath}",
                        "Error");
                    return null;
                }

                // The prefix is applied before anything is written, so the XML, the PNG copy and
                // the archive all use the prefixed name's folder and stem.
                if (ExportRouteManager.Current.HasExportFilenamePrefix)
                {
                    filename = ExportRouteManager.Current.GetPathnameWithPrefix(filename);
                }

                var deliveryPackage = new DeliveryPackage();
                deliveryPackage.GuidedTour = new GuidedTour();
                deliveryPackage.GuidedTour.TripType = "6";
                deliveryPackage.GuidedTour.Countries = new List<DorsaTia.Models.Bimmer.Country>();

                // Each country becomes one entry whose name language code and country code both
                // hold the country's ISO code.
                var countries = await routeViewModel.GetCountries();
                if (countries.Any())
                {
                    foreach (var country in countries)
                    {
                        deliveryPackage.GuidedTour.Countries.Add(new DorsaTia.Models.Bimmer.Country
                        {
                            Name = new DorsaTia.Models.Bimmer.Name
                            {
                                Text = country.Name,
                                Language_Code = country.ISOCode
                            },
                            CountryCode = country.ISOCode
                        });
                    }
                }

                // Only the units are set. No length or duration value is filled in.
                deliveryPackage.GuidedTour.Length = new Length { Unit = "km" };
                deliveryPackage.GuidedTour.Duration = new Duration { Unit = "h" };
                deliveryPackage.GuidedTour.Descriptions = new List<Description>();
                // The description is tagged with language code DEU whatever language its text is
                // in.
                deliveryPackage.GuidedTour.Descriptions.Add(new Description
                {
                    Language_Code = "DEU",
                    Text = routeViewModel.Description
                });

                // The reference is relative and must match the PNG file name copied next to the
                // XML below, because both files are packed side by side in the archive.
                deliveryPackage.GuidedTour.Pictures = new List<Picture>
                {
                    new Picture
                    {
                        Reference = "./BMWRoute.png", Encoding = "PNG", Width = "252", Height = "172"
                    }
                };

                var name = new Name
                {
                    Text = routeViewModel.Name,
                    Language_Code = "DEU"
                };

                deliveryPackage.GuidedTour.Names = new List<Name>();
                deliveryPackage.GuidedTour.Names.Add(name);

                deliveryPackage.GuidedTour.EntryPoints = new List<EntryPoint>();
                // Each route point gives one entry point whose text is its number. For points
                // numbered 1 to 3 there are entry points "1", "2" and "3", all on route "1".
                foreach (var routePoint in routeViewModel.RoutePoints)
                {
                    deliveryPackage.GuidedTour.EntryPoints.Add(new EntryPoint
                    {
                        Route = "1", Text = routePoint.Number.ToString()
                    });
                }

                var route = new Route();
                deliveryPackage.GuidedTour.Routes = new List<Route>();
                deliveryPackage.GuidedTour.Routes.Add(route);
                route.WayPoints = new List<WayPoint>();
                // The destination is the last route point's number. The empty-route check above
                // guarantees that Last() has an element.
                route.Destination = deliveryPackage.GuidedTour.EntryPoints.Last().Text;
                foreach (var routePoint in routeViewModel.RoutePoints)
                {
                    var address = new Address();
                    address.ParsedAddress = new ParsedAddress();
                    address.ParsedAddress.ParsedStreetAddress = new ParsedStreetAddress();
                    address.ParsedAddress.ParsedStreetAddress.ParsedStreetName = new ParsedStreetName();
                    address.ParsedAddress.ParsedStreetAddress.ParsedStreetName.StreetName = routePoint.Name;
                    address.ParsedAddress.ParsedPlace = new ParsedPlace();
                    address.ParsedAddress.PostalCode = new PostalCode();

                    // The invariant culture keeps the decimal separator a dot. "0,0.00000" gives
                    // at least two integer digits and five decimals, so 8.5 becomes "08.50000" and
                    // 48.137154 becomes "48.13715".
                    var geoPosition = new GeoPosition
                    {
                        Latitude = routePoint.Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture),
                        Longitude = routePoint.Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture)
                    };

                    var location = new Location();
                    location.Address = address;
                    location.GeoPosition = geoPosition;

                    // The waypoint Id uses the same number as the matching entry point, which
                    // links the two lists.
                    var wayPoint = new WayPoint
                    {
                        Id = routePoint.Number.ToString(),
                        Locations = new List<Location>(),
                    };

                    wayPoint.Locations.Add(location);
                    wayPoint.Importance = "always";

                    // Routes[0] is the same object as route above, because the list was created
                    // holding only that element.
                    deliveryPackage.GuidedTour.Routes[0].WayPoints.Add(wayPoint);
                }

                // Utf8StringWriter makes the serializer declare encoding="utf-8" in the XML
                // header, not the UTF-16 a plain StringWriter reports. This matches the UTF-8
                // bytes written next.
                var xml = new Utf8StringWriter();
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(DorsaTia.Models.Bimmer.DeliveryPackage));
                xmlSerializer.Serialize(xml, deliveryPackage);
                var bimmerRouteXml = xml.ToString();

                File.WriteAllText(filename, bimmerRouteXml, Encoding.UTF8);

                var embeddedBitmapFilename = Path.Combine(PathHelper.GetAssetsFolder(), "BMWRoute.png");
                var bitmapFilename = Path.Combine(Path.GetDirectoryName(filename), "BMWRoute.png");
                // Overwrite is true, so a PNG left from an earlier export in the same folder does
                // not make the copy throw.
                File.Copy(embeddedBitmapFilename, bitmapFilename, true);

                var tarGzFile = Path.Combine(Path.GetDirectoryName(filename),
                    $"{Path.GetFileNameWithoutExtension(filename)}.tar.gz");
                // The loose files are deleted only after the archive exists. If no archive was
                // created, they stay on disk and the method still returns filename.
                GZIPHelper.CreateTARGZFromFiles(new List<string> { filename, bitmapFilename }, tarGzFile);
                if (File.Exists(tarGzFile))
                {
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }

                    if (File.Exists(bitmapFilename))
                    {
                        File.Delete(bitmapFilename);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BimmerHelper.ExportRouteBMWBimmerXmlCore failed: {ex}", "Error");
                return null;
            }

            return filename;
        }

        /// <summary>
        /// Returns null only when the file does not exist. Otherwise it returns a list: empty when
        /// the archive holds no usable XML, or holding the routes from files handled before an
        /// error.
        /// </summary>
        public static List<RouteViewModel> ImportRoutesBMWBimmerXmlCore(string filename)
        {
            var routeViewModels = new List<RouteViewModel>();

            try
            {
                // BMW Magazin can export TAR.GZ files, which contain a XML file
                if (!File.Exists(filename))
                {
                    return null;
                }

                var files = GZIPHelper.GetFilesFromTARGZFile(filename);
                if (!files.IsNullOrEmpty())
                {
                    // The suffix test ignores case, so "Route.XML" is included. Other entries,
                    // such as the picture, are skipped.
                    var xmlFiles = files.Where(f => f.ToLowerInvariant().EndsWith(".xml")).ToList();
                    foreach (var xmlFile in xmlFiles)
                    {
                        // A null package from a missing file makes the next call throw. The catch
                        // below then ends the loop.
                        var bimmerRoute = GetBimmerRouteFromXmlFile(xmlFile);
                        var routeFromXmlFile = GetRouteViewModelsFromBimmerRoute(bimmerRoute);
                        if (routeFromXmlFile != null && routeFromXmlFile.Any())
                        {
                            routeViewModels.AddRange(routeFromXmlFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BimmerHelper.ImportRouteBMWBimmerXmlCore failed: {ex}", "Error");
            }

            return routeViewModels;
        }

        /// <summary>
        /// Each Route in the package becomes its own view model, and all of them share the
        /// package's first name and first description. Routes failing IsValid are dropped. Throws
        /// when the package or its GuidedTour is null.
        /// </summary>
        public static List<RouteViewModel> GetRouteViewModelsFromBimmerRoute(DeliveryPackage bimmerRoute)
        {
            List<RouteViewModel> routeViewModels = new List<RouteViewModel>();
            foreach (var bimmerRouteRoute in bimmerRoute.GuidedTour.Routes)
            {
                var routeViewModel = GetRouteViewModelFromBimmerRoute(bimmerRouteRoute);
                if (routeViewModel?.IsValid == true)
                {
                    routeViewModel.Name = bimmerRoute.GuidedTour.Names?.FirstOrDefault()?.Text;
                    routeViewModel.Description = bimmerRoute.GuidedTour.Descriptions?.FirstOrDefault()?.Text;
                    routeViewModels.Add(routeViewModel);
                }
            }

            return routeViewModels;
        }

        /// <summary>
        /// Point numbers start at 1 while colors are chosen by zero-based index. A waypoint without
        /// a street name is named by position, so the third becomes "Waypoint 3".
        /// </summary>
        public static RouteViewModel GetRouteViewModelFromBimmerRoute(Route route)
        {
            var routeViewModel = new RouteViewModel();
            var index = 0;
            // BMV-XML wird in die Edit-Sammlung geparst - die darf NICHT gestreamt werden, sonst wird jeder
            // Punkt schon innerhalb der aktiven Sammlung auf den Datenträger gespült (und == liefe beim nächsten
            // Punkt gegen eine entsorgte, RAM-lose Schale). Darum in einer einzigen Sammlungs-Transaktion.
            routeViewModel.RunBulkUpdate(() =>
            {
                foreach (var wayPoint in route.WayPoints)
            {
                // Only the first location of each waypoint is read. A missing coordinate, or one
                // not in invariant number format, throws and aborts the whole conversion.
                var latitude =
                    double.Parse(wayPoint.Locations[0].GeoPosition.Latitude,
                        CultureInfo.InvariantCulture.NumberFormat);
                var longitude =
                    double.Parse(wayPoint.Locations[0].GeoPosition.Longitude,
                        CultureInfo.InvariantCulture.NumberFormat);
                // A break anywhere in the address chain falls back to the generated name.
                var name = wayPoint.Locations[0]?.Address?.ParsedAddress?.ParsedStreetAddress?.ParsedStreetName
                               ?.StreetName
                           ?? $"Waypoint {index + 1}";
                // No elevation is read from the package, so it stays null.
                DorsaTia.Core.Gpx.GpxRoutePoint routePoint = new DorsaTia.Core.Gpx.GpxRoutePoint
                {
                    Name = name,
                    Latitude = latitude,
                    Longitude = longitude,
                    Elevation = null,
                };

                routeViewModel.RoutePoints.Add(new EditGpxRoutePointViewModel(routePoint, index + 1, name,
                    ColorHelper.GetColor(index)));
                index++;
            }
            });

            return routeViewModel;
        }

        /// <summary>
        /// DTD processing is ignored and no XML resolver is set, so DOCTYPE declarations and
        /// external entities are not fetched. Returns null for a missing file; malformed XML throws
        /// to the caller.
        /// </summary>
        public static DeliveryPackage GetBimmerRouteFromXmlFile(string filename)
        {
            if (File.Exists(filename))
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(DeliveryPackage));
                using (Stream reader = new FileStream(filename, FileMode.Open))
                using (var xmlReader = XmlReader.Create(reader,
                           new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    var deliveryPackage = (DeliveryPackage)xmlSerializer.Deserialize(xmlReader);
                    if (deliveryPackage != null)
                    {
                        return deliveryPackage;
                    }
                }
            }

            return null;
        }
    }
}
