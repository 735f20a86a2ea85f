/*
 * Reads building meshes from COLLADA (.dae) XML. A namespace manager binds the prefix "dae" to the
 * root namespace, geometry nodes are selected with it, and each geometry yields a triangle list
 * with per-triangle material codes plus a vertex list. Triangle indices are shifted to start at 1.
 * Vertices can be reprojected from a UTM system into a target system, then offset and scaled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace SyviMex.Maproom
{
    public class CyberCity3D
    {
        public XmlNamespaceManager GetNamespaceManager(string xmlPath)
        {
            XmlDocument xd = new XmlDocument();
            xd.Load(xmlPath);
            XmlNamespaceManager mgr = new XmlNamespaceManager(xd.NameTable);
            // XPath does not match default-namespace elements by bare name, so the root namespace
            // needs a prefix to be queried.
            mgr.AddNamespace("dae", xd.DocumentElement.NamespaceURI);
            return mgr;
        }
        public XmlNodeList GetDaeGeometryNodes(string daePath, XmlNamespaceManager mgr)
        {
            XmlDocument xd = new XmlDocument();
            // The file is loaded again independently, and the manager from GetNamespaceManager
            // only supplies the namespace URI.
            xd.Load(daePath);
            return xd.SelectNodes("//dae:library_geometries/dae:geometry", mgr);
        }

        public int[][] GetTriFromGeometry(XmlNode geometryNode, XmlNamespaceManager mgr, out int[] arrMtlId)
        {
            List<int[]> vec = new List<int[]>();
            List<int> mtlIdVec = new List<int>(); //2 = building; 1 = roof
            XmlNodeList trgNodes = geometryNode.SelectNodes("dae:mesh/dae:triangles", mgr);
            for (int i = 0; i < trgNodes.Count; i++)
            {
                int count = int.Parse(trgNodes[i].Attributes["count"].Value);
                int MtlId = 2;
                if (trgNodes[i].Attributes["material"].Value == "material_RoofColor") MtlId = 1;
                XmlNode pNode = trgNodes[i].SelectSingleNode("dae:p", mgr);
                // A null separator array splits on any whitespace, and empty entries are dropped.
                string[] vals = pNode.InnerText.Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
                List<int> vertexIndices = new List<int>();
                // Taking every second value keeps the first index of each pair in p, so two index
                // values are expected per triangle corner.
                for (int j = 0; j < vals.Length; j += 2)
                {
                    vertexIndices.Add(int.Parse(vals[j]));
                }
                int k = 0;
                for (int j = 0; j < count; j++)
                {
                    int[] vertexIndex = new int[3];
                    for (int l = 0; l < 3; l++, k++)
                    {
                        // Adding 1 makes the indices one-based. For p "4 0 5 1 6 2" the kept
                        // indices are 4, 5, 6, and the triangle is [5, 6, 7].
                        vertexIndex[l] = vertexIndices[k] + 1;
                    }
                    vec.Add(vertexIndex);
                    mtlIdVec.Add(MtlId);
                }
            }
            // The two arrays stay parallel: entry i of arrMtlId is the material code of triangle
            // i.
            arrMtlId = mtlIdVec.ToArray();
            return vec.ToArray();
        }


        public void ProjectVerts(ref double[][] arrVert, GeoPoint layerPoint,
            double lonOrigin, double latOrigin, double spaceX, double spaceY,
            double unitConversionFactor, string proj4Utm, string proj4Target)
        {
            ProjectionLibrary projlib = new ProjectionLibrary();
            for (int i = 0; i < arrVert.Length; i++)
            {
                var checkpoint = new GeoPoint();
                // The layer point is added first, so each vertex is in absolute UTM coordinates
                // before the inverse projection.
                checkpoint.x = arrVert[i][0] + layerPoint.x;
                checkpoint.y = arrVert[i][1] + layerPoint.y;
                checkpoint.z = arrVert[i][2] + layerPoint.z;
                checkpoint.lonOrigin = lonOrigin;
                checkpoint.latOrigin = latOrigin;
                // WGS84 longitude/latitude serves as the common system between the UTM definition
                // and the target definition.
                projlib.inverseProjection(ref checkpoint, proj4Utm, "+proj=longlat +datum=WGS84 +no_defs");
                projlib.ForwardProjection(ref checkpoint, "+proj=longlat +datum=WGS84 +no_defs", proj4Target);
                // Subtracting spaceX and spaceY makes the result relative to that origin. Dividing
                // by unitConversionFactor then converts units, and arrVert is overwritten in
                // place.
                checkpoint.x -= spaceX;
                checkpoint.y -= spaceY;
                arrVert[i][0] = checkpoint.x / unitConversionFactor;
                arrVert[i][1] = checkpoint.y / unitConversionFactor;
                arrVert[i][2] = checkpoint.z / unitConversionFactor;
            }
        }

        public double[][] GetVertsFromGeometry(XmlNode geometryNode, XmlNamespaceManager mgr,
          bool doProject, GeoPoint layerPoint, double lonOrigin, double latOrigin,
          double spaceX, double spaceY,
          double unitConversionFactor, string proj4Utm, string proj4Target)
        {
            string geometryId = geometryNode.Attributes["id"].Value;
            // Only the float_array whose id is the geometry id plus "-position-array" is read. A
            // geometry without one gives a null sourceNode, and the next line throws.
            string xpathQry = string.Format("dae:mesh/dae:source/dae:float_array[@id='{0}-position-array']", geometryId);
            XmlNode sourceNode = geometryNode.SelectSingleNode(xpathQry, mgr);
            string[] vals = sourceNode.InnerText.Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
            List<float> pos = new List<float>();
            foreach (string s in vals)
            {
                // Invariant culture keeps "1.5" parsing the same on machines whose locale uses a
                // decimal comma.
                pos.Add(float.Parse(s, CultureInfo.InvariantCulture));
            }
            List<double[]> vec = new List<double[]>();
            // Integer division groups the values in threes as x, y, z, so up to two trailing
            // values are ignored; for example, 7 values give 2 vertices.
            int count = pos.Count / 3;
            int j = 0;
            for (int i = 0; i < count; i++)
            {
                double[] vertex = new double[3];
                for (int k = 0; k < 3; k++, j++)
                {
                    vertex[k] = pos[j];
                }
                vec.Add(vertex);
            }
            double[][] arrVert = vec.ToArray();
            if (doProject)
            {
                ProjectVerts(ref arrVert, layerPoint, lonOrigin, latOrigin, spaceX, spaceY, unitConversionFactor, proj4Utm, proj4Target);
            }
            return arrVert;
        }




    }
}
