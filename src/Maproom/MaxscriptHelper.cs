using System.Collections.Generic;

namespace SyviMex.Maproom
{
    public class MaxscriptHelper
    {
        public Mosaic<List<string>> MakeMosaicListString()
        {
            var ms = new Mosaic<List<string>>();
            return ms;
        }
    }
}
