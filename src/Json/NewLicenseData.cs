/*
 * Request and response shapes for user, license, order and authorization calls. Each request type
 * serializes to indented JSON without null members. Each response type carries a message, a
 * success flag and its payload, and its ToString prints these as lines ending in CRLF.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SyviMex.Json {
    class NewUserData {
        public string privatekey {
            get; set;
        }
        public string email {
            get; set;
        }
        public string nodelock {
            get; set;
        }
        public string name {
            get; set;
        }

        public string Serialize() {
            string json = JsonConvert.SerializeObject(this, Formatting.Indented,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return json;
        }

    }

    class NewLicenseData {
        public string email {
            get; set;
        }

        public string hwid {
            get; set;
        }

        /// <summary>
        /// An int is never null, so quantity is always written, as 0 when unset.
        /// </summary>
        public int quantity {
            get; set;
        }
        public String Serialize() {
            string json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return json;
        }
    }

    /// <summary>
    /// Property names are serialized as written, so emailTo and emailFrom keep their capitalization
    /// in the JSON.
    /// </summary>
    class CC3DOrderData {
        public String emailTo {
            get; set;
        }

        public string emailFrom {
            get; set;
        }
        public string kml {
            get; set;
        }

        public String Serialize() {
            string json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return json;
        }
    }

    public class NewLicenseResponse {
        public string message {
            get; set;
        }
        public List<string> tokens {
            get; set;
        }
        public bool success {
            get; set;
        }
        public override string ToString() {
            string retval = String.Format("{0}\r\n", message);
            // tokens must not be null, because foreach over a null list throws, so a response
            // without a tokens member fails here.
            foreach(string token in tokens) {
                retval += String.Format("token: {0}\r\n", token);
            }
            retval += String.Format("success: {0}\r\n", success);
            return retval;
        }

    }
    public class NewProductKeyResponse {
        public string message {
            get; set;
        }
        public List<string> keys {
            get; set;
        }
        public bool success {
            get; set;
        }
        public override string ToString() {
            string retval = String.Format("{0}\r\n", message);
            // keys must not be null for the same reason, since foreach over a null list throws.
            foreach(string key in keys) {
                retval += String.Format("key: {0}\r\n", key);
            }
            retval += String.Format("success: {0}\r\n", success);
            return retval;
        }

    }
    class AuthorizeLicenseData {
        public string email {
            get; set;
        }

        public string hwid {
            get; set;
        }
        public string token {
            get; set;
        }

        public string cpuid {
            get; set;
        }

        public String Serialize() {
            string json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return json;
        }
    }
    public class AuthorizeResponse {
        public string message {
            get; set;
        }
        /// <summary>
        /// A type from the Maproom namespace; ToString reads its email, hwid, token and date.
        /// </summary>
        public SyviMex.Maproom.license license {
            get; set;
        }
        public bool success {
            get; set;
        }

        public override string ToString() {
            string retval = String.Format("{0}\r\n", message);
            // When license is null, only the message and success lines are printed.
            if(license != null)
                retval += String.Format("email: {0}\r\nhwid: {1}\r\ntoken: {2}\r\ndate: {3}\r\n", license.email, license.hwid, license.token, license.date);
            retval += String.Format("success {0}\r\n", success);
            return retval;
        }
    }
}
