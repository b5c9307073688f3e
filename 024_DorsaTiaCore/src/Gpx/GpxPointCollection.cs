namespace DorsaTia.Core.Gpx;

/// <summary>
/// An ordered list of GPX points.
/// </summary>
public class GpxPointCollection<T> : List<T> where T : GpxPoint
{
    public GpxPointCollection() { }

    public GpxPointCollection(IEnumerable<T> points) : base(points) { }

    /// <summary>Sum of the distances between consecutive points in kilometres.</summary>
    public double GetLength()
    {
        double length = 0;
        for (int i = 1; i < Count; i++)
            length += this[i].GetDistanceFrom(this[i - 1]);
        return length;
    }

    /// <summary>The points from lower to upper, both included.</summary>
    public List<T> GetRangeInclUpper(int lower, int upper)
    {
        return GetRange(lower, upper - lower + 1);
    }
}
