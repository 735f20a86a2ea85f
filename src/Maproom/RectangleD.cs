/*
 * Holds a rectangle as four double edges, set by the constructor in left, top, right, bottom
 * order, unchecked.
 */
namespace SyviMex.Maproom
{
    public struct RectangleD
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;

        public RectangleD(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
