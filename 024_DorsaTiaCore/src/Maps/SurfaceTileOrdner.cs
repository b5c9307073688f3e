/*
 * Stores surface tiles as JSON files in one folder: lists the *.json files there, or none when the
 * folder is missing, builds a tile's path as folder plus key plus ".json", and passes hull reading
 * to SurfaceTileBounds.ReadHull.
 */
namespace DorsaTia.Core.Maps;

/// <summary>
/// Kachel-Ablage in einem Ordner (ohne WPF-Abhängigkeit).
/// </summary>
public sealed class SurfaceTileOrdner : ISurfaceTileAblage
{
    public SurfaceTileOrdner(string ordner)
    {
        Ordner = ordner;
    }

    public string Ordner { get; }

    public IReadOnlyCollection<string> VorhandeneDateien()
    {
        if (!Directory.Exists(Ordner))
            return Array.Empty<string>();

        return Directory.GetFiles(Ordner, "*.json");
    }

    public string PfadZu(string kachelSchluessel)
    {
        return Path.Combine(Ordner, kachelSchluessel + ".json");
    }

    public SurfaceBBox? HuelleLesen(string pfad)
    {
        return SurfaceTileBounds.ReadHull(pfad);
    }
}
