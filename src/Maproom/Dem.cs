using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Linq;
using DotSpatial.Projections;
using System.IO.Compression;
using System.ComponentModel;

namespace SyviMex.Maproom
{
    /// <summary>
    /// Base for each elevation source. Subclasses supply the tile grid, file naming, pixel mapping
    /// and byte parsing. This class downloads, caches, converts, stitches and reprojects the tiles,
    /// reporting progress through one shared BackgroundWorker and report.
    /// </summary>
    public abstract class Dem
    {

        public string demName { get; set; }
        public BackgroundWorker backgroundWorkerDemReprojection = new BackgroundWorker();
        public ReprojectionReport report = new ReprojectionReport();

        public Dem()
        {
            // ReportProgress throws unless this is set, and every long step here reports through
            // this worker.
            backgroundWorkerDemReprojection.WorkerReportsProgress = true;
        }


        public abstract void GetTilesXY(SwneD swneLonLat, out List<int> xTiles, out List<int> yTiles);


        public abstract DemData GetDemData(string headerFilePath = null);


        public abstract string buildLocalDemDataFilename(GeoPoint theLocation);


        public abstract string buildRemoteDemFilename(string localDemDataFilename);


        public abstract string BuildRemoteDemUrl(string localDemFilename);


        public abstract Pixel GetPixelBottomLeft(int x, int y);


        public abstract Pixel GetDemPixelCoordinate(GeoPoint theLocation, Pixel offset);


        public abstract PointF GetDemPixelCoordinateF(GeoPoint theLocation, Pixel offset);


        public abstract int ParseDemBytes(Byte[] byteBuffer, int byteIndex, byte nbyte, string byteOrder, string pixelType);

