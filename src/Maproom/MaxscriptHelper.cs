/*
 * Creates an empty mosaic of string lists that has no rows.
 */
using System.Collections.Generic;

namespace SyviMex.Maproom
{
    public class MaxscriptHelper
    {
        public Mosaic<List<string>> MakeMosaicListString()
        {
            return new Mosaic<List<string>>();
        }
    }
}
