/*
 * Runs the DEM classes on synthetic data. The first test caches three SRTM3 tiles, downloads a
 * fourth zipped from a local server, turns all four into images and checks that the mosaic holds
 * each tile's heights in place. The other tests check names, tile ranges, byte parsing, header
 * reading, pixel arithmetic and unzipping for SRTM3, SRTM1 and the ETOPO grids.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SyviMex.Maproom;
using SyviMex.Maproom.DEM;
using Xunit;

namespace Maproom.Tests
{
    public class DemTests
    {
        // Synthetic SRTM3 heights: rising to the north and east, equal on the rows and columns tiles share.
        private static int Height(int row, int col, int lon, int lat)
        {
            // Row 0 is the north edge. Each degree adds 120, as much as a full row or column span,
            // so the south row of lat 51 equals the north row of lat 50 (20 + 120). Likewise the
            // east column of lon 5 equals the west column of lon 6. Values stay within 20..500.
            return 20 + (1200 - row) / 10 + (lat - 50) * 120 + (lon - 5) * 120 + col / 10;
        }

        private static byte[] Hgt(int lon, int lat)
        {
            var bytes = new byte[1201 * 1201 * 2];
            for (int r = 0; r < 1201; r++)
                for (int c = 0; c < 1201; c++)
                {
                    int h = Height(r, c, lon, lat);
                    bytes[(r * 1201 + c) * 2] = (byte)(h >> 8);
                    bytes[(r * 1201 + c) * 2 + 1] = (byte)h;
                }
            return bytes;
        }

        private static byte[] Zip(params Tuple<string, byte[]>[] entries)
        {
            using (var stream = new MemoryStream())
            {
                // The archive must be disposed before ToArray, because disposing writes the
                // central directory; leaveOpen keeps the stream readable afterwards.
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                    foreach (var entry in entries)
                        using (Stream s = zip.CreateEntry(entry.Item1).Open())
                            s.Write(entry.Item2, 0, entry.Item2.Length);
                return stream.ToArray();
            }
        }

        private static int MosaicHeight(Bitmap mosaic, int x, int y)
        {
            Color c = mosaic.GetPixel(x, y);
            // Blue holds the high byte and green the low byte of the height plus 32767, so blue
            // 128 and green 19 read as 32787 - 32767 = 20.
            return c.B * 256 + c.G - 32767;
        }

        [Fact]
        public void Srtm3TilesFromCacheAndDownloadBecomeOneMosaicOfTheirHeights()
        {
            using (var folder = new TempFolder())
            using (var server = new LocalServer(r => Tuple.Create(200, Zip(Tuple.Create("N51E006.hgt", Hgt(6, 51)), Tuple.Create("readme.txt", new byte[] { 1 })))))
            {
                string cache = folder.Combine("cache"), session = folder.Combine("session");
                Directory.CreateDirectory(Path.Combine(cache, "SRTM3"));
                Directory.CreateDirectory(session);
                foreach (var tile in new[] { Tuple.Create("N51E005.hgt", 5, 51), Tuple.Create("N50E005.hgt", 5, 50), Tuple.Create("N50E006.hgt", 6, 50) })
                    File.WriteAllBytes(Path.Combine(cache, "SRTM3", tile.Item1), Hgt(tile.Item2, tile.Item3));
                var dem = new SRTM3();

                // The second tile comes zipped from a server; only the entry named like the archive is kept.
                string zip = Path.Combine(session, "N51E006.hgt.zip");
                Assert.True(dem.DownloadDemFile(server.Url + "N51E006.hgt.zip", zip, ""));
                Assert.True(dem.Unzip(zip, Path.Combine(cache, "SRTM3")));
                Assert.False(File.Exists(Path.Combine(cache, "SRTM3", "readme.txt")));

                var bottomLeft = new Pixel();
                Mosaic<string> names = dem.GetDemFileNames(new SwneD(50.5, 5.5, 51.5, 6.5), ref bottomLeft);
                // The box touches four tiles; names come south row first, west to east within a
                // row.
                Assert.Equal(new[] { "N50E005.hgt", "N50E006.hgt", "N51E005.hgt", "N51E006.hgt" }, names.ToFlatList());
                // Counted at 1200 pixels a degree from lon -180 and lat -90: (5 + 180) * 1200 and
                // (50 + 90) * 1200.
                Assert.Equal(185 * 1200, bottomLeft.X);
                Assert.Equal(140 * 1200, bottomLeft.Y);

                Mosaic<string> images = dem.GetDemImageFiles("SRTM3", session, cache, names, "");
                Assert.Equal(new[] { "N50E005.png", "N50E006.png", "N51E005.png", "N51E006.png" }, images.ToFlatList().Select(Path.GetFileName));
                Assert.False(File.Exists(Path.Combine(cache, "SRTM3", "N51E005.hgt")));

                using (var mosaic = new Bitmap(dem.BuildDemImageMosaic(images, dem.GetDemData(), session)))
                {
                    // North is up: the tiles of latitude 51 fill the top rows, the shared edges once.
                    Assert.Equal(new Size(2401, 2401), mosaic.Size);
                    Assert.Equal(Height(0, 0, 5, 51), MosaicHeight(mosaic, 0, 0));
                    // x 1755 lies in the east tile, whose columns start at 1200, so it is column
                    // 555 there; y 1800 is, in the same way, row 600 of the south tiles.
                    Assert.Equal(Height(300, 555, 6, 51), MosaicHeight(mosaic, 1755, 300));
                    Assert.Equal(Height(600, 700, 5, 50), MosaicHeight(mosaic, 700, 1800));
                    Assert.Equal(Height(1200, 1200, 6, 50), MosaicHeight(mosaic, 2400, 2400));
                }
            }
        }

        [Fact]
        public void Srtm3NamesTilesBytesAndPixels()
        {
            var dem = new SRTM3();
            Assert.Equal("S23W047.hgt", dem.buildLocalDemDataFilename(new GeoPoint(-47, -23)));
            Assert.Equal("N05E010.hgt.zip", dem.buildRemoteDemFilename("N05E010.hgt"));

            // Tiles run from the floor of each low edge to the floor of the high one, so a south
            // edge of -0.5 gives row -1.
            dem.GetTilesXY(new SwneD(-0.5, 9.2, 0.5, 10.1), out var xTiles, out var yTiles);
            Assert.Equal(new[] { 9, 10 }, xTiles);
            Assert.Equal(new[] { -1, 0 }, yTiles);

            var bytes = new byte[] { 0x01, 0x02, 0x80, 0x00 };
            // "M" reads the high byte first: 0x0102 = 258. The pair 0x8000 = -32768 is the no-data
            // value and reads as 0. Read with "I", the first pair also gives 0 for SRTM3.
            Assert.Equal(258, dem.ParseDemBytes(bytes, 0, 2, "M", "SIGNEDINT"));
            Assert.Equal(0, dem.ParseDemBytes(bytes, 2, 2, "M", "SIGNEDINT"));
            Assert.Equal(0, dem.ParseDemBytes(bytes, 0, 2, "I", "SIGNEDINT"));

            Pixel corner = dem.GetPixelBottomLeft(10, 0);
            // (10 + 180) * 1200 = 228000 and (0 + 90) * 1200 = 108000; the point 0.5 east and 0.25
            // north of that corner lands at 600, 300.
            Assert.Equal(228000, corner.X);
            Assert.Equal(108000, corner.Y);
            Pixel pixel = dem.GetDemPixelCoordinate(new GeoPoint(10.5, 0.25), corner);
            Assert.Equal(600, pixel.X);
            Assert.Equal(300, pixel.Y);
            Assert.Equal(0.6f, dem.GetDemPixelCoordinateF(new GeoPoint(10.5005, 0), corner).X, 2);
        }

        [Fact]
        public void Srtm1NamesBytesHeaderAndPixels()
        {
            var dem = new SRTM1();
            Assert.Equal("n43_w082_1arc_v3.bil", dem.buildLocalDemDataFilename(new GeoPoint(-81.2, 43.7)));
            Assert.Equal("n43_w081_1arc_v3_bil.zip", dem.buildRemoteDemFilename("n43_w081_1arc_v3.bil"));
            // SRTM1 reads "I" with the low byte first: 02 01 gives 0x0102 = 258.
            Assert.Equal(258, dem.ParseDemBytes(new byte[] { 0x02, 0x01 }, 0, 2, "I", "SIGNEDINT"));
            Assert.Equal(0, dem.ParseDemBytes(new byte[] { 0x00, 0x80 }, 0, 2, "I", "SIGNEDINT"));

            using (var folder = new TempFolder())
            {
                string header = folder.Combine("n43_w081_1arc_v3.hdr");
                // NCOLS followed by three spaces still reads as 1801. A key absent from the file,
                // or a missing file, gives null, and GetDemData then falls back to 3601 columns.
                File.WriteAllText(header, "BYTEORDER I\nNROWS 1801\nNCOLS   1801\n");
                DemData data = dem.GetDemData(header);
                Assert.Equal(1801, data.ncols);
                Assert.Equal(1801, data.nrows);
                Assert.Equal("I", dem.GetHeaderValue(header, "BYTEORDER"));
                Assert.Null(dem.GetHeaderValue(header, "NBITS"));
                Assert.Null(dem.GetHeaderValue(folder.Combine("missing.hdr"), "NROWS"));
                Assert.Equal(3601, dem.GetDemData(folder.Combine("missing.hdr")).ncols);
            }

            Pixel corner = dem.GetPixelBottomLeft(-82, 43);
            // At 3600 pixels a degree: 98 * 3600 = 352800 and 133 * 3600 = 478800; half a degree
            // east of the corner is pixel 1800.
            Assert.Equal(352800, corner.X);
            Assert.Equal(478800, corner.Y);
            Assert.Equal(1800, dem.GetDemPixelCoordinate(new GeoPoint(-81.5, 43.5), corner).X);
        }

        [Fact]
        public void EtopoIsOneWorldTileWithOffsetHeights()
        {
            var etopo1 = new ETOPO1();
            etopo1.GetTilesXY(new SwneD(-10, -10, 10, 10), out var xTiles, out var yTiles);
            Assert.Equal(new[] { 0 }, xTiles);
            Assert.Equal(new[] { 0 }, yTiles);
            Assert.Equal("etopo1_ice_g_i2.bin", etopo1.buildLocalDemDataFilename(new GeoPoint(3, 4)));
            // Heights are shifted by 32768, so -4000 gives 28768. short.MinValue is read as 0
            // first and so gives 32768.
            Assert.Equal(28768, etopo1.ParseDemBytes(BitConverter.GetBytes((short)-4000), 0, 2, "I", "SIGNEDINT"));
            Assert.Equal(32768, etopo1.ParseDemBytes(BitConverter.GetBytes(short.MinValue), 0, 2, "I", "SIGNEDINT"));
            Pixel pixel = etopo1.GetDemPixelCoordinate(new GeoPoint(10.5, 45.25), new Pixel());
            // One-arc-minute cells are counted from lon -180 and lat -90 with no tile corner to
            // subtract: 190.5 * 60 = 11430 and 135.25 * 60 = 8115. ETOPO2's two-minute cells give
            // 190.5 * 30 = 5715.
            Assert.Equal(11430, pixel.X);
            Assert.Equal(8115, pixel.Y);

            var etopo2 = new ETOPO2();
            Assert.Equal("ETOPO2v2c_i2_LSB.zip", etopo2.buildRemoteDemFilename(etopo2.buildLocalDemDataFilename(new GeoPoint())));
            Assert.Equal(5715, etopo2.GetDemPixelCoordinate(new GeoPoint(10.5, 100.5 - 90), new Pixel()).X);
            var single = new Mosaic<string>(1, 1);
            single.SetTile(0, 0, "world.png");
            Assert.Equal("world.png", etopo2.BuildDemImageMosaic(single, etopo2.GetDemData(), "unused"));
        }

        [Fact]
        public void DemUnzipKeepsOnlyTheEntryNamedLikeTheArchive()
        {
            using (var folder = new TempFolder())
            {
                string zip = folder.Combine("N01E002.hgt.zip");
                File.WriteAllBytes(zip, Zip(Tuple.Create("other.hgt", new byte[] { 1 })));
                Assert.False(new SRTM3().Unzip(zip, folder.Combine("out")));
                // GetFiles would throw on a missing folder, so Unzip creates the target folder
                // even when it extracts nothing.
                Assert.Empty(Directory.GetFiles(folder.Combine("out")));
            }
        }

        [Fact]
        public void Srtm1UnzipRefusesAnEntryThatWouldLandOutsideTheFolder()
        {
            using (var folder = new TempFolder())
            {
                string zip = folder.Combine("tile.zip");
                File.WriteAllBytes(zip, Zip(Tuple.Create("sub/tile.hdr", Encoding.ASCII.GetBytes("NROWS 1")), Tuple.Create("../dem2/evil.bil", new byte[] { 1 })));

                // The header entry is still extracted, sub-folder included, while the entry
                // leading out of the folder is not; that one entry is enough to make the call
                // return false.
                Assert.False(new SRTM1().Unzip(zip, folder.Combine("dem")));
                Assert.True(File.Exists(folder.Combine("dem", "sub", "tile.hdr")));
                Assert.False(File.Exists(folder.Combine("dem2", "evil.bil")));
            }
        }
    }
}
