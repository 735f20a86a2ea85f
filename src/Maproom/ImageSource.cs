/*
 * Keeps two named lists of map tile source templates: a built-in set and a user set, each stored
 * as a JSON array in a file under one root folder. Construction first rewrites the built-in file
 * from the hard-coded list and then loads both files, so the built-in set is the code's list after
 * a JSON round trip, while the user set is whatever was saved before. Lookups by name check the
 * built-in list before the user list. Adding or removing a user template changes the in-memory
 * list and then rewrites the whole user file. A template can be checked over HTTP before use: Bing
 * entries first fetch their tile url from a metadata request, and each check leaves its outcome
 * text on the template.
 */
using bing_rest_response;
using SyviMex.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

namespace SyviMex.Maproom
{
	public class ImageSource
	{
		/// <summary>
		/// Full paths of the two JSON files, both under the root passed to the constructor; every
		/// change to the user list is written to the user path.
		/// </summary>
		private string systemTemplatePath { get; set; }
		private string userTemplatePath { get; set; }

		/// <summary>
		/// In-memory lists; each is replaced as a whole when its file is read, and stays empty if
		/// its file does not exist.
		/// </summary>
		private List<ImageSourceTemplate> systemTemplates { get; set; }
		private List<ImageSourceTemplate> userTemplates { get; set; }

		public ImageSource(string templateRoot)
		{
			systemTemplatePath = Path.Combine(templateRoot, "systemImageSourceTemplates.json");
			userTemplatePath = Path.Combine(templateRoot, "userImageSourceTemplates.json");

			systemTemplates = new List<ImageSourceTemplate>();
			userTemplates = new List<ImageSourceTemplate>();

			// Rewritten on every construction, so edits made by hand to the built-in file on disk
			// are replaced before ReadSystemTemplates loads it.
			BuildSystemUrlTemplates(systemTemplatePath);

			ReadSystemTemplates();
			ReadUserTemplates();
		}

		/// <summary>
		/// Replaces the list only when the file exists; a missing file leaves the current contents,
		/// including an empty list, in place.
		/// </summary>
		public void ReadSystemTemplates()
		{
			if (File.Exists(systemTemplatePath))
				systemTemplates = ReadTemplates(systemTemplatePath);
		}

		public void ReadUserTemplates()
		{
			if (File.Exists(userTemplatePath))
				userTemplates = ReadTemplates(userTemplatePath);
		}

		private ImageSourceTemplate GetSystemTemplate(string name)
		{
			// Names are compared exactly and case-sensitively; if a file holds duplicate names,
			// the first match wins.
			return systemTemplates.FirstOrDefault(t => t.name == name);
		}

		private ImageSourceTemplate GetUserTemplate(string name)
		{
			return userTemplates.FirstOrDefault(t => t.name == name);
		}

		/// <summary>
		/// Returns a new array, so callers can't add to or remove from the internal list, though
		/// the template objects themselves are shared.
		/// </summary>
		public ImageSourceTemplate[] GetSystemTemplates()
		{
			return systemTemplates.ToArray();
		}

		public ImageSourceTemplate[] GetUserTemplates()
		{
			return userTemplates.ToArray();
		}

		/// <summary>
		/// System templates take priority: a user template with the same name as a built-in one is
		/// never returned here, though it stays in the user list.
		/// </summary>
		public ImageSourceTemplate GetTemplate(string name)
		{
			ImageSourceTemplate template = GetSystemTemplate(name);
			if (template == null)
				template = GetUserTemplate(name);

			return template;
		}

