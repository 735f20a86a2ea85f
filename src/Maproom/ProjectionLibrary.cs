/*
 * Converts single points between Proj4-described projections and measures great-circle distance on
 * a sphere with the WGS84 equatorial radius in metres.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using DotSpatial.Projections;

namespace SyviMex.Maproom
{
    public class ProjectionLibrary
    {
        private static readonly double earthR = 6378137;
        private static readonly double DEG2RAD = 0.017453292519943295;
        private static readonly double RAD2DEG = 57.29577951308232;

        private static double DegToRad(double deg)
        {
            return deg * DEG2RAD;
        }

        private static double Rad2Deg(double rad)
        {
            return rad * RAD2DEG;
        }

        /// <summary>
        /// Reads lon and lat, transforms them from pSourceString to pTargetString and writes the
        /// results to x and y, leaving lon and lat as they were.
        /// </summary>
        public void ForwardProjection(ref GeoPoint thePoint, string pSourceString, string pTargetString)
        {

            ProjectionInfo Target = ProjectionInfo.FromProj4String(pTargetString);
            ProjectionInfo Source = ProjectionInfo.FromProj4String(pSourceString);

            double[] projectedPoint = { thePoint.lon, thePoint.lat };

            double[] z = new double[1];
            Reproject.ReprojectPoints(projectedPoint, z, Source, Target, 0, 1);
            thePoint.x = (projectedPoint[0]);
            thePoint.y = (projectedPoint[1]);
        }

        /// <summary>
        /// Mirrors ForwardProjection by reading x and y and writing lon and lat, still transforming
        /// from pSourceString to pTargetString, so the caller passes the projected system as the
        /// source.
        /// </summary>
        public void inverseProjection(ref GeoPoint thePoint, string pSourceString, string pTargetString)
        {

            ProjectionInfo Target = ProjectionInfo.FromProj4String(pTargetString);
            ProjectionInfo Source = ProjectionInfo.FromProj4String(pSourceString);

            double[] projectedPoint = { thePoint.x, thePoint.y };
            double[] z = new double[1];

            Reproject.ReprojectPoints(projectedPoint, z, Source, Target, 0, 1);
            thePoint.lon = (projectedPoint[0]);
            thePoint.lat = (projectedPoint[1]);
        }


        /// <summary>
        /// Uses the spherical law of cosines on degree inputs: (0,0) to (90,0) gives a cosine of 0,
        /// an angle of pi/2 and about 10,018,754 metres.
        /// </summary>
        public double GetGreatCircleDistance(double lon1, double lat1, double lon2, double lat2)
        {
            double deltaLon = DegToRad(lon2 - lon1);

            lat1 = DegToRad(lat1);
            lat2 = DegToRad(lat2);

            // Rounding can take the cosine just past 1 for (nearly) equal points, so it is clipped.
            double A = Math.Acos(Math.Max(-1, Math.Min(1, Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(deltaLon))));

            return A * earthR;
        }
    }
}
