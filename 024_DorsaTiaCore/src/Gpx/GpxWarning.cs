/*
 * Represents a route warning with a type, a severity, a text and optional origin and destination
 * coordinates. Matches compares two warnings field by field and treats coordinates as equal when
 * both are absent or when they lie within a small distance of each other.
 */
namespace DorsaTia.Core.Gpx;

public class GpxWarning
{
    public GpxWarningType WarningType { get; set; }
    public string Severity { get; set; }
    public string Text { get; set; }
    public GpxPoint OriginCoordinate { get; set; }
    public GpxPoint ToCoordinate { get; set; }

    public GpxWarning() { }

    public GpxWarning(GpxWarningType warningType, string severity, string text, double? originLatitude, double? originLongitude, double? toLatitude, double? toLongitude)
    {
        WarningType = warningType;
        Severity = severity;
        Text = text;

        // A coordinate is created only when both its latitude and its longitude are given;
        // otherwise it stays null.
        if (originLatitude != null && originLongitude != null)
            OriginCoordinate = new GpxPoint { Latitude = originLatitude.Value, Longitude = originLongitude.Value };
        if (toLatitude != null && toLongitude != null)
            ToCoordinate = new GpxPoint { Latitude = toLatitude.Value, Longitude = toLongitude.Value };
    }
    
    public bool Matches(GpxWarning other)
    {
        // Check text, severity, and type first
        bool basicMatch = this.Text == other.Text &&
                          this.Severity == other.Severity &&
                          this.WarningType == other.WarningType;
    
        if (!basicMatch) return false;
    
        // Check coordinates (allow small margin of error)
        bool originMatch = CoordinatesMatch(this.OriginCoordinate, other.OriginCoordinate);
        bool toMatch = CoordinatesMatch(this.ToCoordinate, other.ToCoordinate);
    
        return originMatch && toMatch;
    }

    private static bool CoordinatesMatch(GpxPoint a, GpxPoint b)
    {
        if (a == null && b == null) return true;
        // When exactly one side has a coordinate, the warnings do not match.
        if (a == null || b == null) return false;
    
        // Allow small differences in position
        return a.GetDistanceFrom(b) < 0.0001;
    }
    
    public GpxWarning Clone()
    {
        // Clone assigns the same coordinate objects to the copy rather than creating new GpxPoint
        // instances.
        return new GpxWarning
        {
            Text = this.Text,
            Severity = this.Severity,
            WarningType = this.WarningType,
            OriginCoordinate = this.OriginCoordinate,
            ToCoordinate = this.ToCoordinate
        };
    }
}
