/*
 * Describes one kind of elevation tile, 1201 by 1201 big-endian 16-bit samples per one-degree
 * cell, for the Dem base class. Tiles are named from the integer latitude and longitude of their
 * south-west corner, and the remote copy is that name plus ".zip". The download URL is found by
 * probing a fixed list of regional folders. Pixel positions live on one global grid of 1200 pixels
 * per degree, counted from -180, -90. The tile corner from GetPixelBottomLeft works as the offset
 * that makes a position local to its tile.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace SyviMex.Maproom
{
    public class SRTM3 : Dem
    {
        public SRTM3()
        {
            demName = "SRTM3";
        }
        public override int ParseDemBytes(byte[] byteBuffer, int byteIndex, byte nbyte, string byteOrder, string pixelType)
        {
            int elevation = 0;
            // Any other sample format falls through and yields 0 for every sample.
            if (nbyte == 2 && byteOrder == "M" && pixelType == "SIGNEDINT")
            {
                // first one needs to be the right most 8 bits
                elevation = BitConverter.ToInt16(new byte[] { byteBuffer[byteIndex + 1], byteBuffer[byteIndex] }, 0);
                // -32768 marks a missing sample, so it is read as sea level.
                if (elevation == -32768)
                    elevation = 0;
            }
            return elevation;
        }
        public override void GetTilesXY(SwneD swneLonLat, out List<int> xTiles, out List<int> yTiles)
        {
            xTiles = new List<int>();
            yTiles = new List<int>();
            // Each tile is one degree, indexed by the floor of its south edge. For example, s =
            // -22.5 and n = -21.1 give tiles -23 and -22, and both ends are included.
            for (var lat = (int)Math.Floor(swneLonLat.s); lat <= (int)Math.Floor(swneLonLat.n); lat++)
                yTiles.Add(lat);
            for (var lon = (int)Math.Floor(swneLonLat.w); lon <= (int)Math.Floor(swneLonLat.e); lon++)
                xTiles.Add(lon);
        }
        public override DemData GetDemData(string headerFilePath = null)
        {
            var di = new DemData();

            //All these items are hard coded in the SRTM3 specification
            di.name = demName;
            // 1201 samples span one degree, so neighbouring tiles share their edge row and column,
            // which is what noverlap = 1 records. headerFilePath is ignored.
            di.ncols = 1201;
            di.nrows = 1201;
            di.byteorder = "M";
            di.nbits = 16;
            di.pixeltype = "SIGNEDINT";
            di.noverlap = 1;
            return di;
        }
        public override string buildLocalDemDataFilename(GeoPoint theLocation)
        {
            // Example South_America/S23W047.hgt
            string FilenameData = "";
            string latPrefix;
            // The prefix follows the sign, but the digits follow the floor. Lat 0.5 gives "N00"
            // and lat -0.5 gives "S01".
            if (theLocation.lat >= 0)
                latPrefix = "N";
            else
                latPrefix = "S";
            string lonPrefix;
            if (theLocation.lon >= 0)
                lonPrefix = "E";
            else
                lonPrefix = "W";
            // The floor names the tile holding the point by its south-west corner, so lat -22.3
            // gives "S23".
            FilenameData = String.Format("{0}{1}{2}{3}.hgt", latPrefix, Math.Abs((int)Math.Floor(theLocation.lat)).ToString("D2"), lonPrefix, Math.Abs((int)Math.Floor(theLocation.lon)).ToString("D3"));

            return FilenameData;
        }
        public override string buildRemoteDemFilename(string localDemDataFilename)
        {
            // Only ".zip" is appended, so the local name must already end in ".hgt".
            return String.Format("{0}.zip", localDemDataFilename);
        }
        public override string BuildRemoteDemUrl(string localDemFilename)
        {
            var DemDataUrl = "";
            // The ".zip" is appended here too, so callers pass the local name, not the result of
            // buildRemoteDemFilename.
            var remoteFilename = String.Format("{0}.zip", localDemFilename);
            //Try to find the file on the server.
            //Untill we find a valid URL we need to look in other directories.
            var directories = new string[] { "North_America", "Eurasia", "Africa", "Australia", "Islands", "South_America" };
            var n = 0;
            // The folders are tried in order and the loop stops at the first that holds the file.
            // Each try is a separate request to the server, and if no folder matches the method
            // returns "".
            while (DemDataUrl == "" && n < directories.Length)
            {
                string urlDirectory = Path.Combine("http://dds.cr.usgs.gov/srtm/version2_1/SRTM3/", directories[n]);

                var testUrl = Path.Combine(urlDirectory, remoteFilename);
                if (RemoteFileExists(testUrl, ""))
                    DemDataUrl = testUrl;

                n += 1;
            }
            return DemDataUrl;
        }
        public override Pixel GetDemPixelCoordinate(GeoPoint theLocation, Pixel offset)
        {
            var pixel = new Pixel(0, 0);

            // Clamp bottom left pixel coordinates
            if (theLocation.lon <= -179.9)
                theLocation.lon = -179.9;
            if (theLocation.lat <= -89.9)
                theLocation.lat = -89.9;

            // 1201 - 1 = 1200 pixels per degree, because the shared edge is not counted twice. For
            // example, lon -46.5 gives (133.5) * 1200 = 160200. The int cast truncates toward
            // zero.
            pixel.X = (int)((theLocation.lon + 180) * (1201.0 - 1.0));
            pixel.Y = (int)((theLocation.lat + 90) * (1201.0 - 1.0));

            // Subtracting a tile corner from GetPixelBottomLeft turns the global pixel into a
            // pixel inside that tile.
            pixel.X -= offset.X;
            pixel.Y -= offset.Y;
            return pixel;
        }
        public override PointF GetDemPixelCoordinateF(GeoPoint theLocation, Pixel offset)
        {
            var pixel = new PointF(0, 0);

            // Clamp bottom left pixel coordinates
            if (theLocation.lon <= -179.9)
                theLocation.lon = -179.9;
            if (theLocation.lat <= -89.9)
                theLocation.lat = -89.9;

            double x = (theLocation.lon + 180) * (1201.0 - 1.0);
            double y = (theLocation.lat + 90) * (1201.0 - 1.0);


            x -= offset.X;
            y -= offset.Y;

            // Only the fractional part is kept. For example, x = 160200.25 gives 0.25. A negative
            // x gives a negative fraction, because Truncate rounds toward zero.
            pixel.X = (float)(x - Math.Truncate(x));
            pixel.Y = (float)(y - Math.Truncate(y));
            return pixel;
        }
        public override Pixel GetPixelBottomLeft(int x, int y)
        {
            var pixel = new Pixel();

            // The integer tile degrees from GetTilesXY map to the tile's south-west pixel. For
            // example, x = -47 and y = -23 give (159600, 80400).
            pixel.X = (x + 180) * (1201 - 1);
            pixel.Y = (y + 90) * (1201 - 1);
            return pixel;
        }

    }
}
