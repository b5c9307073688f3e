namespace DorsaTia.Data.Repositories;

/// <summary>Geographic bounds in degrees (latitude ascends from <see cref="South"/> to <see cref="North"/>).</summary>
public readonly record struct GeoBounds(double South, double West, double North, double East)
{
    /// <summary>True if the given point (in degrees) lies within the bounds.</summary>
    public bool Contains(double lat, double lon) =>
        lat >= South && lat <= North && lon >= West && lon <= East;
}
