/*
 * Sparse two-dimensional store of values keyed by tile column x and row y, with row dictionaries
 * on the outside and column dictionaries inside. The bounding-box methods read the sorted keys.
 * GetColumnRanges splits the columns into runs of consecutive indices, and IsAntipodal compares
 * those runs with the zoom level's highest index to tell whether coverage wraps across the column
 * seam. When it does, the west and east edges move to the inner ends of the two runs. Computing a
 * bounding box sets the Antipodal property as a side effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SyviMex.Maproom
{
    public class CoordinateGrid<T>
    {
        private Dictionary<uint, Dictionary<uint, T>> Rows;
        public bool Antipodal { get; set; }
        public bool Worldmap { get; set; }
        private SwneI _extents;
        private SwneI _extremes;

        public CoordinateGrid(int zoomlevel = 0)
        {
            this.Rows = new Dictionary<uint, Dictionary<uint, T>>();
            this._extents = new SwneI(0, 0, 0, 0);
            Antipodal = false;
            Worldmap = false;
            SetExtremes(zoomlevel);
        }

        public void SetExtremes(int zoomlevel)
        {
            // At zoom 3, Hi is 8, so indices run 0 to 7, and 7 becomes the highest index that
            // IsAntipodal later compares against.
            int Hi = (int)(Math.Pow(2, zoomlevel));
            _extremes = new SwneI(Hi - 1, 0, 0, Hi - 1);
        }

        public SwneI Extremes()
        {
            return _extremes;
        }

        /// <summary>
        /// Adding at an occupied coordinate replaces the value rather than throwing.
        /// </summary>
        public void AddValue(uint x, uint y, T value)
        {
            if (this.Rows.ContainsKey(y))
            {

                if (this.Rows[y].ContainsKey(x))
                {
                    this.Rows[y][x] = value;
                }
                else
                {
                    this.Rows[y].Add(x, value);
                }
            }
            else
            {
                Dictionary<uint, T> dic = new Dictionary<uint, T> { { x, value } };
                this.Rows.Add(y, dic);
            }

        }

        public T GetValue(uint x, uint y)
        {
            if (this.Rows.ContainsKey(y))
            {
                T value;
                if (this.Rows[y].TryGetValue(x, out value))
                {
                    return value;
                }
            }
            // A missing cell gives default(T), so a stored default value cannot be told apart from
            // an empty cell.
            return default(T);
        }

        public void RemoveValue(uint x, uint y)
        {

            if (this.Rows.ContainsKey(y))
            {
                if (this.Rows[y].ContainsKey(x))
                {
                    this.Rows[y].Remove(x);
                }
                // Rows left empty are dropped, so GetRowKeys only reports rows that still hold
                // values.
                if (this.Rows[y].Count == 0)
                {
                    this.Rows.Remove(y);
                }
            }
        }

        public uint[] GetRowKeys()
        {
            ICollection keyCollection = this.Rows.Keys;
            uint[] keyArray = new uint[keyCollection.Count];
            keyCollection.CopyTo(keyArray, 0);
            Array.Sort(keyArray);
            return keyArray;
        }

        public uint[] GetColumnKeys()
        {
            List<uint> keyvec = new List<uint>();
            foreach (var pair in this.Rows)
            {
                ICollection keyCollection = pair.Value.Keys;
                uint[] keyArray = new uint[keyCollection.Count];
                keyCollection.CopyTo(keyArray, 0);
                keyvec.AddRange(keyArray);
            }
            // A column present in several rows is reported once, in ascending order.
            var distinctcols = keyvec.Distinct().ToList();
            distinctcols.Sort();
            return distinctcols.ToArray();
        }

        public Dictionary<uint, uint[]> GetColumnRanges()
        {
            Dictionary<uint, uint[]> dic = new Dictionary<uint, uint[]>();
            uint[] keyArray = this.GetColumnKeys();
            // This needs at least one stored value, because an empty grid makes keyArray[0] throw.
            // Columns 0, 1, 2, 6, 7 become {0: [0,1,2], 1: [6,7]}.
            List<List<uint>> ranges = new List<List<uint>>(new List<uint>[] { new List<uint>(new uint[] { keyArray[0] }) });
            for (int i = 1, j = 0; i < keyArray.Length; i++)
            {

                if (keyArray[i] == keyArray[i - 1] + 1)
                {
                    ranges[j].Add(keyArray[i]);
                }
                else
                {
                    j++;
                    ranges.Add(new List<uint>(new uint[] { keyArray[i] }));
                }
            }
            for (int k = 0; k < ranges.Count; k++)
            {
                dic.Add((uint)k, ranges[k].ToArray());
            }

            return dic;
        }


        public SwneI Extents()
        {
            // The box is recomputed on every call, and s and w are then pinned to 0, so only n and
            // e come from the data.
            _extents = this.GetGridBoundingbox();
            _extents.s = 0;
            _extents.w = 0;
            return _extents;
        }



        public SwneI GetGridBoundingbox()
        {
            uint[] rowkeys = this.GetRowKeys();
            uint[] colkeys = this.GetColumnKeys();
            SwneI grid = new SwneI()
            {
                s = (int)rowkeys.Max(),
                w = (int)colkeys.Min(),
                n = (int)rowkeys.Min(),
                e = (int)colkeys.Max()
            };

            uint E = 0, W = 0;
            IsAntipodal(ref E, ref W);
            // In the wrapped case, w becomes the last column of the run starting at 0, and e the
            // first column of the run ending at the highest index.
            if (Antipodal)
            {
                grid.w = (int)W;
                grid.e = (int)E;
            }

            return grid;
        }

        public Dictionary<Pixel, T> GetFlatValues()
        {
            Dictionary<Pixel, T> values = new Dictionary<Pixel, T>();
            foreach (var rowkey in this.Rows)
            {
                foreach (var colkey in this.Rows[rowkey.Key])
                {
                    Pixel xy = new Pixel((int)colkey.Key, (int)rowkey.Key);
                    values.Add(xy, this.GetValue(colkey.Key, rowkey.Key));
                }
            }
            return values;
        }
        public int Count()
        {
            // Counts by building the whole flat dictionary, so the cost grows with the number of
            // stored values.
            return this.GetFlatValues().Count;
        }

        public bool IsAntipodal(ref uint E, ref uint W)
        {
            Dictionary<uint, uint[]> dic = this.GetColumnRanges();
            // At zoom 3, columns 0, 1, 6, 7 form runs [0,1] and [6,7]. The first run starts at 0
            // and the second ends at 7, so the grid is antipodal with W = 1 and E = 6.
            Antipodal = dic.Count == 2 && dic[0].First() == 0 && dic[1].Last() == Extremes().e;

            if (Antipodal)
            {
                W = dic[0].Last();
                E = dic[1].First();
            }
            return Antipodal;
        }


    }
}
