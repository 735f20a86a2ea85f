/*
 * Describes one global elevation grid for the Dem base class. It reports a fixed header of 21601
 * columns by 10801 rows of 16-bit signed samples, a single tile at (0,0) and one local file name
 * whatever the location. It maps longitude and latitude to grid pixels at 60 pixels per degree,
 * counted from the west and south edges. It decodes each sample by shifting it by 32768 so that
 * results are non-negative. It fetches the zipped grid from cloud storage after checking the
 * token.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;

namespace SyviMex.Maproom.DEM
{
    public class ETOPO1 : Dem
    {
        public ETOPO1()
        {
            demName = "ETOPO1";
        }

        /// <summary>
        /// Decodes only 2-byte samples with byte order "I" and pixel type "SIGNEDINT"; any other
        /// combination returns 0. -32768 is first set to 0, so it decodes to 32768, the same as sea
        /// level. Other values map from -32767..32767 to 1..65535. For example, -100 becomes 32668
        /// and 1000 becomes 33768.
        /// </summary>
        public override int ParseDemBytes(byte[] byteBuffer, int byteIndex, byte nbyte, string byteOrder, string pixelType)
        {
            int value = 0;
            if (nbyte == 2 && byteOrder == "I" && pixelType == "SIGNEDINT")
            {
                value = BitConverter.ToInt16(byteBuffer, byteIndex);
                if (value <= -32768) value = 0;
                value = value + 32768;
            }
            return value;
        }

        /// <summary>
        /// Ignores the requested box: the whole grid is one tile, so both lists always hold just 0.
        /// </summary>
        public override void GetTilesXY(SwneD swneLonLat, out List<int> xTiles, out List<int> yTiles)
        {
            xTiles = new List<int>();
            yTiles = new List<int>();
            yTiles.Add(0);
            xTiles.Add(0);
        }

        /// <summary>
        /// The header path is ignored because every value is fixed; noverlap is 0 since the single
        /// tile has no neighbours to share edges with.
        /// </summary>
        public override DemData GetDemData(string headerFilePath = null)
        {
            DemData theDemData = new DemData();
            theDemData.name = demName;
            theDemData.ncols = 21601;
            theDemData.nrows = 10801;
            theDemData.byteorder = "I";
            theDemData.nbits = 16;
            theDemData.pixeltype = "SIGNEDINT";
            theDemData.noverlap = 0;
            return theDemData;
        }

        /// <summary>
        /// The same file name is returned for any location because one file covers the globe.
        /// </summary>
        public override string buildLocalDemDataFilename(GeoPoint theLocation)
        {
            return "etopo1_ice_g_i2.bin";
        }

        /// <summary>
        /// Swaps the extension, so the .bin name becomes the .zip name of the remote archive.
        /// </summary>
        public override string buildRemoteDemFilename(string localDemDataFilename)
        {
            return Path.ChangeExtension(localDemDataFilename, ".zip");
        }

        /// <summary>
        /// The base ends in "/", so Path.Combine simply appends the zip name to it.
        /// </summary>
        public override string BuildRemoteDemUrl(string localDemFilename)
        {
            var remoteDemFilename = buildRemoteDemFilename(localDemFilename);
            return Path.Combine("https://storage.example/etopo1/", remoteDemFilename);
        }

        /// <summary>
        /// Clamps the low edges so the pixel index never goes below 6 at -179.9 or -89.9. Example:
        /// lon 10.5 gives floor(190.5*60) = 11430, and lat -45.25 gives floor(44.75*60) = 2685. The
        /// offset is then subtracted from both.
        /// </summary>
        public override Pixel GetDemPixelCoordinate(GeoPoint theLocation, Pixel offset)
        {
            Pixel demPixel = new Pixel(0, 0);
            if (theLocation.lon <= -179.9) theLocation.lon = -179.9;
            if (theLocation.lat <= -89.9) theLocation.lat = -89.9;
            demPixel.X = (int)Math.Floor((theLocation.lon + 180.0) * 60.0);
            demPixel.Y = (int)(Math.Floor((theLocation.lat + 90.0) * 60.0));

            demPixel.X -= offset.X;
            demPixel.Y -= offset.Y;


            return demPixel;
        }

        /// <summary>
        /// Returns only the fractional part of the pixel position, for example lon 10.51 gives
        /// 11430.6 and so 0.6. Math.Truncate rounds toward zero, so a position that is negative
        /// after the offset gives a negative fraction.
        /// </summary>
        public override PointF GetDemPixelCoordinateF(GeoPoint theLocation, Pixel offset)
        {
            PointF demPixel = new PointF(0, 0);
            if (theLocation.lon <= -179.9) theLocation.lon = -179.9;
            if (theLocation.lat <= -89.9) theLocation.lat = -89.9;
            double xD = ((theLocation.lon + 180.0) * 60.0) - offset.X;
            double yD = ((theLocation.lat + 90.0) *  60.0) - offset.Y;

            demPixel.X = (float)(xD - Math.Truncate(xD));
            demPixel.Y = (float)(yD - Math.Truncate(yD));


            return demPixel;
        }

        /// <summary>
        /// Ignores x and y and always answers (0,0), since the single tile starts at the grid
        /// origin.
        /// </summary>
        public override Pixel GetPixelBottomLeft(int x, int y)
        {
            Pixel bottomLeft = new Pixel();
            bottomLeft.X = 0;
            bottomLeft.Y = 0;
            return bottomLeft;
        }

        /// <summary>
        /// Returns false if the token check fails or if anything throws. A failed download surfaces
        /// through task.Wait and is caught here too. The call blocks until the file is written.
        /// </summary>
        public override bool DownloadDemFile(string remoteDemUrl, string localDemFilePath, string storageToken)
        {
            try
            {
                if (CloudStorage.VerifyCredentials(new Uri(remoteDemUrl), storageToken))
                {
                    var blob = CloudStorage.CreateCloudBlockBlob(new Uri(remoteDemUrl), storageToken);
                    var task = CloudStorage.DownloadBlob(blob, localDemFilePath);

                    // Waiting here makes the method synchronous, so true means the download task
                    // finished.
                    task.Wait();
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool RemoteFileExists(string url, string credentialString)
        {
            var blob = CloudStorage.CreateCloudBlockBlob(new Uri(url), credentialString);
            // A null blob is reported as a missing file rather than an error.
            if (blob != null)
            {
                return blob.Exists();
            }
            return false;
        }
    }
}
