/*
 * Turns one GPX warning and the route point it belongs to into a checkable list row. The text,
 * severity and type come from the warning, and the number and color come from the route point.
 * Coordinates are shown with five decimals in invariant culture. The map center is the origin, or
 * the midpoint when a destination also exists. Only the check state can change; every other value
 * is read from the warning or the route point on each access.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels;

public partial class RoutingWarningItemViewModel : ViewModelBase
{
    public RoutingWarningItemViewModel(
        GpxWarning warning,
        EditGpxRoutePointViewModel routePoint,
        Boolean isChecked)
    {
        Warning = warning;
        RoutePoint = routePoint;
        // Setting the backing field directly skips the change notification while the row is being
        // built.
        _isChecked = isChecked;
    }

    public GpxWarning Warning { get; }

    public EditGpxRoutePointViewModel RoutePoint { get; }

    public String Text => Warning.Text ?? String.Empty;

    public String Severity => Warning.Severity ?? String.Empty;

    public Boolean HasSeverity => !String.IsNullOrEmpty(Severity);

    public GpxWarningType WarningType => Warning.WarningType;

    public String WarningTypeText => Warning.WarningType.ToString();

    public GpxPoint? Origin => Warning.OriginCoordinate;

    public GpxPoint? To => Warning.ToCoordinate;

    public Boolean HasOrigin => Origin != null;

    public Boolean HasTo => To != null;

    public String OriginDisplayText => Format(Origin);

    public String ToDisplayText => Format(To);

    public String RoutePointNumber => RoutePoint?.Number.ToString(
        CultureInfo.InvariantCulture) ?? String.Empty;

    public Color RoutePointColor => RoutePoint?.Color ?? Colors.Transparent;

    public GeoLocation? MapCenter
    {
        get
        {
            if (Origin == null)
            {
                return null;
            }

            if (To == null)
            {
                return new GeoLocation(Origin.Latitude, Origin.Longitude);
            }

            // This is a plain average of each axis: origin (10, 20) and destination (12, 24) give
            // center (11, 22).
            return new GeoLocation(
                (Origin.Latitude + To.Latitude) / 2.0,
                (Origin.Longitude + To.Longitude) / 2.0);
        }
    }

    private static String Format(GpxPoint? p)
    {
        if (p == null)
        {
            return String.Empty;
        }

        // The fixed pattern always gives five decimals with a dot, so 48.1 becomes "48.10000" in
        // any UI culture.
        var lat = p.Latitude.ToString("0.00000", CultureInfo.InvariantCulture);
        var lon = p.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
        return lat + ", " + lon;
    }

    public override String ToString() =>
    $"{IsChecked} - {Text} {Severity} {WarningType} {OriginDisplayText}";

    [ObservableProperty]
    private bool _isChecked;
}
