/*
 * Holds one routing warning or error, optionally tied to a route point and to a from and a to
 * coordinate, for display, selection and JSON storage. Of the properties declared here,
 * Newtonsoft.Json writes only Text, Severity, WarningType, OriginLocation and ToLocation; the
 * point objects, route point, exception, hint and checked flag are marked to be skipped. Setting a
 * location string rebuilds the matching GpxPoint, and the point setters raise change notices for
 * their display texts. Matches compares two warnings field by field, and MapCenter derives a map
 * focus from the points.
 */
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Core.Gpx;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using Newtonsoft.Json;

namespace DorsaTia.ViewModels
{
    public class WarningViewModel : ViewModelBase
    {
        private RoutingErrorException exception;
        private GpxWarningType? warningType;
        private string severity;
        private string text;
        /// <summary>
        /// Starts true and is not serialized, so every warning, including deserialized ones, begins
        /// checked.
        /// </summary>
        private bool isChecked = true;
        private GpxPoint origin;
        private GpxPoint to;

        [JsonIgnore]
        public string Hint { get; set; }

        [JsonIgnore]
        public EditGpxRoutePointViewModel RoutePoint { get; internal set; }

        /// <summary>
        /// Gives Newtonsoft.Json a public constructor to create instances before it fills the
        /// serialized properties.
        /// </summary>
        public WarningViewModel()
        {
        }

        public WarningViewModel(EditGpxRoutePointViewModel routePoint)
        {
            RoutePoint = routePoint;
        }

        /// <summary>
        /// Copies the exception's routing error as the text, sets Severity to "Error" and takes the
        /// route point from the exception. A null exception throws at the Text assignment.
        /// </summary>
        public WarningViewModel(RoutingErrorException exception)
        {
            Exception = exception;
            Text = exception.RoutingError;
            Severity = "Error";
            RoutePoint = Exception.RoutePoint;
        }

        public WarningViewModel(RoutingErrorException exception, EditGpxRoutePointViewModel routePoint) : this(exception)
        {
            // Runs after the chained constructor, so the given route point replaces the one taken
            // from the exception, even when it is null.
            RoutePoint = routePoint;
        }

        /// <summary>
        /// Checks if this warning matches another one
        /// </summary>
        public bool Matches(WarningViewModel other)
        {
            // Texts and severities are compared by value, and a null WarningType matches only
            // another null. RoutePoint uses ==, which is reference equality unless that type
            // overloads it. Points go through GpxPointHelper.IsMatch, and a null other throws on
            // the first access. IsChecked, Hint and Exception play no part.
            if (Text == other.Text && 
                Severity == other.Severity && 
                WarningType == other.WarningType && 
                RoutePoint == other.RoutePoint && 
                GpxPointHelper.IsMatch(Origin, other.Origin) && 
                GpxPointHelper.IsMatch(To, other.To))
            {
                return true;
            }

            return false;
        }

        [JsonIgnore]
        public RoutingErrorException Exception
        {
            get => exception;
            set => SetProperty(ref exception, value);
        }

        /// <summary>
        /// Gets or sets the warning type
        /// </summary>
        public GpxWarningType? WarningType
        {
            get => warningType;
            set => SetProperty(ref warningType, value);
        }

        /// <summary>
        /// Gets or sets the severity
        /// </summary>
        public string Severity
        {
            get => severity;
            set => SetProperty(ref severity, value);
        }

        /// <summary>
        /// Gets or sets the warning text
        /// </summary>
        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        /// <summary>
        /// Gets or sets whether this warning is checked
        /// </summary>
        [JsonIgnore]
        public bool IsChecked
        {
            get => isChecked;
            set => SetProperty(ref isChecked, value);
        }

        /// <summary>
        /// Gets the origin (optional)
        /// </summary>
        [JsonIgnore]
        public GpxPoint Origin
        {
            get => origin;
            set
            {
                SetProperty(ref origin, value);
                // Only the display text gets a change notice from here; MapCenter and
                // OriginLocation get none.
                OnPropertyChanged(nameof(OriginDisplayText));
            }
        }

