using System.Collections.Generic;

namespace SyviMex.Maproom.Table
{
    // The records of the table service, filled by Airtable and read back from the cached
    // permission set by JsonTools.ParseFromString.

    public class attribution : fieldbookItem
    {
        public string text { get; set; }
    }

    public class rasterprovider : fieldbookItem
    {
        public string name { get; set; }
        public int zoomlow { get; set; }
        public int zoomhigh { get; set; }
        public bool isdem { get; set; }
        public List<attribution> attribution { get; set; }
    }

    public class preset : fieldbookItem
    {
        public string name { get; set; }
        public string tag { get; set; }
    }

    public class projection : fieldbookItem
    {
        public string title { get; set; }
        public string projectionname { get; set; }
        public string thumbnail { get; set; }
        public string description { get; set; }
        public double? centralmeridian { get; set; }
        public double? latitudeoforigin { get; set; }
        public double? standardparallel1 { get; set; }
        public bool? centralmeridianStatic { get; set; }
        public bool? latitudeoforiginStatic { get; set; }
        public bool? standardparallel1Static { get; set; }
    }

    public class newlayer : fieldbookItem
    {
        public string name { get; set; }
    }

    public class osmlimit : fieldbookItem
    {
        public string name { get; set; }
        public int maxedge { get; set; }
        public string querytype { get; set; }
    }

    /// <summary>
    /// The permission set of one account type.
    /// </summary>
    public class Permissions : fieldbookItem
    {
        public string accountname { get; set; }
        public string description { get; set; }
        public int rastersize { get; set; }
        public List<rasterprovider> rasterprovider { get; set; }
        public List<preset> preset { get; set; }
        public List<projection> projection { get; set; }
        public List<newlayer> newlayer { get; set; }
        public List<osmlimit> osmlimit { get; set; }
    }

    /// <summary>
    /// The newest encrypted permission set: its release and where to download it.
    /// </summary>
    public class PermissionPackage
    {
        public string permissionset_id { get; set; }
        public int release { get; set; }
        public string url { get; set; }
        public string notes { get; set; }
    }

    /// <summary>
    /// The newest application package: its release and where to download it.
    /// </summary>
    public class AppPackage
    {
        public string package_id { get; set; }
        public int release { get; set; }
        public string url { get; set; }
        public string notes { get; set; }
    }
}
