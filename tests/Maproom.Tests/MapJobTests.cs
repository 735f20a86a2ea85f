/*
 * Builds solid-colour PNG tiles whose colour encodes their x and y, serves them from a LocalServer
 * on request paths ending in zoom/x/y.png, and runs a reprojection job against that server. The
 * job's output is checked for size, and its centre pixel must carry the colour of the tile under
 * the centre point. Further checks show that same-size bilinear resampling keeps every pixel and
 * how terrain RGB bytes become a height. TileColour and TilePng are also used by the tile merge
 * checks in TileMathsTests.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using SyviMex.Json;
using SyviMex.Maproom;
using Xunit;

namespace Maproom.Tests
{
    public class MapJobTests
    {
        // Each tile is one colour made from its own x and y, so a pixel tells which tile it came from.
        public static Color TileColour(int x, int y)
        {
            // Alpha is 255 and blue is fixed at 90. Because 37 and 53 are odd, they share no
            // factor with 256, so each x or y from 0 to 255 gives a distinct red or green. Tile
            // (2, 3) gives red 74 and green 159.
            return Color.FromArgb(255, (x * 37) % 256, (y * 53) % 256, 90);
        }

        public static byte[] TilePng(int x, int y)
        {
            // The image is 256 by 256 and one colour throughout, so any pixel of it names its
            // tile.
            using (var bitmap = new Bitmap(256, 256, PixelFormat.Format32bppArgb))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(TileColour(x, y));
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public static LocalServer TileServer()
        {
            return new LocalServer(request =>
            {
                // The groups are zoom, x and y, and the pattern is not anchored. Zoom is ignored,
                // so /12/2100/1370.png serves tile (2100, 1370), and any other path gets 404 with
                // an empty body.
                Match m = Regex.Match(request.Url.AbsolutePath, @"/(\d+)/(\d+)/(\d+)\.png");
                return m.Success
                    ? Tuple.Create(200, TilePng(int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)))
                    : Tuple.Create(404, new byte[0]);
            });
        }

        [Fact]
        public void ReprojectsTilesFromALocalServerIntoTheTargetProjection()
        {
            using (var folder = new TempFolder())
            using (var server = TileServer())
            {
                string cache = folder.Combine("cache");
                Directory.CreateDirectory(cache);
                // Registers the server as a named tile template. The job below picks it by that
                // name through tileServer and fills in the zoom, x and y placeholders.
                new ImageSource(cache).AddUserTemplate(new ImageSourceTemplate("Local tiles", server.Url + "{zoomlevel}/{tilex}/{tiley}.png"));
                var arguments = new ReprojectArguments
                {
                    theRootFolder = folder.Path,
                    sessionFolder = "session",
                    cacheFolder = cache,
                    tileServer = "Local tiles",
                    geoPoint = new GeoPoint(5.943473, 51.217504),
                    swneDistance = new SwneD(2000, 2000, 2000, 2000),
                    zoomlevel = 12,
                    rastersize = 16,
                    sourceProjection = "+proj=longlat +datum=WGS84 +no_defs",
                    targetProjection = "+proj=utm +zone=31 +datum=WGS84 +units=m +no_defs"
                };
                // reprojected receives the output image path, and message carries the job's error
                // text, which is shown if the assert fails.
                string reprojected = null, message = "";
                int count = 0;

                Assert.True(new Raster().ReprojectRaster_event(arguments, ref reprojected, ref message, ref count), message);

                using (var image = new Bitmap(reprojected))
                {
                    // 4000 m at about 23.9 m a pixel (zoom 12, latitude 51.2) is 167 pixels a side.
                    Assert.InRange(image.Width, 160, 175);
                    Assert.InRange(image.Height, 160, 175);
                    int centreX, centreY;
                    // Takes latitude before longitude, unlike GeoPoint. The global pixel at zoom
                    // 12 divided by 256 is the tile index, and since every tile is one colour, the
                    // output's centre pixel must match that tile.
                    TileSystem.LatLongToPixelXY(51.217504, 5.943473, 12, out centreX, out centreY);
                    Assert.Equal(TileColour(centreX / 256, centreY / 256).ToArgb(), image.GetPixel(image.Width / 2, image.Height / 2).ToArgb());
                }
            }
        }

        [Fact]
        public void ResamplingAnImageToItsOwnSizeKeepsEveryPixel()
        {
            // 32bpp RGB has four bytes a pixel, none of them alpha.
            foreach (PixelFormat format in new[] { PixelFormat.Format24bppRgb, PixelFormat.Format32bppRgb })
                using (var folder = new TempFolder())
                {
                    string input = folder.Combine("in.bmp"), output = folder.Combine("out.png");
                    using (var bitmap = new Bitmap(2, 2, format))
                    {
                        // Pixel i sits at (i % 2, i / 2): 0 at (0,0), 1 at (1,0), 2 at (0,1) and 3
                        // at (1,1), each with a different TileColour.
                        for (int i = 0; i < 4; i++) bitmap.SetPixel(i % 2, i / 2, TileColour(i, i + 1));
                        bitmap.Save(input, ImageFormat.Bmp);
                    }
                    Interpolation.DEV_interpolateImage(input, output, "bilinear");
                    using (var result = new Bitmap(output))
                        for (int i = 0; i < 4; i++)
                            Assert.Equal(TileColour(i, i + 1).ToArgb(), result.GetPixel(i % 2, i / 2).ToArgb());
                }
        }

        [Fact]
        public void MapboxTerrainHeightComesFromAllThreeChannels()
        {
            // R 1, G 134, B 255 is 100095 tenths: 9.5 m above the -10000 m base, stored as 32767 + 9.
            Assert.Equal(32776, new Raster().MapBoxRGB2Height(new byte[] { 255, 134, 1 }));
            // With every byte at 255, the expected value is 32767, which the line above gives as
            // the stored value for 0 m. The first case also shows the 0.5 of 9.5 m being dropped
            // and the bytes listed blue first.
            Assert.Equal(32767, new Raster().MapBoxRGB2Height(new byte[] { 255, 255, 255 }));
        }
    }
}
