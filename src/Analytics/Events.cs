/*
 * Sends one analytics record to a web endpoint chosen by the action string, posting the user key,
 * email and nodelock as JSON, and returns the reply text or an error message. Every exception is
 * caught, so callers always get a string back rather than an exception.
 */
using SyviMex.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Analytics {
    public static class Events {

		public static string TriggerEvent(
				string userkey, string email, string nodelock, string action) {
			string theReturn = "";
			string currentVersion = Application.ProductVersion;
			string url;

			// Only the two exact action strings get their own endpoints; any other value,
			// including null, falls through to the default endpoint.
			switch (action) {
				case "start_app_user":
					url = "https://fieldbookcode.com/YOUR_FIELDBOOK_BOOK_ID/TrackStartup_user";
					break;
				case "start_app_user_test":
					url = "https://fieldbookcode.com/YOUR_FIELDBOOK_BOOK_ID/user_analytics_test";
					break;
				default:
					url = "https://fieldbookcode.com/YOUR_FIELDBOOK_BOOK_ID/TrackStartup";
					break;
			}

            try { 
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = 100000; //msec
                request.ContentType = "application/json";
                AuthData ad = new AuthData();
                ad.privatekey = userkey;
                ad.email = email;
                ad.nodelock = nodelock;
                string json = ad.Serialize();
                // The body has to be written and the writer closed before GetResponse is called,
                // or the request is not complete.
                using (var streamWriter = new StreamWriter(request.GetRequestStream())) {
                    streamWriter.Write(json);
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream())) {
                    theReturn = streamReader.ReadToEnd();
                    Console.WriteLine(theReturn);
                    // The raw reply is printed first and then reduced by JsonTools.GetFirstItem;
                    // that reduced value is what gets returned.
                    theReturn = JsonTools.GetFirstItem(theReturn);
                }
            }
            catch (Exception e) {
                // Network failures, the 100-second timeout and non-success HTTP statuses
                // (GetResponse raises these as WebException) all end here, so callers can tell
                // failure from a reply only by this prefix.
                theReturn = "Couldn't store analytics\r\n" + e.Message;
            
            }
            return theReturn;
		}


	}
	}
