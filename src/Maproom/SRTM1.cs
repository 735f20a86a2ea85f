/*
 * Describes the SRTM1 elevation tiles for the Dem base class: how they are named, located,
 * fetched, unpacked and read. A tile spans one degree of latitude and longitude and is named by
 * the floor of its south-west corner. It holds 3601 by 3601 signed 16-bit samples, with one sample
 * of overlap. Pixel coordinates count 3600 per degree from longitude -180 and latitude -90. The
 * offset argument is subtracted, so passing a tile's GetPixelBottomLeft result yields a position
 * inside that tile. Tiles are fetched through CloudStorage with a token, extracted with ZipStorer,
 * and two Dev helpers write test data and render a raw tile as a 16-bit PNG.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;

namespace SyviMex.Maproom
{
    public class SRTM1 : Dem
    {
        public SRTM1() : base()
        { 
            base.demName = "SRTM1";
        }
        
        /// <summary>
        /// Only 2-byte, "I", "SIGNEDINT" samples are decoded, and every other format returns 0.
        /// BitConverter reads the bytes in host order.
        /// </summary>
        public override int ParseDemBytes(byte[] byteBuffer, int byteIndex, byte nbyte, string byteOrder, string pixelType)
        {
            int h = 0;      
            if (nbyte == 2 && byteOrder == "I" && pixelType == "SIGNEDINT")
            {
                h = BitConverter.ToInt16(byteBuffer, byteIndex);
                // Only the lowest 16-bit value can satisfy this test, and it is turned into height
                // 0.
                if (h <= -32768) h = 0;
            }
            return h;
        }

        public override void GetTilesXY(SwneD swneLonLat, out List<int> xTiles, out List<int> yTiles)
        {
            xTiles = new List<int>();
            yTiles = new List<int>();
            // Both ends are included, and Floor sends negative values to the tile south or west.
            // For example, s -0.5 and n 1.2 give y tiles -1, 0 and 1.
            for (int i = (int)Math.Floor(swneLonLat.s); i <= (int)Math.Floor(swneLonLat.n); i++) yTiles.Add(i);
            for (int i = (int)Math.Floor(swneLonLat.w); i <= (int)Math.Floor(swneLonLat.e); i++) xTiles.Add(i);
        }

        public override DemData GetDemData(string headerFilePath)
        {
            DemData d = new DemData();
            d.name = base.demName;
            d.byteorder = "I";  // intel byte order.
            d.nbits = 16;       // nbits
            d.pixeltype = "SIGNEDINT";
            d.noverlap = 1;     // == 1 point overlap, standard for SRTM3/SRTM1 from NASA
                                // dem files are named by lowerleft pixel center.
            
            if (File.Exists(headerFilePath))
            {
                // A header value that is missing or fails to parse leaves the count at DemData's
                // default.
                if (int.TryParse(GetHeaderValue(headerFilePath, "NCOLS"), out int ncols)) d.ncols = ncols;
                if (int.TryParse(GetHeaderValue(headerFilePath, "NROWS"), out int nrows)) d.nrows = nrows;
            }
            else
            {
                // 3601 is the 3600 samples per degree used in the pixel math plus the one
                // overlapping row or column.
                d.ncols = 3601;
                d.nrows = 3601;
            }
            return d;
        }

        /// <summary>
        /// Names the tile holding the point by its south-west corner (the floor), and Abs plus the
        /// flag carry the sign. For example, lat 43.7 and lon -81.2 give "n43_w082_1arc_v3.bil".
        /// </summary>
        public override string buildLocalDemDataFilename(GeoPoint theLocation)
        {
            string nsflag = "s";
            string ewflag = "w";
            if (theLocation.lat >= 0) nsflag = "n";
            if (theLocation.lon >= 0) ewflag = "e";

            // Floor runs before Abs, so lat -0.3 becomes -1 and gives "s01", not "n00".
            int croppedlat = Math.Abs((int)Math.Floor(theLocation.lat));
            int croppedlon = Math.Abs((int)Math.Floor(theLocation.lon));

            return string.Format("{0}{1}_{2}{3}_1arc_v3.bil", nsflag, croppedlat.ToString("D2"), ewflag, croppedlon.ToString("D3")); // n43_w082_1arc_v3.bil
        }
        public override string buildRemoteDemFilename(string localDemDataFilename)
        {
            // The name keeps its first 16 characters, so "n43_w082_1arc_v3.bil" becomes
            // "n43_w082_1arc_v3_bil.zip". A shorter name makes Substring throw.
            localDemDataFilename = localDemDataFilename.Substring(0, 16);
            return string.Format("{0}_bil.zip", localDemDataFilename);
        }

        public override string BuildRemoteDemUrl(string localDemFilename)
        {
            string remoteDemName = buildRemoteDemFilename(localDemFilename);
            return Path.Combine("https://tiles.example/srtm1/",remoteDemName);
        }

        public override Pixel GetPixelBottomLeft(int x, int y)
        {
            Pixel pixelCoordinate = new Pixel();
            // For example, tile x -82, y 43 gives X = 98 * 3600 = 352800 and Y = 133 * 3600 =
            // 478800.
            pixelCoordinate.X = (x + 180) * 3600;
            pixelCoordinate.Y = (y + 90) * 3600;
            return pixelCoordinate;
        }
        public override Pixel GetDemPixelCoordinate(GeoPoint theLocation, Pixel offset)
        {
            Pixel p = new Pixel(0, 0);
            // Values at or below -179.9 and -89.9 are clamped to those limits before conversion.
            if (theLocation.lon <= -179.9) theLocation.lon = -179.9;
            if (theLocation.lat <= -89.9) theLocation.lat = -89.9;
            // we have to compensate for positive/negative signs with the if
            p.X = (int)((theLocation.lon + 180) * 3600 - offset.X);
            p.Y = (int)((theLocation.lat + 90) * 3600 - offset.Y);
            return p;
        }

        public override PointF GetDemPixelCoordinateF(GeoPoint theLocation, Pixel offset)
        {
            PointF p = new PointF(0f, 0f);
            if (theLocation.lon <= -179.9) theLocation.lon = -179.9;
            if (theLocation.lat <= -89.9) theLocation.lat = -89.9;
            // we have to compensate for positive/negative signs with the if
            double x = (theLocation.lon + 180) * 3600 - offset.X;
            double y = (theLocation.lat + 90) * 3600 - offset.Y;
            // Only the fractional part within the pixel is returned. For example, 1800.25 gives
            // 0.25.
            p.X = (float)(x - Math.Truncate(x));
            p.Y = (float)(y - Math.Truncate(y));
            return p;
        }

        public override bool DownloadDemFile(string remoteDemUrl, string localDemFilePath, string storageToken)
        {
            try
            {
                // If the credentials check fails, the method returns false without downloading. A
                // bad URI or a failed download also ends in false through the catch.
                if (CloudStorage.VerifyCredentials(new Uri(remoteDemUrl), storageToken))
                {
                    var blob = CloudStorage.CreateCloudBlockBlob(new Uri(remoteDemUrl), storageToken);
                    var task = CloudStorage.DownloadBlob(blob, localDemFilePath);
                    // Wait blocks the caller, and any failure arrives as an AggregateException,
                    // which the catch below turns into false.
                    task.Wait();    // we want it synchronously in this case.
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

        public override bool Unzip(string source, string targetFolder)
        {
            bool success = true;
            Directory.CreateDirectory(targetFolder);
            string targetRoot = Path.GetFullPath(targetFolder);
            // The trailing separator stops the prefix test from accepting a sibling folder such as
            // "tiles2" when the target is "tiles".
            if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString()) && !targetRoot.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                targetRoot += Path.DirectorySeparatorChar;
            ZipStorer zip = ZipStorer.Open(source, FileAccess.Read);
            try
            {
                List<ZipStorer.ZipFileEntry> dir = zip.ReadCentralDir();
                // After the first failure, success stays false and the remaining entries are
                // passed over without extraction.
                foreach (ZipStorer.ZipFileEntry entry in dir)
                    if (success == true)
                    { 
                        string entryPath = Path.GetFullPath(Path.Combine(targetRoot, entry.FilenameInZip));
                        // An entry whose resolved path leaves targetRoot, such as "../x.bil", is
                        // not extracted and the result becomes false. The comparison ignores case.
                        if (!entryPath.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            success = false;
                            continue;
                        }
                        success = zip.ExtractFile(entry, entryPath); 
                    }
            }
            finally
            {
                // The archive is closed even when extraction throws, and the exception still
                // propagates.
                zip.Close();
            }
            return success;
        }

        public override bool RemoteFileExists(string url, string credentialString)
        {
            var blob = CloudStorage.CreateCloudBlockBlob(new Uri(url), credentialString);
            // A null blob from CreateCloudBlockBlob counts as the file not existing.
            if (blob != null)
            {
                return blob.Exists();
            }
            else
            {
                return false;
            }
        }

        public void DevMakeGradientData(string filepath)
        {
            // The output is one row of 1024 signed 16-bit values running from 0 to 1023.
            int xdim = 1024, ydim = 1;
            using (FileStream output = new FileStream(filepath, System.IO.FileMode.Create))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        for (int y = 0; y < ydim; y++)
                        {
                            for (int x = 0; x < xdim; x++)
                            {
                                // Each value's two bytes go into the memory stream in host order,
                                // and the whole stream is copied to the file after the loop.
                                writer.Write(BitConverter.GetBytes((short)x));
                                Console.WriteLine(x);
                            }
                        }
                        stream.WriteTo(output);
                    }
                }
            }           
        }
        public override  void DevConvertDemDataToHeightMap(string demDataPath, string heightImagePath, int xSize = 3601, int ySize = 3601)
        {
            // Format48bppRgb stores three 16-bit channels per pixel, so one height fills all three
            // as grey.
            Bitmap heightmapBitmap = new Bitmap(xSize, ySize, PixelFormat.Format48bppRgb);
            Rectangle heightRect = new Rectangle(0, 0, heightmapBitmap.Width, heightmapBitmap.Height);

            BitmapData heightmapData = heightmapBitmap.LockBits(heightRect, ImageLockMode.ReadWrite, heightmapBitmap.PixelFormat);

            // step is the number of ushort channels per pixel.
            int step = 3;

            using (FileStream input = new FileStream(demDataPath, System.IO.FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(input))
                {
                    for (int y = 0; y < ySize; y++)
                    {
                        unsafe
                        {
                            // Stride is measured in bytes, so it is halved to index ushorts. Rows
                            // can be padded, which is why each one is located through Stride.
                            ushort* pixelRow = (ushort*)heightmapData.Scan0 + (y * heightmapData.Stride / 2);
                            for (int x = 0; x < xSize; x++)
                            {
                                var sampleBytes = new Byte[2];
                                sampleBytes[0] = reader.ReadByte();
                                sampleBytes[1] = reader.ReadByte();
                                // Samples are read in host byte order, and the file must hold at
                                // least xSize * ySize * 2 bytes or ReadByte throws.
                                short outvalue = BitConverter.ToInt16(sampleBytes, 0);
                                Console.WriteLine(outvalue);
                                // The cast to ushort wraps negative heights, so -1 is stored as
                                // 65535.
                                pixelRow[x * step] = (ushort)outvalue;
                                pixelRow[x * step + 1] = (ushort)outvalue;
                                pixelRow[x * step + 2] = (ushort)outvalue;
                            }
                        }
                    }
                }
            }
            heightmapBitmap.UnlockBits(heightmapData);
            // The bits must be unlocked before Save, because the bitmap cannot be written while
            // its data is locked.
            heightmapBitmap.Save(heightImagePath, ImageFormat.Png);
            heightmapBitmap.Dispose();
        }

    }

}
