/*
 * Empty internal type whose only member is a parameterless constructor.
 */
using System.Runtime.Serialization.Json;
using GeoJSON.Net.Geometry;
using Microsoft.Maps.MapControl.WPF;

namespace BingMapsModelsRESTToolkit
{
    internal class SnappedPoint
    {
        public SnappedPoint()
        {
        }
    }
}