        /// <summary>
        /// Returns the value of the first line whose first whitespace-separated token equals
        /// valueName. Returns null when the file is missing or no line matches.
        /// </summary>
        public string GetHeaderValue(string headerFilePath, string valueName)
        {
            if (File.Exists(headerFilePath))
            {
                using (StreamReader sr = new StreamReader(headerFilePath))
                {
                    while (sr.Peek() >= 0)
                    {
                        string headerLine = sr.ReadLine();
                        // An empty separator array makes Split break on whitespace, so "NROWS
                        // 3601" gives ["NROWS", "3601"].
                        string[] keyValue = headerLine.Split(new Char[] { }, StringSplitOptions.RemoveEmptyEntries);
                        if (keyValue.Length > 0 && keyValue[0] == valueName)
                        {
                            return keyValue[1];
                        }
                    }
                    return null;
                }
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Encodes one raw tile as a 24bpp PNG. Each pixel holds a 16-bit offset elevation in two
        /// channels plus a marker byte in the third. If the data file is missing, the PNG is still
        /// written, with every pixel left at zero.
        /// </summary>
        public unsafe string ConvertDemDataToImage(string demDataUrl, string demImageUrl, DemData theDemData)
        {
            Byte noverlap = 1;
            int ncols = theDemData.ncols;
            // A 1801-column SRTM1 tile is widened to the normal 3601 columns by writing each
            // source column twice.
            if (theDemData.ncols == 1801 && demName == "SRTM1") // this is a unique SRTM1 subset devised for my hiker network version
            {
                ncols = 3601; // we will stretch the 1801 columns to 3601 with one column of overlap
                noverlap = 2;
            }
            Bitmap bitmap = new Bitmap(ncols, theDemData.nrows, PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, bitmap.PixelFormat);
            // Format24bppRgb lays out each pixel as B, G, R in memory. The high byte therefore
            // goes to blue, the low byte to green, and the marker to red.
            int bytes = 3; // we could save 1 byte per pixel by foregoing 24bpp, but then we would need to save as two separate files (not a multi-part png) because System.Drawing can only load 1bpp multipart pngs, which wouldneed to be converted from 16bpp.
            if (File.Exists(demDataUrl))
            {
                using (FileStream fs = File.OpenRead(demDataUrl))
                {
                    Byte nbyte = (Byte)(theDemData.nbits / 8);
                    // One buffer holds exactly one source row. Rows are read in file order, top to
                    // bottom.
                    Byte[] byteBuffer = new Byte[theDemData.ncols * nbyte];
                    for (int y = 0; y < theDemData.nrows; y++)
                    {
                        fs.Read(byteBuffer, 0, byteBuffer.Length);
                        byte* row = (byte*)bmpData.Scan0 + (y * bmpData.Stride);
                        for (int x = 0, byteIndex = 0; x < ncols; x++, byteIndex += nbyte)
                        {
                            // The offset wraps within ushort. A signed elevation of -100 becomes
                            // 32667, 0 becomes 32767 and 1000 becomes 33767, so every value in the
                            // signed 16-bit range fits without sign bits.
                            ushort pixelValue = (ushort)(ParseDemBytes(byteBuffer, byteIndex, nbyte, theDemData.byteorder, theDemData.pixeltype));
                            pixelValue += 32767;
                            row[x * bytes] = (byte)(pixelValue >> 8);
                            row[x * bytes + 1] = (byte)(pixelValue & 0xFF);
                            row[x * bytes + 2] = 217; // To distinguish successfully processed dems
                            // In stretch mode x advances twice per source value while byteIndex
                            // advances once. Output columns 2k and 2k+1 both hold source column k;
                            // the last source column fills only the last output column.
                            if (noverlap == 2 && x + 1 < ncols) // copy the two source columns to three columns in the target png
                            {
                                x++;
                                row[x * bytes] = (byte)(pixelValue >> 8);
                                row[x * bytes + 1] = (byte)(pixelValue & 0xFF);
                                row[x * bytes + 2] = 217; // To distinguish successfully processed dems
                            }
                        }
                    }
                }
            }
            // The bits are unlocked before the save, so the written pixels reach the file.
            bitmap.UnlockBits(bmpData);
            bitmap.Save(demImageUrl, ImageFormat.Png);
            bitmap.Dispose();
            return demImageUrl; 

        }


        // This function is a placeholder. It may have been a solution to elevation interpolation when the DemData was stored in a float array.
        // Now the data is saved as ushort. It might be more correct than what is saved now. The topo.png looks fine, mostly because the colors and the slopes are rough.
        // This function does work to get elevations from the bytedata. It needs testing to see whether the elevation numbers underneath the cursor are accurate.
        private ushort BandedGradient(int y) // set the color based on elevation, although it is so blocky
        {
            if (y > 960) return 65535; // White for above 10,000 feet
            else if (y > 720) return 49152; // Brown from shaded relief
            else if (y > 480) return 32768; // Base color for non elevated, 0 elevation
            else if (y > 240) return 16384; // Green from 0 to ~200 feet
            else return 0;
        }


        /// <summary>
        /// Copies until Read returns 0. The megabyte buffer is kept large for multi-gigabyte
        /// archives, as the comment notes.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[1048576]; // zip 32-bit compressor>4G files failed to unzip with smaller buffer
            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }


        /// <summary>
        /// Sends HEAD so that only the status is fetched. Any exception, including 404 or a network
        /// failure, gives false rather than propagating.
        /// </summary>
        public virtual bool RemoteFileExists(string url, string credentialString = "")
        {
            try
            {
                //Creating the HttpWebRequest
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                //Setting the Request method HEAD, you can also use GET too.
                request.Method = "HEAD";
                //Getting the Web Response.
                using ( HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    //Returns TRUE if the Status code == 200
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception e)
            {
                //Any exception will returns false.
                (e as WebException)?.Response?.Close();
                return false;
            }
        }


        /// <summary>
        /// Extracts only the entry whose name equals the archive name minus its last extension. For
        /// example, "tile.hgt.zip" yields only the entry "tile.hgt", and all other entries are
        /// ignored. Returns false if no entry matches.
        /// </summary>
        public virtual bool Unzip(string source, string targetFolder)
        {
            bool result = false;
            Directory.CreateDirectory(targetFolder);
            ZipStorer zip = ZipStorer.Open(source, FileAccess.Read);
            try
            {
                List<ZipStorer.ZipFileEntry> zipDir = zip.ReadCentralDir();
                foreach (ZipStorer.ZipFileEntry entry in zipDir)
                {
                    if (Path.GetFileNameWithoutExtension(source) == entry.FilenameInZip)
                    {
                        result = zip.ExtractFile(entry, Path.Combine(targetFolder, Path.GetFileNameWithoutExtension(source)));
                    }
                }
            }
            finally
            {
                zip.Close();
            }
            return result;
        }


        /// <summary>
        /// Streams the response straight to disk. Any failure returns false, but a partly written
        /// file may remain at localDemFilePath.
        /// </summary>
        public virtual bool DownloadDemFile(string remoteDemUrl, string localDemFilePath, string storageToken)
        {
            bool result;
            try
            {
                WebRequest request = WebRequest.Create(remoteDemUrl);
                request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (Stream fileStream = File.Create(localDemFilePath))
                {
                    CopyStream(responseStream, fileStream);
                }
                result = true;
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Close();
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Cache first, then download and unzip. On success filePath is the cache path. On failure
        /// it keeps the placeholder text, so callers must check the return value.
        /// </summary>
        public bool GetSingleDemFile(string demType, string demDataFilename, string sessionFolder, string demCache, out string filePath, string storageToken)
        {
            filePath = "No dem found";
            string localDemPath = buildLocalDemFilepath(demCache, demType, demDataFilename);

            // If the local file is found, we are good, nothing more needs to be done
            if (File.Exists(localDemPath))
            {
                filePath = localDemPath;
                return true;
            }

            // Hm, no local file. Attempt to download from the server.
            string remoteDemFilename = buildRemoteDemFilename(demDataFilename); // there is a different filename and file structure for the remote files
            // The zip lands in the session folder, not the cache, so only unzipped data ever sits
            // in the cache.
            string zipFilePath = Path.Combine(sessionFolder, remoteDemFilename);
            string remoteDemUrl = BuildRemoteDemUrl(demDataFilename);
            bool downloadSuccess = DownloadDemFile(remoteDemUrl, zipFilePath, storageToken);

            // If download succeeded, we need to unzip it
            if (downloadSuccess)
            {
                string targetFolder = Path.Combine(demCache, demType);
                bool unzipSuccess = Unzip(zipFilePath, targetFolder);
                if (unzipSuccess)
                {
                    // The zip is deleted only after a successful unzip. A failed unzip leaves the
                    // archive in the session folder.
                    File.Delete(zipFilePath);
                    filePath = localDemPath;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        public string buildLocalDemFilepath(string demCache, string demType, string demFilename)
        {
            string localDEMPath = Path.Combine(demCache, demType, demFilename); // This is where the local files will be read from or saved to
            // Creates the parent folder so that callers can write to the returned path straight
            // away.
            if (!File.Exists(localDEMPath)) Directory.CreateDirectory(Path.GetDirectoryName(localDEMPath));
            return localDEMPath;
        }

        public string buildLocalDemImageFilename(string demDataFilename)
        {
            return Path.ChangeExtension(demDataFilename, ".png");
        }


        /// <summary>
        /// Builds a mosaic of tile file names from the tile indices covering the area.
        /// pixelBottomLeft is set from the first x and y tile, so GetTilesXY must return at least
        /// one of each.
        /// </summary>
        public Mosaic<string> GetDemFileNames(SwneD swneLonLat, ref Pixel pixelBottomLeft)
        {
            List<int> xTiles, yTiles;
            GetTilesXY(swneLonLat, out xTiles, out yTiles);
            pixelBottomLeft = GetPixelBottomLeft(xTiles[0], yTiles[0]);
            Mosaic<string> demDataFilenames = new Mosaic<string>(xTiles.Count, yTiles.Count);
            for (int i = 0; i < yTiles.Count; i++) // vertical: j is the mosaic x-index and xTile
            {
                for (int j = 0; j < xTiles.Count; j++) // horizontal: i is the mosaic y-index and yTile
                {
                    GeoPoint theLocation = new GeoPoint(xTiles[j], yTiles[i]);
                    string demDataFilename = buildLocalDemDataFilename(theLocation);
                    demDataFilenames.SetTile(j, i, demDataFilename);
                }
            }
            return demDataFilenames;
        }


        /// <summary>
        /// Produces one PNG path per mosaic cell, reusing cached PNGs. A missing tile is stored as
        /// "", which BuildDemImageMosaic skips through its File.Exists check.
        /// </summary>
        public Mosaic<string> GetDemImageFiles(string demType, string sessionFolder, string cacheRoot, Mosaic<string> demDataFilenames, string storageToken)
        {
            Directory.CreateDirectory(Path.Combine(cacheRoot, demType));
            Directory.CreateDirectory(sessionFolder);
            string localDemPath;
            string localDemImagePath;
            string imageFilename;
            int xCount, yCount;
            report.total = demDataFilenames.GetSize(out xCount, out yCount);
            report.processed = 0;
            backgroundWorkerDemReprojection.ReportProgress(0, report);
            Mosaic<string> demImageFilenames = new Mosaic<string>(xCount, yCount);
            for (int i = 0; i < yCount; i++) 
            {
                for (int j = 0; j < xCount; j++) 
                {
                    string localDemDataFilename = demDataFilenames.GetTile(j, i);
                    imageFilename = buildLocalDemImageFilename(localDemDataFilename);
                    localDemImagePath = buildLocalDemFilepath(cacheRoot, demType, imageFilename);
                    if (File.Exists(localDemImagePath))
                    {
                        demImageFilenames.SetTile(j, i, localDemImagePath);
                    }
                    else
                    {
                        bool fileFound = GetSingleDemFile(demType, localDemDataFilename, sessionFolder, cacheRoot, out localDemPath, storageToken);

                        if (fileFound)
                        {
                            // The header sits beside the data file with the same name and an .hdr
                            // extension.
                            DemData theDemData = GetDemData(Path.ChangeExtension(localDemPath, "hdr"));
                            ConvertDemDataToImage(localDemPath, localDemImagePath, theDemData);
                            // Only the PNG is kept in the cache. The raw data file is removed once
                            // converted, so a later run finds the PNG first.
                            File.Delete(localDemPath);
                            demImageFilenames.SetTile(j, i, localDemImagePath);
                        }
                        else
                        {
                            demImageFilenames.SetTile(j, i, "");
                        }
                    }
                    report.processed += 1;
                    report.message = String.Format("{0}: {1} dems downloaded", demType, report.processed);
                    // For example, 3 of 12 tiles gives (3 / 12) * 100 = 25 percent.
                    backgroundWorkerDemReprojection.ReportProgress((int)(((float)report.processed / report.total) * 100d), report);
                }
            }
            return demImageFilenames;
        }


        /// <summary>
        /// Stitches tile PNGs into one image. Neighbouring tiles share one row or column, so each
        /// tile after the first contributes one pixel less. Cells with no file keep the fill
        /// colour.
        /// </summary>
        public unsafe string BuildDemImageMosaic(Mosaic<string> demImageUrls, DemData demData, string sessionFolder)
        {
            string tempDemPath = Path.Combine(sessionFolder, @"demMosaic.png");
            int[] targetSizeXY = { demData.ncols, demData.nrows };
            int[] overlapXY = { demData.noverlap, demData.noverlap }; // we want to make the overlap at least 1 extra pixel in each tile for bilinear interpolation
            int[] unitXY = { 1, 1 };
            // This return happens before any bitmap is created, so ETOPO2 always uses the single
            // tile at (0, 0) as is.
            if (demData.name == "ETOPO2") return demImageUrls.GetTile(0, 0); // no mosaic required for ETOPO, it is a whole-world image
            // Overlap here means the step between tile origins. For example, with 3601-column
            // tiles the step is 3600.
            overlapXY[0] = targetSizeXY[0] - unitXY[0]; // total overlap = single row unit overlap per tile in row
            overlapXY[1] = targetSizeXY[1] - unitXY[1]; // total overlap = single column unit overlap per tile in row
            int xSize, ySize;

            demImageUrls.GetSize(out xSize, out ySize);
            // Width is ncols + (xSize - 1) * (ncols - 1). For example, three 3601-column tiles
            // give 3601 + 2 * 3600 = 10801.
            Bitmap mosaicBitmap = new Bitmap(targetSizeXY[0] + ((xSize - 1) * overlapXY[0]), targetSizeXY[1] + ((ySize - 1) * overlapXY[1]), PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, mosaicBitmap.Width, mosaicBitmap.Height);
            using (Graphics g = Graphics.FromImage(mosaicBitmap))
            {
                // FromArgb takes R, G, B, so memory holds B = 127, G = 255 and R = 217. Untouched
                // pixels can be told apart from tile pixels by this pattern.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(217, 255, 127))) // color indicates incomplete mosaic, no 255 value in the second bit
                {
                    g.FillRectangle(brush, rect);
                }
            }

            BitmapData bmpData = mosaicBitmap.LockBits(rect, ImageLockMode.ReadWrite, mosaicBitmap.PixelFormat);

            // Row pointers are computed once, because tiles write to rows in any order.
            byte*[] mosaicRows = new byte*[mosaicBitmap.Height];
            for (int i = 0; i < mosaicBitmap.Height; i++)
            {
                mosaicRows[i] = (byte*)bmpData.Scan0 + (i * bmpData.Stride);
            }

            int bytes = 3; // webgl always returns r,g,b in rgba bitmap
            // Mosaic y runs from the top tile row down. Output rows start at (ySize - 1 - y) *
            // rows-per-tile, so the last index in the mosaic lands at the top of the image.
            for (int y = ySize - 1; y >= 0; y--) // this is the mosaic y-index from top to bottom
            {
                // Every tile row writes both its shared rows; a shared row is written twice with the same values.
                targetSizeXY[1] = overlapXY[1] + unitXY[1];
                // Row lengths can differ, so the count is read per row rather than from xSize.
                for (int x = 0; x < demImageUrls.GetRow(y).Count; x++) // this is not a constant count as the poles have single tile rows
                {
                    string demImageUrl = demImageUrls.GetTile(x, y);
                    if (!System.IO.File.Exists(demImageUrl)) continue; // We need to continue. We are done here, leaving the phony magenta pixels from the default bitmap color
                    Bitmap subsetBitmap = new Bitmap(demImageUrl);
                    Rectangle subsetRect = new Rectangle(0, 0, subsetBitmap.Width, subsetBitmap.Height);
                    BitmapData subsetData = subsetBitmap.LockBits(subsetRect, ImageLockMode.ReadWrite, subsetBitmap.PixelFormat);
                    targetSizeXY[0] = overlapXY[0] + unitXY[0]; // every tile covers both its shared columns, along x
                    int[] mosaic = new int[2]; // the position to write in the mosaic image
                    Byte[] sampleBytes = new Byte[2]; // a dem byte placeholder for sampling a data pixel
                    for (int u = 0; u < targetSizeXY[1]; u++) // along y within each subset (tile) bitmap
                    {
                        byte* subsetRow = (byte*)subsetData.Scan0 + (u * subsetData.Stride);
                        // Tile rows are one step (overlap) apart, whatever the block height.
                        mosaic[0] = ((ySize - 1 - y) * overlapXY[1]) + u;  // reprojection reads the mosaic from top to bottom, while the html mosaic is laid out south-up
                        for (int v = 0; v < targetSizeXY[0]; v++) // along x within each subset (tile) bitmap
                        {
                            // Green holds the low byte and blue the high byte. Swapping them into
                            // a little-endian array rebuilds high << 8 | low.
                            sampleBytes[0] = subsetRow[(v * bytes) + 1]; // load the two pixel values of the two-byte elevation as little-endian to force byteorder M (bigendian)
                            sampleBytes[1] = subsetRow[(v * bytes)];
                            // The column byte offset is x * step * 3 plus v * 3. Each tile starts
                            // one step to the right of the previous one.
                            mosaic[1] = (x * overlapXY[0] * bytes) + (v * bytes);  // we are going to write a two-byte value to two bytes in each color channel
                            mosaicRows[mosaic[0]][mosaic[1]] = sampleBytes[1]; // write big endian
                            mosaicRows[mosaic[0]][mosaic[1] + 1] = sampleBytes[0];
                            // The red channel goes from the tile marker to this value, so
                            // processed mosaic pixels differ from both raw tiles and the fill.
                            mosaicRows[mosaic[0]][mosaic[1] + 2] = 215; // heightmaps indicate processesed pixels by magenta (B, G, R) 
                        }
                    }
                    subsetBitmap.UnlockBits(subsetData);
                    subsetBitmap.Dispose();
                }
            }
            mosaicBitmap.UnlockBits(bmpData);
            mosaicBitmap.Save(tempDemPath, ImageFormat.Png);
            mosaicBitmap.Dispose();
            return tempDemPath;
        }


        /// <summary>
        /// Copies one 24bpp offset elevation into a 48bpp pixel, writing the same 16-bit value to
        /// all three channels. The target pointer is UInt16, so offsets count channels, not bytes.
        /// </summary>
        public unsafe void SetBitmapBytes(byte* sourceByteRow, UInt16* targetByteRow, int sourceOffset, int targetOffset, Byte pixelSize)
        {
            byte[] sampleBytes = new Byte[2]; 
            sampleBytes[0] = sourceByteRow[sourceOffset * pixelSize + 1]; // sample the data as little-endian to force byteorder M (bigendian)
            sampleBytes[1] = sourceByteRow[sourceOffset * pixelSize];
            UInt16 pixelValue = BitConverter.ToUInt16(sampleBytes, 0);
            targetByteRow[targetOffset * pixelSize] = pixelValue; // write three values, one for each color channel, so all color channels have the same value
            targetByteRow[targetOffset * pixelSize + 1] = pixelValue;
            targetByteRow[targetOffset * pixelSize + 2] = pixelValue;
        }


        /// <summary>
        /// Writes the PNG values back as raw 16-bit samples, low byte first, one row per image row,
        /// top to bottom.
        /// </summary>
        public unsafe void DevConvertDemImageToDemData(string demImagePath, string demDataPath)
        {
            Bitmap bitmap = new Bitmap(demImagePath); // This is the "real" elevation data
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
            int bytes = 3; // png parser in webgl returns 4 bytes per pixel: r, g, b and a, of which we only need the first two
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream)) //We need a BinaryWriter to write bytes rather than floats
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    byte* row = (byte*)bmpData.Scan0 + (y * bmpData.Stride);
                    Byte[] byteRowArray = new Byte[bitmap.Width * 2];
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        byte[] sampleBytes = new Byte[2];
                        sampleBytes[0] = row[(x * bytes) + 1]; // sample the data as little-endian to force byteorder M (bigendian)
                        sampleBytes[1] = row[(x * bytes)];
                        UInt16 pixelValue = BitConverter.ToUInt16(sampleBytes, 0);
                        // This subtracts the 32767 that ConvertDemDataToImage adds.
                        pixelValue -= 32767;
                        byteRowArray[(x * 2) + 1] = (Byte)(pixelValue >> 8);
                        byteRowArray[x * 2] = (Byte)(pixelValue & 0xFF);
                    }
                    binaryWriter.Write(byteRowArray); // we write the data one row at a time, top to bottom, like the original data.
                }
                // write the memory buffer to a file
                using (FileStream fileStream = new FileStream(demDataPath, FileMode.Create, FileAccess.Write))
                {
                    memoryStream.WriteTo(fileStream);
                }
            }
            bitmap.UnlockBits(bmpData);
            bitmap.Dispose();
        }


        /// <summary>
        /// Expands a 24bpp tile PNG into a 16-bit grayscale heightmap of the same size.
        /// </summary>
        public unsafe void DevConvertDemImageToHeightMap(string demImagePath, string heightImagePath)
        {
            Bitmap bitmap = new Bitmap(demImagePath); // This is the "real" elevation data
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
            Bitmap heightmapBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format48bppRgb);
            Rectangle height_rect = new Rectangle(0, 0, heightmapBitmap.Width, heightmapBitmap.Height);
            BitmapData heightmapData = heightmapBitmap.LockBits(height_rect, ImageLockMode.ReadWrite, heightmapBitmap.PixelFormat);

            byte pixelSize = 3;
            for (int y = 0; y < bitmap.Height; y++)
            {
                byte* heightRow = (byte*)bmpData.Scan0 + (y * bmpData.Stride);
                // Stride is in bytes. Halving it gives the row start in UInt16 units.
                UInt16* pixRow = (UInt16*)heightmapData.Scan0 + (y * heightmapData.Stride / 2); // 48bit bitmap has 3 multi-byte pixels [0,1], [2,3], [4,5] per row
                for (int x = 0; x < bitmap.Width; x++)
                {
                    SetBitmapBytes(heightRow, pixRow, x, x, pixelSize); // same x-index to source and target
                }
            }

            heightmapBitmap.Save(heightImagePath, ImageFormat.Png); // This is the "normal" parsed and processed heightmap
            heightmapBitmap.UnlockBits(heightmapData);
            heightmapBitmap.Dispose();
            bitmap.UnlockBits(bmpData);
            bitmap.Dispose();
        }


        /// <summary>
        /// Reads raw signed 16-bit samples in little-endian order, as BitConverter expects on this
        /// platform, and offsets them into the unsigned range. The file must hold at least xSize *
        /// ySize * 2 bytes, or ReadByte throws.
        /// </summary>
        public virtual unsafe void DevConvertDemDataToHeightMap(string demDataPath, string heightImagePath, int xSize = 3601, int ySize = 3601)
        {
            Bitmap heightmapBitmap = new Bitmap(xSize, ySize, PixelFormat.Format48bppRgb);
            Rectangle height_rect = new Rectangle(0, 0, heightmapBitmap.Width, heightmapBitmap.Height);
            BitmapData heightmapData = heightmapBitmap.LockBits(height_rect, ImageLockMode.ReadWrite, heightmapBitmap.PixelFormat);
            int pixelSize = 3;
            using (FileStream fs = new FileStream(demDataPath, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                for (int y = 0; y < ySize; y++)
                {
                    
                    UInt16* pixRow = (UInt16*)heightmapData.Scan0 + (y * heightmapData.Stride / 2); // 48bit bitmap has 3 multi-byte pixels [0,1], [2,3], [4,5] per row
                    for (int x = 0; x < xSize; x++)
                    {
                        byte[] sampleBytes = new Byte[2];
                        sampleBytes[0] = br.ReadByte();
                        sampleBytes[1] = br.ReadByte();
                        int pixelValue = BitConverter.ToInt16(sampleBytes, 0);
                        // This adds the same +32767 offset as ConvertDemDataToImage. For example,
                        // -100 becomes 32667.
                        pixelValue += 32767;
                        pixRow[x * pixelSize] = (UInt16)pixelValue;
                        pixRow[x * pixelSize + 1] = (UInt16)pixelValue;
                        pixRow[x * pixelSize + 2] = (UInt16)pixelValue;
                    }
                }
            }
            heightmapBitmap.Save(heightImagePath, ImageFormat.Png);
            heightmapBitmap.UnlockBits(heightmapData);
            heightmapBitmap.Dispose();
        }


        /// <summary>
        /// Rebuilds the 24bpp encoding from a tile PNG with the red marker cleared to 0. This lets
        /// the two byte channels be compared with the source.
        /// </summary>
        public unsafe void DevRoundtripDemImage(string demImagePath, string roundtripImagePath)
        {
            Bitmap bitmap = new Bitmap(demImagePath); // This is the "real" elevation data
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
            Bitmap roundtripBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb);
            Rectangle roundtrip_rect = new Rectangle(0, 0, roundtripBitmap.Width, roundtripBitmap.Height);
            BitmapData roundtripData = roundtripBitmap.LockBits(roundtrip_rect, ImageLockMode.ReadWrite, roundtripBitmap.PixelFormat);

            int bytes = 3; // we could save 1 byte per pixel by foregoing 24bpp, but then we would need to save as two separate files (not a multi-part png) because System.Drawing can only load 1bpp multipart pngs, which wouldneed to be converted from 16bpp.
            byte*[] byteRows = new byte*[bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
            {
                byteRows[y] = (byte*)bmpData.Scan0 + (y * bmpData.Stride);
            }
            for (int y = 0; y < bitmap.Height; y++)
            {
                byte* roundtripRow = (byte*)roundtripData.Scan0 + (y * roundtripData.Stride);
                for (int x = 0; x < bitmap.Width; x++)
                {
                    byte* tempRow = byteRows[y];

                    byte[] sampleBytes = new Byte[2];
                    sampleBytes[0] = tempRow[(x * bytes) + 1]; // sample the data as little-endian to force byteorder M (bigendian)
                    sampleBytes[1] = tempRow[(x * bytes)];
                    int pixelValue = BitConverter.ToUInt16(sampleBytes, 0);
                    roundtripRow[x * bytes] = (byte)(pixelValue >> 8);
                    roundtripRow[x * bytes + 1] = (byte)(pixelValue & 0xFF);
                    roundtripRow[x * bytes + 2] = 0;
                }
            }

            roundtripBitmap.Save(roundtripImagePath, ImageFormat.Png);
            roundtripBitmap.UnlockBits(roundtripData);
            roundtripBitmap.Dispose();
            bitmap.UnlockBits(bmpData);
            bitmap.Dispose();

        }


        /// <summary>
        /// Blends four neighbours: pixelSource.X and X + 1 on both rows. Both rows must hold column
        /// X + 1. Fraction X weights the right column, and fraction Y weights sourceByteRow1.
        /// </summary>
        public unsafe ushort BilinearInterpolate(byte* sourceByteRow1, byte* sourceByteRow2, PointF coordinatesFraction, Pixel pixelSource, byte pixelSize)
        {
            byte[] byteBuffer = new Byte[2];
            byteBuffer[0] = sourceByteRow1[(pixelSource.X) * pixelSize + 1]; // read the multibyte value (bigendian)
            byteBuffer[1] = sourceByteRow1[(pixelSource.X) * pixelSize];
            UInt16 pixel00 = BitConverter.ToUInt16(byteBuffer, 0);
            byte[] byteBuffer2 = new Byte[2];
            byteBuffer2[0] = sourceByteRow2[(pixelSource.X) * pixelSize + 1]; // read the multibyte value (bigendian)
            byteBuffer2[1] = sourceByteRow2[(pixelSource.X) * pixelSize];
            UInt16 pixel10 = BitConverter.ToUInt16(byteBuffer2, 0);
            byte[] byteBuffer3 = new Byte[2];
            byteBuffer3[0] = sourceByteRow1[(pixelSource.X + 1) * pixelSize + 1]; // read the multibyte value (bigendian)
            byteBuffer3[1] = sourceByteRow1[(pixelSource.X + 1) * pixelSize];
            UInt16 pixel01 = BitConverter.ToUInt16(byteBuffer3, 0);
            byte[] byteBuffer4 = new Byte[2];
            byteBuffer4[0] = sourceByteRow2[(pixelSource.X + 1) * pixelSize + 1]; // read the multibyte value (bigendian)
            byteBuffer4[1] = sourceByteRow2[(pixelSource.X + 1) * pixelSize];
            UInt16 pixel11 = BitConverter.ToUInt16(byteBuffer4, 0);

            // For example, with fraction X = 0.25, 1000 and 2000 blend to 0.75 * 1000 + 0.25 *
            // 2000 = 1250.
            float mixed0 = ((1 - coordinatesFraction.X) * pixel00) + (coordinatesFraction.X * pixel01);
            float mixed1 = ((1 - coordinatesFraction.X) * pixel10) + (coordinatesFraction.X * pixel11);
            // The cast truncates, so 1250.9 becomes 1250.
            return (UInt16)(((1 - coordinatesFraction.Y) * mixed1) + (coordinatesFraction.Y * mixed0));
        }


        /// <summary>
        /// Resamples the mosaic onto a grid of (e - w) * resolution by (n - s) * resolution pixels
        /// in the target projection. Returns null when that area is zero.
        /// </summary>
        public unsafe string ReprojectDem(GeoPoint theLocation, SwneD swneXY, string targetProjection, string sourceProjection, string mosaicPath, Pixel pixelBottomLeft, string sessionFolder, string theDemCache, double resolution)
        {
            Pixel target_xy = new Pixel();
            // The cast truncates. For example, a span of 0.5 at resolution 3 gives 1 pixel.
            target_xy.X = (int)((swneXY.e - swneXY.w) * resolution);
            target_xy.Y = (int)((swneXY.n - swneXY.s) * resolution);
            Guid guid = Guid.NewGuid();
            // A new GUID per call keeps parallel sessions from overwriting each other's output in
            // a shared folder.
            string tempDemPath = Path.Combine(sessionFolder, "reprojected_" + guid.ToString() + ".png"); // to avoid creating the same file for two users at the same time, we generate a guid for the file name
            if ((target_xy.X * target_xy.Y) > 0) // if the tile overlaps the region polygon, we have to create a dem anyway, so we might as well fill the area with sensible values
            {
                GeoPoint targetLocation = new GeoPoint();
                targetLocation.lonOrigin = theLocation.lonOrigin;
                targetLocation.latOrigin = theLocation.latOrigin;
                Pixel sourcePixel = new Pixel();
                report.total = target_xy.X * target_xy.Y;
                report.processed = 0;
                backgroundWorkerDemReprojection.ReportProgress(0, report);

                Bitmap mosaicBitmap = new Bitmap(mosaicPath);
                Rectangle mosaic_rect = new Rectangle(0, 0, mosaicBitmap.Width, mosaicBitmap.Height);
                BitmapData mosaicData = mosaicBitmap.LockBits(mosaic_rect, ImageLockMode.ReadWrite, mosaicBitmap.PixelFormat);

                Bitmap tempBitmap = new Bitmap(target_xy.X, target_xy.Y, PixelFormat.Format48bppRgb);
                Rectangle temp_rect = new Rectangle(0, 0, tempBitmap.Width, tempBitmap.Height);
                BitmapData tempData = tempBitmap.LockBits(temp_rect, ImageLockMode.ReadWrite, tempBitmap.PixelFormat);

                // A second copy of the mosaic is used only for the debug image, so the source
                // pixels read for interpolation are never altered.
                Bitmap residualBitmap = new Bitmap(mosaicPath);
                BitmapData residualData = residualBitmap.LockBits(mosaic_rect, ImageLockMode.ReadWrite, residualBitmap.PixelFormat);

                SyviMex.Maproom.Projection dem_projection = new SyviMex.Maproom.Projection();
                // Returns interleaved lon and lat pairs, one per target pixel, in row-major order.
                // The array length must be 2 * X * Y, which geoIndex relies on.
                float[] geoXY_float = dem_projection.ReprojectRaster(swneXY, target_xy, sourceProjection, targetProjection); // The bug that dotspatial.projection Reproject() renders 0,0 NaN also disappeared. ReprojectPoints() now return correct 0 values.
                byte*[] byteRows = new byte*[mosaicBitmap.Height];
                for (int i = 0; i < mosaicBitmap.Height; i++)
                {
                    byteRows[i] = (byte*)mosaicData.Scan0 + (i * mosaicData.Stride);
                }

                byte*[] residualRows = new byte*[residualBitmap.Height];
                for (int i = 0; i < residualBitmap.Height; i++)
                {
                    residualRows[i] = (byte*)residualData.Scan0 + (i * residualData.Stride);
                }
                int geoIndex = 0;
                for (int y = 0; y < target_xy.Y; y++)
                {
                    UInt16* pixRow = (UInt16*)tempData.Scan0 + (y * tempData.Stride / 2); // 48bit bitmap has 3 multi-byte pixels [0,1], [2,3], [4,5] per row

                    for (int x = 0; x < target_xy.X; x++, geoIndex += 2)
                    {
                        targetLocation.lon = geoXY_float[geoIndex];
                        targetLocation.lat = geoXY_float[geoIndex + 1];
                        sourcePixel = GetDemPixelCoordinate(targetLocation, pixelBottomLeft);
                        Byte pixelSize = 3;
                        // Only source pixels whose right and upper neighbours, which the
                        // interpolation reads too, are in bounds are sampled. Everything else gets
                        // the fill value below.
                        if (sourcePixel.Y >= 0 && sourcePixel.X >= 0 && sourcePixel.Y < mosaicBitmap.Height - 1 && sourcePixel.X < mosaicBitmap.Width - 1)
                        {
                            // Source pixel Y counts from the bottom, while bitmap rows count from
                            // the top, so the row is Height - 1 - Y. The row above (Y + 1), which
                            // fraction Y weights, is the first interpolation row.
                            byte* sourceRow = byteRows[mosaicBitmap.Height - 1 - sourcePixel.Y];
                            byte* sourceRow1 = byteRows[mosaicBitmap.Height - 2 - sourcePixel.Y];
                            byte* sourceRow2 = byteRows[mosaicBitmap.Height - 1 - sourcePixel.Y];
                            PointF unit_xy = GetDemPixelCoordinateF(targetLocation, pixelBottomLeft);

                            UInt16 bilinearValue = BilinearInterpolate(sourceRow1, sourceRow2, unit_xy, sourcePixel, pixelSize);

                            pixRow[x * pixelSize] = bilinearValue; // We could have saved a second 16bit channel for the residuals after bilinear interpolation
                            pixRow[x * pixelSize + 1] = bilinearValue; // 16bit grayscale
                            pixRow[x * pixelSize + 2] = bilinearValue; 

                            // This grows linearly from 0 at the top row to nearly 190 at the
                            // bottom and affects only the debug image.
                            double residualValue = ((float)y / target_xy.Y) * 190; // slightly less than 200ft of numerical inaccuracy (probably due to parsing, not reprojection) 
                            byte[] byteBuffer2 = new Byte[2];
                            byteBuffer2[0] = sourceRow[(sourcePixel.X) * pixelSize + 1]; 
                            byteBuffer2[1] = sourceRow[(sourcePixel.X) * pixelSize];
                            residualRows[sourcePixel.Y][(sourcePixel.X) * pixelSize + 1] = (byte)(residualValue + (byteBuffer2[1] * .25));
                        }
                        else
                        {
                            // 32768 is used as the zero-elevation fill. With the +32767 encoding,
                            // real zero elevation is stored as 32767.
                            pixRow[x * pixelSize] = 32768; // sentinel value 0 elevation for missing data
                            pixRow[x * pixelSize + 1] = 32768;
                            pixRow[x * pixelSize + 2] = 32768; 
                        }
                        report.processed++;
                    }
                    report.message = String.Format("{0} pixels reprojected", report.processed);
                    // Progress is reported once per output row rather than per pixel, which keeps
                    // worker messages to one per row.
                    backgroundWorkerDemReprojection.ReportProgress((int)(((float)report.processed / report.total) * 100d), report);
                }
                tempBitmap.Save(tempDemPath, ImageFormat.Png);
                tempBitmap.UnlockBits(tempData);
                tempBitmap.Dispose();

                residualBitmap.UnlockBits(residualData);
                // The debug image goes into the parent of the session folder under a fixed name,
                // so each call replaces the last one.
                string residualPath = Path.Combine(Directory.GetParent(tempDemPath).Parent.FullName, "debug.png");
                residualBitmap.Save(residualPath, ImageFormat.Png);
                residualBitmap.Dispose();

                mosaicBitmap.UnlockBits(mosaicData);
                mosaicBitmap.Dispose();
            }
            else
            {
                tempDemPath = null;
            }
            return tempDemPath; // return the path to the png image as a url to serve to the client
        }
    }


    /// <summary>
    /// Tile geometry and sample format read from a header. The defaults describe 16-bit signed
    /// big-endian samples with one shared edge row and column.
    /// </summary>
    public class DemData // Local file has geometry information (dem type, dimensions) and terrain settings
    {
        public string name { get; set; }
        public int nrows { get; set; }
        public int ncols { get; set; }
        public string byteorder { get; set; }
        public string pixeltype { get; set; }
        public Byte nbits { get; set; }
        public Byte noverlap { get; set; } // Dem-specific because the amount of overlap between Dems varies, eg SRTM1 has 1 overlapping row and column

        public DemData() // constructor
        {
            name = "unnamed";
            nrows = 0;
            ncols = 0;
            // M means big-endian here.
            byteorder = "M"; // big-endian specified by arcgis format
            nbits = 16;
            noverlap = 1;
            pixeltype = "SIGNEDINT";
        }
    }
}
