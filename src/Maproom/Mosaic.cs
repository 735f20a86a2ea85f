/*
 * Stores a grid of T as a list of rows, indexed by y and then x. Reads and writes go through
 * GetRow, which returns null when y is past the last row. GetTile then returns default(T), and
 * SetTile does nothing, so coordinates past the end do not throw. ToFlatList and ToString walk the
 * rows from top to bottom.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace SyviMex.Maproom
{
    /// <summary>
    /// Create a mosaic of objects of Type T.
    /// </summary>
    public class Mosaic<T>
    {
        private List<List<T>> tiles;

        public Mosaic()
        {
            tiles = new List<List<T>>();
        }

        /// <summary>
        /// Builds height rows of width default values. For example, (3, 2) gives two rows of three
        /// default(T).
        /// </summary>
        public Mosaic(int width, int height)
        {
            tiles = new List<List<T>>();
            for (int i = 0; i < height; i++)
            {
                List<T> row = new List<T>(new T[width]);
                tiles.Add(row);
            }
        }

        /// <summary>
        /// Width is read from row 0 only, so the grid is treated as rectangular. An empty mosaic
        /// reports 0 by 0 and returns 0.
        /// </summary>
        public int GetSize(out int x, out int y)
        {
            y = tiles.Count;
            x = tiles.Count > 0 ? tiles[0].Count : 0;
            return x * y;
        }

        public List<T> GetRow(int y)
        {
            List<T> row = null;
            if (y < tiles.Count)
            {
                row = tiles[y];
            }

            return row;
        }

        public T GetTile(int x, int y)
        {
            T tile = default(T);

            List<T> row = GetRow(y);
            if (row != null && x < row.Count)
            {
                tile = row[x];
            }

            return tile;
        }


        public void SetTile(int x, int y, T tile)
        {
            List<T> row = GetRow(y);
            if (row != null && x < row.Count)
            {
                row[x] = tile;
            }
        }


        /// <summary>
        /// Joins the rows in y order, so on a rectangular grid the tile at (x, y) ends up at index
        /// y*width+x.
        /// </summary>
        public List<T> ToFlatList()
        {
            var flatStrings = new List<T>();
            for (int y = 0; y < tiles.Count; y++)
            {
                List<T> row = GetRow(y);
                flatStrings.AddRange(row);
            }

            return flatStrings;
        }

        /// <summary>
        /// Writes one line per tile as "x y: value". A null tile adds nothing after the colon.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            int width;
            int height;
            GetSize(out width, out height);
            for (var j = 0; j < height; j++)
            {
                List<T> row = GetRow(j);

                for (var i = 0; i < width; i++)
                {
                    sb.Append(i).Append(" ")
                        .Append(j).Append(": ")
                        .Append(row[i]?.ToString());
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }
    }
}
