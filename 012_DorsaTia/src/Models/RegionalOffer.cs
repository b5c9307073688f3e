/*
 * Describes a named region by ISO code, URL, description and a north-west and south-east corner.
 * From those corners it derives the center, a bounding rectangle, the corner-to-corner distance,
 * height and width. As a bindable view model, it also announces each derived value whenever a
 * notification for either corner arrives. The rectangle is cached in a field that UpdateBounds and
 * the constructors fill directly.
 */
namespace DorsaTia.Models
{
    using Microsoft.Maps.MapControl.WPF;
    using Newtonsoft.Json;
    using System;
    using System.Runtime.CompilerServices;
    using DorsaTia.Controls.ViewModels;
    using DorsaTia.Extensions;
    using DorsaTia.Helpers;

    /// <summary>
    /// OptIn means Newtonsoft.Json writes only members marked JsonProperty, so IsCustom and the
    /// derived values are not stored, and an offer read back keeps IsCustom false from the
    /// parameterless constructor.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RegionalOffer : ViewModelBase
    {
        #region Properties

        private string? isoCode;
        [JsonProperty]
        public string? ISOCode
        {
            get { return this.isoCode; }
            set { this.SetProperty(ref this.isoCode, value); }
        }

        private string? name;
        [JsonProperty]
        public string? Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.SetProperty(ref this.name, value);
            }
        }

        private string? description;
        [JsonProperty]
        public string? Description
        {
            get { return this.description; }
            set { this.SetProperty(ref this.description, value); }
        }

        private string? url;
        [JsonProperty]
        public string? Url
        {
            get { return this.url; }
            set { this.SetProperty(ref this.url, value); }
        }

        private bool isCustom;
        [JsonIgnore]
        public bool IsCustom
        {
            get
            {
                return this.isCustom;
            }
            set
            {
                this.SetProperty(ref this.isCustom, value);
            }
        }

        private Location? northWest;
        [JsonProperty]
        public Location? NorthWest
        {
            get { return this.northWest; }
            set
            {
                this.SetProperty(ref this.northWest, value);
            }
        }

        private Location? southEast;
        [JsonProperty]
        public Location? SouthEast
        {
            get { return this.southEast; }
            set
            {
                this.SetProperty(ref this.southEast, value);
            }
        }

        [JsonIgnore]
        public Location? Center
        {
            get
            {
                // Null unless both corners exist and pass IsValid; otherwise the midpoint computed
                // by LocationHelper.
                if (NorthWest?.IsValid() == true && SouthEast?.IsValid() == true)
                {
                    return LocationHelper.GetMidPoint(this.NorthWest, this.SouthEast);
                }

                return null;
            }
        }

        /// <summary>
        /// Cache for Bounds. The getter builds it from the corners only while it is null; after
        /// that the corner setters leave it as it is, and only UpdateBounds and the constructors
        /// assign a new rectangle.
        /// </summary>
        private LocationRect? bounds;
        [JsonIgnore]
        public LocationRect? Bounds
        {
            get
            {
                if (this.bounds == null)
                {
                    this.bounds = new LocationRect(NorthWest, SouthEast);
                }

                return this.bounds;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Changing the corners through their setters alone keeps the old cached rectangle, so
        /// Bounds, Height and Width follow new corners only through this method or a constructor.
        /// </summary>
        public void UpdateBounds(Location northWest, Location southEast)
        {
            // Set before the corner setters, so the change notifications they raise for Bounds,
            // Height and Width already find the new rectangle.
            this.bounds = new LocationRect(northWest, southEast);
            this.NorthWest = northWest;
            this.SouthEast = southEast;
        }

        #endregion

        #region Construction

        /// <summary>
        /// Leaves the strings and corners null and the rectangle uncached until Bounds is first
        /// read.
        /// </summary>
        public RegionalOffer()
        {
            this.IsCustom = false;
        }

        /// <summary>
        /// Throws ArgumentNullException on any null argument and sets each property through its
        /// setter. It then fills the rectangle cache from the same corners and marks the offer as
        /// not custom.
        /// </summary>
        public RegionalOffer(string isoCode, string name, Location northWest, Location southEast, string url, string description)
        {
            this.ISOCode = isoCode ?? throw new ArgumentNullException(nameof(isoCode));
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.NorthWest = northWest ?? throw new ArgumentNullException(nameof(northWest));
            this.SouthEast = southEast ?? throw new ArgumentNullException(nameof(southEast));
            this.Url = url ?? throw new ArgumentNullException(nameof(url));
            this.Description = description ?? throw new ArgumentNullException(nameof(description));

            this.bounds = new LocationRect(northWest, southEast);

            this.IsCustom = false;
        }

        /// <summary>
        /// Same checks and order as the six-argument constructor, with IsCustom taken from the
        /// caller; Clone depends on this to carry the flag over.
        /// </summary>
        public RegionalOffer(string isoCode, string name, Location northWest, Location southEast, string url, string description, bool isCustom)
        {
            this.ISOCode = isoCode ?? throw new ArgumentNullException(nameof(isoCode));
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.NorthWest = northWest ?? throw new ArgumentNullException(nameof(northWest));
            this.SouthEast = southEast ?? throw new ArgumentNullException(nameof(southEast));
            this.Url = url ?? throw new ArgumentNullException(nameof(url));
            this.Description = description ?? throw new ArgumentNullException(nameof(description));

            this.bounds = new LocationRect(northWest, southEast);

            this.IsCustom = isCustom;
        }
        #endregion

        #region Overrides

        public override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // A corner change affects every derived value, so listeners get one notification each
            // for Center, Bounds, Diameter, Height and Width before the one for the corner itself.
            // These inner calls pass through this override again but go straight to the base,
            // since their names are not corner names.
            if (propertyName == nameof(this.NorthWest) || propertyName == nameof(this.SouthEast))
            {
                this.OnPropertyChanged(nameof(this.Center));
                this.OnPropertyChanged(nameof(this.Bounds));
                this.OnPropertyChanged(nameof(this.Diameter));
                this.OnPropertyChanged(nameof(this.Height));
                this.OnPropertyChanged(nameof(this.Width));
            }
            base.OnPropertyChanged(propertyName);
        }

        public override string ToString()
        {
            // Corners are printed with ToFormattedString, and a null Diameter prints as an empty
            // segment.
            return $"{this.Name} - {this.ISOCode} - {this.Description} - {this.NorthWest.ToFormattedString()} - {this.SouthEast.ToFormattedString()} - {this.Diameter}";
        }

        #endregion

        #region Calculated Properties

        [JsonIgnore]
        public double? Diameter
        {
            get
            {
                // Null when NorthWest is missing or not valid, or SouthEast is not valid;
                // otherwise the distance returned by DistanceFrom between the two corners.
                if (this.NorthWest?.IsValid() != true || !SouthEast.IsValid())
                {
                    return null;
                }
                else
                {
                    return this.NorthWest.DistanceFrom(SouthEast);
                }
            }
        }

        [JsonIgnore]
        public double? Height
        {
            get
            {
                // Reading Bounds here builds the cached rectangle if none exists yet, so Height
                // and Width reflect the corners as they were at that first build.
                if (this.Bounds != null)
                {
                    return this.Bounds.Height;
                }
                else
                {
                    return null;
                }
            }
        }
        [JsonIgnore]
        public double? Width
        {
            get
            {
                if (this.Bounds != null)
                {
                    return this.Bounds.Width;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Two offers match when code, name, description and both corners agree, the corners
        /// compared through the Location IsMatch extension; Url and IsCustom are not compared.
        /// </summary>
        public bool IsMatch(RegionalOffer other)
        {
            return this.ISOCode == other.ISOCode
                        && this.Name == other.Name
                        && this.Description == other.Description
                        && this.NorthWest.IsMatch(other.NorthWest)
                        && this.SouthEast.IsMatch(other.SouthEast);
        }

        /// <summary>
        /// The corners are copied into new Location objects, so editing the clone's corners leaves
        /// this offer's untouched. Because this goes through the seven-argument constructor, a null
        /// code, name, URL or description makes it throw ArgumentNullException.
        /// </summary>
        public RegionalOffer Clone()
        {
            return new RegionalOffer(this.ISOCode, this.Name,
                                     new Location(this.NorthWest),
                                     new Location(this.SouthEast),
                                     this.Url, this.Description, this.IsCustom);
        }
    }
}
