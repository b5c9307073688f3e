using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Downloads a Street View image around a coordinate to disk.
/// </summary>
public interface IStreetViewImageService
{
    /// <summary>
    /// Downloads an image around the coordinate and stores it in <paramref name="zielDatei"/>.
    /// </summary>
    /// <returns>
    /// Path of the stored file, or <c>null</c> if no image is available.
    /// </returns>
    Task<string?> TryFindStreetViewImageAsync(
        double breite, double laenge, string zielDatei,
        int heading = 0, int pitch = 0, CancellationToken ct = default);
}
