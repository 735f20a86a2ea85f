using System;
using System.Text;

namespace SyviMex.Maproom
{
    /// <summary>
    /// Web Mercator tile grid: at a level the world is 256 &lt;&lt; level pixels a side and a tile is
    /// 256 pixels. Pixel and tile indices count from the top left (lon -180, lat 85.05).
    /// </summary>
    public static class TileSystem
    {
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;
        private const double MinLongitude = -180;
        private const double MaxLongitude = 180;

        private static double Clip(double value, double minValue, double maxValue)
        {
            return Math.Min(Math.Max(value, minValue), maxValue);
        }

        /// <summary>
        /// The pixel holding a point: clip(fraction * mapSize + 0.5, 0, mapSize - 1), truncated.
        /// </summary>
        public static void LatLongToPixelXY(double latitude, double longitude, int levelOfDetail, out int pixelX, out int pixelY)
        {
            latitude = Clip(latitude, MinLatitude, MaxLatitude);
            longitude = Clip(longitude, MinLongitude, MaxLongitude);

            double x = (longitude + 180) / 360;
            double sinLatitude = Math.Sin(latitude * Math.PI / 180);
            double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);

            uint mapSize = (uint)(256 << levelOfDetail);
            pixelX = (int)Clip(x * mapSize + 0.5, 0, mapSize - 1);
            pixelY = (int)Clip(y * mapSize + 0.5, 0, mapSize - 1);
        }

        public static void PixelXYToTileXY(int pixelX, int pixelY, out int tileX, out int tileY)
        {
            tileX = pixelX / 256;
            tileY = pixelY / 256;
        }

        public static void TileXYToPixelXY(int tileX, int tileY, out int pixelX, out int pixelY)
        {
            pixelX = tileX * 256;
            pixelY = tileY * 256;
        }

        /// <summary>
        /// One digit per level, most significant first; x's bit adds 1 and y's bit adds 2.
        /// </summary>
        public static string TileXYToQuadKey(int tileX, int tileY, int levelOfDetail)
        {
            StringBuilder quadKey = new StringBuilder();
            for (int i = levelOfDetail; i > 0; i--)
            {
                int mask = 1 << (i - 1);
                int digit = 0;
                if ((tileX & mask) != 0) digit += 1;
                if ((tileY & mask) != 0) digit += 2;
                quadKey.Append(digit);
            }
            return quadKey.ToString();
        }
    }
}
