using DorsaTia.App.Services.Import;
using DorsaTia.Core.Models;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Das ExifInfo-Markerformat für nachgeladene Streetview-Standbilder: das Heading im
/// ExifInfo unterscheidet sie von von Hand angelegten Bildern.
/// </summary>
public static class StreetViewImageMarker
{
    /// <summary>
    /// IsStreetViewUrl and StreetViewStandbild both look for this text, so changing it stops older
    /// images from being recognised.
    /// </summary>
    public const string HeadingInfoFormat = "Google Streetview - Heading={0}°";
    public const string HeadingInfoPrefix = "Google Streetview - Heading=";

    /// <summary>
    /// Das ExifInfo für ein gegebenes Heading.
    /// </summary>
    /// <param name="heading">Das Heading in ganzen Grad.</param>
    /// <returns>Der nach <see cref="HeadingInfoFormat"/> belegte Text.</returns>
    public static string HeadingInfo(int heading) => string.Format(System.Globalization.CultureInfo.InvariantCulture, HeadingInfoFormat, heading);

    /// <summary>
    /// Ob der Text den Streetview-Marker enthält.
    /// </summary>
    /// <param name="url">Der zu prüfende Text.</param>
    /// <returns>Wahr, wenn <see cref="HeadingInfoPrefix"/> darin steht.</returns>
    public static bool IsStreetViewUrl(string? url) => url is not null && url.Contains(HeadingInfoPrefix, StringComparison.Ordinal);
}
