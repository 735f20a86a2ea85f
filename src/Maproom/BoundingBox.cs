/*
 * Finds which web-map tiles at a zoom level cover a rectangle given by a lon/lat center and a
 * width and height in target-projection units. GetTileGridFromArea samples an ever finer grid
 * across the projected rectangle, reprojects the points to lon/lat, maps each to a tile index, and
 * stops once the tile set settles. SampleBoundingBoxEdges walks the four edges to find their
 * lon/lat extremes. Both need the projection objects that only the five-argument constructor
 * creates. Static helpers turn a lon/lat box into tile indexes and a tile box into pixel bounds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DotSpatial.Projections;

namespace SyviMex.Maproom {
    public class BoundingBox {
        /// <summary>
        /// Created only by the five-argument constructor and used by the projecting methods, so it
        /// is null after the empty constructor.
        /// </summary>
        ProjectionLibrary projection {
            get; set;
        }
        public double width {
            get; set;
        }
        public double height {
            get; set;
        }
        public string targetProjection {
            get; set;
        }
        public string sourceProjection {
            get; set;
        }
        public ProjectionInfo pTarget {
            get; set;
        }
        /// <summary>
        /// swneXY and swneLonLat are rewritten on every refinement pass of GetTileGridFromArea, so
        /// afterwards they hold the projected and lon/lat bounds of the last sampled grid.
        /// </summary>
        public SwneD swneXY {
            get; set;
        }
        public SwneD swneLonLat {
            get; set;
        }
        /// <summary>
        /// Neither constructor sets this, so it stays 0 until a caller assigns it;
        /// ProjectBoundingBox passes it on as the zoom level.
        /// </summary>
        public int zoomlevel {
            get; set;
        }

        public GeoPoint bboxCenter {
            get; set;
        }
        public GeoPoint bboxS {
            get; set;
        }
        public GeoPoint bboxN {
            get; set;
        }
        public GeoPoint bboxE {
            get; set;
        }
        public GeoPoint bboxW {
            get; set;
        }

        public BoundingBox() {
        }

        public BoundingBox(GeoPoint _bboxCenter, string _targetProjection, string _sourceProjection,
                double _width, double _height) {
            projection = new ProjectionLibrary();
            swneXY = new SwneD();
            swneLonLat = new SwneD();
            width = _width;
            height = _height;
            bboxCenter = _bboxCenter;
            targetProjection = _targetProjection;
            sourceProjection = _sourceProjection;
            // Parsed once here; GetTileGridFromArea reads its Proj4Name for the latitude limits
            // and its CentralMeridian for world maps.
            pTarget = ProjectionInfo.FromProj4String(targetProjection);
        }

        public GeoPoint ClipGeopointLat(GeoPoint thePoint, double maxLat = 90, double minLat = -90) {
            // Double.Equals treats NaN as equal to NaN, unlike ==, so this detects a NaN latitude.
            // The sign of the projected y picks the pole: y = -3 gives minLat.
            if(Double.NaN.Equals(thePoint.lat)) {
                if(thePoint.y < 0)
                    thePoint.lat = minLat;
                else
                    thePoint.lat = maxLat;
            }
            return thePoint;
        }
        /// <summary>
        /// https://developers.google.com/maps/documentation/javascript/coordinates
        /// https://stackoverflow.com/questions/13274086/converting-latitude-and-longitude-to-world-coordinates
        /// </summary>
        /// <param name="bboxCenter"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="zoomlevel"></param>
        /// <returns></returns>
        public CoordinateGrid<GeoPoint> GetTileGridFromArea(GeoPoint bboxCenter, double width,
                double height, int zoomlevel) {
            // A copy of the center in lon/lat, projected further down so that its x and y become
            // the rectangle's middle in target units. The parameter bboxCenter hides the property
            // of that name, so later reads of bboxCenter in this method use the caller's
            // unprojected point.
            GeoPoint firstBbo = new GeoPoint(bboxCenter.lon, bboxCenter.lat);
            CoordinateGrid<GeoPoint> gridTileIndex = new CoordinateGrid<GeoPoint>(zoomlevel);

            // X holds the lowest and Y the highest usable latitude in degrees for this projection,
            // e.g. 85.05113 for merc.
            PointD maxLatMetric = GetLatRange(pTarget.Transform.Proj4Name);

            // An extent of 20,000,000 units or more on either side is handled as a whole-world
            // map. Zoom is capped at 6, the height is made huge so the clip below trims it to the
            // projection's full latitude range, and the width becomes the full east-west span.
            if(width >= 20000000 || height >= 20000000) {
                gridTileIndex.Worldmap = true;
                if(zoomlevel > 6) {
                    zoomlevel = 6;
                    gridTileIndex.SetExtremes(zoomlevel);
                }
                height = 200000000;
                // determine width
                firstBbo.lon = pTarget.CentralMeridian ?? firstBbo.lon;
                firstBbo.lat = 0;
                // A point 180 degrees east of the central meridian on the equator projects to the
                // map's east edge, so twice its absolute x is the map width; a missing
                // CentralMeridian counts as 0 here. For Mercator centered on 0 this gives about
                // 40,075,016.
                GeoPoint seOfCenter = new GeoPoint(pTarget.CentralMeridian.GetValueOrDefault() + 180, 0);
                projection.ForwardProjection(ref seOfCenter, sourceProjection, targetProjection);
                width = Math.Abs(seOfCenter.x) * 2;

            }
            projection.ForwardProjection(ref firstBbo, sourceProjection, targetProjection);
            // Stores the projected center on the instance, replacing the value the constructor
            // set.
            this.bboxCenter = firstBbo;
            // mercator greatest distance from 0 is 20037508.34 meters
            GeoPoint maxLatBbo = new GeoPoint(bboxCenter.lon, maxLatMetric.Y);
            projection.ForwardProjection(ref maxLatBbo, sourceProjection, targetProjection);
            // Limits the height to twice the projected y of the highest usable latitude, the full
            // north-south size of the map; a world-map height of 200,000,000 shrinks to that size.
            if(height > maxLatBbo.y * 2)
                height = maxLatBbo.y * 2;

            // calculate bbox top-left(NW) coordinate(BBO! Bounding box origin)
            GeoPoint bbo = new GeoPoint {
                x = firstBbo.x - width / 2,
                y = firstBbo.y + height / 2
            };

            // Each pass doubles the samples per side, so at most 21 passes run, and the breaks at
            // the end of the loop can stop it sooner.
            int iterations = 20;

            int lastTileCount = 0;
            for(int it = 0; it <= iterations; it++) {
                // n cells per side give n + 1 sample points per row and per column: pass 0 samples
                // only the four corners, and pass 3 samples a 9 × 9 grid.
                int n = (int)Math.Pow(2, it);

                // create a grid of size Math.pow(2,it)+1, for example it==4 results in 17x17 tiles
                double colDist = width / n;
                double rowDist = height / n;
                // Points are stored flat as x,y pairs, so pass 2 (n = 4) needs 25 points, which is
                // 50 doubles in each array.
                int arraySize = (n + 1) * (n + 1);
                double[] xyPoints = new double[arraySize * 2];
                // Keeps the projected coordinates, since the reprojection below writes lon/lat
                // over xyPoints in place.
                double[] tempXyPoints = new double[arraySize * 2];
                double[] z = new double[arraySize];

                Array.Clear(z, 0, arraySize); // no z values
                int i = 0;
                for(int row = 0; row <= n; row++) {
                    for(int col = 0; col <= n; col++, i += 2) {
                        xyPoints[i] = bbo.x + col * colDist;
                        xyPoints[i + 1] = bbo.y - row * rowDist;
                        tempXyPoints[i] = bbo.x + col * colDist;
                        tempXyPoints[i + 1] = bbo.y - row * rowDist;
                    }
                }

                // Reprojection goes from target to source, turning the sampled projected points
                // back into longitude and latitude.
                ProjectionInfo target = ProjectionInfo.FromProj4String(targetProjection);
                ProjectionInfo source = ProjectionInfo.FromProj4String(sourceProjection);

                DotSpatial.Projections.Reproject.ReprojectPoints(xyPoints, z, target, source, 0, arraySize);

                // Bounding box lon/lat
                i = 0;
                for(int offset = 0; offset < arraySize; offset++, i += 2) {
                    // Brings a longitude just outside −180…180 back into range with one shift of
                    // 360, e.g. 185 becomes −175. Comparisons with NaN are false, so NaN values
                    // pass through unchanged to the checks below.
                    if(xyPoints[i] < -180)
                        xyPoints[i] += 360;
                    if(xyPoints[i] > 180)
                        xyPoints[i] -= 360;

                    // A NaN here is replaced using the sign of the point's projected coordinate,
                    // which picks the pole for latitude or the ±180 meridian for longitude.
                    if(double.IsNaN(xyPoints[i + 1]))
                        xyPoints[i + 1] = tempXyPoints[i + 1] >= 0 ? 90 : -90;
                    if(double.IsNaN(xyPoints[i]))
                        xyPoints[i] = tempXyPoints[i] >= 0 ? 180 : -180;

                    GeoPoint t = new GeoPoint {
                        lon = xyPoints[i],
                        lat = xyPoints[i + 1],
                        x = tempXyPoints[i],
                        y = tempXyPoints[i + 1]
                    };

                    int tilePixelX, tilePixelY;
                    // Lon/lat becomes global pixel coordinates at this zoom and then the tile
                    // holding that pixel; the grid stores the point under that tile column and
                    // row.
                    TileSystem.LatLongToPixelXY(t.lat, t.lon, zoomlevel, out tilePixelX, out tilePixelY);
                    int tileIndexX, tileIndexY;
                    TileSystem.PixelXYToTileXY(tilePixelX, tilePixelY, out tileIndexX, out tileIndexY);

                    gridTileIndex.AddValue((uint)tileIndexX, (uint)tileIndexY, t);
                }

                // minimum rectangle covering tile - lon/lat
                swneLonLat.s = Double.MaxValue;
                swneLonLat.w = Double.MaxValue;
                swneLonLat.n = Double.MinValue;
                swneLonLat.e = Double.MinValue;

                for(int xi = 0, yi = 1; yi < xyPoints.Length; xi += 2, yi += 2) {
                    if(xyPoints[xi] < swneLonLat.w)
                        swneLonLat.w = xyPoints[xi];
                    if(xyPoints[xi] > swneLonLat.e)
                        swneLonLat.e = xyPoints[xi];
                    if(xyPoints[yi] < swneLonLat.s)
                        swneLonLat.s = xyPoints[yi];
                    if(xyPoints[yi] > swneLonLat.n)
                        swneLonLat.n = xyPoints[yi];
                }

                // minimum rectangle covering tile - XY (metric, mercator)
                swneXY.s = Double.MaxValue;
                swneXY.w = Double.MaxValue;
                swneXY.n = Double.MinValue;
                swneXY.e = Double.MinValue;
                for(int xi = 0, yi = 1; yi < tempXyPoints.Length; xi += 2, yi += 2) {
                    if(tempXyPoints[xi] < swneXY.w)
                        swneXY.w = tempXyPoints[xi];
                    if(tempXyPoints[xi] > swneXY.e)
                        swneXY.e = tempXyPoints[xi];
                    if(tempXyPoints[yi] < swneXY.s)
                        swneXY.s = tempXyPoints[yi];
                    if(tempXyPoints[yi] > swneXY.n)
                        swneXY.n = tempXyPoints[yi];
                }

                // Once a pass yields the same tile count as the pass before and the grid is past
                // the coarse stage (zoom above 4 or pass above 4), the search stops in two cases.
                // It stops when the columns form one range, or when they form two ranges, one
                // starting at column 0 and one ending at the grid's east extreme, in which case it
                // first sets Antipodal. Independently, more than 4096 tiles always ends the loop.
                int addingTileCount = gridTileIndex.Count();
                if(addingTileCount == lastTileCount) {
                    if(zoomlevel > 4 || it > 4) {
                        Dictionary<uint, uint[]> ranges = gridTileIndex.GetColumnRanges();
                        if(ranges.Count == 1) {
                            break;
                        } else if(ranges.Count == 2 && ranges[0].First() == 0 && ranges[1].Last() == gridTileIndex.Extremes().e) {
                            gridTileIndex.Antipodal = true;
                            break;
                        }
                    }
                } else {
                    // keep track of last iteration's tilecount
                    lastTileCount = addingTileCount;
                }

                // if we're up to really many tiles, there's a good chance something here is off
                // handle worldmap on >zoomlevel 6 before this
                if(addingTileCount > 4096)
                    break;
            }
            // For world maps requested above zoom 6, the tile indexes here are computed at zoom 6,
            // not at the requested level.
            return gridTileIndex;
        }

        /// <summary>
        /// Walks the four edges of the projected rectangle at 11 points each, 44 in all: S from
        /// west to east, E from south to north, N from east to west and W from north to south,
        /// converting each point back towards lon/lat.
        /// </summary>
        public void SampleBoundingBoxEdges(GeoPoint bboxCenter, double width, double height) {
            GeoPoint firstBbo = new GeoPoint(bboxCenter.lon, bboxCenter.lat);
            projection.ForwardProjection(ref firstBbo, sourceProjection, targetProjection);
            // Overwrites the instance center with the projected point, as GetTileGridFromArea
            // does.
            this.bboxCenter = firstBbo;

            int iter = 10;
            // Ten steps per edge, so a width of 1000 gives 100 units between samples.
            double colDist = width / iter;
            double rowDist = height / iter;

            List<GeoPoint> tempXyPoints = new List<GeoPoint>();

            for(int col = 0; col <= iter; col++) {
                GeoPoint t = new GeoPoint();
                // S:
                t.x = firstBbo.x - width / 2 + col * colDist;
                t.y = firstBbo.y - height / 2;
                projection.inverseProjection(ref t, targetProjection, sourceProjection);
                tempXyPoints.Add(t);

                // E:
                GeoPoint u = new GeoPoint();
                u.x = firstBbo.x + width / 2;
                u.y = firstBbo.y - height / 2 + col * rowDist;
                projection.inverseProjection(ref u, targetProjection, sourceProjection);
                tempXyPoints.Add(u);

                // N:
                GeoPoint v = new GeoPoint();
                v.x = firstBbo.x + width / 2 - col * colDist;
                v.y = firstBbo.y + height / 2;
                projection.inverseProjection(ref v, targetProjection, sourceProjection);
                tempXyPoints.Add(v);

                // W:
                GeoPoint w = new GeoPoint();
                w.x = firstBbo.x - width / 2;
                w.y = firstBbo.y + height / 2 - col * rowDist;
                projection.inverseProjection(ref w, targetProjection, sourceProjection);
                tempXyPoints.Add(w);

            }

            // When converting to latitude, longitude when wrapping around date line,
            // the value will also wrap boundaries
            // e.g. from 179.99999999 degrees the result will be -179.00000000

            for(int i = 0; i < tempXyPoints.Count(); i++) {
                // clipping NaN's outside non-antemeridian pretty maps
                tempXyPoints[i] = ClipGeopointLat(tempXyPoints[i]);

                // handling NaN's caused by being outside a square map, like azimuthal.
                // assuming this is the result of being close to the antemeridian.
                if(tempXyPoints[i].x <= firstBbo.x && tempXyPoints[i].lon > firstBbo.lon
                        && GetLonDelta(firstBbo.lon, tempXyPoints[i].lon) >= 180) {
                    // A point west of the center in projected x but with a longitude 180 or more
                    // greater has wrapped across the antimeridian, so it is moved down by 360.
                    tempXyPoints[i].lon -= 360;
                }

                if(tempXyPoints[i].x >= firstBbo.x && tempXyPoints[i].lon < firstBbo.lon
                        && GetLonDelta(firstBbo.lon, tempXyPoints[i].lon) >= 180) {
                    // Mirror case: a point east of the center with a longitude 180 or more lower
                    // is moved up by 360. For example, a center at 170 and a point at −175 differ
                    // by 345, so the point becomes 185.
                    tempXyPoints[i].lon += 360;
                }
            }

            // The extremes are taken after the shifts, so bboxE can exceed 180 and bboxW can drop
            // below −180 when the box spans the antimeridian.
            bboxS = tempXyPoints.OrderBy(o => o.lat).First();
            bboxN = tempXyPoints.OrderBy(o => o.lat).Last();
            bboxE = tempXyPoints.OrderBy(o => o.lon).Last();
            bboxW = tempXyPoints.OrderBy(o => o.lon).First();

            Console.WriteLine("bbox edges");
            Console.WriteLine("S {0}", bboxS.lat);
            Console.WriteLine("W {0}", bboxW.lon);
            Console.WriteLine("N {0}", bboxN.lat);
            Console.WriteLine("E {0}", bboxE.lon);
        }
        /// <summary>
        /// Plain absolute difference with no wrap-around: 170 and −175 give 345, and equal inputs
        /// give 0.
        /// </summary>
        public double GetLonDelta(double lon1, double lon2) {
            double offset = 0;

            if(lon1 < lon2) {
                offset = lon2 - lon1;
            }

            if(lon1 > lon2) {
                offset = lon1 - lon2;
            }
            return offset;
        }
        public static PointD GetLatRange(string projectionName) {
            // if square, return range as point
            PointD latLimits = new PointD(-90, 90);

            // The keys are proj4 projection names. merc and gall stop at ±85.05113, moll stops at
            // ±89, and any other name, tmerc included, gets the full ±90.
            switch(projectionName) {
                case "merc":
                case "gall":
                    latLimits.X = -85.05113;
                    latLimits.Y = 85.05113;
                    break;
                case "moll":
                    latLimits.X = -89;
                    latLimits.Y = 89;
                    break;
                case "tmerc":
                default:
                    latLimits.X = -90;
                    latLimits.Y = 90;
                    break;
            }

            return latLimits;
        }
        public CoordinateGrid<GeoPoint> ProjectBoundingBox() {
            // Runs the tile search on the instance's own center, size and zoomlevel, so zoomlevel
            // must be set first.
            return GetTileGridFromArea(bboxCenter, width, height, zoomlevel);
        }
        /// <summary>
        /// Expand tile bounding box to pixelbounding box
        /// </summary>
        /// <param name="swneTileXY"></param>
        /// <param name="zoomlevel"></param>
        /// <returns></returns>
        public static SwneI GetTilePixelBbox(SwneI swneTileXY, int zoomlevel) {
            int ws, ss;
            TileSystem.TileXYToPixelXY(swneTileXY.w, swneTileXY.s, out ws, out ss);
            int en, nn;
            TileSystem.TileXYToPixelXY(swneTileXY.e, swneTileXY.n, out en, out nn);
            // s and e get 255 added, so those edges lie 255 pixels further along, while w and n
            // keep the pixel values returned for their tiles.
            SwneI swnePixelXY = new SwneI() {
                s = ss + 255,
                w = ws,
                n = nn,
                e = en + 255,
                antipodal = swneTileXY.antipodal
            };

            // For an antipodal box w also moves 255 further and e moves back, so the net result is
            // w = ws + 255 and e = en.
            if(swneTileXY.antipodal) {
                swnePixelXY.w += 255;
                swnePixelXY.e -= 255;
            }

            return swnePixelXY;
        }

        /// <summary>
        /// Convert geographic bounding box to tile indexes.
        /// Turn geographics into tileXY
        /// </summary>
        /// <param name="swneLonLat"></param>
        /// <param name="zoomlevel"></param>
        /// <returns></returns>
        public static SwneI GetTileIndexBbox(SwneD swneLonLat, int zoomlevel) {
            // get lon/lat bbox coordinates as tile pixels 
            if(swneLonLat.antipodal) {
                // For an antipodal box the edges are folded back into −180…180, e.g. e = 185
                // becomes −175, so w can end up east of e.
                while(swneLonLat.e > 180)
                    swneLonLat.e -= 360;
                while(swneLonLat.w < -180)
                    swneLonLat.w += 360;
            }

            // boundingbox is always + ..
            int wp, sp;
            // The SW corner (s, w) and the NE corner (n, e) each become a pixel x and y at this
            // zoom, and those pixels are then turned into the tiles that hold them.
            TileSystem.LatLongToPixelXY(swneLonLat.s, swneLonLat.w, zoomlevel, out wp, out sp);
            int ep, np;
            TileSystem.LatLongToPixelXY(swneLonLat.n, swneLonLat.e, zoomlevel, out ep, out np);
            // SwneI is filled in s, w, n, e order here and again for the tile result.
            SwneI bp = new SwneI(sp, wp, np, ep);
            bp.antipodal = swneLonLat.antipodal;
            // .. so these can be divided by a whole number of tiles
            int w, s;
            TileSystem.PixelXYToTileXY(bp.w, bp.s, out w, out s);
            int e, n;
            TileSystem.PixelXYToTileXY(bp.e, bp.n, out e, out n);
            SwneI indexBbox = new SwneI(s, w, n, e);
            indexBbox.antipodal = swneLonLat.antipodal;
            return indexBbox;
        }
    }
}
