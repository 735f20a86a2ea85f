#!/usr/bin/env bash
# Makes the small inputs the README's example lines use, in the folder given (default
# examples/inputs), and serves its www/ folder on http://127.0.0.1:8931 with python3's http.server;
# starts the stand-in for the servers named in the code (stubs/services) on 127.0.0.1:8932 with the
# data folder services/, and trusts its certificate in the Mono store under config/.
# Run it after building: it loads the built library for the Crypto of the permission set.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/inputs}"
bin="$here/ScriptHost/bin/Debug/net48"
mkdir -p "$out/www/dem" "$out/cache/SRTM3" "$out/session" "$out/services/YOUR_AIRTABLE_BASE_ID" "$out/services/YOUR_AIRTABLE_PERMISSION_BASE_ID"
cd "$out"

# Tiles of zoom 12 around lon 5.94, lat 51.22 (and the 1/0/0 tile the source test asks for), each
# one colour made from its x and y; two SRTM3 tiles of synthetic heights, one in the cache and one
# zipped on the server; a shapefile; the permission sets, encrypted with the library's own Crypto.
csharp -r:System.Drawing -r:System.IO.Compression -r:System.IO.Compression.FileSystem -r:"$bin/Maproom.dll" -r:"$bin/NetTopologySuite.dll" \
  -r:"$bin/NetTopologySuite.Features.dll" -r:"$bin/NetTopologySuite.IO.Esri.Shapefile.dll" <<'EOF'
using System.Drawing; using System.Drawing.Imaging; using System.IO; using System.IO.Compression;
using NetTopologySuite.Features; using NetTopologySuite.Geometries; using NetTopologySuite.IO.Esri;
Action<int, int, int> tile = (z, x, y) => {
    Directory.CreateDirectory("www/" + z + "/" + x);
    using (var b = new Bitmap(256, 256)) using (var g = Graphics.FromImage(b)) {
        g.Clear(Color.FromArgb((x * 37) % 256, (y * 53) % 256, 90));
        g.DrawRectangle(Pens.White, 0, 0, 255, 255);
        b.Save("www/" + z + "/" + x + "/" + y + ".png", ImageFormat.Png);
    }
};
tile(1, 0, 0);
for (int x = 2113; x <= 2117; x++) for (int y = 1365; y <= 1369; y++) tile(12, x, y);
Action<string, int> hgt = (path, lon) => {
    var bytes = new byte[1201 * 1201 * 2];
    for (int r = 0; r < 1201; r++) for (int c = 0; c < 1201; c++) {
        int h = 20 + (1200 - r) / 10 + (lon - 5) * 120 + c / 10;   // rises to the north and east
        bytes[(r * 1201 + c) * 2] = (byte)(h >> 8); bytes[(r * 1201 + c) * 2 + 1] = (byte)h;
    }
    File.WriteAllBytes(path, bytes);
};
hgt("cache/SRTM3/N51E005.hgt", 5);
hgt("N51E006.hgt", 6);
File.Delete("www/dem/N51E006.hgt.zip");
using (var zip = ZipFile.Open("www/dem/N51E006.hgt.zip", ZipArchiveMode.Create)) zip.CreateEntryFromFile("N51E006.hgt", "N51E006.hgt");
File.Delete("N51E006.hgt");
var f = new GeometryFactory();
Func<double, double, string, Feature> square = (lon, lat, name) => new Feature(f.CreatePolygon(new[] {
    new Coordinate(lon, lat), new Coordinate(lon, lat + 0.01), new Coordinate(lon + 0.01, lat + 0.01), new Coordinate(lon + 0.01, lat), new Coordinate(lon, lat) }),
    new AttributesTable { { "NAME", name }, { "HEIGHT", 12 } });
Shapefile.WriteAllFeatures(new[] { square(5.94, 51.21, "Town hall"), square(5.96, 51.22, "Church") }, "shapes.shp",
    "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]");
var sets = "[{\"id\":\"rec1\",\"accountname\":\"free\",\"description\":\"Free account\",\"rastersize\":4,\"rasterprovider\":[{\"id\":\"rp1\",\"name\":\"OSMmapnik\",\"zoomlow\":1,\"zoomhigh\":18,\"isdem\":false}],\"preset\":[],\"projection\":[],\"newlayer\":[],\"osmlimit\":[]},{\"id\":\"rec2\",\"accountname\":\"pro\",\"description\":\"Pro account\",\"rastersize\":64,\"rasterprovider\":[{\"id\":\"rp1\",\"name\":\"OSMmapnik\"},{\"id\":\"rp2\",\"name\":\"Mapbox terrain\",\"isdem\":true}]}]";
File.WriteAllBytes("cache/AllEncryptedPermissionSet.pms", new SyviMex.Maproom.Crypto().Encrypt(sets, "<PERMISSIONS_PASSWORD>"));
File.Copy("cache/AllEncryptedPermissionSet.pms", "www/permissions.pms", true);
EOF

cat > osm.xml <<'EOF'
<?xml version="1.0" encoding="UTF-8"?>
<osm version="0.6">
  <node id="1" lat="51.2170" lon="5.9430"><tag k="amenity" v="bench"/></node>
  <node id="2" lat="51.2175" lon="5.9435"/>
  <node id="3" lat="51.2180" lon="5.9440"/>
  <node id="4" lat="51.2175" lon="5.9445"/>
  <way id="10"><nd ref="2"/><nd ref="3"/><nd ref="4"/><nd ref="2"/><tag k="building" v="yes"/></way>
  <relation id="20"><member type="way" ref="10" role="outer"/><tag k="type" v="multipolygon"/></relation>
