/*
 * Wraps a persisted POI entity as a bindable view model for list and detail display. The
 * constructor stores the entity and calls RefreshFromEntity. That method copies the entity's
 * nullable fields into observable properties, using empty strings or zero for missing values, and
 * then raises change notifications for the computed properties that read them. The display
 * properties format coordinates, elevation and distances. DistanceKmTo computes a haversine
 * distance. DistanceToMapCenterKm and SortingDistanceKm are set from outside, and their attributes
 * notify the matching formatted text.
 */
using System;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Helpers;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.Pois;

public partial class PoiItemViewModel : ViewModelBase
{
    #region ctor

    public PoiItemViewModel(POI poi)
    {
        // Poi must be assigned before RefreshFromEntity runs, because every value there is read
        // from it.
        Poi = poi;
        RefreshFromEntity();
    }

    #endregion

    #region display properties

    /// <summary>
    /// Forwards to Einheiten.KurzeDistanz.
    /// </summary>
    public string DistanceText => Einheiten.KurzeDistanz(DistanceToMapCenterKm);

    /// <summary>
    /// Forwards to Einheiten.DistanzWert for the numeric part of a navigation distance.
    /// </summary>
    public string SortingDistanceText =>
        SortingDistanceKm is { } km
            ? $"{Einheiten.DistanzWert(km).ToString("0.0#", CultureInfo.CurrentCulture)} {Einheiten.DistanzEinheit}"
            : string.Empty;

    public bool HasSortingDistance => SortingDistanceKm.HasValue;
    public bool HasAddress => !string.IsNullOrWhiteSpace(Address);
    public bool HasPhone => !string.IsNullOrWhiteSpace(Phone);
    public bool HasWebSite => !string.IsNullOrWhiteSpace(WebSite);
    public bool HasDescription => !string.IsNullOrWhiteSpace(Description);
    public bool HasHashTags => !string.IsNullOrWhiteSpace(HashTags);

    /// <summary>
    /// Blank names are dropped so the separator only appears when both parts exist, e.g. type
    /// "Cafe" with an empty category gives just "Cafe".
    /// </summary>
    public string TypeAndCategoryText => string.Join(" / ", new[] { TypeName, CategoryName }.Where(s => !string.IsNullOrWhiteSpace(s)));
    /// <summary>
    /// Only positive Ids count as stored; zero or negative Ids report false.
    /// </summary>
    public bool IsInDatabase => Poi.Id > 0;
    public bool HasLocation => Poi.HasLocation;
    public bool HasImage => Poi.HasImage;

    public string? ImagePath => Poi.HasImage ? Poi.AttachmentFullPath : null;

    /// <summary>
    /// A new GeoLocation is built on each read from the current Latitude and Longitude.
    /// </summary>
    public GeoLocation Location => new(Latitude, Longitude);
    /// <summary>
    /// Formats with the current culture, so the decimal separator follows the locale, unlike
    /// LocationDisplayText below, which always uses a dot.
    /// </summary>
    public string CoordinatesText => $"{Latitude:F5}, {Longitude:F5}";

    /// <summary>
    /// A blank name falls back to the coordinates, e.g. "47.12345, 8.54321" under an English
    /// culture.
    /// </summary>
    public string DisplayText => !string.IsNullOrWhiteSpace(Name) ? Name : CoordinatesText;

    public string LocationDisplayText =>
        Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + "   " +
        Longitude.ToString("0.00000", CultureInfo.InvariantCulture);

    /// <summary>
    /// N0 rounds to a whole number with culture group separators, e.g. 1234.6 becomes "1,235" in
    /// en-US; a null elevation gives an empty string.
    /// </summary>
    public string ElevationText => Elevation.HasValue ? Elevation.Value.ToString("N0") : string.Empty;

    #endregion

    #region entity

    /// <summary>
    /// The persisted POI entity this view model represents.
    /// </summary>
    public POI Poi { get; private set; }

