using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using SyviMex.Json;

namespace SyviMex.Maproom
{
    public static class Tiles
    {
        /// <summary>
        /// Get bounding box of the tiles for swne.
        /// </summary>
        /// <param name="swneLonLat">bounding box as decimal longitude, latitude</param>
        /// <param name="tileIndexBbox">bounding box of tiles in XY projection</param>
        public static bool GetExtents(SwneD swneLonLat, int zoomlevel,
            ref SwneI tileIndexBbox, ref Pixel pixelTopLeft, ref int tileCount)
        {
            // Pretend its always not antipodal
            tileIndexBbox = BoundingBox.GetTileIndexBbox(swneLonLat, zoomlevel);
            SwneI pixelbbox = BoundingBox.GetTilePixelBbox(tileIndexBbox, zoomlevel);

            pixelTopLeft.X = pixelbbox.w;
            pixelTopLeft.Y = pixelbbox.n;
            int rowCount = tileIndexBbox.s - tileIndexBbox.n + 1;
            int columnCount = tileIndexBbox.e - tileIndexBbox.w + 1;

            // fix rowCount and columnCount when bbox cross the map edge.
            if (swneLonLat.antipodal)
            {
                // Number of tiles along one axis at this zoom, e.g. 8 at zoom 3.
                int tileCountOneSide = (int)Math.Pow(2, zoomlevel);

                // find fake number for tileIndex e
                // This is needed to compute tilecount, for constructing the mosaic.
                // we must have the mosaic complete, even if tiles are in pixeldimension fake.
                columnCount = tileIndexBbox.e + (tileCountOneSide - tileIndexBbox.w) + 1;
                // I have to get the tilecount right to get the mosaic complete.
            }
            tileCount = rowCount * columnCount;
            return true;
        }

        /// <summary>
        /// Get bounding box of the tiles for tileGrid
        /// </summary>
        /// <param name="tileGrid">grid of tiles</param>
        /// <param name="tileIndexBbox">bounding box of tiles in XY projection</param>
        public static bool GetExtents(CoordinateGrid<GeoPoint> tileGrid, int zoomlevel,
            ref SwneI tileIndexBbox, ref Pixel pixelTopLeft, ref int tileCount)
        {
            tileIndexBbox = tileGrid.GetGridBoundingbox();
            // GetTilePixelBbox receives the antipodal flag from the grid.
            tileIndexBbox.antipodal = tileGrid.Antipodal;
            SwneI pixelbbox = BoundingBox.GetTilePixelBbox(tileIndexBbox, zoomlevel);

            pixelTopLeft.X = pixelbbox.w;
            pixelTopLeft.Y = pixelbbox.n;
            if (tileGrid.Antipodal)
            {
                // also change topleft pixel.
                pixelTopLeft.X = pixelbbox.e - (int)(256 * Math.Pow(2, zoomlevel));
            }

            // Only now we have the right number of tiles
            // related directly to the shape
            tileCount = tileGrid.Count();

            return true;
        }

        public static string CreateLocalTileFilepath(int tileX, int tileY, int zoomlevel, string cacheFolder, string tileServer)
        {
            var quadkey = TileSystem.TileXYToQuadKey(tileX, tileY, zoomlevel);
            // Cache layout is cacheFolder/Raster/tileServer/zoom/quadkey.png, so every tile of one
            // server and zoom shares a folder.
            var rasterTileUrl = Path.Combine(cacheFolder, "Raster", tileServer, zoomlevel.ToString(), quadkey);
            rasterTileUrl = Path.ChangeExtension(rasterTileUrl, ".png");

            return rasterTileUrl;
        }

        public static bool GetSingleTile_DEPRECATE(string tileUrl, string localTileUrl)
        {
            bool success = false;

            // This uses existing tiles from file and existing ones are not loaded again.
            if (!File.Exists(localTileUrl))
            {
                var directory = Path.GetDirectoryName(localTileUrl);
                Directory.CreateDirectory(directory);

                {
                    using (var client = new WebClient())
                    {
                        client.DownloadFile(tileUrl, localTileUrl);
                    }
                }
            }

            success = true;

            return success;
        }

        public static void GetXYTileId(SwneI swneTileXY, int zoomlevel, ref List<int> xTiles, ref List<int> yTiles)
        {
            // Across the edge, x runs from e up to the last index and then wraps to 0..w. For
            // example, at zoom 2 with e=3 and w=0, xTiles is {3, 0}.
            if (swneTileXY.antipodal)
            {
                for (int x = swneTileXY.e; x < (int)Math.Pow(2, zoomlevel); x++)
                    xTiles.Add(x);

                for (int x = 0; x <= swneTileXY.w; x++) xTiles.Add(x);
            }
            else
            {
                for (int x = swneTileXY.w; x <= swneTileXY.e; x++) xTiles.Add(x);
            }

            // The north index is the smaller one, so y counts from n up to s.
            for (int y = swneTileXY.n; y <= swneTileXY.s; y++) yTiles.Add(y);
        }

        public static bool GetImages(SwneI swneTileXY, int zoomlevel, string tileServer, string tileCache, string apiKey,
            out Mosaic<List<string>> tileFilePaths)
        {
            var success = false;
            var xTiles = new List<int>();
            var yTiles = new List<int>();

            GetXYTileId(swneTileXY, zoomlevel, ref xTiles, ref yTiles);

            var tileUrl = "";

            ImageSourceTemplate template = null;
            var imageSource = new ImageSource(tileCache);
            var isTemplateSet = imageSource.GetUrlTemplate(tileServer, apiKey, out template);

            // Mosaic cells are addressed by position in xTiles and yTiles, not by tile index. Each
            // cell holds {local path, url}.
            tileFilePaths = new Mosaic<List<string>>(xTiles.Count, yTiles.Count);

            if (isTemplateSet)
            {
                for (int y = 0; y < yTiles.Count; y++)
                {
                    for (int x = 0; x < xTiles.Count; x++)
                    {
                        //Retrieve formatted ImageSource urls
                        string rasterTileUrl = template.PopulateUrlTemplate(xTiles[x], yTiles[y], zoomlevel);

                        Console.WriteLine(rasterTileUrl);

                        // Create local filepaths for them
                        var rasterTilePath = CreateLocalTileFilepath(xTiles[x], yTiles[y], zoomlevel,
                            tileCache, tileServer);

                        //By storing the path and url per tile, referenced using index x and y, 
                        //the mosaic can be reconstructed later
                        tileFilePaths.SetTile(x, y, new List<string> {
                                rasterTilePath, rasterTileUrl
                            });

                        // Becomes true once at least one tile has been entered.
                        success = true;
                    }
                }

                //Download them on threads. Loading images later from file.
                var tileUrls = tileFilePaths.ToFlatList();
                // Creating the folder of the first path is enough, since all tiles here share one
                // server and zoom.
                Directory.CreateDirectory(Path.GetDirectoryName(tileUrls[0][0]));
                var task = Download.DownloadMultipleFilesAsync(tileUrls);
                // Blocks until every download has finished, so callers can read the files straight
                // away.
                task.Wait();
            }
            else
            {
                Console.WriteLine("Can't access: " + tileUrl);
            }

            return success;
        }
    }
}
