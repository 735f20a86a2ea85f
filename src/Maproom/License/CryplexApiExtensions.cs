using System.Collections.Generic;
using CryptlexAPI;
using Newtonsoft.Json;

namespace SyviMex.Maproom.License
{
  /// <summary>
  /// Every member is static and uses the shared ApiKey and VersionId, which must be set before any
  /// call.
  /// </summary>
  public class CryplexApiExtensions
  {
        /// <summary>
        /// The Cryptlex account key
        /// </summary>
        public static string ApiKey { get; set; }

        /// <summary>
        /// The Cryptlex versionID
        /// </summary>
        public static string VersionId { get; set; }



        /// <summary>
        /// Generates a new pro product key for an email address
        /// </summary>
        /// <param name="date">The "good-till" date of the new product key</param>
        /// <param name="email">The email address to be used on the new product key object</param>
        /// <returns>Returns the JSON server reponse</returns>
        public static string GenerateSingleKey(string date, string email)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // Field IDs pair by position with field_values below, so both arrays must keep the
            // same length and order.
            string[] field_ids = { "300", "301", "302" };
            string[] field_values = { date, email, "pro" };

            parameters.Add("cust_field_id[]", field_ids);
            parameters.Add("cust_field_value[]", field_values);
            parameters.Add("email", email);
            parameters.Add("total_pkeys", "1");
            parameters.Add("allowed_deacts", "5");

            // CryptlexApi.ApiKey is static and shared, so each call sets it from this class's
            // ApiKey just before talking to the service.
            CryptlexApi.ApiKey = ApiKey;
            string response = CryptlexApi.GeneratePkeys(VersionId, parameters);

            return response;

        }

        /// <summary>
        /// Looks up the product keys registered for an email address
        /// </summary>
        /// <param name="email">The email address of a person</param>
        /// <returns>Returns the email address followed by the JSON server response</returns>
        public static string FindKeyByEmail(string email)
        {

            CryptlexApi.ApiKey = ApiKey;
            string resp = CryptlexApi.FindPkey(VersionId, email);
            // The raw JSON is returned whether or not the lookup succeeded. The email prefix lets
            // callers tell results apart when several are joined.
            return email + ": " + resp;

        }

        /// <summary>
        /// Parses the JSON response of CryptlexApi objects
        /// Revokes all matching product keys.
        /// </summary>
        /// <param name="email">The email address of a person</param>
        /// <returns>Returns the email address followed by the JSON server responses</returns>

        public static string RevokeKeyByEmail(string email)
        {

            CryptlexApi.ApiKey = ApiKey;
            string resp = CryptlexApi.FindPkey(VersionId, email);
            dynamic jsonResp = JsonConvert.DeserializeObject<dynamic>(resp);
            // A reply without success is treated as no keys found. The error body is not shown to
            // the caller.
            if ((bool)jsonResp.success)
            {
                var data = (Newtonsoft.Json.Linq.JArray) (jsonResp.data);
                string result = "";
                // Each key is revoked separately, and every reply is added on its own indented
                // line. An empty data array returns the bare email.
                foreach(Newtonsoft.Json.Linq.JObject pkeyObj in data)  {
                    string pkey = (string)pkeyObj["pkey"]["key"];
                    string pkeyID = (string)pkeyObj["pkey"]["id"];
                    // One failed revoke does not stop the loop, so the remaining keys are still
                    // processed.
                    resp = CryptlexApi.RevokePkey(pkeyID);
                    jsonResp = JsonConvert.DeserializeObject<dynamic>(resp);

                    if ((bool)jsonResp.success) {
                        result += "\r\n\t"+resp;
                    } else {
                        result += "\r\n\t" + resp;
                    }
                }
                return email + result;
            }
            else return email +": nothing found";
        }

        /// <summary>
        /// Parses the JSON response of CryptlexApi objects
        /// Deletes all matching product keys.
        /// </summary>
        /// <param name="email">The email address of a person</param>
        /// <returns>Returns the email address followed by the JSON server responses</returns>

        public static string DeleteKeyByEmail(string email)
        {

            CryptlexApi.ApiKey = ApiKey;
            string resp = CryptlexApi.FindPkey(VersionId, email);
            dynamic jsonResp = JsonConvert.DeserializeObject<dynamic>(resp);
            if ((bool)jsonResp.success)
            {
                var data = (Newtonsoft.Json.Linq.JArray)(jsonResp.data);
                string result = "";
                foreach (Newtonsoft.Json.Linq.JObject pkeyObj in data)
                {
                    string pkey = (string)pkeyObj["pkey"]["key"];
                    string pkeyID = (string)pkeyObj["pkey"]["id"];
                    // Deletion follows the same per-key pattern as revocation, with every reply
                    // gathered into the result text.
                    resp = CryptlexApi.DeletePkey(pkeyID);
                    jsonResp = JsonConvert.DeserializeObject<dynamic>(resp);
                    bool succes = jsonResp.success;
                    if (succes)
                    {
                        result += "\r\n\t" + resp;
                    }
                    else
                    {
                        result += "\r\n\t" + resp;
                    }
                }
                return email + result;
            }
            else return email + ": nothing found";
        }

        /// <summary>
        /// Parses the JSON response of cryplex product key.
        /// Updates the "good till" date of this product key.
        /// </summary>
        /// <param name="productKey">A user's product key</param>
        /// <param name="newdate">The new date that has to be used</param>
        /// <param name="response">A JSON response of the call.</param>
        /// <returns>Returns true if succeeded, sets response reference parameter to the JSON server response</returns>

        public static bool UpdateDateOnKey(string productKey, string newdate, out string response)
        {
            CryptlexApi.ApiKey = ApiKey;
            // GetPkeyId takes the product key first and the version second, the reverse of
            // FindPkey's argument order.
            string resp = CryptlexApi.GetPkeyId(productKey, VersionId);
            dynamic jsonResp = JsonConvert.DeserializeObject<dynamic>(resp);
            if ((bool)jsonResp.success)
            {
                // The lookup by key string only yields the ID. The full record, including custom
                // fields, needs the second GetPkey call below.
                string pkeyId = jsonResp.data.id;
                resp = CryptlexApi.GetPkey(pkeyId);
                jsonResp = JsonConvert.DeserializeObject<dynamic>(resp);
                if ((bool)jsonResp.success) {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();

                    // These IDs pair by position with the values on the next line. All three are
                    // sent again because the date, email and edition are written together.
                    string[] field_ids = { "300", "301", "302" };
                    // The email is read back from the key's own custom fields rather than taken as
                    // input, so the update keeps the stored owner and rewrites only the date and
                    // "pro" entries.
                    string[] field_values = { newdate, jsonResp.data.custom_fields.email, "pro" };

                    parameters.Add("cust_field_id[]", field_ids);
                    parameters.Add("cust_field_value[]", field_values);
                    
                    CryptlexApi.ApiKey = ApiKey;
                    response = CryptlexApi.UpdatePkey(pkeyId, parameters);
                    return true;
                } else
                {
                    // On failure, response holds only the service's error message and not the full
                    // JSON.
                    response = jsonResp.error.message;
                    return false;
                }
                
            } else
            {
                response = jsonResp.error.message;

                return false;
            }

        }


  }

}
