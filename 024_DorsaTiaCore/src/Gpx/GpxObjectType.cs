/*
 * Kind of GPX object an entry belongs to; None is 0 and therefore the default.
 */
using System.Text.Json.Serialization;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Gpx
{
    /// <summary>
    /// Objektart des Wegpunktes.
    /// </summary>
    public enum GpxObjectType
    {
        None,
        Attributes,
        Metadata,
        WayPoint,
        Route,
        Track,
    }
}
