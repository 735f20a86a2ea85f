/*
 * Checks tile arithmetic: turning a longitude and latitude box into tile indices and pixel bounds,
 * and listing tile columns and rows. It also covers quadkey URLs and cache paths, antimeridian
 * detection in a CoordinateGrid, and merging tile images into one mosaic. SwneI and SwneD print
 * south, west, north, east, and tile rows grow southward, so the south row has the larger number.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using SyviMex.Json;
using SyviMex.Maproom;
using Xunit;

namespace Maproom.Tests
{
    public class TileMathsTests
    {
        [Fact]
        public void TileIndexBboxCoversTheLonLatBoxAndWrapsAcrossTheAntimeridian()
        {
            // zoom 2: four tiles a side; lon -80..80 and lat -40..40 fall in tiles 1..2 both ways.
            Assert.Equal("2 1 1 2", BoundingBox.GetTileIndexBbox(new SwneD(-40, -80, 40, 80), 2).ToString());

            // 170..190 east wraps to 170..-170: west in the last column, east in the first.
            SwneI wrapped = BoundingBox.GetTileIndexBbox(new SwneD(-40, 170, 40, 190) { antipodal = true }, 2);
            // 170 gives 350/360 × 4 = 3.9, which is column 3. 190 becomes -170, giving 10/360 × 4
            // = 0.1, which is column 0.
            Assert.Equal("2 3 1 0", wrapped.ToString());
            Assert.True(wrapped.antipodal);
        }

        [Fact]
        public void TilePixelBboxSpansWholeTilesAndMovesTheInnerEdgesWhenAntipodal()
        {
            // South row 2 ends at pixel 2 × 256 + 255 = 767, west column 1 starts at 256, north
            // row 1 starts at 256, and east column 2 ends at 767.
            Assert.Equal("767 256 256 767", BoundingBox.GetTilePixelBbox(new SwneI(2, 1, 1, 2), 2).ToString());
            // When antipodal, west column 0 gives its last pixel, 255, and east column 2 gives its
            // first pixel, 512.
            Assert.Equal("767 255 256 512", BoundingBox.GetTilePixelBbox(new SwneI(2, 0, 1, 2) { antipodal = true }, 2).ToString());
        }

        [Fact]
        public void XYTileIdsRunWestToEastAndWrapPastTheLastColumn()
        {
            var xTiles = new List<int>();
            var yTiles = new List<int>();
            // The box has s 3, w 1, n 2, e 2: columns 1 to 2 run west to east, and rows 2 (north)
            // to 3 (south).
            Tiles.GetXYTileId(new SwneI(3, 1, 2, 2), 2, ref xTiles, ref yTiles);
            Assert.Equal(new[] { 1, 2 }, xTiles);
            Assert.Equal(new[] { 2, 3 }, yTiles);

            // Across the antimeridian the grid keeps w as the last column of the run from 0 and e
            // as the first column of the run that ends at the world's edge.
            xTiles.Clear();
            yTiles.Clear();
            Tiles.GetXYTileId(new SwneI(1, 0, 1, 3) { antipodal = true }, 2, ref xTiles, ref yTiles);
            // With w 0 and e 3 at zoom 2, the run starts at column 3 and wraps to 0.
            Assert.Equal(new[] { 3, 0 }, xTiles);
        }

        [Fact]
        public void QuadkeyHasOneDigitPerLevelInUrlsAndCachePaths()
        {
            // x = 3 (011), y = 5 (101): y's bit adds 2, x's bit adds 1, most significant first.
            var template = new ImageSourceTemplate("quadkeys", "http://tiles.local/{quadkey}.png?z={zoomlevel}&x={tilex}&y={tiley}");
            Assert.Equal("http://tiles.local/213.png?z=3&x=3&y=5", template.PopulateUrlTemplate(3, 5, 3));
            // The zoom comes from the quadkey's length. Digit 3 sets both bits and 0 sets none, so
            // x and y are both binary 10, which is 2.
            Assert.Equal("http://tiles.local/30.png?z=2&x=2&y=2", template.PopulateUrlTemplate("30"));
            // Cached tiles go under Raster, then the server name and the zoom, and are named by
            // quadkey.
            Assert.Equal(Path.Combine("cache", "Raster", "server", "3", "213.png"), Tiles.CreateLocalTileFilepath(3, 5, 3, "cache", "server"));
        }

        [Fact]
        public void GridIsAntipodalOnlyWhenItsColumnsTouchBothWorldEdges()
        {
            var grid = new CoordinateGrid<GeoPoint>(2);
            grid.AddValue(0, 1, new GeoPoint());
            grid.AddValue(1, 1, new GeoPoint());
            // Columns 0 and 3 are the world's edges at zoom 2, which makes the grid antipodal. w
            // and e then follow the wrapped run, giving 1 and 3.
            grid.AddValue(3, 2, new GeoPoint());
            SwneI box = grid.GetGridBoundingbox();
            Assert.True(grid.Antipodal);
            Assert.Equal("2 1 1 3", box.ToString());

            grid.RemoveValue(3, 2);
            grid.AddValue(2, 2, new GeoPoint());
            // The box is rebuilt before Antipodal is read again. With columns 0 to 2, the grid no
            // longer touches the east edge.
            grid.GetGridBoundingbox();
            Assert.False(grid.Antipodal);
        }

        [Fact]
        public void MergeImageGridDrawsEachTileAtItsCellAndLeavesMissingTilesUndrawn()
        {
            using (var folder = new TempFolder())
            {
                var mosaic = new Mosaic<List<string>>(2, 1);
                for (int x = 0; x < 2; x++)
                {
                    string path = folder.Combine(x + ".png");
                    File.WriteAllBytes(path, MapJobTests.TilePng(x, 0));
                    // The tile's file path comes first in each list.
                    mosaic.SetTile(x, 0, new List<string> { path, "unused url" });
                }
                string message = "";
                // The out folder is not created beforehand.
                string merged = folder.Combine("out", "mosaic.png");

                Assert.True(Raster.MergeImageGrid(mosaic, merged, ref message));
                using (var image = new Bitmap(merged))
                {
                    // Two 256-pixel tiles side by side make 512 by 256, and x 300 falls in the
                    // second tile.
                    Assert.Equal(new Size(512, 256), image.Size);
                    Assert.Equal(MapJobTests.TileColour(0, 0).ToArgb(), image.GetPixel(10, 10).ToArgb());
                    Assert.Equal(MapJobTests.TileColour(1, 0).ToArgb(), image.GetPixel(300, 10).ToArgb());
                }

                File.Delete(folder.Combine("1.png"));
                // A missing tile file does not fail the merge. Its cell stays transparent, with
                // alpha 0.
                Assert.True(Raster.MergeImageGrid(mosaic, merged, ref message));
                using (var image = new Bitmap(merged))
                    Assert.Equal(0, image.GetPixel(300, 10).A);
            }
        }
    }
}