</osm>
EOF

cat > building.dae <<'EOF'
<?xml version="1.0" encoding="utf-8"?>
<COLLADA xmlns="http://www.collada.org/2005/11/COLLADASchema" version="1.4.1">
  <library_geometries>
    <geometry id="building1">
      <mesh>
        <source id="building1-position">
          <float_array id="building1-position-array" count="12">0 0 0 10 0 0 10 10 0 0 0 8</float_array>
        </source>
        <triangles material="material_WallColor" count="1"><p>0 0 1 1 3 3</p></triangles>
        <triangles material="material_RoofColor" count="1"><p>1 1 2 2 3 3</p></triangles>
      </mesh>
    </geometry>
  </library_geometries>
</COLLADA>
EOF

cat > www/bing.xml <<'EOF'
<?xml version="1.0" encoding="utf-8"?>
<Response xmlns="http://schemas.microsoft.com/search/local/ws/rest/v1">
  <StatusCode>200</StatusCode>
  <ResourceSets><ResourceSet><Resources><ImageryMetadata>
    <ImageUrl>http://127.0.0.1:8931/bing/{subdomain}/{quadkey}.jpeg</ImageUrl>
    <ImageUrlSubdomains><string>t0</string><string>t1</string></ImageUrlSubdomains>
    <ImageWidth>256</ImageWidth><ImageHeight>256</ImageHeight><ZoomMin>1</ZoomMin><ZoomMax>19</ZoomMax>
  </ImageryMetadata></Resources></ResourceSet></ResourceSets>
</Response>
EOF

echo '<kml xmlns="http://www.opengis.net/kml/2.2"><Placemark><Point><coordinates>5.9435,51.2175</coordinates></Point></Placemark></kml>' > building.kml

# The table service's records: the permission base's tables, linked by record id, and the app base's
# packages and permission sets (the newest one release above the cached set, which has none yet).
cd services/YOUR_AIRTABLE_PERMISSION_BASE_ID
echo '[{"id":"at1","fields":{"text":"OpenStreetMap contributors"}}]' > attribution.json
echo '[{"id":"rp1","fields":{"name":"OSMmapnik","zoomlow":1,"zoomhigh":18,"isdem":false,"attribution":["at1"]}},
 {"id":"rp2","fields":{"name":"Mapbox terrain","zoomlow":1,"zoomhigh":15,"isdem":true,"attribution":[]}}]' > rasterprovider.json
echo '[{"id":"pr1","fields":{"name":"Roads","tag":"highway"}},{"id":"pr2","fields":{"name":"Buildings","tag":"building"}}]' > preset.json
echo '[{"id":"pj1","fields":{"title":"UTM","projectionname":"utm"}},
 {"id":"pj2","fields":{"title":"Mercator","projectionname":"mercator","centralmeridian":0,"centralmeridian static":true}}]' > projection.json
echo '[{"id":"nl1","fields":{"name":"Buildings"}}]' > newlayer.json
echo '[{"id":"ol1","fields":{"name":"Small box","maxedge":2000,"querytype":"box"}}]' > osmlimit.json
echo '[{"id":"ac1","fields":{"name":"free","description":"Free account","rastersize":4,"rasterprovider":["rp1"],"preset":["pr1"],"projection":["pj1"],"newlayer":[],"osmlimit":["ol1"]}},
 {"id":"ac2","fields":{"name":"pro","description":"Pro account","rastersize":64,"rasterprovider":["rp1","rp2"],"preset":["pr1","pr2"],"projection":["pj1","pj2"],"newlayer":["nl1"],"osmlimit":["ol1"]}}]' > accounts.json
cd ../YOUR_AIRTABLE_BASE_ID
echo '[{"id":"pk1","fields":{"package_id":"maproom-2.0","release":1,"url":"http://127.0.0.1:8931/maproom-2.0.zip"}},
 {"id":"pk2","fields":{"package_id":"maproom-2.1","release":2,"url":"http://127.0.0.1:8931/maproom-2.1.zip","notes":"newest"}}]' > Packages.json
echo '[{"id":"ps1","fields":{"permissionset_id":"permissions-1","release":1,"url":"http://127.0.0.1:8931/permissions.pms"}}]' > Permissionsets_64.json
cd ../..
# The OSM server's data: osm.xml's area and a building further east, outside the example's box.
sed 's|</osm>|  <node id="5" lat="51.2150" lon="5.9700"/><node id="6" lat="51.2155" lon="5.9705"/><node id="7" lat="51.2150" lon="5.9710"/>\n  <way id="11"><nd ref="5"/><nd ref="6"/><nd ref="7"/><nd ref="5"/><tag k="building" v="yes"/></way>\n</osm>|' osm.xml > services/osm.xml

if ! (exec 3<>/dev/tcp/127.0.0.1/8931) 2>/dev/null; then
  nohup python3 -m http.server 8931 --bind 127.0.0.1 --directory "$out/www" >/dev/null 2>&1 &
  echo "serving $out/www on http://127.0.0.1:8931/ (pid $!)"
  sleep 1
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/8932) 2>/dev/null; then
  nohup python3 "$here/../stubs/services/standin.py" 8932 "$out/services" >/dev/null 2>&1 &
  echo "service stand-in on 127.0.0.1:8932 (pid $!)"
  for i in 1 2 3 4 5 6 7 8 9 10; do (exec 3<>/dev/tcp/127.0.0.1/8932) 2>/dev/null && break; sleep 1; done
fi
XDG_CONFIG_HOME="$out/config" cert-sync --quiet --user "$out/services/standin.pem"
echo "inputs in $out"
