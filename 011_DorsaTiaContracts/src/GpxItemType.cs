/*
 * Kinds of GPX item; Track is the zero, default value.
 */
namespace DorsaTia.Contracts
{
    public enum GpxItemType
    {
        Track,
        Route,
        POI,
    }
}
