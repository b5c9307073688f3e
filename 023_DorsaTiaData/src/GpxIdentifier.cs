using System.Globalization;

namespace DorsaTia.Data;

/// <summary>
///   Kennung, anhand der ein GPX-Datensatz bis hinab auf die Punktdaten unterschieden wird —
///   gleiche Form auf der Import- und der Vergleichsseite.
/// </summary>
public static class GpxIdentifier
{
  /// <summary>
  ///   Punktort für die Kennung: je sieben Nachkommastellen, durch Komma getrennt.
  /// </summary>
  public static string FormatLocation(double lat, double lon) =>
    lat.ToString("0.0000000", CultureInfo.InvariantCulture)
      + "," + lon.ToString("0.0000000", CultureInfo.InvariantCulture);

  /// <summary>
  ///   Gleiche Kennung für gleiche Datei, gleich ob sie importiert wird oder sich beim
  ///   Vergleich zeigt: Name, Länge auf zwei Stellen gerundet und Punktzahl, dazu Anfang und
  ///   Ende der Aufzeichnung und der erste und letzte Punktort. Wichtig, wenn mehrere Dateien
  ///   gleichen Namens eine Tour sichern.
  /// </summary>
  public static string Build(
    string name, double distanceKm, int pointCount,
    DateTime? start, DateTime? end,
    (double Lat, double Lon)? first, (double Lat, double Lon)? last)
  {
    // Distance is rounded so small floating differences still give the same identifier; e.g.
    // 12.3456 km becomes 12.35. It is formatted in the current culture, not the invariant one.
    string id = name + "|" + Math.Round(distanceKm, 2) + "|" + pointCount;

    // Times are appended only when both exist, and points only when both exist; a half-known range
    // adds nothing.
    if (start is { } startAt && end is { } endAt)
    {
      // The format has no culture set, so the current calendar applies; it gives second precision,
      // e.g. "20240101120000".
      id += "|" + startAt.ToString("yyyyMMddHHmmss")
        + "|" + endAt.ToString("yyyyMMddHHmmss");
    }

    if (first is { } firstPoint && last is { } lastPoint)
    {
      id += "|" + FormatLocation(firstPoint.Lat, firstPoint.Lon)
        + "|" + FormatLocation(lastPoint.Lat, lastPoint.Lon);
    }

    return id;
  }
}
