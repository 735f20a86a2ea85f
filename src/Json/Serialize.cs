/*
 * Writes objects to JSON with null members left out: a list as compact single-line text, and a
 * fieldbookItem as indented text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SyviMex.Maproom;

namespace SyviMex.Json {
    public static class Serialize {
        public static bool ToList<T>(IList<T> objectsList, ref string jsonString) {
            try {
                // Returns true after storing the text. On a JsonWriterException it prints the
                // message and returns false, leaving jsonString as the caller passed it, since the
                // assignment never happens.
                jsonString = JsonConvert.SerializeObject(objectsList, Newtonsoft.Json.Formatting.None,
                    new JsonSerializerSettings {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                return true;
            } catch(JsonWriterException e) {
                Console.WriteLine("Couldn't write json: {0}", e.Message);
                return false;
            }
        }
        public static bool ToSingle<T>(fieldbookItem theObject, ref string jsonString) {
            try {
                jsonString = JsonConvert.SerializeObject(theObject, Newtonsoft.Json.Formatting.Indented,
                    new JsonSerializerSettings {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                return true;
            } catch(JsonWriterException e) {
                Console.WriteLine("Couldn't write json: {0}", e.Message);
                return false;
            }
        }
    }
}
