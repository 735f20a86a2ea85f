/*
 * Writes a small OSM XML file and checks that OsmParser reads its nodes, ways and relations. Node
 * positions are projected into UTM zone 31 while parsing and are moved to the shift point only
 * when ShiftNodes is called. Further checks cover the Overpass query text built for a box with an
 * optional filter, and GetOsmBox, which either downloads a box into a fixed file name or returns
 * an error text. The download check writes the XML it expects into StandIn.DataFolder as osm.xml.
 */
using System.IO;
using SyviMex.Maproom;
using Xunit;

namespace Maproom.Tests
{
    public class OsmTests
    {
        private const string Utm31 = "+proj=utm +zone=31 +datum=WGS84 +units=m +no_defs";

        /// <summary>
        /// Node 1 is tagged and belongs to no way. Way 10 refers to node 99, which is absent, and
        /// closes on node 2. Relation 20 has an outer way, an inner way, an empty-role way and a
        /// node member.
        /// </summary>
        private const string Xml = @"<?xml version='1.0' encoding='UTF-8'?>
<osm version='0.6'>
  <node id='1' lat='51.2170' lon='5.9430'><tag k='amenity' v='bench'/></node>
  <node id='2' lat='51.2175' lon='5.9435'/>
  <node id='3' lat='51.2180' lon='5.9440'/>
  <node id='4' lat='51.2175' lon='5.9445'/>
  <way id='10'><nd ref='2'/><nd ref='3'/><nd ref='4'/><nd ref='99'/><nd ref='2'/><tag k='building' v='yes'/></way>
  <relation id='20'>
    <member type='way' ref='10' role='outer'/><member type='way' ref='11' role='inner'/>
    <member type='way' ref='12' role=''/><member type='node' ref='1' role='label'/>
    <tag k='type' v='multipolygon'/>
  </relation>
</osm>";

        [Fact]
        public void ParsesNodesWaysAndRelationsProjectedAndShiftsTheShiftPointToTheOrigin()
        {
            using (var folder = new TempFolder())
            {
                string path = folder.Combine("map.xml");
                File.WriteAllText(path, Xml);
                var parser = new OsmParser();
                // A second parse starts every table anew.
                parser.ParseOsm(path, Utm31, 5.9435, 51.2175);
                parser.ParseOsm(path, Utm31, 5.9435, 51.2175);

                // Each list holds one id after two parses, so nothing is duplicated. Only node 1,
                // which lies outside every way, counts as solitaire.
                Assert.Equal(new[] { "1" }, parser.getArrSolitaireNodeId());
                Assert.Equal(new[] { "10" }, parser.getArrWayId());
                Assert.Equal(new[] { "20" }, parser.getArrRelationId());
                bool found;
                osmnode bench = parser.getNode("1", out found);
                Assert.True(found);
                Assert.True(bench.HasTags(new[] { "amenity" }));
                // lonOrigin keeps the shift point given to ParseOsm, while x is still the raw UTM
                // easting of about 705 km. So parsing projects the points but does not shift them.
                Assert.Equal(5.9435, bench.geopoint.lonOrigin);
                Assert.InRange(bench.geopoint.x, 700000, 710000);

                // A way keeps only the nodes the file holds, in order.
                osmway way = parser.getWay("10", out found);
                // Node 99 is skipped and the repeated node 2 is kept, so the ring stays closed.
                Assert.Equal(new[] { "2", "3", "4", "2" }, way.arrOsmNode.ConvertAll(n => n.id));
                osmrelation relation = parser.getRelation("20", out found);
                // Members are sorted by role: outer, inner, and an empty role into part. The node
                // member with role label appears in none of the three lists.
                Assert.Equal(new[] { "10" }, relation.outer);
                Assert.Equal(new[] { "11" }, relation.inner);
                Assert.Equal(new[] { "12" }, relation.part);
                // An unknown id returns null and sets found to false instead of throwing.
                Assert.Null(parser.getRelation("21", out found));
                Assert.False(found);

                // Node 2 sits exactly on the shift point, so after shifting it lands on (0, 0) and
                // the other nodes become metres away from it.
                parser.ShiftNodes(5.9435, 51.2175, Utm31, 5.9435, 51.2175);
                osmnode shifted = parser.getNode("2", out found);
                Assert.Equal(0, shifted.geopoint.x, 6);
                Assert.Equal(0, shifted.geopoint.y, 6);
                // 0.0005 degree of latitude north is about 56 m.
                Assert.InRange(parser.getNode("3", out found).geopoint.y, 55, 57);
            }
        }

