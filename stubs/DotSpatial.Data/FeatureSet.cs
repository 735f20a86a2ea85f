// Stand-in for the shapefile reading of DotSpatial.Data and DotSpatial.Topology (not served by
// any package registry here), written for this project from ShapefileParser's calls. The file
// itself is read by NetTopologySuite.IO.Esri.Shapefile. Not the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DotSpatial.Topology;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Coordinate = DotSpatial.Topology.Coordinate;

namespace DotSpatial.Topology
{
    /// <summary>
    /// Only X and Y are kept here, whereas DotSpatial's Coordinate also carries Z and M.
    /// </summary>
    public class Coordinate
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace DotSpatial.Data
{
    public enum FeatureType { Unspecified, Point, Line, Polygon, MultiPoint }

    public struct Vertex
    {
        public double X;
        public double Y;
    }

    /// <summary>One part of a shape: a ring, a line or the points.</summary>
    public class PartRange : IEnumerable<Vertex>
    {
        private readonly List<Vertex> vertices;

        public PartRange(IEnumerable<NetTopologySuite.Geometries.Coordinate> coordinates)
        {
            vertices = coordinates.Select(c => new Vertex { X = c.X, Y = c.Y }).ToList();
        }

        public IEnumerator<Vertex> GetEnumerator() => vertices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ShapeRange
    {
        public int RecordNumber { get; set; }
        public ShapeType ShapeType { get; set; }
        public List<PartRange> Parts { get; } = new List<PartRange>();
    }

    public interface IFeature
    {
        DataRow DataRow { get; }
        int RecordNumber { get; }
        FeatureType FeatureType { get; }
        IList<Coordinate> Coordinates { get; }
    }

    public interface IFeatureSet
    {
        DataTable DataTable { get; }
        string ProjectionString { get; }
        List<ShapeRange> ShapeIndices { get; }
        void FillAttributes();
        int NumRows();
        IFeature GetFeature(int index);
    }

    public class Feature : IFeature
    {
        public DataRow DataRow { get; set; }
        public int RecordNumber { get; set; }
        public FeatureType FeatureType { get; set; }
        public IList<Coordinate> Coordinates { get; set; }
    }

    /// <summary>
    /// A shapefile read whole: shapes, their attribute rows and the proj4 text of the .prj beside
    /// the .shp (longitude/latitude when there is none).
    /// </summary>
    public class FeatureSet : IFeatureSet
    {
        private readonly List<Geometry> geometries = new List<Geometry>();
        private readonly List<object[]> attributes = new List<object[]>();
        private readonly List<string> fieldNames = new List<string>();
        private ShapeType shapeType;

        public DataTable DataTable { get; } = new DataTable();
        public string ProjectionString { get; private set; }
        public List<ShapeRange> ShapeIndices { get; } = new List<ShapeRange>();

        public static IFeatureSet Open(string filePath)
        {
            var featureSet = new FeatureSet();
            using (var reader = Shapefile.OpenRead(filePath))
            {
                featureSet.shapeType = reader.ShapeType;
                featureSet.fieldNames.AddRange(reader.Fields.Select(f => f.Name));
                while (reader.Read(out bool deleted))
                {
                    if (deleted) continue;
                    featureSet.geometries.Add(reader.Geometry);
                    featureSet.attributes.Add(reader.Fields.Select(f => f.Value).ToArray());
                }
            }
            for (int i = 0; i < featureSet.geometries.Count; i++)
            {
                var shape = new ShapeRange { RecordNumber = i + 1, ShapeType = featureSet.shapeType };
                Geometry geometry = featureSet.geometries[i];
                for (int g = 0; g < geometry.NumGeometries; g++)
                {
                    if (geometry.GetGeometryN(g) is Polygon polygon)
                    {
                        shape.Parts.Add(new PartRange(polygon.ExteriorRing.Coordinates));
                        foreach (LineString hole in polygon.InteriorRings) shape.Parts.Add(new PartRange(hole.Coordinates));
                    }
                    else shape.Parts.Add(new PartRange(geometry.GetGeometryN(g).Coordinates));
                }
                featureSet.ShapeIndices.Add(shape);
            }
            string prjPath = Path.ChangeExtension(filePath, ".prj");
            featureSet.ProjectionString = File.Exists(prjPath) ? Proj4FromWkt(File.ReadAllText(prjPath)) : Proj4FromWkt("");
            return featureSet;
        }

        /// <summary>A column per .dbf field and a row per record; a second call does nothing.</summary>
        public void FillAttributes()
        {
            if (DataTable.Columns.Count > 0) return;
            // Every column is typed object in this stub, whereas DotSpatial gives each column the
            // .NET type of its .dbf field, such as string or double.
            foreach (string name in fieldNames) DataTable.Columns.Add(name, typeof(object));
            foreach (object[] row in attributes) DataTable.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
        }

        public int NumRows()
        {
            return geometries.Count;
        }

        public IFeature GetFeature(int index)
        {
            return new Feature
            {
                DataRow = DataTable.Rows.Count > index ? DataTable.Rows[index] : null,
                RecordNumber = index + 1,
                FeatureType = GetFeatureType(shapeType),
                Coordinates = geometries[index].Coordinates.Select(c => new Coordinate { X = c.X, Y = c.Y }).ToList()
            };
        }

        private static FeatureType GetFeatureType(ShapeType type)
        {
            string name = type.ToString();
            if (name.StartsWith("MultiPoint")) return FeatureType.MultiPoint;
            if (name.StartsWith("Point")) return FeatureType.Point;
            if (name.StartsWith("PolyLine")) return FeatureType.Line;
            if (name.StartsWith("Polygon")) return FeatureType.Polygon;
            return FeatureType.Unspecified;
        }

        /// <summary>
        /// GEOGCS (or no text) gives WGS 84 longitude/latitude; a PROJCS with Transverse_Mercator
        /// or Mercator gives that projection with its parameters and spheroid.
        /// </summary>
        private static string Proj4FromWkt(string wkt)
        {
            string projection = Regex.Match(wkt, @"PROJECTION\[""([^""]+)""", RegexOptions.IgnoreCase).Groups[1].Value.ToLowerInvariant();
            string proj;
            // This stub turns only geographic text, Transverse Mercator and Mercator into proj4,
            // and throws NotSupportedException for any other PROJCS. DotSpatial's own projection
            // reading accepts many more projections.
            if (!wkt.TrimStart().StartsWith("PROJCS", StringComparison.OrdinalIgnoreCase)) return "+proj=longlat +datum=WGS84 +no_defs";
            else if (projection.StartsWith("transverse_mercator")) proj = "+proj=tmerc";
            else if (projection.StartsWith("mercator")) proj = "+proj=merc";
            else throw new NotSupportedException("Projection " + projection + " is not known here");

            var parameters = new Dictionary<string, string>
            {
                { "central_meridian", "lon_0" }, { "latitude_of_origin", "lat_0" }, { "standard_parallel_1", "lat_ts" },
                { "scale_factor", "k" }, { "false_easting", "x_0" }, { "false_northing", "y_0" }
            };
            foreach (Match parameter in Regex.Matches(wkt, @"PARAMETER\[""([^""]+)""\s*,\s*([-+0-9.eE]+)\]", RegexOptions.IgnoreCase))
            {
                if (parameters.TryGetValue(parameter.Groups[1].Value.ToLowerInvariant(), out string key))
                    proj += " +" + key + "=" + parameter.Groups[2].Value;
            }
            Match spheroid = Regex.Match(wkt, @"SPHEROID\[""[^""]*""\s*,\s*([0-9.eE+]+)\s*,\s*([0-9.eE+]+)", RegexOptions.IgnoreCase);
            if (spheroid.Success)
            {
                double a = double.Parse(spheroid.Groups[1].Value, CultureInfo.InvariantCulture);
                double inverseFlattening = double.Parse(spheroid.Groups[2].Value, CultureInfo.InvariantCulture);
                double b = inverseFlattening == 0 ? a : a * (1 - 1 / inverseFlattening);
                proj += string.Format(CultureInfo.InvariantCulture, " +a={0:R} +b={1:R}", a, b);
            }
            return proj + " +units=m +no_defs";
        }
    }
}
