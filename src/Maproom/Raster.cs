using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing.Drawing2D;

namespace SyviMex.Maproom
{
    /// <summary>
    /// Builds a mosaic from 256-pixel tiles, maps each pixel of a target projection back into that
    /// mosaic, and turns RGB-encoded terrain into 16-bit greyscale height maps. The per-pixel work
    /// writes through unsafe pointers into locked bitmaps, so every index must stay inside the
    /// locked area.
    /// </summary>
    public class Raster
    {
        public Raster() { }

        /// <summary>
        /// Merge the tiled images into one big raster called mosaic
        /// </summary>
        /// <param name="imagePaths"></param>
        /// <param name="mosaicPath"></param>
        /// <param name="outputMessage"></param>
        /// <returns></returns>
        public static bool MergeImageGrid(Mosaic<List<string>> imagePaths, string mosaicPath, ref string outputMessage)
        {
            // Returns false only when the folder cannot be created; after that the result stays
            // true and any exception from loading or saving an image reaches the caller.
            bool result = true;
            int cols, rows;

            // Check if the directory already exists. If not make it.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(mosaicPath));
            }
            catch (Exception e)
            {
                outputMessage += String.Format("The directory couldn't be created: {0}", e.ToString());
                return false;
            }
            imagePaths.GetSize(out cols, out rows);
            outputMessage += String.Format("Merging a grid of {0} by {1} images into a mosaic.\r\n", cols, rows);
            // Grid cell x,y is drawn at pixel (x*256, y*256), so a 3 by 2 grid gives a 768 by 512
            // mosaic; tiles of another size are scaled to 256.
            int tilesize = 256;

            // Create our mosaic jpeg of n x m 256
            using (Bitmap mosaicBitmap = new Bitmap(cols * tilesize, rows * tilesize))
            {
                using (Graphics graphicsHandler = System.Drawing.Graphics.FromImage(mosaicBitmap))
                { 
                    // Mapbox has jpg as type. We want to have png
                    string extension = Path.GetExtension(imagePaths.GetTile(0, 0)[0]);

                    // The extension of tile (0,0) is forced onto every tile path, so all tiles are
                    // looked up with the same file type.
                    for (int x = 0; x < cols; x++)
                    {
                        for (int y = 0; y < rows; y++)
                        {
                            // get the tile path and ASSUME qkey to sit on first position
                            string tilepath = imagePaths.GetTile(x, y)[0];
                            tilepath = Path.ChangeExtension(tilepath, extension);  // extension change due to convert from Mapbox jpg to png

                            // check if the tile is there cause if not the merge is gonna crash
                            if (File.Exists(tilepath))
                            {
                                // A missing tile is skipped and its cell is left undrawn.
                                using (Image tile = Image.FromFile(tilepath))
                                {
                                    graphicsHandler.DrawImage(tile, x * tilesize, y * tilesize, tilesize, tilesize);
                                }
                            }
                        }
                    }
                    mosaicBitmap.Save(mosaicPath);
                }
            }
            return result;
        }

        /// <summary>
        /// Get decimals of top left marker of like 39.97, 1.5 decimals
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="levelOfDetail"></param>
        /// <returns></returns>
        public static PointF GetRasterPixelCoordinateF(double latitude, double longitude, int levelOfDetail)
        {
            // Clamped just inside the poles and the antimeridian; at latitude ±90 sinLatitude is
            // ±1 and the logarithm below becomes infinite.
            if (longitude <= -179.99) longitude = -179.99;
            if (longitude >= 179.99) longitude = 179.99;
            if (latitude <= -89.99) latitude = -89.99;
            if (latitude >= 89.99) latitude = 89.99;

            // x and y are Web Mercator world fractions in 0..1, and only the fractional part of
            // the pixel coordinate plus 0.5 is returned. At zoom 0, lon 0, lat 0: 0.5*256 + 0.5 =
            // 128.5, so both fractions are 0.5.
            double x = (longitude + 180) / 360;
            double sinLatitude = Math.Sin(latitude * Math.PI / 180);
            double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);
            // 256 << levelOfDetail fits in int up to level 22 (2^30); ClipZoom keeps
            // ReprojectRaster_event within that.
            uint mapSize = (uint)(256 << levelOfDetail);
            PointF result = new PointF()
            {
                X = (float)(Math.Min(Math.Max(x * mapSize + 0.5, 0), mapSize - 1) - (int)Math.Min(Math.Max(x * mapSize + 0.5, 0), mapSize - 1)),
                Y = (float)(Math.Min(Math.Max(y * mapSize + 0.5, 0), mapSize - 1) - (int)Math.Min(Math.Max(y * mapSize + 0.5, 0), mapSize - 1)),
            };

