/*
 * Tests how ImageSource saves user tile templates in a folder, returns system templates ahead of
 * user ones of the same name, and judges a template usable only when its server answers a tile
 * request. Local servers answer with a tile, a refusal, or a metadata reply whose image url
 * becomes the template.
 */
using System;
using System.Linq;
using System.Text;
using SyviMex.Json;
using SyviMex.Maproom;
using Xunit;

namespace Maproom.Tests
{
    public class ImageSourceTests
    {
        private const string BingReply = @"<?xml version='1.0' encoding='utf-8'?>
<Response xmlns='http://schemas.microsoft.com/search/local/ws/rest/v1'>
  <StatusCode>200</StatusCode>
  <ResourceSets><ResourceSet><EstimatedTotal>1</EstimatedTotal><Resources><ImageryMetadata>
    <ImageUrl>http://ecn.{subdomain}.tiles.local/tiles/a{quadkey}.jpeg?g=1</ImageUrl>
    <ImageUrlSubdomains><string>t0</string><string>t1</string></ImageUrlSubdomains>
    <ImageWidth>256</ImageWidth><ImageHeight>256</ImageHeight><ZoomMin>1</ZoomMin><ZoomMax>19</ZoomMax>
  </ImageryMetadata></Resources></ResourceSet></ResourceSets>
</Response>";

        [Fact]
        public void UserTemplatesAreAddedReplacedAndRemovedInTheirFile()
        {
            using (var folder = new TempFolder())
            {
                var source = new ImageSource(folder.Path);
                Assert.Contains(source.GetSystemTemplates(), t => t.name == "OSMmapnik");
                Assert.Empty(source.GetUserTemplates());

                source.AddUserTemplate(new ImageSourceTemplate("Mine", "http://first/{zoomlevel}/{tilex}/{tiley}.png"));
                source.AddUserTemplate(new ImageSourceTemplate("Other", "http://other/{quadkey}.png"));
                source.AddUserTemplate(new ImageSourceTemplate("Mine", "http://second/{zoomlevel}/{tilex}/{tiley}.png"));

                ImageSourceTemplate[] saved = new ImageSource(folder.Path).GetUserTemplates();
                // Each ImageSource built on the folder reads the saved file, so these lines check
                // what was written. Adding "Mine" again replaced its url and moved it behind
                // "Other".
                Assert.Equal(new[] { "Other", "Mine" }, saved.Select(t => t.name));
                Assert.Equal("http://second/{zoomlevel}/{tilex}/{tiley}.png", saved[1].urltemplate);

                Assert.True(source.RemoveUserTemplate(new ImageSourceTemplate("Mine")));
                // The second removal finds nothing to remove and returns false.
                Assert.False(source.RemoveUserTemplate(new ImageSourceTemplate("Mine")));
                Assert.Equal(new[] { "Other" }, new ImageSource(folder.Path).GetUserTemplates().Select(t => t.name));
            }
        }

        [Fact]
        public void SystemTemplateWinsOverAUserTemplateOfTheSameName()
        {
            using (var folder = new TempFolder())
            {
                var source = new ImageSource(folder.Path);
                source.AddUserTemplate(new ImageSourceTemplate("OSMmapnik", "http://127.0.0.1:1/{zoomlevel}.png"));
                // The user entry of the same name stays saved, but GetTemplate returns the system
                // one.
                Assert.Equal("http://a.tile.openstreetmap.org/{zoomlevel}/{tilex}/{tiley}.png", source.GetTemplate("OSMmapnik").urltemplate);
                Assert.Equal("http://127.0.0.1:1/{zoomlevel}.png", source.GetUserTemplates()[0].urltemplate);
            }
        }

        [Fact]
        public void UrlTemplateIsAvailableOnlyWhenItsServerAnswersATile()
        {
            using (var folder = new TempFolder())
            using (var server = new LocalServer(r => r.Url.AbsolutePath.StartsWith("/ok/")
                ? Tuple.Create(200, MapJobTests.TilePng(0, 0))
                : Tuple.Create(403, Encoding.UTF8.GetBytes("invalid token"))))
            {
                var source = new ImageSource(folder.Path);
                source.AddUserTemplate(new ImageSourceTemplate("Good", "tiles", server.Url + "ok/{mapid}/{zoomlevel}/{tilex}/{tiley}.png?key={token}"));
                source.AddUserTemplate(new ImageSourceTemplate("Refusing", server.Url + "no/{zoomlevel}/{tilex}/{tiley}.png"));
                source.AddUserTemplate(new ImageSourceTemplate("Relative", "tiles/{zoomlevel}/{tilex}/{tiley}.png"));

                ImageSourceTemplate template;
                // {mapid} takes the template's map id "tiles" and {token} the key passed here; the
                // tile filled in is zoom 1, x 0, y 0, as PopulateUrlTemplate shows.
                Assert.True(source.GetUrlTemplate("Good", "secret", out template));
                Assert.Equal("OK", template.message);
                Assert.Equal(server.Url + "ok/tiles/1/0/0.png?key=secret", template.PopulateUrlTemplate());

                Assert.False(source.GetUrlTemplate("Refusing", "", out template));
                Assert.EndsWith("invalid token", template.message);

                // A url without scheme and host can't be parsed as an absolute URI, so the message
                // carries the framework's "Invalid URI" text instead of a server reply.
                Assert.False(source.GetUrlTemplate("Relative", "", out template));
                Assert.StartsWith("Invalid URI", template.message);
            }
        }

        [Fact]
        public void BingUrlTemplateComesFromTheMetadataReply()
        {
            // AbsolutePath leaves out the query, so only the map id in the path decides between
            // the metadata reply and the 401.
            using (var server = new LocalServer(r => r.Url.AbsolutePath == "/REST/V1/Imagery/Metadata/Aerial"
                ? Tuple.Create(200, Encoding.UTF8.GetBytes(BingReply))
                : Tuple.Create(401, Encoding.UTF8.GetBytes("no key"))))
            using (var folder = new TempFolder())
            {
                var source = new ImageSource(folder.Path);
                var bing = new ImageSourceTemplate("Bing") { requesturl = server.Url + "REST/V1/Imagery/Metadata/{mapid}?o=xml&key={token}", mapid = "Aerial", token = "key" };
                Assert.True(source.getBingUrlTemplate(bing));
                // The template is the ImageUrl element as given, with its {subdomain} and
                // {quadkey} placeholders left unfilled.
                Assert.Equal("http://ecn.{subdomain}.tiles.local/tiles/a{quadkey}.jpeg?g=1", bing.urltemplate);

                bing.mapid = "Road";
                Assert.False(source.getBingUrlTemplate(bing));
                Assert.EndsWith("no key", bing.message);
            }
        }
    }
}
