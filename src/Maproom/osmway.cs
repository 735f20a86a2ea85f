/*
 * Holds a way's id, its tags and its ordered nodes. The constructor creates both collections
 * empty.
 */
using System.CodeDom;
using System.Collections.Generic;

namespace SyviMex.Maproom
{
    public class osmway
    {
        public string id;
        public List<osmnode> arrOsmNode;
        public Dictionary<string, string> tag;

        public osmway()
        {
            tag = new Dictionary<string, string>();
            arrOsmNode = new List<osmnode>();
        }
    }
}
