/*
 * Wraps one GPX track point as an editable list row. Its values are exposed as strings formatted
 * with the current culture, and missing elevation, time or bearing show as empty. Moving the point
 * or changing the display time zone raises change notifications for the affected strings.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.ViewModels;

public partial class EditTrackPointViewModel : ObservableObject
{
    public GpxTrackPoint TrackPoint { get; }

    [ObservableProperty] private bool _isSelected;

    private TimeZoneInfo? _anzeigezeitzone;

    public EditTrackPointViewModel(GpxTrackPoint pt)
    {
        TrackPoint = pt;
    }

    /// <summary>
    /// Rounds to 7 decimals before formatting; for example, 48.123456789 becomes "48.1234568" in an
    /// English culture.
    /// </summary>
    public string Latitude => Math.Round(TrackPoint.Latitude, 7).ToString(CultureInfo.CurrentCulture);
    public string Longitude => Math.Round(TrackPoint.Longitude, 7).ToString(CultureInfo.CurrentCulture);
    public string Elevation => TrackPoint.Elevation?.ToString(CultureInfo.CurrentCulture) ?? "";

    /// <summary>
    /// Zeitzone fuer die Zeitdarstellung; beim Setzen wird <see cref="Time"/> neu gemeldet.
    /// </summary>
    public TimeZoneInfo? Anzeigezeitzone
    {
        get => _anzeigezeitzone;
        set
        {
            _anzeigezeitzone = value;
            // Raises Time on every set, even if the zone is unchanged.
            OnPropertyChanged(nameof(Time));
        }
    }

    /// <summary>
    /// Track-Zeit in der Anzeigezeitzone.
    /// </summary>
    public DateTime? TimeDisplayValue
        => TrackTimeZoneHelper.ToTrackTime(TrackPoint.Time, _anzeigezeitzone);

    public string Time => TimeDisplayValue.HasValue ? Einheiten.DatumZeitLang(TimeDisplayValue.Value) : "";

    public string Bearing
        => TrackPoint.Bearing is not null ? $"{TrackPoint.Bearing:F0}°" : "";

    public void SetzePosition(double breite, double laenge)
    {
        // Writes into the wrapped point itself, so every holder of the same GpxTrackPoint sees the
        // new coordinates.
        TrackPoint.Latitude = breite;
        TrackPoint.Longitude = laenge;
        RefreshDisplay();
    }

    /// <summary>
    /// Call after changing the wrapped point from outside so all five display strings refresh.
    /// </summary>
    public void RefreshDisplay()
    {
        OnPropertyChanged(nameof(Latitude));
        OnPropertyChanged(nameof(Longitude));
        OnPropertyChanged(nameof(Elevation));
        OnPropertyChanged(nameof(Time));
        OnPropertyChanged(nameof(Bearing));
    }
}