        public string OriginLocation
        {
            //convert lat/lon to a location
            get
            {
                // Null when Origin is null. This string is the serialized form of the origin.
                return Origin?.GetLocation()?.ToFormattedString();
            }

            //convert the location to lat/lon for serialization
            set
            {
                // A null or empty string clears Origin, while a string for which
                // FromFormattedString returns null leaves the current Origin unchanged. Only
                // latitude and longitude are copied into the new point.
                if (!string.IsNullOrEmpty(value))
                {
                    var locationFromString = new Location().FromFormattedString(value);
                    if (locationFromString != null)
                    {
                        Origin = new GpxPoint
                        {
                            Latitude = locationFromString.Latitude,
                            Longitude = locationFromString.Longitude,
                        };
                    }
                }
                else
                {
                    Origin = null;
                }
            }
        }

        /// <summary>
        /// Gets the center of the to from and to location (otherwise only the from location if To is null)
        /// </summary>
        [JsonIgnore]
        public Location MapCenter
        {
            get
            {
                // An origin alone gives that point, and both points give their midpoint. With no
                // origin the result is null, even if To is set.
                if (Origin != null && To == null) return Origin.GetLocation();
                if (Origin != null && To != null)
                {
                    return LocationHelper.GetMidPoint(Origin.GetLocation(), To.GetLocation());
                }
                return null;
            }
        }

        [JsonIgnore]
        public string OriginDisplayText
        {
            get
            {
                if (Origin != null)
                {
                    // The invariant "0,0.00000" format pads to at least two integer digits and
                    // five decimals: latitude 52.5 and longitude 5.1 give "52.50000, 05.10000".
                    // The comma adds group separators only from 1000 upward.
                    var lat = Origin.Latitude.ToString("0,0.00000",System.Globalization.CultureInfo.InvariantCulture);
                    var lon = Origin.Longitude.ToString("0,0.00000", System.Globalization.CultureInfo.InvariantCulture);
                    return $"{lat}, {lon}";
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the target (optional)
        /// </summary>
        [JsonIgnore]
        public GpxPoint To
        {
            get => to;
            set
            {
                // Like Origin, this setter notifies only its display text.
                SetProperty(ref to, value);
                OnPropertyChanged(nameof(ToDisplayText));
            }
        }

        public string ToLocation
        {
            //convert lat/lon to a location
            get
            {
                return To?.GetLocation()?.ToFormattedString();
            }

            //convert the location to lat/lon for serialization
            set
            {
                // Follows the same rules as OriginLocation: an empty string clears To, and a null
                // parse result keeps the old value.
                if (!string.IsNullOrEmpty(value))
                {
                    var locationFromString = new Location().FromFormattedString(value);
                    if (locationFromString != null)
                    {
                        To = new GpxPoint
                        {
                            Latitude = locationFromString.Latitude,
                            Longitude = locationFromString.Longitude,
                        };
                    }
                }
                else
                {
                    To = null;
                }
            }
        }

        [JsonIgnore]
        public string ToDisplayText
        {
            get
            {
                if (To != null)
                {
                    // Uses the same padded five-decimal invariant format as OriginDisplayText.
                    var lat = To.Latitude.ToString("0,0.00000", System.Globalization.CultureInfo.InvariantCulture);
                    var lon = To.Longitude.ToString("0,0.00000", System.Globalization.CultureInfo.InvariantCulture);
                    return $"{lat}, {lon}";
                }
                return null;
            }
        }

        public override string ToString()
        {
            // Null parts render as nothing. A checked error with no type or origin gives "True -
            // ", the text, " Error" and two trailing spaces.
            return $"{IsChecked} - {Text} {Severity} {WarningType} {OriginDisplayText}";
        }
    }
}
