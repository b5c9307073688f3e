/*
 * Holds one regional offer as an observable object bound to views and read from or written to
 * JSON. Under opt-in serialization only the members marked with JsonProperty are stored, and the
 * corners are stored as comma strings through RegionalOfferLocationConverter. Text setters turn
 * null into "". Changing a corner raises change notifications for the diameter and text properties
 * derived from it. Diameter, Contains and IsMatch all need both corners valid, and they rely on
 * RegionalOfferLogic for the distance math.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.Services.RegionalOffers;

/// <summary>
/// Ein Regionalangebot — aus der JSON oder als eigenes Angebot angelegt,
/// begrenzt durch die Ecken NW und SO.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class RegionalOffer : ObservableObject
{
    string _isoCode = "", _name = "", _description = "", _url = "";
    /// <summary>
    /// The corners start as null. A null or out-of-range corner makes Diameter null and makes
    /// Contains return false.
    /// </summary>
    RegionalOfferLocation _northWest, _southEast;
    bool _isCustom;

    [JsonProperty("ISOCode")]
    public string ISOCode
    {
        get => _isoCode;
        set => SetProperty(ref _isoCode, value ?? "");
    }

    [JsonProperty("Name")]
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value ?? "");
    }

    [JsonProperty("Description")]
    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value ?? "");
    }

    [JsonProperty("Url")]
    public string Url
    {
        get => _url;
        set => SetProperty(ref _url, value ?? "");
    }

    [JsonProperty("NorthWest")]
    [JsonConverter(typeof(RegionalOfferLocationConverter))]
    public RegionalOfferLocation NorthWest
    {
        get => _northWest;
        // SetProperty returns true only on a real change. Because the location is a record, an
        // equal latitude, longitude and altitude counts as no change and raises nothing.
        set { if (SetProperty(ref _northWest, value)) OnCornersChanged(); }
    }

    [JsonProperty("SouthEast")]
    [JsonConverter(typeof(RegionalOfferLocationConverter))]
    public RegionalOfferLocation SouthEast
    {
        get => _southEast;
        set { if (SetProperty(ref _southEast, value)) OnCornersChanged(); }
    }

    /// <summary>
    /// Die eigenen Regionalangebote — werden in CustomRegions.json außerhalb
    /// der Azure-Liste gespeichert, stehen in der Reihenfolge ganz oben und
    /// verdrängen ein gleiches Azure-Angebot.
    /// </summary>
    public bool IsCustom
    {
        // There is no JsonProperty here, so opt-in serialization neither writes nor reads this
        // flag. It stays false after loading until a caller sets it.
        get => _isCustom;
        set => SetProperty(ref _isCustom, value);
    }

    /// <summary>
    /// The derived properties have no backing fields, so they need these explicit notifications.
    /// Without them, bound views would keep showing the old diameter and corner texts.
    /// </summary>
    private void OnCornersChanged()
    {
        OnPropertyChanged(nameof(Diameter));
        OnPropertyChanged(nameof(DiameterText));
        OnPropertyChanged(nameof(NorthWestText));
        OnPropertyChanged(nameof(SouthEastText));
    }

    /// <summary>
    /// Durchmesser des Regionalangebots (NW↔SO) in km.
    /// </summary>
    public double? Diameter
    {
        get
        {
            // Both corners must be non-null and pass IsValid. For example, a corner with latitude
            // 95 makes the diameter null.
            if (NorthWest is { IsValid: true } NW && SouthEast is { IsValid: true } SE)
            {

                    return RegionalOfferLogic.DistanceKm(
                        NW, SE);
            }

            return null;
        }
    }

    public string NorthWestText => NorthWest?.ToString() ?? "";

    public string SouthEastText => SouthEast?.ToString() ?? "";

    /// <summary>
    /// The "#" format rounds to a whole number in the current culture. A value that rounds to zero
    /// prints no digits, only the unit.
    /// </summary>
    public string DiameterText => Diameter is not { } diameter ? "" :
      Einheiten.DistanzWert(diameter)
                    .ToString("#", System.Globalization.CultureInfo.CurrentCulture) 
                +" " + Einheiten.DistanzEinheit;

    /// <summary>
    /// Innerhalb des Regionalangebots (die Eckpunkte als achsenparallele Box).
    /// </summary>
    public bool Contains(double lat, double lon)
    {
        if (NorthWest is not { IsValid: true } NW
            || SouthEast is not { IsValid: true } SE)
            return false;

        // Min and Max make the box independent of which corner really lies north or west. For
        // example, corners (48, 11) and (47, 12) give latitude 47..48 and longitude 11..12, and
        // the edges are inclusive.
        var minLat = Math.Min(NW.Latitude, SE.Latitude);
        var maxLat = Math.Max(NW.Latitude, SE.Latitude);
        var minLon = Math.Min(NW.Longitude, SE.Longitude);
        var maxLon = Math.Max(NW.Longitude, SE.Longitude);

        return lat >= minLat && lat <= maxLat
            && lon >= minLon && lon <= maxLon;
    }

    /// <summary>
    /// Gleiches Regionalangebot — wegen der Koordinaten-Rundung nie per
    /// Gleichheit, sondern per ISO-Code, Name und Beschreibung mit
    /// ungefähren Eckpunkten (≤ 10 m).
    /// </summary>
    public bool IsMatch(RegionalOffer other)
    {
        // These are exact, case-sensitive string comparisons, so offers that differ only in letter
        // case do not match.
        if (ISOCode != other.ISOCode || Name != other.Name)
            return false;
        if (Description != other.Description)
            return false;
        
        // The tolerance is 0.01 km. Corners about 5 m apart still match, while corners 20 m apart
        // do not.
        return RegionalOfferLogic.IsSameLocation(NorthWest, other.NorthWest)
            && RegionalOfferLogic.IsSameLocation(SouthEast, other.SouthEast);
    }

    /// <summary>
    /// The corner records are shared with the clone, not copied. Their positional properties are
    /// init-only, so neither offer can change them in place.
    /// </summary>
    public RegionalOffer Clone() => new()
    {
        ISOCode = ISOCode,
        Name = Name,
        Description = Description,
        Url = Url,
        NorthWest = NorthWest,
        SouthEast = SouthEast,
        IsCustom = IsCustom
    };

    public override string ToString() 
        => $"{Name} - {ISOCode} - {Description} - {NorthWestText} - {SouthEastText} - {Diameter}";
}