		public static void WriteTemplates(string filepath, ImageSourceTemplate[] templates)
		{
			// Written as an indented JSON array; null properties are left out of the file.
			string json = JsonConvert.SerializeObject(templates, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
			File.WriteAllText(filepath, json);
		}

		public static List<ImageSourceTemplate> ReadTemplates(string filepath)
		{
			// The list is filled through the ref argument and then copied into a new List for the
			// caller; the file must exist, which is why the Read methods check File.Exists first.
			IList<ImageSourceTemplate> templates = new List<ImageSourceTemplate>();
			string json = File.ReadAllText(filepath);

			JsonTools.ParseFromString(json, ref templates);

			return templates.ToList();
		}

		// this will overwrite the existing file
		public static void BuildSystemUrlTemplates(string filepath)
		{
			// The two Bing entries carry a metadata request url instead of a tile url;
			// getBingUrlTemplate fills in their tile url later. Placeholders in braces, such as
			// {mapid} and {token}, are left in the strings for the template to substitute.
			var bing_aerial = new ImageSourceTemplate("Bing")
			{
				// MapIds: Aerial, Road
				// https://learn.microsoft.com/en-us/bingmaps/rest-services/imagery/get-imagery-metadata
				requesturl = "http://dev.virtualearth.net/REST/V1/Imagery/Metadata/{mapid}?o=xml&key={token}",
				mapid = "Aerial",
				subdomain = "t0"
			};

			var bing_roads = new ImageSourceTemplate("Bing Roads")
			{
				// MapIds:	AerialWithLabelsOnDemand, Road
				// https://learn.microsoft.com/en-us/bingmaps/rest-services/imagery/get-imagery-metadata
				requesturl = "http://dev.virtualearth.net/REST/V1/Imagery/Metadata/{mapid}?o=xml&key={token}",
				mapid = "Road", // default seems to be t0
				subdomain = "t0"
			};

			// The two-string form gives a name and a tile url with no {mapid}; the three-string
			// form adds the map id that the url's {mapid} placeholder stands for.
			var osmmapnik = new ImageSourceTemplate("OSMmapnik", "http://a.tile.openstreetmap.org/{zoomlevel}/{tilex}/{tiley}.png");
			var stamen_watercolor = new ImageSourceTemplate("StamenWatercolor", "watercolor", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.jpg");
			var stamen_toner = new ImageSourceTemplate("StamenToner", "toner", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png");
			var stamen_toner_hybrid = new ImageSourceTemplate("StamenTonerHybrid", "toner-hybrid", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png");
			var stamen_toner_lines = new ImageSourceTemplate("StamenTonerLines", "toner-lines", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png");
			var stamen_toner_background = new ImageSourceTemplate("StamenTonerBackground", "toner-background", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png");
			var stamen_toner_lite = new ImageSourceTemplate("StamenTonerLite", "toner-lite", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png");

			var stamen_terrain = new ImageSourceTemplate("Stamen Terrain", "terrain", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png");
			var stamen_terrainlabels = new ImageSourceTemplate("Stamen Terrain labels", "terrain-labels", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png");
			var stamen_terrainlines = new ImageSourceTemplate("Stamen Terrain lines", "terrain-lines", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png");
			var stamen_terrainbackground = new ImageSourceTemplate("Stamen Terrain background", "terrain-background", "http://tile.stamen.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png");

			// ArcGis maps require zoom/y/x instead of the zoom/x/y standard
			var arcgis_roads = new ImageSourceTemplate("ArcGisRoads", "World_Topo_Map", "http://services.arcgisonline.com/ArcGIS/rest/services/{mapid}/MapServer/tile/{zoomlevel}/{tiley}/{tilex}.png");
			var arcgis_earth = new ImageSourceTemplate("ArcGisEarth", "World_Imagery", "http://services.arcgisonline.com/ArcGIS/rest/services/{mapid}/MapServer/tile/{zoomlevel}/{tiley}/{tilex}.png");
			var arcgis_relief = new ImageSourceTemplate("ArcGis World shaded relief", "World_Shaded_Relief", "http://services.arcgisonline.com/ArcGIS/rest/services/{mapid}/MapServer/tile/{zoomlevel}/{tiley}/{tilex}.png");
			var arcgis_natgeo = new ImageSourceTemplate("ArcGis National Geographic World Map", "NatGeo_World_Map", "http://services.arcgisonline.com/ArcGIS/rest/services/{mapid}/MapServer/tile/{zoomlevel}/{tiley}/{tilex}.png");

			// https://www.apps4gis.com/qgis/tileservices/
			// Code 404, Response {"error": {"code": 400,"message": "One of the tile parameters (x, y, z, or lyrs) is invalid."}}
			var googleRoads = new ImageSourceTemplate("GoogleRoads", "http://mt0.google.com/vt/lyrs=m@169&hl=en&x={tilex}&y={tiley}&z={zoomlevel}&s=Ga.png");

			// https://docs.mapbox.com/api/maps/mapbox-styles/
			var mapbox_street = new ImageSourceTemplate("Mapbox streets", "streets-v11", "https://api.mapbox.com/styles/v1/mapbox/{mapid}/tiles/256/{zoomlevel}/{tilex}/{tiley}?access_token={token}");
			var mapbox_light = new ImageSourceTemplate("Mapbox light", "light-v10", "https://api.mapbox.com/styles/v1/mapbox/{mapid}/tiles/256/{zoomlevel}/{tilex}/{tiley}?access_token={token}");
			var mapbox_dark = new ImageSourceTemplate("Mapbox dark", "dark-v10", "https://api.mapbox.com/styles/v1/mapbox/{mapid}/tiles/256/{zoomlevel}/{tilex}/{tiley}?access_token={token}");
			var mapbox_satellite = new ImageSourceTemplate("Mapbox satellite", "satellite-v9", "https://api.mapbox.com/styles/v1/mapbox/{mapid}/tiles/256/{zoomlevel}/{tilex}/{tiley}?access_token={token}");
			var mapbox_streetsSatellite = new ImageSourceTemplate("Mapbox streets-satellite", "satellite-streets-v9", "https://api.mapbox.com/styles/v1/mapbox/{mapid}/tiles/256/{zoomlevel}/{tilex}/{tiley}?access_token={token}");
			var mapbox_outdoors = new ImageSourceTemplate("Mapbox outdoors", "outdoors-v11", "https://api.mapbox.com/styles/v1/mapbox/{mapid}/tiles/256/{zoomlevel}/{tilex}/{tiley}?access_token={token}");
			// Mapbox terrain
			// https://www.mapzen.com/blog/elevation/#using-mapzen-terrain-tiles
			// https://docs.mapbox.com/help/troubleshooting/access-elevation-data/#mapbox-terrain-rgb
			// height = ((red * 256 * 256 + green *256 + blue) * 0.1) - 10000 
			// {z}/{x}/{y}.pngraw
			var mapbox_terrain = new ImageSourceTemplate("Mapbox terrain", "mapbox.terrain-rgb", "https://api.mapbox.com/v4/{mapid}/{zoomlevel}/{tilex}/{tiley}.pngraw?access_token={token}");
			// Marked as elevation data rather than imagery, with a zoom ceiling of 14; the Mapzen
			// entry below sets the same two properties through an initializer.
			mapbox_terrain.isdem = true;
			mapbox_terrain.zoomhigh = 14;

			// Interesting references:
			// https://tilemill-project.github.io/tilemill/docs/guides/terrain-data/
			var mapzen_terrain = new ImageSourceTemplate("Mapzen terrain on Amazon", "terrarium", "https://elevation-tiles-prod.s3.amazonaws.com/{mapid}/{zoomlevel}/{tilex}/{tiley}.png") { isdem = true, zoomhigh = 16 };

			// Tilecache URL: https://api.mapbox.com/v4/digitalglobe.nal0g75k/{z}/{x}/{y}.png?access_token=YOUR_ACCESS_TOKEN

			var mapbox_DigitalGlobeRecentImagery = new ImageSourceTemplate("DigitalGlobe Recent Imagery", "digitalglobe.nal0g75k", "https://api.mapbox.com/v4/{mapid}/{zoomlevel}/{tilex}/{tiley}.png?access_token={token}");

			// Tilecache URL: https://api.mapbox.com/v4/digitalglobe.n6ngnadl/{z}/{x}/{y}.png?access_token=YOUR_ACCESS_TOKEN
			var mapbox_DigitalGlobeVividImagery = new ImageSourceTemplate("DigitalGlobe Vivid Imagery", "digitalglobe.n6ngnadl", "https://api.mapbox.com/v4/{mapid}/{zoomlevel}/{tilex}/{tiley}.png?access_token={token}");

			// Tilecache URL: https://api.mapbox.com/v4/digitalglobe.nako6329/{z}/{x}/{y}.png?access_token=YOUR_ACCESS_TOKEN
			var mapbox_DigitalGlobeStreet = new ImageSourceTemplate("DigitalGlobe Street Map", "digitalglobe.nako6329", "https://api.mapbox.com/v4/{mapid}/{zoomlevel}/{tilex}/{tiley}.png?access_token={token}");

			// https://api.mapbox.com/v4/digitalglobe.nako1fhg/{z}/{x}/{y}.png?access_token=YOUR_ACCESS_TOKEN
			var mapbox_DigitalGlobeTerrainMap = new ImageSourceTemplate("DigitalGlobe Terrain Map", "digitalglobe.nako1fhg", "https://api.mapbox.com/v4/{mapid}/{zoomlevel}/{tilex}/{tiley}.png?access_token={token}");

			// https://api.mapbox.com/v4/digitalglobe.nakolk5j/{z}/{x}/{y}.png?access_token=YOUR_ACCESS_TOKEN
			var mapbox_DigitalGlobeTransparentVectors = new ImageSourceTemplate("DigitalGlobe Transparent Vectors", "digitalglobe.nakolk5j", "https://api.mapbox.com/v4/{mapid}/{zoomlevel}/{tilex}/{tiley}.png?access_token={token}");

			// https://api.mapbox.com/v4/digitalglobe.nal0mpda/{z}/{x}/{y}.png?access_token=YOUR_ACCESS_TOKEN
			var mapbox_DigitalGlobeRecentImageryWithStreets = new ImageSourceTemplate("DigitalGlobe Recent Imagery with Streets", "digitalglobe.nal0mpda", "https://api.mapbox.com/v4/{mapid}/{zoomlevel}/{tilex}/{tiley}.png?access_token={token}");

			// https://api.mapbox.com/v4/digitalglobe.n6nhclo2/{z}/{x}/{y}.png?access_token=YOUR_ACCESS_TOKEN
			var mapbox_DigitalGlobeVividImageryWithStreets = new ImageSourceTemplate("DigitalGlobe Vivid Imagery with Streets", "digitalglobe.n6nhclo2", "https://api.mapbox.com/v4/{mapid}/{zoomlevel}/{tilex}/{tiley}.png?access_token={token}");


			// The order of this list is the order written to the file, and so the order
			// GetSystemTemplates returns after reading.
			List<ImageSourceTemplate> imageSourceTemplates = new List<ImageSourceTemplate>()
			{
				bing_aerial, bing_roads, osmmapnik, stamen_watercolor,
				stamen_toner, stamen_toner_hybrid, stamen_toner_lines, stamen_toner_background, stamen_toner_lite,
				stamen_terrain, stamen_terrainbackground, stamen_terrainlabels, stamen_terrainlines,
				arcgis_roads, arcgis_earth, arcgis_relief, arcgis_natgeo,
				mapbox_street, mapbox_light, mapbox_dark, mapbox_satellite, mapbox_streetsSatellite, mapbox_outdoors, mapbox_terrain, mapzen_terrain, mapbox_DigitalGlobeRecentImagery,
				mapbox_DigitalGlobeVividImagery, mapbox_DigitalGlobeStreet, mapbox_DigitalGlobeTerrainMap, mapbox_DigitalGlobeTransparentVectors,
				mapbox_DigitalGlobeRecentImageryWithStreets, mapbox_DigitalGlobeVividImageryWithStreets
			};

			WriteTemplates(filepath, imageSourceTemplates.ToArray());
		}

		/// <summary>
		/// Keeps at most one user template per name: an existing one with the same name is dropped
		/// and the new one goes to the end, so a replaced template changes position. The whole list
		/// is rewritten to disk each time.
		/// </summary>
		public void AddUserTemplate(ImageSourceTemplate template)
		{
			// check if template already exists
			ImageSourceTemplate existing = GetUserTemplate(template.name);
			if (existing != null)
			{
				userTemplates.Remove(existing);
			}

			// add new template to list
			userTemplates.Add(template);

			// write it to the file
			WriteTemplates(userTemplatePath, userTemplates.ToArray());
		}

		/// <summary>
		/// Matches by name, not by object, so any template carrying the right name removes the
		/// stored one. Returns false and leaves the file untouched when no user template has that
		/// name.
		/// </summary>
		public bool RemoveUserTemplate(ImageSourceTemplate template)
		{
			// get existing template
			ImageSourceTemplate existing = GetUserTemplate(template.name);
			if (existing != null)
			{
				userTemplates.Remove(existing);

				// write it to the file
				WriteTemplates(userTemplatePath, userTemplates.ToArray());
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Resolves a template by name and checks that it can be reached. The out template is the
		/// stored object itself, so the token, url and message set during the check stay on it for
		/// later lookups. Returns false, with the reason in template.message, when a step fails.
		/// </summary>
		public bool GetUrlTemplate(string templateName, string token, out ImageSourceTemplate template)
		{
			bool isAvailable = true;
			template = GetTemplate(templateName);
			if (template != null)
			{
				// A template's own non-empty token is kept; only an empty one takes the caller's
				// token.
				if (template.token == "")
					template.token = token;

				// Bing entries have no tile url of their own, so they must first obtain one from
				// the metadata service; if that fails, the tile test is skipped.
				if (template.name == "Bing" || template.name == "Bing Roads")
				{
					isAvailable = getBingUrlTemplate(template);
				}

				if (isAvailable)
					isAvailable = TestImageSource(template);
			}

			return isAvailable;
		}

		public bool TestImageSource(ImageSourceTemplate template)
		{
			// A null populated url means there is nothing to request, so the method ends at the
			// message below without any network call.
			string urlTemplate = template.PopulateUrlTemplate();
			if (urlTemplate != null)
			{
				try
				{
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlTemplate);
					request.Method = "GET";
					// Ten-second limit for the tile request, given in milliseconds.
					request.Timeout = 10000;
					request.UserAgent = "Maproom for 3dsMax mail at syvimex dot nl";

					// Any response that GetResponse returns without throwing counts as success;
					// the message records the status name, for example OK.
					using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					{
						template.message = response.StatusCode.ToString();
						return true;
					}
				}
				catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
				{
					// Filtered first, so a timeout gets this short message instead of falling into
					// the general WebException handler below.
					template.message = "Sorry, we've timed out...";
					return false;
				}
				catch (WebException ex)
				{
					// A server that answered with an error status supplies a response, and its
					// body is appended to the exception message; without one, only the exception
					// message is kept.
					if (ex.Response != null)
					{
						using (var reader = new StreamReader(ex.Response.GetResponseStream()))
							template.message = string.Format("{0}\r\n{1}", ex.Message, reader.ReadToEnd());
					}
					else
						template.message = ex.Message;
					return false;
				}
				catch (Exception ex)
				{
					// Any other failure, such as a malformed url rejected by WebRequest.Create,
					// records the message, the stack trace and the failing method.
					template.message = string.Format("{0}\r\n{1}\r\n{2}", ex.Message, ex.StackTrace, ex.TargetSite);
					return false;
				}
			}
			else
				template.message = "Url template is not defined";

			return false;
		}

		/// <summary>
		/// Asks the metadata service named by requesturl for the current tile url and stores it in
		/// template.urltemplate. The reply is read as XML into the Response type, and only the
		/// first resource of the first resource set is used; an empty set throws and lands in the
		/// general catch below.
		/// </summary>
		public bool getBingUrlTemplate(ImageSourceTemplate template)
		{
			string url = template.PopulateRequestUrl();

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "GET";
			// Hundred-second limit, ten times the limit used by TestImageSource.
			request.Timeout = 100000;

			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					XmlSerializer serializer = new XmlSerializer(typeof(Response));

					using (Stream reader = response.GetResponseStream())
					{
						Response bingResponse = (Response)serializer.Deserialize(reader);
						template.urltemplate = bingResponse.ResourceSets[0].Resources[0].ImageUrl;
					}
					return true;
				}
			}
			catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
			{
				template.message = "Sorry, we've timed out...";
				return false;
			}
			catch (WebException ex)
			{
				// Same error handling as TestImageSource, so both steps of GetUrlTemplate report
				// failures in one format.
				if (ex.Response != null)
				{
					using (var reader = new StreamReader(ex.Response.GetResponseStream()))
						template.message = string.Format("{0}\r\n{1}", ex.Message, reader.ReadToEnd());
				}
				else
					template.message = ex.Message;
				return false;
			}
			catch (Exception ex)
			{
				template.message = string.Format("{0}\r\n{1}\r\n{2}", ex.Message, ex.StackTrace, ex.TargetSite);
				return false;
			}
		}
	}
}
