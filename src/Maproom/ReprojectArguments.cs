/*
 * Carries the inputs for one run of ReprojectRaster_event; tileServer picks the interpolation and
 * height decoding, and theRootFolder joined with sessionFolder gives the mosaic folder.
 */
namespace SyviMex.Maproom
{
    public class ReprojectArguments
    {
        public string theRootFolder;
        public string timeStamp;          // "20170902224406"
        public GeoPoint geoPoint = new GeoPoint();          // "51.217504/5.943473"
        public SwneD swneDistance = new SwneD();            // 20000.0/20000.0
        public string sessionid;          // "614819655"
        public string targetProjection;   // "Web Mercator"
        public string sourceProjection;   // "Lat-Lon WGS 84 (Mapbox GL)"
        public string tileServer;         // "Mapbox outdoors"
        public string cacheFolder;
        public string sessionFolder;      // "phptmp/mapbox-outdoors/51.217504.5.943473/20000.0.20000.0/20170902224406/614819655
        /// <summary>
        /// Clipped to the range 1 to 22 before use.
        /// </summary>
        public int zoomlevel;             // "14"
        /// <summary>
        /// Upper limit on the tile count; a larger count stops the run.
        /// </summary>
        public int rastersize;            // "4"
        public string apikey = "";         // API KEY for mapbox
        public string storageToken;       // Blob storage key

        public ReprojectArguments() { }
    }

}
