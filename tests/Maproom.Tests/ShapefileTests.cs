/*
 * Writes WGS84 or UTM squares into a shapefile with NetTopologySuite and checks that
 * ShapefileParser reads the attribute captions. It also checks that each polygon's points are
 * projected into a target ProjectionInfo and shifted so the shift point is the origin, and that
 * shapes are named by record number or by a caption column. The projected case shows that the
 * source projection is read from the file's .prj.
 */
using System.Linq;
using DotSpatial.Projections;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using SyviMex.Maproom;
using Xunit;

namespace Maproom.Tests
{
    public class ShapefileTests
    {
        private const string Wgs84 = "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]";

        /// <summary>
        /// corners holds triples of x, y and side length. Each triple becomes one closed square
        /// with a NAME from the list and FLOORS 1, 2 or 3, so at most three squares fit.
        /// </summary>
        public static string WriteSquares(TempFolder folder, string projection, params double[] corners)
        {
            var factory = new GeometryFactory();
            string path = folder.Combine("squares.shp");
            var names = new[] { "Town hall", "Church", "Bakery" };
            Shapefile.WriteAllFeatures(Enumerable.Range(0, corners.Length / 3).Select(i =>
            {
                double x = corners[3 * i], y = corners[3 * i + 1], size = corners[3 * i + 2];
                // The ring starts and ends on (x, y): five points, the first being the lower-left
                // corner.
                Polygon square = factory.CreatePolygon(new[] { new Coordinate(x, y), new Coordinate(x, y + size), new Coordinate(x + size, y + size), new Coordinate(x + size, y), new Coordinate(x, y) });
                return new Feature(square, new AttributesTable { { "NAME", names[i] }, { "FLOORS", i + 1 } });
            }), path, projection);
            return path;
        }

        [Fact]
        public void LoadsShapesAsKnotListsShiftedToTheShiftPoint()
        {
            using (var folder = new TempFolder())
            {
                string path = WriteSquares(folder, Wgs84, 5.94, 51.21, 0.01, 5.96, 51.22, 0.01);
                var utm = new ProjectionObject("utm") { anchorLon = 5.94, anchorLat = 51.21 };
                utm.BuildProjectionInfo();

                // Captions come back in the order the attributes were written.
                Assert.Equal(new[] { "NAME", "FLOORS" }, ShapefileParser.GetCaptions(path));

                // The shift point 5.94, 51.21 is the first square's first corner.
                var shapes = ShapefileParser.LoadShapefile(path, utm.theInfo, 5.94, 51.21);
                // Shapes are named by record number, counting from 1.
                Assert.Equal(new[] { "1", "2" }, shapes.Select(s => s.name));
                Assert.Equal("Polygon", shapes[0].type);
                Assert.Equal(5, shapes[0].knots.Count);
                Assert.Equal(0, shapes[0].knots[0].X, 6);
                Assert.Equal(0, shapes[0].knots[0].Y, 6);
                // Knot 1 is (x, y + size), and unprojectedY keeps its latitude, 51.22, from before
                // projection.
                Assert.Equal(51.22, shapes[0].knots[1].unprojectedY, 9);
                // 0.01 degree of latitude is about 1.1 km
                Assert.InRange(shapes[0].knots[1].Y, 1100, 1125);
            }
        }

        [Fact]
        public void LoadShapefile2NamesShapesFromTheCaptionColumnOrElseByRecordNumber()
        {
            using (var folder = new TempFolder())
            {
                string path = WriteSquares(folder, Wgs84, 5.94, 51.21, 0.01, 5.96, 51.22, 0.01, 5.95, 51.23, 0.01);
                var mercator = new ProjectionObject("mercator");
                mercator.BuildProjectionInfo();

                // The shift point 5.96, 51.22 is the second square's corner, so named[1] must be
                // the Church square at (0, 0). Bakery, written last, is expected first.
                var named = ShapefileParser.LoadShapefile2(path, mercator.theInfo, 5.96, 51.22, "NAME");
                Assert.Equal(new[] { "Bakery", "Church", "Town hall" }, named.Select(s => s.name));
                Assert.Equal(0, named[1].knots[0].X, 6);
                Assert.Equal(0, named[1].knots[0].Y, 6);
                Assert.Equal("Polygon", named[0].type);

                // The caption name in lower case finds no column, so names fall back to record
                // numbers.
                Assert.Equal(new[] { "1", "2", "3" }, ShapefileParser.LoadShapefile2(path, mercator.theInfo, 0, 0, "name").Select(s => s.name));
            }
        }

        [Fact]
        public void ProjectedShapefileIsReadInTheProjectionOfItsPrj()
        {
            using (var folder = new TempFolder())
            {
                string utm31 = "PROJCS[\"WGS_1984_UTM_Zone_31N\",GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],"
                    + "PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"False_Easting\",500000.0],PARAMETER[\"False_Northing\",0.0],PARAMETER[\"Central_Meridian\",3.0],PARAMETER[\"Scale_Factor\",0.9996],PARAMETER[\"Latitude_Of_Origin\",0.0],UNIT[\"Meter\",1.0]]";
                // The corner is the UTM zone 31 position of 5.943473, 51.217504, the same pair
                // that ProjectionTests checks.
                string path = WriteSquares(folder, utm31, 705555.737, 5678130.174, 100);

                // The target is plain longitude and latitude with shift 0, 0, so the knots come
                // back as degrees.
                var shapes = ShapefileParser.LoadShapefile(path, ProjectionInfo.FromProj4String("+proj=longlat +datum=WGS84 +no_defs"), 0, 0);
                Assert.Equal(5.943473, shapes[0].knots[0].X, 6);
                Assert.Equal(51.217504, shapes[0].knots[0].Y, 6);
            }
        }
    }
}
