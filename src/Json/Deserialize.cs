/*
 * Turns JSON text into objects: every element of an array appended to a caller's list, the first
 * element of an array, or a single object. Read errors are printed to the console and become false
 * or default(T) instead of an exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace SyviMex.Json {
    public static class Deserialize {
        public static bool DeserializeToList<T>(string jsonString, ref IList<T> objectsList) {
            try {
                var array = JArray.Parse(jsonString);
                foreach (JToken token in array) {
                    // Elements are appended, so entries already in the list stay, and so do
                    // elements added before a failing one.
                    objectsList.Add(token.ToObject<T>());
                }
            } catch(JsonReaderException e) {
                Console.WriteLine("Couldn't deserialize json: {0}", e.Message);
                return false;
            }

            return true;
        }

        public static T DeserializeFirst<T>(string jsonString) where T : new() {
            try {
                var array = JArray.Parse(jsonString);
                if (array.Count > 0) {
                    return array[0].ToObject<T>();
                }
                return new T();
            } catch(JsonReaderException e) {
                Console.WriteLine(e.Message);
                // default(T) is null for class types, unlike the new T() returned for an empty
                // array, so callers can tell the two cases apart.
                return default(T);
            }
        }

        public static T DeserializeSingle<T>(string jsonString) {
            try {
                return JsonConvert.DeserializeObject<T>(jsonString);
            } catch(JsonReaderException e) {
                Console.WriteLine(e.Message);
                return default(T);
            }
        }
    }
}