            return result;
        }

        public Pixel GetPixelSizeOfProjectedArea(SwneD swneArea, double resolution)
        {
            // Pixels per side are extent over resolution, rounded half away from zero: 20000 m at
            // 9.554 m/px gives 2093.4, so 2093.
            Pixel result = new Pixel()
            {
                X = (int)Math.Round((swneArea.e - swneArea.w) / resolution, 0, MidpointRounding.AwayFromZero),
                Y = (int)Math.Round((swneArea.n - swneArea.s) / resolution, 0, MidpointRounding.AwayFromZero)
            };
            Console.WriteLine("Target image size (pixels) {0} {1}", result.X, result.Y);
            // Null tells ReprojectRaster there is nothing to draw; it happens when either side
            // rounds to zero.
            if (result.X * result.Y == 0) result = null;
            return result;
        }

        /// <summary>
        /// Calculate the resolution in meters per pixel for a specific get map request.
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="zoomlevel"></param>
        /// <returns></returns>
        public double GetGroundResolution(double lat, int zoomlevel)
        {
            // Equator circumference scaled by cos(latitude) over the world width in pixels. At
            // zoom 14 that width is 4194304, giving 9.554 m/px at the equator and 4.777 at
            // latitude 60.
            int mapSize = (int)(256 * Math.Pow(2, zoomlevel));
            double equatorCircumference = 40075016.68557849;  // circumference of the earth at the equator in meters

            return Math.Cos(Math.PI * lat / 180) * equatorCircumference / mapSize;
        }

        public unsafe void SetPixelInTarget(byte* targetByteRow, byte*[] sourceByteRowArray, int xPixelCoord, 
            Interpolation.InterpolateMethod interpolateMethod, PointF coordinatesFraction, Pixel sizeProjectedImage, Pixel pixelSourceMosaic, byte pixelSize)
        {
            // The channel index equals the byte offset inside a pixel, so one index addresses both
            // source and target; GDI+ keeps pixels as B,G,R(,A), making 2 red and 0 blue. Alpha is
            // written only for 4-byte pixels.
            targetByteRow[xPixelCoord * pixelSize + 2] = interpolateMethod(sourceByteRowArray, coordinatesFraction.X, coordinatesFraction.Y, sizeProjectedImage.X, 
                sizeProjectedImage.Y, pixelSourceMosaic.X, pixelSourceMosaic.Y, pixelSize, 2);
            targetByteRow[xPixelCoord * pixelSize + 1] = interpolateMethod(sourceByteRowArray, coordinatesFraction.X, coordinatesFraction.Y, sizeProjectedImage.X,
                sizeProjectedImage.Y, pixelSourceMosaic.X, pixelSourceMosaic.Y, pixelSize, 1);
            targetByteRow[xPixelCoord * pixelSize] = interpolateMethod(sourceByteRowArray, coordinatesFraction.X, coordinatesFraction.Y, sizeProjectedImage.X,
                sizeProjectedImage.Y, pixelSourceMosaic.X, pixelSourceMosaic.Y, pixelSize, 0);
            if (pixelSize == 4)
            {
                targetByteRow[xPixelCoord * pixelSize + 3] = interpolateMethod(sourceByteRowArray, coordinatesFraction.X, coordinatesFraction.Y, sizeProjectedImage.X,
                    sizeProjectedImage.Y, pixelSourceMosaic.X, pixelSourceMosaic.Y, pixelSize, 3); 
            }
        }

        /// <summary>
        /// This function loops through all pixel in the target raster and finds the corresponding pixel in the mosaic raster.
        /// This one works line by line. That is very fast.
        /// This function still does a lot of things, but is more or less the bare minimum.
        /// Use the delegate method for interpolation type
        /// </summary>
        /// <param name="swneXY"></param>
        /// <param name="targetProjection"></param>
        /// <param name="zoomlevel"></param>
        /// <param name="mosaicPath"></param>
        /// <param name="pixelTopLeft"></param>
        public unsafe string ReprojectRaster(GeoPoint theLocation, SwneD swneXY, string targetProjection, string sourceProjection, int zoomLevel, string mosaicPath, Pixel pixelTopLeft,  
            string interpolator = "bilinear", bool makediagnosticImage = false)   
        {
            // Preparing basic information for the reprojection method
            double resolution = GetGroundResolution(theLocation.lat, zoomLevel);
            Console.WriteLine("Resolution (meters per pixel) {0}", resolution);
            Console.WriteLine("swneXY {0}", swneXY.ToString(3));
            Console.WriteLine("pixelTopLeft x y: {0} {1}", pixelTopLeft.X, pixelTopLeft.Y);
            Pixel sizeProjectedImage = GetPixelSizeOfProjectedArea(swneXY, resolution);
            // A fresh GUID per call keeps successive outputs in the same folder from overwriting
            // each other.
            Guid guid = Guid.NewGuid();
            string targetPath = Path.Combine(Path.GetDirectoryName(mosaicPath), "reprojected_" + guid.ToString() + ".png");

            if (sizeProjectedImage != null)
            {
                // All bitmaps stay locked until the end; the row pointers built below are valid
                // only while they are locked.
                Bitmap mosaicBitmapSource = new Bitmap(mosaicPath);
                Rectangle rectangleSource = new Rectangle(0, 0, mosaicBitmapSource.Width, mosaicBitmapSource.Height);

                BitmapData dataSourceMosaic = mosaicBitmapSource.LockBits(rectangleSource, ImageLockMode.ReadOnly, mosaicBitmapSource.PixelFormat);

                // diagnostic image
                Bitmap sourceMosaicDiagnostic = new Bitmap(mosaicPath);
                Rectangle diagnosticRectangleSource = new Rectangle(0, 0, sourceMosaicDiagnostic.Width, sourceMosaicDiagnostic.Height);

                // A second copy of the mosaic; it is only saved when makediagnosticImage is set.
                BitmapData dataDiagnosticMosaic = sourceMosaicDiagnostic.LockBits(diagnosticRectangleSource, ImageLockMode.WriteOnly, sourceMosaicDiagnostic.PixelFormat);

                //Create Target Raster with the size of the reprojected source image size
                Bitmap bitmapTarget = new Bitmap(sizeProjectedImage.X, sizeProjectedImage.Y, mosaicBitmapSource.PixelFormat);
                Rectangle rectangleTarget = new Rectangle(0, 0, bitmapTarget.Width, bitmapTarget.Height);
                // The target takes the mosaic's pixel format, so source and target share
                // pixelSize.
                BitmapData dataTarget = bitmapTarget.LockBits(rectangleTarget, ImageLockMode.WriteOnly, bitmapTarget.PixelFormat);

                // We need in total 3 bytes per pixel. Format24bppRgb came around as 4 bytes per pixel. 
                // The byte array is organised like an array: [rows][cols]*bytesperpixel, and the Width returns the width in pixels and not in bytes. 
                // Therefore we get even with 3 bytes per pixel a stride with 4... due to padding. So r,g,b then a separator byte that acts as padding. 

                // pixelsize is either 3 or 4
                byte pixelSize = 3;
                // Only Format32bppArgb counts as 4 bytes; every other format, other 32-bit ones
                // included, is walked as 3.
                if ((mosaicBitmapSource.PixelFormat == PixelFormat.Format32bppArgb))
                {
                    pixelSize = 4;
                }
                // Iterator and temporary variables start here
                var sourceProj = new Projection();
                var interpolateMethod = GetInterpolateMethod(interpolator);
                var pixelSourceMosaic = new Pixel();
                var geoPoint = new PointD();
                bool areaExceedsDateline = false;
                Random rand = new Random();

                // instantiate byte source and target arrays
                byte*[] sourceByteRowArray = new byte*[mosaicBitmapSource.Height];
                // One pointer per mosaic row; rows are Stride bytes apart, and Stride can exceed
                // Width * pixelSize because of padding.
                for (int rowIterator = 0; rowIterator < mosaicBitmapSource.Height; rowIterator++)
                {
                    sourceByteRowArray[rowIterator] = (byte*)dataSourceMosaic.Scan0 + (rowIterator * dataSourceMosaic.Stride);
                }
                byte*[] targetbyteDiagnosticArray = new byte*[0];
                if (makediagnosticImage)
                {
                    targetbyteDiagnosticArray = new byte*[sourceMosaicDiagnostic.Height];
                    for (int rowIterator = 0; rowIterator < sourceMosaicDiagnostic.Height; rowIterator++)
                    {
                        targetbyteDiagnosticArray[rowIterator] = (byte*)dataDiagnosticMosaic.Scan0 + (rowIterator * dataDiagnosticMosaic.Stride);
                    }
                    Pixel diagnosticTileCount = new Pixel(sourceMosaicDiagnostic.Width / 256, sourceMosaicDiagnostic.Height / 256);
                    for (int diagTileX = 0; diagTileX < diagnosticTileCount.X; diagTileX++)
                    {
                        for (int diagTileY = 0; diagTileY < diagnosticTileCount.Y; diagTileY++)
                        {
                            // Alternate 256-pixel tiles get byte 2 (red in B,G,R order) lowered by
                            // 50, forming a checkerboard so tile seams show in the diagnostic
                            // image.
                            if ((diagTileY + diagTileX) % 2 == 0)
                            {
                                for (int row = 0; row < 256; row++)
                                {
                                    for (int col = 0; col < 256; col++)
                                    {
                                        byte* redByteTile = targetbyteDiagnosticArray[(diagTileY * 256) + row] + ((diagTileX * 256 + col) * pixelSize + 2);
                                        *redByteTile = (byte)(*redByteTile - 50);
                                    }
                                }
                            }
                        }
                    }
                }

                // for the code below to determine the pixel as received by the server, need those pixels. Worldsize in tiles is equal to 2 ^ (zoomlevel).
                int xMaxPixels, yMaxPixels;
                // x pixel of longitude 180 at this zoom; the wrap case with pixelTopLeft.X < 0
                // uses it as the world width in pixels.
                TileSystem.LatLongToPixelXY(0, 180, zoomLevel, out xMaxPixels, out yMaxPixels);

                // loop through the target with linear iterators
                for (int yTarget = 0; yTarget < sizeProjectedImage.Y; yTarget++)
                {
                    // The row comes back as interleaved x,y pairs, so target pixel xTarget reads
                    // indices 2*xTarget and 2*xTarget+1, which xPosition tracks.
                    double[] arrayDoubleTemp = sourceProj.InverseProjectRasterRow(swneXY, sizeProjectedImage, yTarget, sourceProjection, targetProjection);
                    byte* targetImageRowPointer = (byte*)dataTarget.Scan0 + (yTarget * dataTarget.Stride);

                    for (int xTarget = 0, xPosition = 0; xTarget < sizeProjectedImage.X; xTarget++, xPosition += 2)
                    {
                        // Here is a serious conditional because we need to determine 'where' exactly the pixels are loaded. 
                        // That is because GetMap requests cross overs the 180 dateline and east.
                        // We don't want pixels from the west to come up on the east....
                        // First is to determine whether this lon/lat combination is within one GetMap bounding box 
                        // The function will return it as calculated antimeridian.
                        geoPoint.X = arrayDoubleTemp[xPosition]; // this is the longitute
                        geoPoint.Y = arrayDoubleTemp[xPosition + 1]; // this is the latitude 
                        // Longitudes past ±180 are wrapped by 360 and flagged, and the flag picks
                        // the mosaic offset below; 190 becomes -170.
                        areaExceedsDateline = false;

                        // this is an array of 64 bit doubles: [x,y,x,y,x,y,x,y] making: (xTarget, yTarget)
                        if (geoPoint.X > 180)
                        {
                            areaExceedsDateline = true;
                            geoPoint.X -= 360;
                        }
                        if (geoPoint.X < -180)
                        {
                            areaExceedsDateline = true;
                            geoPoint.X += 360;
                        }
                        int pixelX, pixelY;
                        TileSystem.LatLongToPixelXY(geoPoint.Y, geoPoint.X, zoomLevel, out pixelX, out pixelY);

                        // the x position by default is the difference between the calculated and the top left x pixel.
                        pixelSourceMosaic.X = pixelX - pixelTopLeft.X;
                        // y is straight forward because the GetMap requests to MapBox take the exact extent of the tiles. 
                        pixelSourceMosaic.Y = pixelY - pixelTopLeft.Y;   // determines the y position of the requested raster

                        // the x position is different. If the area does not cross the antimeridian then it is as easy as finding the difference between the calculated and the top left x pixel. 
                        // But 'the top left conveniently moves across the dateline... which will throw up things. 
                        // So if it does cross the antimeridian and the pixelTopLeft.X > 0: 
                        // GetMap actually asks for more than 360 degrees, because it crosses such. Two scenarios:
                        // the large tile has crossed the antimeridian and the 'bbox' starts on x > 0
                        // In that scenario the second 'half' of the image is retrieved from the pixel on x position 0 and onwards. 
                        // Remember that GetMap retrieves an exact 360 degree tile, while the exact degrees gathered around the antimeridian are only a 'gap' around the exact width of the earth. 
                        if (pixelTopLeft.X < 0 && !areaExceedsDateline && geoPoint.X > 0)
                        {
                            // None of these cases applies when pixelTopLeft.X is 0, so the plain
                            // difference stands. Here the mosaic's left edge is at world pixel
                            // worldWidth + pixelTopLeft.X: zoom 1 (512 px), pixelTopLeft.X -100,
                            // pixelX 450 gives 450 - 412 = 38.
                            pixelSourceMosaic.X = pixelX - ((int)(256 * Math.Pow(2, zoomLevel)) + pixelTopLeft.X);
                        }
                        // Scenario 2:
                        // large tile has crossed the dateline and the bbox starts on x < 0.
                        // then that 'bbox' of < 0 but more than the -180 degree gap has all the pixels on > pixelTile.x anyways. Only in the last pixels, which exceed the area, 
                        // the pixels are obtained from < 0.  
                        if (pixelTopLeft.X < 0 && !areaExceedsDateline && geoPoint.X < 0)
                        {
                            // West of 0 the offset is the plain difference: pixelX 50 with
                            // pixelTopLeft.X -100 gives 150.
                            pixelSourceMosaic.X = pixelX - pixelTopLeft.X;
                        }

                        // Here are the scenarios where the area exceeds the dateline
                        if (pixelTopLeft.X < 0 & areaExceedsDateline && geoPoint.X > 0)
                        {
                            // Longitude wrapped from below -180 onto the east side; taking
                            // xMaxPixels as 512 at zoom 1, pixelX 498 with pixelTopLeft.X -100
                            // gives 498 - 412 = 86.
                            pixelSourceMosaic.X = pixelX - (pixelTopLeft.X + xMaxPixels); // plus, cause tile xPosition is negative, so source tile is placed after position x 0
                        }
                        if (pixelTopLeft.X > 0 & areaExceedsDateline && geoPoint.X > 0)
                        {
                            // Mosaic starts east of x 0 and the point wrapped past 180, so it lies
                            // one world width further on: zoom 1, pixelTopLeft.X 400, pixelX 14
                            // gives 14 + 512 - 400 = 126.
                            pixelSourceMosaic.X = pixelX + ((int)(256 * Math.Pow(2, zoomLevel)) - pixelTopLeft.X);
                        }
                        if (pixelTopLeft.X > 0 & areaExceedsDateline && geoPoint.X < 0)
                        {
                            // Same offset as above, for a wrapped point that lands west of 0.
                            pixelSourceMosaic.X = pixelX + ((int)(256 * Math.Pow(2, zoomLevel)) - pixelTopLeft.X);
                        }

                        // Only pixels inside the mosaic are sampled through the row pointers; the
                        // rest get filler colour.
                        if ((pixelSourceMosaic.Y >= 0 && pixelSourceMosaic.X >= 0 && pixelSourceMosaic.Y < mosaicBitmapSource.Height && pixelSourceMosaic.X < mosaicBitmapSource.Width))
                        {
                            // Only the offset within the pixel is passed on; the whole pixel comes
                            // from pixelSourceMosaic.
                            PointF coordinatesFraction = GetRasterPixelCoordinateF(geoPoint.Y, geoPoint.X, zoomLevel);

                            SetPixelInTarget(targetImageRowPointer, sourceByteRowArray, xTarget, interpolateMethod, coordinatesFraction, sizeProjectedImage, pixelSourceMosaic, pixelSize);
                            if (makediagnosticImage)
                            {
                                // Marks sampled mosaic pixels: blue zeroed, green and red halved.
                                targetbyteDiagnosticArray[pixelSourceMosaic.Y][pixelSourceMosaic.X * pixelSize] = 0;
                                byte* greenByte = targetbyteDiagnosticArray[(pixelSourceMosaic.Y)] + ((pixelSourceMosaic.X) * pixelSize + 1);
                                *greenByte = (byte)(*greenByte / 2);
                                byte* redByte = targetbyteDiagnosticArray[(pixelSourceMosaic.Y)] + ((pixelSourceMosaic.X) * pixelSize + 2);
                                *redByte = (byte)(*redByte / 2);
                            }
                        }
                        else
                        {
                            // either we cross the antimeridian OR we draw more area 
                            if (areaExceedsDateline)
                            {
                                // Colour new tile pink
                                targetImageRowPointer[xTarget * pixelSize] = 50;
                                targetImageRowPointer[xTarget * pixelSize + 1] = 50;
                                // A random red of 100..255 marks wrapped points outside the
                                // mosaic; the else branch uses a random green for other misses, so
                                // the two kinds of gap can be told apart.
                                targetImageRowPointer[xTarget * pixelSize + 2] = (byte)rand.Next(100, 256);
                                if (pixelSize == 4) targetImageRowPointer[xTarget * pixelSize + 3] = 255;
                            }
                            else
                            { 
                                targetImageRowPointer[xTarget * pixelSize] = 30;
                                targetImageRowPointer[xTarget * pixelSize + 1] = (byte)rand.Next(100, 256);
                                targetImageRowPointer[xTarget * pixelSize + 2] = 30;
                                if (pixelSize == 4) targetImageRowPointer[xTarget * pixelSize + 3] = 255;
                            }
                        }
                    }
                }
                Console.WriteLine("Saving reprojected image: {0}", targetPath);
                bitmapTarget.Save(targetPath, ImageFormat.Png);
                bitmapTarget.UnlockBits(dataTarget);
                bitmapTarget.Dispose();
                if (makediagnosticImage)
                {
                    string diagnosticImagePath = Path.Combine(Path.GetDirectoryName(mosaicPath), "diagnostic.png");
                    sourceMosaicDiagnostic.Save(diagnosticImagePath, ImageFormat.Png);
                }
                sourceMosaicDiagnostic.UnlockBits(dataDiagnosticMosaic);
                sourceMosaicDiagnostic.Dispose();

                mosaicBitmapSource.UnlockBits(dataSourceMosaic);
                mosaicBitmapSource.Dispose();
            }
            else
            {
                // No target pixels: the caller gets null instead of a path.
                targetPath = null;
            }
            return targetPath;
        }

        public unsafe Interpolation.InterpolateMethod GetInterpolateMethod(string interpolator)
        {
            // Unknown names, null included, fall back to None; only the exact, case-sensitive
            // "bilinear" selects Bilinear.
            var result = new Interpolation.InterpolateMethod(Interpolation.None);
            Console.WriteLine("Interpolation type: {0}", interpolator);
            switch (interpolator)
            {
                case "bilinear":
                    result = new Interpolation.InterpolateMethod(Interpolation.Bilinear);
                    break;
                case "none":
                    result = new Interpolation.InterpolateMethod(Interpolation.None);
                    break;
                default:
                    result = new Interpolation.InterpolateMethod(Interpolation.None);
                    break;
            }
            return result;
        }

        public UInt16 MapBoxRGB2Height(byte[] bgr)
        {
            // found here: https://www.mapbox.com/help/access-elevation-data/
            UInt16 result;
            // bgr holds bytes in memory order, so index 0 is blue and 2 is red. White, which
            // holds no real height, maps straight to Int16.MaxValue, 32767.
            if (bgr[0] == 255 && bgr[1] == 255 && bgr[2] == 255)
            {
                result = (UInt16)Int16.MaxValue;
            }
            else
            {
                // The raw value R*65536 + G*256 + B is taken in tenths plus 22767: R=1, G=134,
                // B=160 gives 100000, so 10000 + 22767 = 32767, and all zero gives 22767.
                result = (UInt16)(22767 + (bgr[2] * 256 * 256 + bgr[1] * 256 + bgr[0]) * 0.1);
            }
            return result;
        }

        /// <summary>
        /// Red is the high byte and green the low byte: R=128, G=10 gives 32778, and 255,255 gives
        /// 65535, which still fits UInt16.
        /// </summary>
        public UInt16 MapzenRGB2Height(byte[] bgr)
        {
            // found here: https://mapzen.com/documentation/terrain-tiles/formats/
            return (UInt16)(bgr[2] * 256 + bgr[1] + bgr[0] / 256);
        }

        /// <summary>
        /// Convert an image of pixelformat Format24bppRgb to Format48bppRgb
        /// </summary>
        /// <param name="filepath"></param>
        public unsafe string HeightMapFromRGBElevation(string filepath, RGB2Height heightDelegate)
        {
            // Load the "hybrid standard" color coded elevation image {22767, 0, 0} == 32767, {0, 0, 0} == 22767, {255, 255, 255} == 55534
            Bitmap imageElevation = new Bitmap(filepath);
            Rectangle rectangleSource = new Rectangle(0, 0, imageElevation.Width, imageElevation.Height);
            // Locking as Format24bppRgb converts whatever the file holds to 3 bytes per pixel, so
            // the fixed pixelSize of 3 matches.
            BitmapData dataSource = imageElevation.LockBits(rectangleSource, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            //Create Target Raster with the size of the reprojected source image size
            Bitmap elevationBitmap = new Bitmap(imageElevation.Width, imageElevation.Height, PixelFormat.Format48bppRgb);
            Rectangle rectangleTarget = new Rectangle(0, 0, elevationBitmap.Width, elevationBitmap.Height);
            BitmapData dataTarget = elevationBitmap.LockBits(rectangleTarget, ImageLockMode.ReadWrite, elevationBitmap.PixelFormat);
            byte pixelSize = 3;

            // For all three colour channels 48bit which means 6 bytes per pixel
            // Bitmap.PixelFormat = Format24bpp... 
            // They all need to be set per pixel. 
            int row, col;
            for (row = 0; row < imageElevation.Height; row++)
            {
                byte* sourceRow = (byte*)dataSource.Scan0 + (row * dataSource.Stride);
                // Stride is in bytes while targetRow steps in UInt16, hence Stride / 2; a 48bpp
                // pixel is three UInt16 words, so pixelSize 3 also indexes the target.
                UInt16* targetRow = (UInt16*)dataTarget.Scan0 + (row * dataTarget.Stride / 2);
                for (col = 0; col < imageElevation.Width; col++)
                {
                    // The delegate receives the bytes in B,G,R order.
                    byte[] rgb = new byte[3];
                    rgb[0] = sourceRow[col * pixelSize];
                    rgb[1] = sourceRow[col * pixelSize + 1];
                    rgb[2] = sourceRow[col * pixelSize + 2];
                    UInt16 height = heightDelegate(rgb);
                    // The same height in all three channels gives a greyscale image.
                    targetRow[col * pixelSize] = height;
                    targetRow[col * pixelSize + 1] = height;
                    targetRow[col * pixelSize + 2] = height;
                }
            }
            Guid guid = Guid.NewGuid();
            // Written next to the input under a fresh GUID name; the input file is kept.
            string heightPath = Path.Combine(Path.GetDirectoryName(filepath), "heightmap_" + guid.ToString() + ".png");
            elevationBitmap.Save(heightPath, ImageFormat.Png);
            elevationBitmap.UnlockBits(dataTarget);
            elevationBitmap.Dispose();
            imageElevation.UnlockBits(dataSource);
            imageElevation.Dispose();
            return heightPath;
        }

        /// <summary>
        /// 0 becomes 1 and 25 becomes 22.
        /// </summary>
        public static int ClipZoom(int zoom)
        {
            // Clip zoomlevel to 1 and 22 as in mapbox terrain for rgb
            return Math.Min(Math.Max(zoom, 1), 22);
        }

        /// <summary>
        /// Takes a pixel's three bytes in B,G,R order and returns a 16-bit height.
        /// </summary>
        public delegate UInt16 RGB2Height(byte[] bgr);

        public bool ReprojectRaster_event(ReprojectArguments theArguments, ref string reprojectedPath, ref string msg, ref int imgCount, bool makediagnosticImage = false)
        {
            // Each stage runs only while status is true, so the first failure skips the rest; msg
            // collects progress and failure text.
            bool status = true;

            // Force zoom level to be between 1 and 22
            int zoomlevel = ClipZoom(theArguments.zoomlevel);

            // Find the longest distance north south and the longest distance east-west to make sure the bbox is > 1 pixel wide and high
            double swneDistanceEastWestWide = theArguments.swneDistance.w + theArguments.swneDistance.e;
            // Full width is w + e and full height s + n; 20000 on each side gives 40000.
            double swneDistanceNorthSouthWide = theArguments.swneDistance.s + theArguments.swneDistance.n;

            // Derive bounding box helper with projection so we can shift the extent in GetMap request.
            // We don't want to write to the span added by the user. 
            // Only a copy of the width and height (4 integers as meters)
            BoundingBox bboxHelper = new BoundingBox(theArguments.geoPoint, theArguments.targetProjection, theArguments.sourceProjection, swneDistanceEastWestWide, swneDistanceNorthSouthWide);
            bboxHelper.zoomlevel = zoomlevel;
            // The inverse projection is the grid the shape itself with the four corners centered on the measuring point. 
            CoordinateGrid<GeoPoint> swneHelper = bboxHelper.ProjectBoundingBox();

            // need to determine for how many tiles we need to measure
            Pixel pixelTopLeft = new Pixel();
            SwneI swneRequestTile = new SwneI();

            if (status)
            {
                // Returns the top left tile measured from the centre tile as determined by gridhelper
                status = Tiles.GetExtents(swneHelper, zoomlevel, ref swneRequestTile, ref pixelTopLeft, ref imgCount);
                msg += String.Format("Need {0} images\r\n", imgCount);
                // Breaks off before any download when the tile count exceeds rastersize; an equal
                // count is still allowed.
                if (imgCount > theArguments.rastersize)
                {
                    msg += String.Format("Breaking off, we want to download more than the limit set of {0}\r\n", theArguments.rastersize);
                    status = false;
                }
            }

            Debug.WriteLine("swneTileXY {0}", bboxHelper.swneXY.ToString(3));
            // here the tiles should be fetched and loaded into a mosaic as a new class Mosaic
            Mosaic<List<string>> imagePaths = new Mosaic<List<string>>();
            if (status)
            {
                status = Tiles.GetImages(swneRequestTile, zoomlevel, theArguments.tileServer, theArguments.cacheFolder,
                    theArguments.apikey, out imagePaths);
            }

            string mosaicPath = "";
            if (status)
            {
                string sessionroot = Path.Combine(theArguments.theRootFolder, theArguments.sessionFolder);
                // The mosaic has a fixed name in the session folder, so a later call with the same
                // session overwrites it.
                mosaicPath = Path.ChangeExtension(Path.Combine(sessionroot, "rastermosaic"), ".png");
                status = Raster.MergeImageGrid(imagePaths, mosaicPath, ref msg);
            }

            // crops it based on degrees east and degrees north into an extent conformal to the GPX shaperange
            string interpolator = "bilinear";
            // Terrain tiles encode height in RGB, and blending channels separately would give
            // heights unrelated to their neighbours, so they are sampled without interpolation.
            // Targets whose proj string contains "+proj=merc" followed by a space get the same
            // treatment.
            if ((theArguments.tileServer == "Mapbox terrain") || (theArguments.tileServer == "Mapzen terrain") || (theArguments.tileServer == "Mapzen terrain on Amazon") ||
                (theArguments.targetProjection.IndexOf("+proj=merc ") != -1))
            {
                interpolator = "none";
            }
            // reprojectedPath stays unchanged when an earlier stage failed, and becomes null when
            // the area rounds to zero pixels while status stays true.
            if (status) reprojectedPath = ReprojectRaster(bboxHelper.bboxCenter, bboxHelper.swneXY, theArguments.targetProjection, theArguments.sourceProjection, zoomlevel, mosaicPath, pixelTopLeft, interpolator, makediagnosticImage);

            // Mapbox has height coded in rgb colours. Requesting a product rgb will return that product. 
            if (status && !String.IsNullOrEmpty(reprojectedPath))
            {
                // Server names must match exactly, case included; any other server keeps the
                // colour image.
                switch (theArguments.tileServer)
                {
                    case "Mapbox terrain":
                        reprojectedPath = HeightMapFromRGBElevation(reprojectedPath, MapBoxRGB2Height);
                        break;
                    case "Mapzen terrain":
                        reprojectedPath = HeightMapFromRGBElevation(reprojectedPath, MapzenRGB2Height);
                        break;
                    case "Mapzen terrain on Amazon":
                        reprojectedPath = HeightMapFromRGBElevation(reprojectedPath, MapzenRGB2Height);
                        break;
                }
            }
            return status;
        }
    }

}
