/*
 * Helpers for calling a JSON web API with HTTP Basic authentication, using an address and
 * credentials held in static fields. CheckWebConnection sends a GET to the base address. On
 * success it returns the body, and on failure it turns the WebException status into a readable
 * message. CreateWebRequest builds an authorized request that callers can adjust before passing it
 * to ReadResponse. ReadResponse returns either the body or the error text, with a flag to tell
 * them apart.
 */
using SyviMex.Maproom;
using System;
using System.IO;
using System.Net;

namespace SyviMex.Maproom.WebOps
{
    public static class WebTools
    {
        public static string MakeBasicAuthString()
        {
            // The Basic scheme encodes "name:key" as bytes and then as Base64. For example, name
            // "a" and key "b" give "a:b", which becomes "Basic YTpi".
            var authString = Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(keyName + ":" + key));
            return "Basic " + authString;
        }
        public static bool CheckWebConnection(out string message)
        {
            bool success = false;
            message = "";

            var request = (HttpWebRequest)WebRequest.Create(baseUrl);
            request.Method = "GET";
            // A 10-second limit keeps the connectivity check short.
            request.Timeout = 10000;
            request.ContentType = "application/json";
            request.Headers.Add(HttpRequestHeader.Authorization, MakeBasicAuthString());

            try
            {
                // Error status codes raise a WebException here, so success is set only when the
                // server answers without one.
                var response = (HttpWebResponse)request.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    message = reader.ReadToEnd();
                }
                response.Close();
                success = true;
            }
            catch (WebException ex)
            {
                switch (ex.Status)
                {
                    case System.Net.WebExceptionStatus.NameResolutionFailure:
                        // The ?. guards the message if the request has no URI.
                        message = ex.Status.ToString() + ". Couldn't find url: " + request.RequestUri?.ToString();
                        break;
                    case System.Net.WebExceptionStatus.ConnectFailure:
                        message = ex.Status.ToString() + ". Couldn't connect, possible firewall.";
                        break;
                    case System.Net.WebExceptionStatus.TrustFailure:
                        message = ex.Status.ToString() + ". Unable to establish https connection.";
                        break;
                    case System.Net.WebExceptionStatus.ProtocolError:
                        // ProtocolError means the server did answer, so a response with a status
                        // code is present to inspect.
                        var res = (HttpWebResponse)ex.Response;
                        switch ((int)res.StatusCode)
                        {
                            case 401:
                                message = ex.Status.ToString() + ". Can't authorize with api. Check api credentials";
                                break;
                            case 407:
                                message = ex.Status.ToString() + ". Can't authorize with proxy. Check proxy credentials";
                                break;
                            default:
                                message = ex.Status.ToString();
                                break;
                        }
                        break;
                    default:
                        message = ex.Status.ToString();
                        break;
                }

                // The status summary comes first, followed by the exception's own text on a new
                // line.
                message = message + "\r\n" + ex.Message;
                // Closing the error response releases its connection.
                ex.Response?.Close();
            }

            // Only WebException is caught, and other exceptions reach the caller.
            return success;
        }

        public static HttpWebRequest CreateWebRequest(String method, String requestUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUrl);
            request.Method = method;
            // The request is created but not sent. Callers can write a body before handing it to
            // ReadResponse.
            request.Timeout = 20000;
            request.ContentType = "application/json";
            request.Headers.Add(HttpRequestHeader.Authorization, MakeBasicAuthString());
            return request;
        }

        public static string ReadResponse(HttpWebRequest theRequest, out bool hasexception)
        {
            var responseString = "";
            // The flag starts true, so it stays true if GetResponse throws.
            hasexception = true;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)theRequest.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseString = reader.ReadToEnd();
                    }
                }
                hasexception = false;
            }
            catch (WebException ex)
            {
                // On failure the caller gets the exception text in place of a body, and only
                // hasexception tells the two apart.
                responseString = ex.Message;
                ex.Response?.Close();
            }

            return responseString;
        }
        /// <summary>
        /// Base address checked by CheckWebConnection. keyName and key are joined by
        /// MakeBasicAuthString for every request.
        /// </summary>
        private static string baseUrl = "https://api.fieldbook.com/v1/YOUR_BOOK_ID";
        private static string codeletGetUserUrl = "https://fieldbook.com/codelet/YOUR_BOOK_ID/GetUser";
        private static string keyName = "YOUR_KEY_NAME";
        private static string key = "YOUR_API_KEY";
    }
}
