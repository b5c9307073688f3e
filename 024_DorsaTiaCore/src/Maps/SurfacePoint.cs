/*
 * Holds one track point with its position and surface type. ToString rounds both coordinates to
 * seven decimals for a readable line.
 */
namespace DorsaTia.Core.Maps
{
    public sealed class SurfacePoint
    {
        public int Index { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public SurfaceEnum Surface { get; set; }


        public override string ToString()
        {
            return $"Index: {Index} Latitude:{Math.Round(Latitude, 7)} Longitude: {Math.Round(Longitude, 7)} Surface:{Surface}";
        }
    }
}
