/*
 * Holds one route's metrics as nullable values and turns each into bindable display text. Every
 * metric setter stores its value through SetProperty and then raises a change for its matching
 * display text, so bound text refreshes whenever a metric is assigned. Distances and speeds are
 * treated as kilometres and elevations as metres, and both are converted when
 * MainViewModel.IsMilesEnabled is set. Unit labels are read from
 * Settings.Default.CurrentDistanceUnit instead. Reset returns every metric to null, the state that
 * marks a value as not known.
 */
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class RouteMetricsViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the route metrics; null means the value is not known and is what
        /// Reset restores.
        /// </summary>
        private int? points;
        private double? distance;
        private double? duration;
        private double? topSpeed;
        private double? averageSpeed;
        private double? curvesTotal;
        private double? curviness;
        private DifficultyEnum? difficulty;

        /// <summary>
        /// Elevation backing fields; of these, only MaxElevation decides HasElevationData and so
        /// also IsValid.
        /// </summary>
        private double? maxElevation;
        private double? elevationDeltaUp;
        private double? elevationDeltaDown;
        private double? elevationDeltaTotal;

        /// <summary>
        /// Assigns through the properties rather than the fields, so each display text and
        /// KakimeterLevel also raise change notifications.
        /// </summary>
        public void Reset()
        {
            Difficulty = null;
            Points = null;
            Distance = null;
            Duration = null;
            TopSpeed = null;
            AverageSpeed = null;
            CurvesTotal = null;
            Curviness = null;
            Difficulty = null;

            MaxElevation = null;
            ElevationDeltaUp = null;
            ElevationDeltaDown = null;
            ElevationDeltaTotal = null;
        }

        /// <summary>
        /// True only when both the curve count and the maximum elevation are present; it is worked
        /// out on each read, and none of the setters raises a change for it.
        /// </summary>
        public bool IsValid => CurvesTotal.HasValue && HasElevationData;

        /// <summary>
        /// Gives the underlying integer of Difficulty, or 0 when no difficulty is set; the
        /// Difficulty setter raises the change for it.
        /// </summary>
        public int KakimeterLevel => Difficulty.HasValue ? (int)Difficulty.Value : 0;


        /// <summary>
        /// Only MaxElevation is checked, so the up, down and total deltas can still be null when
        /// this is true.
        /// </summary>
        public bool HasElevationData => MaxElevation.HasValue;
        /// <summary>
        /// Long, localized unit names, chosen by casting the stored CurrentDistanceUnit to the GPX
        /// distance unit enum and always requested in plural form.
        /// </summary>
        public static string DistanceUnitKmMi
                    => DistanceUnitHelper.GetLocalizedKilometresMiles(
                        (DorsaTia.Core.Gpx.GpxDistanceUnit)Settings.Default.CurrentDistanceUnit, plural: true);
        public static string DistanceUnitMetresFeet
                    => DistanceUnitHelper.GetLocalizedMetresFeet(
                        (DorsaTia.Core.Gpx.GpxDistanceUnit)Settings.Default.CurrentDistanceUnit, plural: true);
        /// <summary>
        /// Short labels are fixed strings: a CurrentDistanceUnit of 0 gives km and m, and any other
        /// value gives mi and ft. These labels follow this setting, while the numeric conversions
        /// follow MainViewModel.IsMilesEnabled, so both must describe the same choice for the text
        /// to match.
        /// </summary>
        public static string DistanceUnitKmMiShort => Settings.Default.CurrentDistanceUnit == 0 ? "km" : "mi";
        public static string DistanceUniMetresShort => Settings.Default.CurrentDistanceUnit == 0 ? "m" : "ft";

        /// <summary>
        /// Each setter raises its display text change after SetProperty unconditionally, even when
        /// the assigned value equals the stored one.
        /// </summary>
        public int? Points
        {
            get => points;
            set
            {
                SetProperty(ref points, value, nameof(Points));
                OnPropertyChanged(nameof(PointsDisplayText));
            }
        }

        public double? Distance
        {
            get => distance;
            set
            {
                SetProperty(ref distance, value, nameof(Distance));
                OnPropertyChanged(nameof(DistanceDisplayText));
            }
        }

        public double? Duration
        {
            get => duration;
            set
            {
                SetProperty(ref duration, value, nameof(Duration));
                OnPropertyChanged(nameof(DurationDisplayText));
            }
        }

        public double? TopSpeed
        {
            get => topSpeed;
            set
            {
                SetProperty(ref topSpeed, value, nameof(TopSpeed));
                OnPropertyChanged(nameof(TopSpeedDisplayText));
            }
        }

        public double? AverageSpeed
        {
            get => averageSpeed;
            set
            {
                SetProperty(ref averageSpeed, value, nameof(AverageSpeed));
                OnPropertyChanged(nameof(AverageSpeedDisplayText));
            }
        }

        public double? CurvesTotal
        {
            get => curvesTotal;
            set
            {
                SetProperty(ref curvesTotal, value, nameof(CurvesTotal));
                OnPropertyChanged(nameof(CurvesTotalDisplayText));
            }
        }

        public double? Curviness
        {
            get => curviness;
            set
            {
                SetProperty(ref curviness, value, nameof(Curviness));
                OnPropertyChanged(nameof(CurvinessDisplayText));
            }
        }

        public DifficultyEnum? Difficulty
        {
            get => difficulty;
            set
            {
                // KakimeterLevel is derived from this value, so it is notified along with the
                // display text.
                SetProperty(ref difficulty, value, nameof(Difficulty));
                OnPropertyChanged(nameof(DifficultyDisplayText));
                OnPropertyChanged(nameof(KakimeterLevel));
            }
        }

        public double? MaxElevation
        {
            get => maxElevation;
            set
            {
                SetProperty(ref maxElevation, value, nameof(MaxElevation));
                OnPropertyChanged(nameof(MaxElevationDisplayText));
            }
        }

        public double? ElevationDeltaUp
        {
            get => elevationDeltaUp;
            set
            {
                SetProperty(ref elevationDeltaUp, value, nameof(ElevationDeltaUp));
                OnPropertyChanged(nameof(ElevationDeltaUpDisplayText));
            }
        }

        public double? ElevationDeltaDown
        {
            get => elevationDeltaDown;
            set
            {
                SetProperty(ref elevationDeltaDown, value, nameof(ElevationDeltaDown));
                OnPropertyChanged(nameof(ElevationDeltaDownDisplayText));
            }
        }

        public double? ElevationDeltaTotal
        {
            get => elevationDeltaTotal;
            set
            {
                SetProperty(ref elevationDeltaTotal, value, nameof(ElevationDeltaTotal));
                OnPropertyChanged(nameof(ElevationDeltaTotalDisplayText));
            }
        }

        /// <summary>
        /// Interpolating a null int yields an empty string, so a route with no point count shows
        /// blank text.
        /// </summary>
        public string PointsDisplayText => $"{Points}";

        /// <summary>
        /// Converted from kilometres only when miles are enabled, then formatted with 0 as the
        /// precision argument and the short km or mi label.
        /// </summary>
        public string DistanceDisplayText
        {
            get
            {
                if (MainViewModel.IsMilesEnabled)
                {
                    return Distance.KilometresToMiles().GetFormattedString(0, DistanceUnitKmMiShort);
                }
                else
                {
                    return Distance.GetFormattedString(0, DistanceUnitKmMiShort);
                }
            }
        }

        /// <summary>
        /// Duration gets a fixed h label and no unit conversion.
        /// </summary>
        public string DurationDisplayText
        {
            get => Duration.GetFormattedString(0, "h");
        }

        /// <summary>
        /// Follows the same kilometre-to-mile rule as distance, but takes its label from the
        /// AverageDrivingSpeedUnit setting rather than the distance setting.
        /// </summary>
        public string TopSpeedDisplayText
        {
            get
            {
                if (MainViewModel.IsMilesEnabled)
                {
                    return TopSpeed.KilometresToMiles().GetFormattedString(0, Settings.Default.AverageDrivingSpeedUnit);
                }
                else
                {
                    return TopSpeed.GetFormattedString(0, Settings.Default.AverageDrivingSpeedUnit);
                }
            }
        }

        /// <summary>
        /// This is the only metric formatted with 2 where the others pass 0, so average speed keeps
        /// two decimals.
        /// </summary>
        public string AverageSpeedDisplayText
        {
            get
            {
                if (MainViewModel.IsMilesEnabled)
                {
                    return AverageSpeed.KilometresToMiles().GetFormattedString(2, Settings.Default.AverageDrivingSpeedUnit);
                }
                else
                {
                    return AverageSpeed.GetFormattedString(2, Settings.Default.AverageDrivingSpeedUnit);
                }
            }
        }


        /// <summary>
        /// The label is the localized Text_Curves resource; CurvesTotal is also one half of
        /// IsValid.
        /// </summary>
        public string CurvesTotalDisplayText => CurvesTotal.GetFormattedString(0, Resources.Text_Curves);

        /// <summary>
        /// Curviness is formatted as stored, with a percent sign; no scaling happens here.
        /// </summary>
        public string CurvinessDisplayText => Curviness.GetFormattedString(0, "%");

        /// <summary>
        /// A null difficulty is passed on as DifficultyEnum.Unknown, so the lookup never receives a
        /// null.
        /// </summary>
        public string DifficultyDisplayText => DifficultyLevel.GetDisplayText(Difficulty.HasValue ? Difficulty.Value : DifficultyEnum.Unknown);


        /// <summary>
        /// The maximum elevation is stored in metres and converted to feet when miles are enabled.
        /// The unit label follows the distance setting.
        /// </summary>
        public string MaxElevationDisplayText => (MainViewModel.IsMilesEnabled ? MaxElevation?.MetresToFeet() : MaxElevation).GetFormattedString(0, DistanceUniMetresShort);

        /// <summary>
        /// The up, down and total deltas pass the nullable value itself to MetresToFeet, and all
        /// take the m or ft label from CurrentDistanceUnit.
        /// </summary>
        public string ElevationDeltaUpDisplayText
        {
            get
            {
                if (MainViewModel.IsMilesEnabled)
                {
                    return ElevationDeltaUp.MetresToFeet().GetFormattedString(0, DistanceUniMetresShort);
                }
                else
                {
                    return ElevationDeltaUp.GetFormattedString(0, DistanceUniMetresShort);
                }
            }
        }

        public string ElevationDeltaDownDisplayText
        {
            get
            {
                if (MainViewModel.IsMilesEnabled)
                {
                    return ElevationDeltaDown.MetresToFeet().GetFormattedString(0, DistanceUniMetresShort);
                }
                else
                {
                    return ElevationDeltaDown.GetFormattedString(0, DistanceUniMetresShort);
                }
            }
        }

        /// <summary>
        /// The total is shown as stored; it is not computed here from the up and down deltas.
        /// </summary>
        public string ElevationDeltaTotalDisplayText
        {
            get
            {
                if (MainViewModel.IsMilesEnabled)
                {
                    return ElevationDeltaTotal.MetresToFeet().GetFormattedString(0, DistanceUniMetresShort);
                }
                else
                {
                    return ElevationDeltaTotal.GetFormattedString(0, DistanceUniMetresShort);
                }
            }
        }
    }
}
