/*
 * Checks ProjectionLibrary's forward and inverse projections against known coordinates, and its
 * great-circle distance. ProjectionObject's built ProjectionInfo is checked for UTM, Mollweide and
 * a cylindrical equal-area variant through DotSpatial's Reproject. Forward projects a longitude
 * and latitude in place through a ref GeoPoint.
 */
using DotSpatial.Projections;
using SyviMex.Maproom;
using Xunit;

namespace Maproom.Tests
{
    public class ProjectionTests
    {
        private const string LonLat = "+proj=longlat +datum=WGS84 +no_defs";
        private readonly ProjectionLibrary library = new ProjectionLibrary();

        private GeoPoint Forward(double lon, double lat, string target)
        {
            var point = new GeoPoint(lon, lat);
            library.ForwardProjection(ref point, LonLat, target);
            return point;
        }

        [Fact]
        public void ForwardProjectionMatchesKnownValuesAndInverseProjectionReturnsThePoint()
        {
            // On the sphere of radius 6378137, longitude 180 maps to π × 6378137 = 20037508.3428
            // m.
            Assert.Equal(20037508.3428, Forward(180, 0, "+proj=merc +a=6378137 +b=6378137 +lat_ts=0 +lon_0=0 +x_0=0 +y_0=0 +k=1 +units=m +nadgrids=@null +no_defs").x, 4);
            Assert.Equal(5591295.9186, Forward(0, 45, "+proj=merc +datum=WGS84 +units=m").y, 3);

            string utm31 = "+proj=utm +zone=31 +datum=WGS84 +units=m +no_defs";
            // Longitude 3 is zone 31's central meridian, so on the equator the point gets only the
            // 500000 m false easting.
            GeoPoint centre = Forward(3, 0, utm31);
            Assert.Equal(500000, centre.x, 3);
            Assert.Equal(0, centre.y, 3);
            GeoPoint point = Forward(5.943473, 51.217504, utm31);
            Assert.Equal(705555.737, point.x, 3);
            Assert.Equal(5678130.174, point.y, 3);

            // Zeroing lon and lat makes the inverse rebuild them from x and y alone.
            point.lon = point.lat = 0;
            library.inverseProjection(ref point, utm31, LonLat);
            Assert.Equal(5.943473, point.lon, 9);
            Assert.Equal(51.217504, point.lat, 9);
        }

        [Fact]
        public void UtmTakesZoneAndHemisphereFromTheAnchor()
        {
            // Longitude 5.94 falls in zone 31, which spans 0 to 6 degrees east, and the negative
            // latitude selects the southern hemisphere.
            var utm = new ProjectionObject("UTM") { anchorLon = 5.94, anchorLat = -33.9 };
            utm.BuildProjectionInfo();
            Assert.Equal(31, utm.theInfo.Zone);
            Assert.True(utm.theInfo.IsSouth);

            double[] xy = { 3, -33.9 };
            Reproject.ReprojectPoints(xy, new double[1], ProjectionInfo.FromProj4String(LonLat), utm.theInfo, 0, 1);
            Assert.Equal(500000, xy[0], 3);
            // In the south the northing carries a 10000000 m false northing, so 33.9 degrees south
            // comes to about 6.25 million.
            Assert.InRange(xy[1], 6000000, 7000000);
        }

        [Fact]
        public void WorldProjectionOnTheSphereMapsTheEdgesAndGivesNaNOutsideIt()
        {
            var mollweide = new ProjectionObject("Mollweide");
            mollweide.BuildProjectionInfo();
            ProjectionInfo lonLat = ProjectionInfo.FromProj4String(LonLat);

            double[] xy = { 180, 0, 0, 90 };
            Reproject.ReprojectPoints(xy, new double[2], lonLat, mollweide.theInfo, 0, 2);
            // Mollweide on the sphere gives 2√2 × 6378137 at longitude 180 and √2 × 6378137 at the
            // pole. xy holds x, y pairs, so xy[3] is the pole's y.
            Assert.Equal(18040095.696, xy[0], 3);
            Assert.Equal(9020047.848, xy[3], 3);

            double[] outside = { 18000000, 8000000 };
            // This point lies outside the map's ellipse, since (18000000/18040095.696)² +
            // (8000000/9020047.848)² is about 0.995 + 0.787, which is more than 1, so the inverse
            // has no answer.
            Reproject.ReprojectPoints(outside, new double[1], mollweide.theInfo, lonLat, 0, 1);
            Assert.True(double.IsNaN(outside[0]) && double.IsNaN(outside[1]));
        }

        [Fact]
        public void CylindricalEqualAreaVariantIsTrueToScaleAtItsStandardParallel()
        {
            var cea = new ProjectionObject("CylindricalEqualArea_30");
            cea.BuildProjectionInfo();
            double[] xy = { 180, 0 };
            Reproject.ReprojectPoints(xy, new double[1], ProjectionInfo.FromProj4String(LonLat), cea.theInfo, 0, 1);
            // At the equator, x is R × λ × cos of the standard parallel: 6378137 × π × cos 30°.
            Assert.Equal(6378137 * System.Math.PI * System.Math.Cos(System.Math.PI / 6), xy[0], 3);
        }

        [Fact]
        public void GreatCircleDistanceOfOneDegreeAtTheEquator()
        {
            // One degree along the equator is 6378137 × π / 180 = 111319.491 m, and identical
            // points give 0.
            Assert.Equal(111319.491, library.GetGreatCircleDistance(0, 0, 1, 0), 3);
            Assert.Equal(0, library.GetGreatCircleDistance(5, -12, 5, -12), 3);
        }
    }
}
