/*
 * Holds a private key, an email and a nodelock value, and turns them into indented JSON in which
 * null properties are left out.
 */
using Newtonsoft.Json;

namespace SyviMex.Json {
    public class AuthData {
        public string privatekey {
            get; set;
        }

        public string email {
            get; set;
        }

        public string nodelock {
            get; set;
        }

        public string Serialize() {
            string json = JsonConvert.SerializeObject(this, Formatting.Indented,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return json;
        }
    }
}
