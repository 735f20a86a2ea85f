/*
 * Holds an integer pair used as a raster size in cells, and a plain pair of double coordinates.
 */
namespace SyviMex.Maproom
{
    public class Pixel
    {
        public int X { get; set; } = 0;
        public int Y { get; set; } = 0;

        public Pixel(int _X, int _Y)
        {
            X = _X;
            Y = _Y;
        }

        public Pixel()
        {
        }
    }

    public struct PointD
    {
        public double X;
        public double Y;

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