        [Fact]
        public void OverpassQueryTakesEverythingOneFilterOrAListOfKeys()
        {
            var parser = new OsmParser();
            var box = new SwneD(51.1, 5.5, 51.25, 6);
            // SwneD takes south, west, north and east, and the box is printed in that order. An
            // empty filter selects every node and way in the box, together with the relations that
            // hold them.
            Assert.Equal("http://overpass-api.de/api/interpreter?data=(node(51.1,5.5,51.25,6);rel(bn)->.x;way(51.1,5.5,51.25,6);node(w)->.x;rel(bw););out qt;",
                parser.BuildOverpassQuery(box, ""));

            string filtered = parser.BuildOverpassQuery(box, "building=yes");
            // A key=value filter quotes both parts and collects the ways plus their nodes. It then
            // crops away a hole set before adding the relations of the kept ways.
            Assert.Contains("(way[\"building\"=\"yes\"](51.1,5.5,51.25,6);>;)->.Wcollection;", filtered);
            Assert.EndsWith("(.collection; - .hole;)->.cropped;(.cropped; rel(bw););out qt;", filtered);

            // A comma list is split and trimmed into one set per key. The colon in addr:street
            // becomes an underscore in set names, and the final union gathers every key's cropped
            // set.
            string keys = parser.BuildOverpassQuery(box, "building, addr:street");
            Assert.Contains("(node[\"addr:street\"](51.1,5.5,51.25,6);)->.addr_streetNcollection;", keys);
            Assert.EndsWith("(.buildingcropped; rel(bw);.addr_streetcropped; rel(bw););out qt;", keys);
        }

        [Fact]
        public void OsmBoxIsDownloadedWithItsElementsOnlyOrEndsInTheErrorTextWithoutAQuery()
        {
            using (var folder = new TempFolder())
            {
                var parser = new OsmParser();
                string output;
                // The query text undefined is refused before any request, and the message is
                // returned in output.
                Assert.False(parser.GetOsmBox(folder.Path, new SwneD(51.1, 5.5, 51.25, 6), "undefined", out output));
                Assert.Equal("No osm query specified", output);

                // Node 5 lies outside the box, and so do way 11 and the relation that holds only it.
                File.WriteAllText(Path.Combine(StandIn.DataFolder, "osm.xml"), Xml.Replace("</osm>",
                    "<node id='5' lat='52.5' lon='7'/><way id='11'><nd ref='5'/></way><relation id='21'><member type='way' ref='11' role='outer'/></relation></osm>"));
                Assert.True(parser.GetOsmBox(folder.Path, new SwneD(51.1, 5.5, 51.25, 6), "", out output));
                // On success, output is the path of the downloaded file, which has a fixed name
                // inside the given folder.
                Assert.Equal(Path.Combine(folder.Path, "3dsMaxOSM.xml"), output);
                parser.ParseOsm(output, Utm31, 5.9435, 51.2175);
                Assert.Equal(new[] { "1" }, parser.getArrSolitaireNodeId());
                Assert.Equal(new[] { "10" }, parser.getArrWayId());
                Assert.Equal(new[] { "20" }, parser.getArrRelationId());
                bool found;
                Assert.Null(parser.getNode("5", out found));
            }
        }
    }
}
