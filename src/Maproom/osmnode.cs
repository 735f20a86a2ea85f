/*
 * Models a node with an id, a GeoPoint and a string-keyed tag dictionary. HasTags checks whether
 * any of the given keys is present.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;

namespace SyviMex.Maproom
{
    public class osmnode
    {
        public string id;
        public GeoPoint geopoint;
        public Dictionary<string,string> tag;

        public osmnode()
        {
            tag = new Dictionary<string, string>();
        }

        public string[] GetTagKeys()
        {
            return tag.Keys.ToArray();
        }

        /// <summary>
        /// Returns true if at least one key is in the tags. An empty key array gives false.
        /// </summary>
        public bool HasTags(string[] keys)
        {
            bool result = false;
            string tagcontent;

            foreach (string k in keys)
            {
                if (tag.TryGetValue(k, out tagcontent)) result = true;
            }

            return result;
        }
    }
}
