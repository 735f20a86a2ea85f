/*
 * Describes the ETOPO2 global relief grid to the Dem base class. A single little-endian 16-bit
 * file covers the whole world at 30 samples per degree. Tile lookup therefore always gives one
 * tile, and pixel positions come straight from longitude and latitude.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;

namespace SyviMex.Maproom
{
    public class ETOPO2 : Dem
    {
        public ETOPO2()
        {
            demName = "ETOPO2";
        }

        public override int ParseDemBytes(byte[] byteBuffer, int byteIndex, byte nbyte, string byteOrder, string pixelType)
        {
            int height = 0;
            if (nbyte == 2 && byteOrder == "I" && pixelType == "SIGNEDINT")
            {
                height = BitConverter.ToInt16(byteBuffer, byteIndex);
                if (height <= -32768) height = 0;
                // The offset moves heights into a non-negative range: raw -100 becomes 32668, sea
                // level becomes 32768, and nodata also becomes 32768. Formats other than
                // little-endian signed 16-bit give 0.
                height += 32768;
            }
            return height;
        }

        public override void GetTilesXY(SwneD swneLonLat, out List<int> xTiles, out List<int> yTiles)
        {
            xTiles = new List<int>();
            yTiles = new List<int>();
            yTiles.Add(0);
            xTiles.Add(0);
        }

        public override DemData GetDemData(string headerFilePath = null)
        {
            DemData demData = new DemData();
            demData.name = this.demName;
            // 10800 columns over 360 degrees and 5400 rows over 180 degrees give the 30 samples
            // per degree used by the pixel methods.
            demData.ncols = 43200 / 4;
            demData.nrows = 21600 / 4;
            demData.byteorder = "I";
            demData.nbits = 16;
            demData.pixeltype = "SIGNEDINT";
            demData.noverlap = 0;
            return demData;
        }

        public override string buildLocalDemDataFilename(GeoPoint theLocation)
        {
            return "ETOPO2v2c_i2_LSB.bin";
        }
        public override string buildRemoteDemFilename(string localDemDataFilename)
        {
            // The base name is kept and the extension swapped, so ETOPO2v2c_i2_LSB.bin becomes
            // ETOPO2v2c_i2_LSB.zip.
            return Path.ChangeExtension(localDemDataFilename, ".zip");
        }


        public override string BuildRemoteDemUrl(string localDemFilename)
        {
            string zippedFileName = buildRemoteDemFilename(localDemFilename);
            return Path.Combine("http://www.ngdc.noaa.gov/mgg/global/relief/ETOPO2/ETOPO2v2-2006/ETOPO2v2c/raw_binary", zippedFileName);
        }

        public override Pixel GetDemPixelCoordinate(GeoPoint theLocation, Pixel offset)
        {
            Pixel pixel = new Pixel(0, 0);
            // Longitudes at or below -179.9 and latitudes at or below -89.9 are raised to those
            // limits before conversion.
            if (theLocation.lon <= -179.9) theLocation.lon = -179.9;
            if (theLocation.lat <= -89.9) theLocation.lat = -89.9;
            pixel.X = (int)Math.Floor(((theLocation.lon + 180) * 30d));
            // Latitude -90 maps to row 0, so rows count upward from the south. Longitude 10.5 and
            // latitude 45 give pixel (5715, 4050) before the offset is subtracted.
            pixel.Y = (int)Math.Floor(((theLocation.lat + 90) * 30d));
            pixel.X -= offset.X;
            pixel.Y -= offset.Y;
            return pixel;
        }

        public override PointF GetDemPixelCoordinateF(GeoPoint theLocation, Pixel offset)
        {
            PointF pixel = new PointF(0, 0);
            if (theLocation.lon <= -179.9) theLocation.lon = -179.9;
            if (theLocation.lat <= -89.9) theLocation.lat = -89.9;
            double X = ((theLocation.lon + 180) * 30d) - offset.X;
            double Y = ((theLocation.lat + 90) * 30d) - offset.Y;

            // Only the fraction within the pixel is returned, so an X of 5715.3 gives 0.3.
            pixel.X = (float)(X - Math.Truncate(X));
            pixel.Y = (float)(Y - Math.Truncate(Y));

            return pixel;
        }

        public override Pixel GetPixelBottomLeft(int x, int y)
        {
            Pixel pixel = new Pixel();
            // The single file has no tiles, so the bottom-left corner is always (0, 0).
            pixel.X = 0;
            pixel.Y = 0;
            return pixel;
        }

    }
}
