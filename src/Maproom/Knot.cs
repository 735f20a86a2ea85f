namespace SyviMex.Maproom
{
    /// <summary>
    /// One vertex of a MaxShape: X and Y projected and shifted, plus the unprojected pair it came
    /// from.
    /// </summary>
    public class Knot
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double unprojectedX { get; set; }
        public double unprojectedY { get; set; }

        public Knot(double x, double y, double _unprojectedX, double _unprojectedY)
        {
            X = x;
            Y = y;
            unprojectedX = _unprojectedX;
            unprojectedY = _unprojectedY;
        }
    }
}
