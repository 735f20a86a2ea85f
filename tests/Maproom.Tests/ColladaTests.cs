/*
 * Writes a one-geometry COLLADA file to a temporary folder and reads it back into triangles,
 * material numbers and vertices. The vertices are read twice: once as stored, and once reprojected
 * from a UTM layer into spherical Mercator, shifted to an origin and scaled.
 */
using System.IO;
using System.Xml;
using SyviMex.Maproom;
using Xunit;

namespace Maproom.Tests
{
    public class ColladaTests
    {
        /// <summary>
        /// Four vertices: (0,0,0), (10,0,0), (10,10,0) and (0,0,8). Each index in &lt;p&gt; appears
        /// twice, so each triangle names three vertices.
        /// </summary>
        private const string Dae = @"<?xml version='1.0' encoding='utf-8'?>
<COLLADA xmlns='http://www.collada.org/2005/11/COLLADASchema' version='1.4.1'>
  <library_geometries>
    <geometry id='building1'>
      <mesh>
        <source id='building1-position'><float_array id='building1-position-array' count='12'>0 0 0 10 0 0 10 10 0 0 0 8</float_array></source>
        <triangles material='material_WallColor' count='1'><p>0 0 1 1 3 3</p></triangles>
        <triangles material='material_RoofColor' count='1'><p>1 1 2 2 3 3</p></triangles>
      </mesh>
    </geometry>
  </library_geometries>
</COLLADA>";

        [Fact]
        public void GeometryBecomesTrianglesWithMaterialIdsAndProjectedVertices()
        {
            using (var folder = new TempFolder())
            {
                string path = folder.Combine("building.dae");
                File.WriteAllText(path, Dae);
                var city = new CyberCity3D();
                XmlNamespaceManager manager = city.GetNamespaceManager(path);
                XmlNodeList geometries = city.GetDaeGeometryNodes(path, manager);
                Assert.Equal(1, geometries.Count);

                int[] materials;
                int[][] triangles = city.GetTriFromGeometry(geometries[0], manager, out materials);
                // Indices come back 1-based: the wall's 0 1 3 becomes 1 2 4, and the roof's 1 2 3
                // becomes 2 3 4. The wall material comes out as 2 and the roof as 1.
                Assert.Equal(new[] { new[] { 1, 2, 4 }, new[] { 2, 3, 4 } }, triangles);
                Assert.Equal(new[] { 2, 1 }, materials);

                double[][] plain = city.GetVertsFromGeometry(geometries[0], manager, false, null, 0, 0, 0, 0, 1, null, null);
                Assert.Equal(new double[] { 0, 0, 8 }, plain[3]);

                // The layer point (500000, 0) in UTM zone 31 is lon 3, lat 0; in spherical Mercator
                // that is x 333958.47, taken off here as the space origin; units are halved.
                var layer = new GeoPoint { x = 500000, y = 0, z = 0 };
                double[][] projected = city.GetVertsFromGeometry(geometries[0], manager, true, layer, 3, 0, 333958.472, 0, 0.5,
                    "+proj=utm +zone=31 +datum=WGS84 +units=m +no_defs", "+proj=merc +a=6378137 +b=6378137 +units=m +no_defs");
                Assert.Equal(0, projected[0][0], 2);
                Assert.Equal(0, projected[0][1], 2);
                // Coordinates are divided by the 0.5 scale, so z 8 gives 16. Vertex 1's 10 m step
                // east gives about 20; the range allows for UTM's 0.9996 scale on its central
                // meridian.
                Assert.Equal(16, projected[3][2], 6);
                Assert.InRange(projected[1][0], 19.9, 20.1);
            }
        }
    }
}
