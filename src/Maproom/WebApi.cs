/*
 * Calls the Cryptlex v3 web API over HTTP to read product releases and licenses, and to patch a
 * license's metadata. Release queries use one shared client and license queries use another, each
 * with its own bearer token from application settings. Both clients are static, so headers set
 * through any instance apply to all. Every method starts a request, then reads and deserializes
 * the JSON body with Json.NET in a continuation. It blocks the caller until that continuation
 * finishes, so the methods are synchronous from the caller's side.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;

using SyviMex.Maproom.Properties;


namespace SyviMex.Maproom
{
    public class WebApi
    {
        private static readonly HttpClient releaseClient = new HttpClient();
        private static readonly HttpClient licenseClient = new HttpClient();
        private static readonly string releaseToken = Settings.Default.releasesaccesstoken;
        private static readonly string licenseToken = Settings.Default.licenseaccesstoken;
        private static readonly string productid = Settings.Default.productid;
        private static readonly string platform = "windows";
        private static readonly string url = "https://api.cryptlex.com/v3";

        /// <summary>
        /// Runs on every construction and replaces the Authorization header on the two static
        /// clients, so the tokens read at type initialisation are applied again each time.
        /// </summary>
        public WebApi() {
            releaseClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", releaseToken);
            licenseClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", licenseToken);
        }

        // This function is used to list the all the releases related to a productid.
        public Array ListReleases() {
            List<WebApiResponses.Release> releases = null;

            // The minus in the sort parameter asks for the newest releases first. If the request
            // fails, reading Result inside the continuation throws, and taskA.Wait rethrows that
            // wrapped in an AggregateException.
            Task taskA = releaseClient
                .GetAsync(url + "/releases?productId=" + productid + "&sort=-createdAt")
                .ContinueWith((taskwithresponse) => {
                    HttpResponseMessage response = taskwithresponse.Result;
                    Task<string> jsonString = response.Content.ReadAsStringAsync();
                    jsonString.Wait();
                    releases = JsonConvert.DeserializeObject<List<WebApiResponses.Release>>(jsonString.Result);
                });

            taskA.Wait();
            // Returns a non-generic Array, so callers must cast its elements back to Release.
            return releases.ToArray();
        }



        // This function is used to list the all the releases related to a productid with query.
        public Array ListReleasesByVersionQuery(string versionquery) {
            List<WebApiResponses.Release> releases = null;

            // Same request as ListReleases, with versionquery appended unchanged as the query
            // parameter.
            Task taskA = releaseClient
                .GetAsync(url + "/releases?productId=" + productid + "&sort=-createdAt&query=" + versionquery)
                .ContinueWith((taskwithresponse) => {
                    HttpResponseMessage response = taskwithresponse.Result;
                    Task<string> jsonString = response.Content.ReadAsStringAsync();
                    jsonString.Wait();
                    releases = JsonConvert.DeserializeObject<List<WebApiResponses.Release>>(jsonString.Result);
                });

            taskA.Wait();

            return releases.ToArray();
        }



        // This function returns the latest release for a product matching the license
        public WebApiResponses.Release GetLatestRelease(string licensekey) {
            WebApiResponses.Release release = null;

            // Sends the license key and the fixed "windows" platform, and the body is read as one
            // Release object, not a list.
            Task taskA = releaseClient
                .GetAsync(url + "/releases/latest?productId=" + productid + "&key=" + licensekey + "&platform=" + platform)
                .ContinueWith((taskwithresponse) => {
                    HttpResponseMessage response = taskwithresponse.Result;
                    Task<string> jsonString = response.Content.ReadAsStringAsync();
                    jsonString.Wait();
                    release = JsonConvert.DeserializeObject<WebApiResponses.Release>(jsonString.Result);
                });

            taskA.Wait();

            return release;
        }



        // This function returns the update for a license and version
        public WebApiResponses.Release GetUpdate(string licensekey, string version) {
            WebApiResponses.Release release = null;

            // Adds the caller's current version to the latest-release parameters; the response is
            // deserialized as one Release.
            Task taskA = releaseClient
                .GetAsync(url + "/releases/update?productId=" + productid + "&key=" + licensekey + "&platform=" + platform + "&version=" + version)
                .ContinueWith((taskwithresponse) => {
                    HttpResponseMessage response = taskwithresponse.Result;
                    Task<string> jsonString = response.Content.ReadAsStringAsync();
                    jsonString.Wait();
                    release = JsonConvert.DeserializeObject<WebApiResponses.Release>(jsonString.Result);
                });

            taskA.Wait();

            return release;
        }



        // This function lists all the licenses that match a user provided license key
        public WebApiResponses.LicenseObject[] ListLicensesByKey(string licensekey) {
            List<WebApiResponses.LicenseObject> licenses = null;

            // Uses the license client and its token, unlike the release methods above.
            Task taskA = licenseClient
                .GetAsync(url + "/licenses?key=" + licensekey)
                .ContinueWith((taskwithresponse) => {
                    HttpResponseMessage response = taskwithresponse.Result;
                    Task<string> jsonString = response.Content.ReadAsStringAsync();
                    jsonString.Wait();
                    // Ignoring null values leaves LicenseObject properties at their defaults
                    // wherever the JSON holds null.
                    licenses = JsonConvert.DeserializeObject<List<WebApiResponses.LicenseObject>>(jsonString.Result, new JsonSerializerSettings {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                }
                );

            taskA.Wait();

            return licenses.ToArray();
        }



        // This function updates a license allowed version metadafield
        public WebApiResponses.LicenseObject PatchAllowedVersion(string licenseid, string version)
        {
            WebApiResponses.LicenseObject license = null;

            // The body is a JSON metadata array with one visible entry keyed allowedversion, whose
            // value is the caller's version.
            string patchjson = "{\"metadata\": [{\"visible\": true, \"key\": \"allowedversion\", \"value\": \"" + version + "\"}]}";

            WebApiResponses.Metadata patch = new WebApiResponses.Metadata {
                visible = true,
                key = "allowedversion",
                value = version
            };

            var requestContent = new StringContent(patchjson, System.Text.Encoding.UTF8, "application/json");
            // PATCH is built from its method name and sent with SendAsync, because GetAsync only
            // issues GET. The JSON Accept header is added to this request alone, not to the shared
            // client.
            var method = new HttpMethod("PATCH");
            var requestMessage = new HttpRequestMessage(method, url + "/licenses/" + licenseid) { Content = requestContent };
            requestMessage.Headers.Add("Accept", "application/json");

            Task taskA = licenseClient
                .SendAsync(requestMessage)
                .ContinueWith((taskwithresponse) => {
                    HttpResponseMessage response = taskwithresponse.Result;
                    Task<string> jsonString = response.Content.ReadAsStringAsync();
                    jsonString.Wait();
                    // The response body is read as the updated LicenseObject.
                    license = JsonConvert.DeserializeObject<WebApiResponses.LicenseObject>(jsonString.Result);
                });

            taskA.Wait();

            return license;
        }


    }
}
