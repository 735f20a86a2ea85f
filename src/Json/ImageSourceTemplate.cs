/*
 * Describes a map tile source as a URL pattern with placeholders and fills them in for one tile. A
 * caller picks the tile by x, y and zoom, or by a quadkey decoded into those. PopulateUrlTemplate
 * then swaps {zoomlevel}, {tilex}, {tiley}, {quadkey}, {mapid}, {token} and {subdomain} for the
 * current values, while PopulateRequestUrl fills only {mapid} and {token} in requesturl. The
 * object serializes to indented JSON with null members left out.
 */
using System;
using SyviMex.Maproom;

namespace SyviMex.Json {
    public class ImageSourceTemplate {
        public string name {
            get; set;
        }
        public string urltemplate {
            get; set;
        }
        public string requesturl {
            get; set;
        }
        public string message {
            get; set;
        }

        public string mapid {
            get; set;
        }

        public string token {
            get; set;
        }

        public string quadkey {
            get; set;
        }
        public int zoomlevel {
            get; set;
        }
        public int tilex {
            get; set;
        }
        public int tiley {
            get; set;
        }
        public string subdomain {
            get; set;
        }
        public bool isdem {
            get; set;
        }
        public int zoomlow {
            get; set;
        }
        public int zoomhigh {
            get; set;
        }
        public string attribution {
            get; set;
        }

        public ImageSourceTemplate() {
            Init();
        }

        public ImageSourceTemplate(string _name) {
            name = _name;
            Init();
        }

        public ImageSourceTemplate(string _name, string _urltemplate) {
            name = _name;
            urltemplate = _urltemplate;
            Init();
        }

        public ImageSourceTemplate(string _name, string _mapid, string _urltemplate) {
            // Init runs first here because it resets mapid to an empty string, and running it
            // after the assignments would wipe the map id just passed in. In the other
            // constructors Init touches nothing they set, so its position there does not matter.
            Init();
            name = _name;
            urltemplate = _urltemplate;
            mapid = _mapid;
        }

        /// <summary>
        /// Defaults are an empty map id and token, a zoom range of 1 to 21, a current zoom of 1 and
        /// a placeholder attribution.
        /// </summary>
        void Init() {
            mapid = "";
            token = "";
            isdem = false;
            zoomlow = 1;
            zoomhigh = 21;
            attribution = "Attribution is mandatory, each imagesource should have this.";
            zoomlevel = 1;
        }
        public String Serialize() {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented,
                new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
            return json;
        }

        public string PopulateRequestUrl() {
            // requesturl must be set, because Replace called on a null string throws a
            // NullReferenceException. A null mapid or token makes Replace drop that placeholder.
            string populatedRequestUrl = requesturl;
            populatedRequestUrl = populatedRequestUrl.Replace("{mapid}", mapid);
            populatedRequestUrl = populatedRequestUrl.Replace("{token}", token);
            return populatedRequestUrl;
        }

        public string PopulateUrlTemplate() {
            // The quadkey is recomputed and stored on the object from tilex, tiley and zoomlevel
            // even when there is no template and null is returned.
            quadkey = TileSystem.TileXYToQuadKey(tilex, tiley, zoomlevel);
            if(urltemplate != null) {
                string populatedUrl = urltemplate;
                populatedUrl = populatedUrl.Replace("{zoomlevel}", zoomlevel.ToString());
                populatedUrl = populatedUrl.Replace("{tilex}", tilex.ToString());
                populatedUrl = populatedUrl.Replace("{tiley}", tiley.ToString());
                populatedUrl = populatedUrl.Replace("{quadkey}", quadkey);
                populatedUrl = populatedUrl.Replace("{mapid}", mapid);
                populatedUrl = populatedUrl.Replace("{token}", token);
                // subdomain has no default, so unless a caller sets it, its placeholder is
                // removed, since Replace with a null value deletes the match.
                populatedUrl = populatedUrl.Replace("{subdomain}", subdomain);
                return populatedUrl;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Sets tilex, tiley and zoomlevel from the quadkey, one level a digit, so the url is built
        /// for the tile the quadkey names.
        /// </summary>
        public string PopulateUrlTemplate(string _quadkey) {
            // Each digit adds one bit to each coordinate: its low bit goes to x and its high bit
            // to y. For "213": digit 2 gives x 0, y 1; digit 1 gives x 1, y 2; digit 3 gives x 3,
            // y 5, at zoom 3.
            int x = 0, y = 0;
            foreach (char digit in _quadkey) {
                x = (x << 1) | ((digit - '0') & 1);
                y = (y << 1) | ((digit - '0') >> 1);
            }
            return PopulateUrlTemplate(x, y, _quadkey.Length);
        }

        public string PopulateUrlTemplate(int _tilex, int _tiley, int _zoomlevel) {
            // The tile values stay on the object after the call, and the next parameterless
            // PopulateUrlTemplate uses them.
            tilex = _tilex;
            tiley = _tiley;
            zoomlevel = _zoomlevel;

            return PopulateUrlTemplate();
        }

    }
}
