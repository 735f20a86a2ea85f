using DotSpatial.Data;
using DotSpatial.Projections;
using DotSpatial.Topology;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SyviMex.Maproom
{
    public static class ShapefileParser
    {
        /// <summary>
        /// Load a Shapefile from disk. The path is of the file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="targetProjection"></param>
        /// <param name="shiftLon"></param>
        /// <param name="shiftLat"></param>
        /// <returns></returns>
        public static List<MaxShape> LoadShapefile(string filePath, ProjectionInfo targetProjection, 
            double shiftLon, double shiftLat)
        {
            // Proj4 is a string type. Make sure the geometry is set to this type.
            ProjectionInfo sourceProjection = ProjectionInfo.FromProj4String("+proj=longlat +datum=WGS84 +no_defs");

            // Those shifts let the shape start from (0,0)
            double[] arrayDoubleShift = new double[] { shiftLon, shiftLat };
            // This one-element array carries the z value for the single point being reprojected.
            double[] shiftZ = new double[1];

            // This step will alter the content of the arrayDoubleShift array
            Reproject.ReprojectPoints(arrayDoubleShift, shiftZ, sourceProjection, targetProjection, 0, 1);

            // Actual Proj4 trsfm comes later

            // Opening the projection from dotspatial
            IFeatureSet fs = FeatureSet.Open(filePath);

            // Fill the datatable
            fs.FillAttributes();
            Console.WriteLine(fs.ProjectionString);
            Console.WriteLine(fs.ProjectionString);
            // Vertices are read in the file's own projection, while the shift point is always
            // taken as WGS84 longitude and latitude.
            ProjectionInfo inputProjection = ProjectionInfo.FromProj4String(fs.ProjectionString);
            // WGS84 to Web Mercator transform

            // now the File is open and we can access the content
            List<MaxShape> result = new List<MaxShape>();
            // Shapes keep file order here, unlike LoadShapefile2.
            foreach (ShapeRange shapeInfo in fs.ShapeIndices)
            {
                MaxShape maxShape = new MaxShape();
                // The line below will retrieve the recordnumber witch is not the name but shape1, shape2 etc.
                maxShape.name = shapeInfo.RecordNumber.ToString();
                maxShape.type = shapeInfo.ShapeType.ToString();
                // All parts of a shape go into one knot list, so part boundaries are not kept.
                foreach (PartRange part in shapeInfo.Parts)
                {
                    foreach (Vertex vertex in part)
                    {
                        // Each vertex is projected in place and the projected shift is subtracted,
                        // so a vertex at the shift point lands at (0,0); the knot also keeps the
                        // unprojected X and Y.
                        double[] u = new double[] { vertex.X, vertex.Y };
                        double[] v = new double[1];
                        Reproject.ReprojectPoints(u, v, inputProjection, targetProjection, 0, 1);
                        maxShape.knots.Add(new Knot((u[0] - arrayDoubleShift[0]),
                            (u[1] - arrayDoubleShift[1]) , vertex.X, vertex.Y));
                    }
                }
                result.Add(maxShape);
            }
            return result;
        }

        /// <summary>
        /// Returns the attribute table's column captions in column order.
        /// </summary>
        public static string[] GetCaptions(string filePath)
        {
            List<string> result = new List<string>();
            // Opening the projection from dotspatial
            IFeatureSet fs = FeatureSet.Open(filePath);

            // Fill the datatable
            fs.FillAttributes();
            var theTable = fs.DataTable;

            foreach (DataColumn column in theTable.Columns)
            {
                result.Add(column.Caption);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Load a Shapefile from disk. The path is of the file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="targetProjection"></param>
        /// <param name="shiftLon"></param>
        /// <param name="shiftLat"></param>
        /// <returns></returns>
        public static List<MaxShape> LoadShapefile2(string filePath, ProjectionInfo targetProjection,
            double shiftLon, double shiftLat, string theCaption)
        {
            // Opening the projection from dotspatial
            IFeatureSet fs = FeatureSet.Open(filePath);

            // Fill the datatable
            fs.FillAttributes();

            // Proj4 is a string type. Make sure the geometry is set to this type.
            ProjectionInfo sourceProjection = ProjectionInfo.FromProj4String("+proj=longlat +datum=WGS84 +no_defs");

            // Those shifts let the shape start from (0,0)
            double[] arrayDoubleShift = new double[] { shiftLon, shiftLat };
            double[] shiftZ = new double[1];

            // This step will alter the content of the arrayDoubleShift array
            Reproject.ReprojectPoints(arrayDoubleShift, shiftZ, sourceProjection, targetProjection, 0, 1);

            // Actual Proj4 trsfm comes later
            ProjectionInfo inputProjection = ProjectionInfo.FromProj4String(fs.ProjectionString);
            // WGS84 to Web Mercator transform

            // now the File is open and we can access the content
            bool hasCaption = false;
            var theTable = fs.DataTable;

            // Exact, case-sensitive caption match; without one, names fall back to record numbers.
            foreach (DataColumn column in theTable.Columns)
            {
                if (column.Caption == theCaption) hasCaption = true;
            }

            List<MaxShape> result = new List<MaxShape>();
            int numOfRows = fs.NumRows();
            for (int i = 0; i < numOfRows; i++)
            {
                IFeature currentFeature = fs.GetFeature(i);
                MaxShape maxShape = new MaxShape();
                if (hasCaption)
                {
                    maxShape.name = currentFeature.DataRow[theCaption].ToString();
                }
                else
                {
                    maxShape.name = currentFeature.RecordNumber.ToString();
                }
                maxShape.type = currentFeature.FeatureType.ToString();
                // Coordinates holds every vertex of the feature, so multipart features also end up
                // as one flat knot list.
                IList<Coordinate> coordinates = currentFeature.Coordinates;
                foreach (Coordinate vertex in coordinates)
                {
                    double[] u = new double[] { vertex.X, vertex.Y };
                    double[] v = new double[1];
                    Reproject.ReprojectPoints(u, v, inputProjection, targetProjection, 0, 1);
                    maxShape.knots.Add(new Knot((u[0] - arrayDoubleShift[0]),
                        (u[1] - arrayDoubleShift[1]), vertex.X, vertex.Y));
                }
                result.Add(maxShape);
            }
            // Sorted by name as strings, so numeric names order as text: "10" comes before "2".
            return result.OrderBy(o => o.name).ToList();
        }
    }
}
