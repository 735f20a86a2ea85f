/*
 * Small JSON helpers: take the first element of a JSON array as text, write text to a file, and
 * load a JSON array from a file or a string into a caller's list. The loaders print any failure to
 * the console and report it as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace SyviMex.Json {
    public static class JsonTools {
        public static string GetFirstItem(string jarrayString) {
            JArray array = JArray.Parse(jarrayString);
            // An empty array throws here, as index 0 does not exist.
            return array[0].ToString();
        }
        public static void StoreInFile(string theJson, string thePath) {
            // An existing file at the path is overwritten.
            File.WriteAllText(thePath, theJson);
        }

        public static bool ParseFromFile<T>(string thePath, ref IList<T> theList) {
            if(File.Exists(thePath)) {
                string contents;
                try {
                    contents = File.ReadAllText(thePath);
                } catch(Exception e) {
                    Console.WriteLine("Couldn't parse file: {0}", e.Message);
                    return false;
                }
                return ParseFromString<T>(contents, ref theList);
            } else {
                Console.WriteLine("Json file does not exist {0}", thePath);
                return false;
            }
        }

        public static bool ParseFromString<T>(string theJson, ref IList<T> theList) {
            try {
                // The extra catch turns errors that DeserializeToList does not handle itself into
                // a false result as well.
                return Deserialize.DeserializeToList<T>(theJson, ref theList);
            } catch(Exception e) {
                Console.WriteLine("Couldn't parse json: {0}", e.Message);
                return false;
            }
        }
    }
}
