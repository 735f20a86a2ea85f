/*
 * Holds a relation's id, its tags and four lists of string ids: outer, inner, outline and part.
 * The constructor creates all of these empty, so callers can add to them at once.
 */
using System.Collections.Generic;

namespace SyviMex.Maproom
{
    public class osmrelation
    {
        public string id;
        public List<string> outer;
        public List<string> inner;
        public List<string> outline;
        public List<string> part;
        public Dictionary<string, string> tag;

        public osmrelation()
        {
            tag = new Dictionary<string, string>();
            outer = new List<string>();
            inner = new List<string>();
            outline = new List<string>();
            part = new List<string>();
        }
    }
}
