/*
 * Holds the shapes of the service's replies. A release names its id and version, and a licence
 * object pairs its key with a list of key/value metadata entries, each flagged visible or not.
 */
using System.Collections.Generic;

namespace SyviMex.Maproom.WebApiResponses
{
    // Replies of the licence service's REST API, as WebApi deserializes them.

    public class Release
    {
        public string id { get; set; }
        public string version { get; set; }
    }

    public class Metadata
    {
        public bool visible { get; set; }
        public string key { get; set; }
        public string value { get; set; }
    }

    public class LicenseObject
    {
        public string id { get; set; }
        public string key { get; set; }
        public List<Metadata> metadata { get; set; }
    }
}
