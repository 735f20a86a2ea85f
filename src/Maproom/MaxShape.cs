/*
 * Holds a named, typed shape as a list of knots, and ShiftShape moves the whole shape in place.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SyviMex.Maproom
{
    public class MaxShape
    {
        private string _name;
        private string _type;
        private List<Knot> _knots;

        public string name
        {
            get => _name;
            set => _name = value;
        }

        public string type
        {
            get => _type;
            set => _type = value;
        }

        public List<Knot> knots
        {
            get => _knots;
            set => _knots = value;
        }

        public MaxShape()
        {
            knots = new List<Knot>();
        }

        /// <summary>
        /// Adds the offsets to the knot objects themselves, so any other list holding the same
        /// knots also sees the change. For example, offsets (2, -1) move (0, 0) to (2, -1).
        /// </summary>
        public void ShiftShape(double offsetX, double offsetY)
        {
            foreach (Knot o in knots)
            {
                o.X += offsetX;
                o.Y += offsetY;
            }
        }
    }
}
