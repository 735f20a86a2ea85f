/*
 * Builds a DotSpatial ProjectionInfo from a lowercased transform name, an EPSG code or a Proj4
 * string. Callers set the anchor and origin fields before calling BuildProjectionInfo, which
 * writes a sphere of radius 6378137, picks a transform by name and initialises it, leaving the
 * result in theInfo. The EPSG and Proj4 paths replace theInfo outright, so the sphere and origin
 * settings do not reach them.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using DotSpatial.Projections;

namespace SyviMex.Maproom
{
    public class ProjectionObject
    {
        public static double DegToRad(double deg)
        {
            return deg * Math.PI / 180;
        }

        /// <summary>
        /// Matched against the lowercase case labels in BuildProjectionInfo; anything that matches
        /// none of them is handed to the Proj4 parser.
        /// </summary>
        private string transformName = "";

        private int epsg = 0;
        /// <summary>
        /// The anchor feeds only the UTM zone and hemisphere choice.
        /// </summary>
        public double anchorLon = 0;
        public double anchorLat = 0;
        public double projectionOriginLon = 0;
        public double projectionOriginLat = 0;

        public ProjectionInfo theInfo = new ProjectionInfo();
        private static readonly double earthR = 6378137;

        public ProjectionObject() { }

        public ProjectionObject(string _transformName)
        {
            // Lowercasing lets names such as Mercator or UTM reach their case labels.
            if (_transformName != null) transformName = _transformName.ToLower();
        }

        public ProjectionObject(int _epsg)
        {
            // A zero code leaves the object unset, with no EPSG path chosen.
            if (_epsg != 0)
            {
                epsg = _epsg;
                transformName = "epsg";
            }
        }

        public int GetUtmZone(double lon)
        {
            // Counts six-degree bands from -180: lon 13.4 gives floor(193.4/6)=32, plus 1 is zone
            // 33, and lon 180 wraps through the modulo to zone 1.
            return (int)((Math.Floor((lon + 180.0) / 6) % 60.0) + 1);
        }

        public void BuildProjectionInfo()
        {
            // An origin of exactly zero skips the assignment and keeps whatever Lam0 or Phi0
            // theInfo already has.
            if (projectionOriginLon != 0) theInfo.Lam0 = DegToRad(projectionOriginLon);
            if (projectionOriginLat != 0) theInfo.Phi0 = DegToRad(projectionOriginLat);
            theInfo.GeographicInfo.Datum.Spheroid.EquatorialRadius = earthR;
            theInfo.GeographicInfo.Datum.Spheroid.PolarRadius = earthR;
            theInfo.GeographicInfo.Datum.Spheroid.KnownEllipsoid = Proj4Ellipsoid.Sphere;
            switch (transformName)
            {
                case "mercator":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.Mercator();
                    break;
                case "lonlat":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.LongLat();
                    break;
                case "transversemercator":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.TransverseMercator();
                    break;
                case "mollweide":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.Mollweide();
                    break;
                case "equidistantcylindrical":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.EquidistantCylindrical();
                    break;
                case "gallstereographic":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.GallStereographic();
                    break;
                // The three cylindrical equal-area names differ only in the lat_ts value, 0, 30 or
                // 45, and all set the origin latitude to 0.
                case "cylindricalequalarea_0":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.CylindricalEqualArea();
                    theInfo.lat_ts = 0;
                    theInfo.LatitudeOfOrigin = 0;
                    break;
                case "cylindricalequalarea_30":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.CylindricalEqualArea();
                    theInfo.lat_ts = 30;
                    theInfo.LatitudeOfOrigin = 0;
                    break;
                case "cylindricalequalarea_45":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.CylindricalEqualArea();
                    theInfo.lat_ts = 45;
                    theInfo.LatitudeOfOrigin = 0;
                    break;
                case "kavrayskiy_7":
                    theInfo.Transform = new DotSpatial.Projections.Transforms.Kavraisky7();
                    break;
                case "utm":
                    // The zone comes from anchorLon and the hemisphere from the sign of anchorLat,
                    // so a latitude of exactly 0 counts as north.
                    theInfo.ScaleFactor = 0.9996;
                    theInfo.Zone = GetUtmZone(anchorLon);
                    theInfo.IsSouth = anchorLat < 0;
                    theInfo.Transform = new DotSpatial.Projections.Transforms.UniversalTransverseMercator();
                    break;
                case "epsg":
                    theInfo = ProjectionInfo.FromEpsgCode(epsg);
                    break;
                default:
                    // Any unrecognised name is parsed as a Proj4 string, and if that yields no
                    // transform, Mercator is used so the Init call below has one.
                    theInfo = ProjectionInfo.FromProj4String(transformName);
                    if (theInfo.Transform == null)
                    {
                        theInfo.Transform = new DotSpatial.Projections.Transforms.Mercator();
                    }
                    break;
            }
            // Init runs on every path and reads the parameters set above, so they must be in place
            // before it.
            theInfo.Transform.Init(theInfo);
        }
    }
}
