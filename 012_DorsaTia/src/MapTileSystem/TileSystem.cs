/*
 * Converts latitude and longitude to pixel positions on the 256-pixel Mercator grid, pixels to
 * tile indices, and tile indices to a quadkey string. Callers chain LatLongToPixelXY,
 * PixelXYToTileXY and TileXYToQuadKey in that order.
 */
namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Tile math of the spherical Mercator tile pyramid (256 pixel tiles): latitude/longitude to
    /// pixel and tile coordinates, and tile coordinates to the quadkey that Bing-style tile
    /// servers ask for.
    /// </summary>
    public static class TileSystem
    {
        /// <summary>
        /// ±85.05112878 is the latitude at which Mercator y reaches the map edge, keeping the map
        /// square.
        /// </summary>
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;
        private const double MinLongitude = -180;
        private const double MaxLongitude = 180;

        private static double Clip(double n, double minValue, double maxValue)
        {
            return Math.Min(Math.Max(n, minValue), maxValue);
        }

        public static uint MapSize(int levelOfDetail)
        {
            // Level 0 gives 256 and level 3 gives 2048 pixels per side.
            return (uint)256 << levelOfDetail;
        }

        public static void LatLongToPixelXY(double latitude, double longitude, int levelOfDetail, out int pixelX, out int pixelY)
        {
            latitude = Clip(latitude, MinLatitude, MaxLatitude);
            longitude = Clip(longitude, MinLongitude, MaxLongitude);

            double x = (longitude + 180) / 360;
            double sinLatitude = Math.Sin(latitude * Math.PI / 180);
            double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);

            uint mapSize = MapSize(levelOfDetail);
            // Adding 0.5 rounds to the nearest pixel, and the clip keeps the result in
            // 0..mapSize-1; longitude 180 at level 1 gives 512.5, clipped to 511.
            pixelX = (int)Clip(x * mapSize + 0.5, 0, mapSize - 1);
            pixelY = (int)Clip(y * mapSize + 0.5, 0, mapSize - 1);
        }

        public static void PixelXYToTileXY(int pixelX, int pixelY, out int tileX, out int tileY)
        {
            // Integer division, so pixel 511 falls in tile 1.
            tileX = pixelX / 256;
            tileY = pixelY / 256;
        }

        public static string TileXYToQuadKey(int tileX, int tileY, int levelOfDetail)
        {
            var quadKey = new System.Text.StringBuilder();
            // One digit per level, highest bit first, with the digit = x bit + 2 × y bit. For
            // tileX 3, tileY 5 at level 3, the masks 4, 2 and 1 give "2", "1" and "3", so the key
            // is "213"; level 0 gives an empty string.
            for (int i = levelOfDetail; i > 0; i--)
            {
                char digit = '0';
                int mask = 1 << (i - 1);
                if ((tileX & mask) != 0)
                {
                    digit++;
                }
                if ((tileY & mask) != 0)
                {
                    digit++;
                    digit++;
                }
                quadKey.Append(digit);
            }
            return quadKey.ToString();
        }
    }
}
