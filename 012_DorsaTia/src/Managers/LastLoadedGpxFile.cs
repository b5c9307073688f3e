using System;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Zwischenspeicher und Bindeelement der Trackliste und der Routenliste.
    /// Die GPX-Datei selbst bleibt das Single Source of Truth, dieses Objekt
    /// ist nur ein Index inkl. gekapseltem Header.
    /// </summary>
    public class LastLoadedGpxFile
    {
        /// <summary>
        /// Entries written with a lower header version are rejected for lazy loading.
        /// </summary>
        public const int CurrentHeaderVersion = 1;

        /// <summary>
        /// Header of one track or route, stored in TracksAndRoutes.json and read back without
        /// loading the GPX file.
        /// </summary>
        public string Name { get; set; }
        public string Identifier { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// Only neccessary if the same file processing is for a TrackViewModel as for a RouteViewModel
        /// </summary>
        public GpxItemType Type { get; set; }

        /// <summary>
        /// Needed to check a complete unloaded tracklist with items for wether an item was selected or not
        /// Only selected items are processed.
        /// </summary>
        public bool IsSelected { get; set; }

        public int HeaderVersion { get; set; }

        public string Guid { get; set; }
        public string Description { get; set; }
        public string HashTags { get; set; }
        public string ColorHex { get; set; }
        public int SortingId { get; set; }
        public int IndexInFile { get; set; }
        public int PointCount { get; set; }
        public DateTime? Date { get; set; }
        public long? DurationTicks { get; set; }
        public double? Distance { get; set; }
        public double? MaxElevation { get; set; }
        public double? TopSpeed { get; set; }
        public double? AverageSpeed { get; set; }
        public double? CurvesTotal { get; set; }
        public double? Curviness { get; set; }
        public int? Difficulty { get; set; }
        public string DifficultyDisplayText { get; set; }
        public double? ElevationDeltaUp { get; set; }
        public double? ElevationDeltaDown { get; set; }
        public double? ElevationDeltaTotal { get; set; }
        public bool HasElevationData { get; set; }
        public bool HasSpeedData { get; set; }
        public bool HasCalculatedPoints { get; set; }
        public double? MinLatitude { get; set; }
        public double? MinLongitude { get; set; }
        public double? MaxLatitude { get; set; }
        public double? MaxLongitude { get; set; }

        // ---------------------------------------------------------------- ctor

        /// <summary>
        /// Fuer Newtonsoft.Json Deserialisierung (Lazy Load der TracksAndRoutes.json).
        /// </summary>
        public LastLoadedGpxFile()
        {
            
        }

        public LastLoadedGpxFile(TrackViewModel trackViewModel)
        {
            // The view model fills this header itself, including Type and HeaderVersion.
            trackViewModel.WriteHeaderTo(this);
        }

        public LastLoadedGpxFile(RouteViewModel routeViewModel)
        {
            routeViewModel.WriteHeaderTo(this);
        }

        // ------------------------------------------------------ Lazy-Load API

        /// <summary>
        /// True wenn der Eintrag fuer den Lazy-Load aus TracksAndRoutes.json
        /// geeignet ist (gueltige Header-Version, nicht-leere Datei, echte GPX-Punkte und
        /// die Datei existiert noch).
        /// </summary>
        public bool IsUsableForLazyLoading
        {
            get
            {
                // Older headers may lack fields, so the GPX file has to be loaded in full.
                if (HeaderVersion < CurrentHeaderVersion)
                    return false;

                if (string.IsNullOrEmpty(Filename))
                    return false;

                // PointCount bleibt ein Indikator 
                if (PointCount <= 1)
                    return false;

                // Checked last because it touches the disk, and a file deleted since the header
                // was saved cannot be lazy loaded.
                return System.IO.File.Exists(Filename);
            }
        }

        /// <summary>
        /// Komfort-Kapselung des rohen Ticks-Feldes fuer das ViewModel,
        /// serialisiert aber weiterhin den scalaren long-Wert.
        /// </summary>
        public TimeSpan? Duration
        {
            // Null ticks stay null; for example 36000000000 ticks give one hour.
            get => DurationTicks.HasValue ? TimeSpan.FromTicks(DurationTicks.Value) : (TimeSpan?)null;
            set => DurationTicks = value?.Ticks;
        }

        /// <summary>
        /// Shallow copy; every field is a value type or an immutable string, so the copies do not
        /// share mutable state.
        /// </summary>
        public LastLoadedGpxFile Clone()
        {
            return (LastLoadedGpxFile)MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{Type}: '{Name}' V{HeaderVersion} Punkte={PointCount} Datei={Filename}";
        }
    }
}
