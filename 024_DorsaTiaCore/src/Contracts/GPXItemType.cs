/*
 * Kind of list entry, with Track as the default 0 value.
 */
using System.Buffers;

namespace DorsaTia.Core.Contracts
{
    /// <summary>Typ des Listeneintrags.</summary>
    public enum GpxItemType
    {
        Track,
        Route,
        POI,
    }
}
