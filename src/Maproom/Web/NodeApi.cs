/*
 * Sends two kinds of JSON request to a remote service: a sample-data request and an order carrying
 * a KML file. Both methods follow the same path. They fill a CC3DOrderData, serialize it, write it
 * as the UTF-8 body of a POST, and await the reply. They then discard the reply and rethrow any
 * WebException, so a caller learns of failure only through the returned task faulting.
 */
using SyviMex.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SyviMex.Maproom.Web
{
    public static class NodeApi
    {
        /// <summary>
        /// Base address shared by both methods, and each endpoint path is appended to it directly,
        /// so it must end with "/".
        /// </summary>
        private static string NodeApiUrl = "https://api.nodeserver.example/";
        public static async Task SendCybercitySampleData(string emailTo)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(NodeApiUrl + "cc3d/sampledata");

            httpWebRequest.Method = "POST";
            // 100000 ms is 100 seconds.
            httpWebRequest.Timeout = 100000;
            httpWebRequest.ContentType = "application/json";

            // Only the recipient is set, and the other order fields keep their defaults in the
            // serialized JSON.
            var ccOrderData = new CC3DOrderData();
            ccOrderData.emailTo = emailTo;

            String authJson = ccOrderData.Serialize();

            byte[] requestBody = Encoding.UTF8.GetBytes(authJson);
            // The body is fully written and the stream disposed before GetResponseAsync, which
            // sends the request.
            using (Stream postStream = await httpWebRequest.GetRequestStreamAsync().ConfigureAwait(false))
            {
                await postStream.WriteAsync(requestBody, 0, requestBody.Length);
            }

            try
            {
                // The response is read and discarded; a failure reaches the caller through the
                // task.
                using (HttpWebResponse httpResponse = (HttpWebResponse)await httpWebRequest.GetResponseAsync().ConfigureAwait(false))
                {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        await streamReader.ReadToEndAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (WebException ex)
            {
                // Only HTTP-level errors carry a response; network failures leave it null. Either
                // way the exception is passed on to the caller.
                if (ex.Response != null)
                {
                    using (var stream = new StreamReader(ex.Response.GetResponseStream()))
                    {
                    }
                }
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
        /// <summary>
        /// The whole KML file is read into memory and sent inline as Base64.
        /// </summary>
        public static async Task SendCybercity3DOrder(string emailFrom, string emailTo, string kmlPath)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(NodeApiUrl + "cc3d/order");

            httpWebRequest.Method = "POST";
            httpWebRequest.Timeout = 100000;
            httpWebRequest.ContentType = "application/json";

            // A missing or unreadable file throws here, before any network traffic.
            byte[] bytes = File.ReadAllBytes(kmlPath);
            // Base64 grows the data by a third, so a 300 KB file becomes about 400 KB of JSON
            // text.
            String file = Convert.ToBase64String(bytes);

            var ccOrderData = new CC3DOrderData();
            ccOrderData.emailFrom = emailFrom;
            ccOrderData.emailTo = emailTo;
            // Unlike the sample request, this order fills the sender, the recipient and the KML
            // field.
            ccOrderData.kml = file;

            String authJson = ccOrderData.Serialize();

            byte[] requestBody = Encoding.UTF8.GetBytes(authJson);
            using (Stream postStream = await httpWebRequest.GetRequestStreamAsync().ConfigureAwait(false))
            {
                await postStream.WriteAsync(requestBody, 0, requestBody.Length);
            }

            try
            {
                // As with sample data, the reply body is read but unused; a failure reaches the
                // caller through the task.
                using (HttpWebResponse httpResponse = (HttpWebResponse)await httpWebRequest.GetResponseAsync().ConfigureAwait(false))
                {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        await streamReader.ReadToEndAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (WebException ex)
            {
                // WebExceptions are passed on, so an error from the server fails the task.
                if (ex.Response != null)
                {
                    using (var stream = new StreamReader(ex.Response.GetResponseStream()))
                    {
                    }
                }
                throw;
            }
        }

    }
}
