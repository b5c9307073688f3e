using DorsaTia.Core.Models;

namespace DorsaTia.Core.Video;

/// <summary>
/// Ein einzelner GPS-Punkt des zu rendernden Tracks. Bewusst nur die Skalare.
/// </summary>
/// <param name="Zeit">Absolute Zeit des Punktes; <c>null</c>, wenn keine Zeitmarke vorliegt.</param>
/// <param name="TempoKmh">Tempo des Punktes (km/h); <c>null</c>, wenn die Zeitmarke aussetzt.</param>
public sealed record VideoPunkt(
    double Latitude,
    double Longitude,
    double? Hoehe = null,
    DateTime? Zeit = null,
    double? TempoKmh = null)
{
    /// <summary>
    /// Converts to the model's GeoLocation; Zeit and TempoKmh are dropped, so only position and the
    /// nullable altitude carry over.
    /// </summary>
    public GeoLocation AlsGeo() => new(Latitude, Longitude, Hoehe);
}
