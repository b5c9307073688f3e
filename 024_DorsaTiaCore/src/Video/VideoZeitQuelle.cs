namespace DorsaTia.Core.Video;

/// <summary>
/// Zeitstrahl fuer die Animation und woher die Tages-Uhrzeit im Cockpit kommt.
/// </summary>
/// <param name="ZoneFuer">Zeitzone-Aufloesung: (lat, lon) -> Zone; <c>null</c> = UTC.</param>
/// <param name="ErsatzTempoKmh">Ohne Zeitflanke: angenommenes Tempo.</param>
public sealed record VideoZeitQuelle(
    Func<double, double, TimeZoneInfo>? ZoneFuer = null,
    double ErsatzTempoKmh = 0d);
