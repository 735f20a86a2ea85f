// Stand-in for DotSpatial.Projections (not served by any package registry here), written for
// this project from its callers: proj4 text, a few EPSG codes, the transforms that
// SyviMex.Maproom.ProjectionObject names, and Reproject.ReprojectPoints. Not the real library.
using System;
using System.Globalization;
using DotSpatial.Projections.Transforms;

namespace DotSpatial.Projections
{
    public enum Proj4Ellipsoid { Sphere, WGS_1984, GRS_1980 }

    public class Spheroid
    {
        public double EquatorialRadius { get; set; } = 6378137;
        public double PolarRadius { get; set; } = 6356752.314245179;
        public Proj4Ellipsoid KnownEllipsoid { get; set; } = Proj4Ellipsoid.WGS_1984;
    }

    public class Datum
    {
        public Spheroid Spheroid { get; set; } = new Spheroid();
    }

    public class GeographicInfo
    {
        public Datum Datum { get; set; } = new Datum();
    }

    /// <summary>
    /// A projection and its parameters; a new one is WGS 84 longitude/latitude. Angles are kept in
    /// degrees; Lam0 and Phi0 give the same values in radians.
    /// </summary>
    public class ProjectionInfo
    {
        private const double Degree = Math.PI / 180;

        public GeographicInfo GeographicInfo { get; set; } = new GeographicInfo();
        public ITransform Transform { get; set; } = new LongLat();
        public double? CentralMeridian { get; set; }
        public double? LatitudeOfOrigin { get; set; }
        public double? lat_ts { get; set; }
        public double ScaleFactor { get; set; } = 1;
        public double? FalseEasting { get; set; }
        public double? FalseNorthing { get; set; }
        public int? Zone { get; set; }
        public bool IsSouth { get; set; }

        public double? Lam0
        {
            get => CentralMeridian * Degree;
            set => CentralMeridian = value / Degree;
        }

        public double? Phi0
        {
            get => LatitudeOfOrigin * Degree;
            set => LatitudeOfOrigin = value / Degree;
        }

        /// <summary>
        /// Reads +proj and its parameters, in any case; words it does not know are ignored. Text
        /// without a known +proj gives an info whose Transform is null.
        /// </summary>
        public static ProjectionInfo FromProj4String(string proj4)
        {
            var info = new ProjectionInfo { Transform = null };
            Spheroid spheroid = info.GeographicInfo.Datum.Spheroid;
            double? a = null, b = null;
            string[] words = (proj4 ?? "").ToLowerInvariant().Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string word in words)
            {
                string[] pair = word.TrimStart('+').Split(new[] { '=' }, 2);
                string value = pair.Length > 1 ? pair[1] : "";
                switch (pair[0])
                {
                    case "proj": info.Transform = CreateTransform(value); break;
                    case "lon_0": info.CentralMeridian = Number(value); break;
                    case "lat_0": info.LatitudeOfOrigin = Number(value); break;
                    case "lat_ts": info.lat_ts = Number(value); break;
                    case "k":
                    case "k_0": info.ScaleFactor = Number(value); break;
                    case "x_0": info.FalseEasting = Number(value); break;
                    case "y_0": info.FalseNorthing = Number(value); break;
                    case "zone": info.Zone = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "south": info.IsSouth = true; break;
                    case "a": a = Number(value); break;
                    case "b": b = Number(value); break;
                    case "r": a = b = Number(value); break;
                    case "ellps":
                    case "datum": SetEllipsoid(spheroid, value); break;
                }
            }
            if (a != null)
            {
                spheroid.EquatorialRadius = a.Value;
                spheroid.PolarRadius = b ?? a.Value;
                spheroid.KnownEllipsoid = spheroid.PolarRadius == a.Value ? Proj4Ellipsoid.Sphere : spheroid.KnownEllipsoid;
            }
            info.Transform?.Init(info);
            return info;
        }

        /// <summary>
        /// 4326, 3857 and the WGS 84 UTM zones 32601-32660 (north) and 32701-32760 (south).
        /// </summary>
        public static ProjectionInfo FromEpsgCode(int code)
        {
            if (code == 4326) return FromProj4String("+proj=longlat +datum=WGS84 +no_defs");
            if (code == 3857) return FromProj4String("+proj=merc +a=6378137 +b=6378137 +lat_ts=0 +lon_0=0 +x_0=0 +y_0=0 +k=1 +units=m +no_defs");
            if (code >= 32601 && code <= 32660) return FromProj4String("+proj=utm +zone=" + (code - 32600) + " +datum=WGS84");
            if (code >= 32701 && code <= 32760) return FromProj4String("+proj=utm +zone=" + (code - 32700) + " +south +datum=WGS84");
            // Any other code throws NotSupportedException in this stub, whereas DotSpatial
            // resolves a far larger set of EPSG codes.
            throw new NotSupportedException("EPSG code " + code + " is not known here");
        }

        private static double Number(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        private static void SetEllipsoid(Spheroid spheroid, string name)
        {
            // Only these three names set the spheroid here; any other ellipsoid or datum name
            // leaves the spheroid as it was, and no datum shift parameters are kept, while
            // DotSpatial knows many more ellipsoids and datums.
            switch (name)
            {
                case "wgs84":
                    spheroid.EquatorialRadius = 6378137;
                    spheroid.PolarRadius = 6356752.314245179;
                    spheroid.KnownEllipsoid = Proj4Ellipsoid.WGS_1984;
                    break;
                case "grs80":
                    spheroid.EquatorialRadius = 6378137;
                    spheroid.PolarRadius = 6356752.314140356;
                    spheroid.KnownEllipsoid = Proj4Ellipsoid.GRS_1980;
                    break;
                case "sphere":
                    spheroid.EquatorialRadius = spheroid.PolarRadius = 6370997;
                    spheroid.KnownEllipsoid = Proj4Ellipsoid.Sphere;
                    break;
            }
        }

        private static ITransform CreateTransform(string name)
        {
            // Only these nine projection names give a transform in this stub, and every other name
            // gives null; DotSpatial implements many more projections.
            switch (name)
            {
                case "longlat":
                case "latlong": return new LongLat();
                case "merc": return new Mercator();
                case "tmerc": return new TransverseMercator();
                case "utm": return new UniversalTransverseMercator();
                case "moll": return new Mollweide();
                case "eqc": return new EquidistantCylindrical();
                case "gall": return new GallStereographic();
                case "cea": return new CylindricalEqualArea();
                case "kav7": return new Kavraisky7();
                default: return null;
            }
        }
    }

    public static class Reproject
    {
        /// <summary>
        /// Converts numPoints x,y pairs of xy in place, from startIndex on; longitude/latitude are
        /// in degrees. Longitudes are not wrapped. A point with no place in either projection
        /// comes back as NaN, NaN. z is left as it is.
        /// </summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            // Each point goes only through an inverse and then a forward projection, and z is
            // never read; unlike DotSpatial, no datum shift is made when the two datums differ.
            for (int i = 2 * startIndex; i < 2 * (startIndex + numPoints); i += 2)
            {
                if (!IsGeographic(source)) source.Transform.Inverse(xy, i);
                if (double.IsNaN(xy[i]) || double.IsNaN(xy[i + 1]))
                {
                    xy[i] = xy[i + 1] = double.NaN;
                    continue;
                }
                if (!IsGeographic(dest)) dest.Transform.Forward(xy, i);
            }
        }

        private static bool IsGeographic(ProjectionInfo info)
        {
            return info.Transform == null || info.Transform is LongLat;
        }
    }
}