    /// <summary>
    /// Re-reads the editable display properties from <see cref="Poi"/>. When a <paramref name="replacement"/>
    /// entity is given it first becomes the new <see cref="Poi"/> (used after an update that returned a
    /// fresh instance).
    /// </summary>
    public void RefreshFromEntity(POI? replacement = null)
    {
        if (replacement != null)
        {
            Poi = replacement;
        }
        Name = Poi.Name ?? string.Empty;
        // Missing coordinates become 0 here, so HasLocation asks the entity instead of testing
        // these values.
        Latitude = Poi.Latitude ?? 0;
        Longitude = Poi.Longitude ?? 0;
        Elevation = Poi.Elevation;
        TypeName = Poi.POIType?.Name ?? string.Empty;
        CategoryName = Poi.POICategory?.Name ?? string.Empty;
        Address = Poi.Address ?? string.Empty;
        HashTags = Poi.HashTags ?? string.Empty;
        Rating = Poi.Rating ?? 0;
        // The icon path is chosen from the whole entity, replacing the default set by the field
        // initializer.
        IconPath = PoiIcons.GetIconPath(Poi);
        Description = Poi.Description ?? string.Empty;
        Comment = Poi.Comment ?? string.Empty;
        Phone = Poi.Phone ?? string.Empty;
        WebSite = Poi.WebSite ?? string.Empty;
        // Derived ("Has*" / combined text) properties compute from the values above; raise their
        // change notifications by hand since ObservablePropertyAttribute only knows fields.
        OnPropertyChanged(nameof(HasAddress));
        OnPropertyChanged(nameof(HasPhone));
        OnPropertyChanged(nameof(HasWebSite));
        OnPropertyChanged(nameof(HasDescription));
        OnPropertyChanged(nameof(HasHashTags));
        OnPropertyChanged(nameof(TypeAndCategoryText));
        OnPropertyChanged(nameof(IsInDatabase));
        OnPropertyChanged(nameof(HasLocation));
        OnPropertyChanged(nameof(HasImage));
        OnPropertyChanged(nameof(ImagePath));
        OnPropertyChanged(nameof(Location));
        OnPropertyChanged(nameof(CoordinatesText));
        OnPropertyChanged(nameof(LocationDisplayText));
        OnPropertyChanged(nameof(DisplayText));
    }

    #endregion

    /// <summary>
    /// Great-circle distance (km) from this POI to the given point.
    /// </summary>
    public double DistanceKmTo(double lat, double lon)
    {
        // Mean Earth radius in kilometres.
        const double r = 6371; // km
        double dLat = (lat - Latitude) * Math.PI / 180;
        double dLon = (lon - Longitude) * Math.PI / 180;
        // Haversine term: the squared half-chord between the two points, with latitudes converted
        // to radians for the cosines.
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                   Math.Cos(Latitude * Math.PI / 180) * Math.Cos(lat * Math.PI / 180) *
                   Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        // Min clamps a rounding result just above 1 so Asin never returns NaN; points one degree
        // of latitude apart give about 111.2 km.
        return 2.0 * r * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private double _latitude;

    [ObservableProperty]
    private double _longitude;

    /// <summary>
    /// Used until RefreshFromEntity, called from the constructor, sets the entity's own icon path.
    /// </summary>
    [ObservableProperty]
    private string _iconPath = PoiIcons.DefaultAssetUri;

    [ObservableProperty]
    private string _typeName = string.Empty;

    [ObservableProperty]
    private string _categoryName = string.Empty;

    [ObservableProperty]
    private string _address = string.Empty;

    [ObservableProperty]
    private string _hashTags = string.Empty;

    [ObservableProperty]
    private int _rating;

    /// <summary>
    /// Starts true; nothing in this class changes it.
    /// </summary>
    [ObservableProperty]
    private bool _isVisible = true;

    [ObservableProperty]
    private bool _isPreviewItem;

    /// <summary>
    /// Set from outside; each change also raises DistanceText, which formats this value through
    /// Einheiten.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DistanceText))]
    private double _distanceToMapCenterKm;

    /// <summary>
    /// Distance in km used when the list is ordered by distance; null when no such distance is known.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SortingDistanceText))]
    [NotifyPropertyChangedFor(nameof(HasSortingDistance))]
    private double? _sortingDistanceKm;

    /// <summary>
    /// Copied from the entity in RefreshFromEntity; each change also raises ElevationText.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ElevationText))]
    private double? _elevation;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private string _comment = string.Empty;

    [ObservableProperty]
    private string _phone = string.Empty;

    [ObservableProperty]
    private string _webSite = string.Empty;
}
