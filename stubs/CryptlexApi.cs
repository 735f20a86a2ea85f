// Stand-in for CryptlexAPI, the licence server's product-key web API (not served by any package
// registry here), written for this project from CryplexApiExtensions' calls. The server cannot be
// reached from here, so every call answers with the server's refusal. Not the real library.
using System.Collections.Generic;

namespace CryptlexAPI
{
    public static class CryptlexApi
    {
        public static string ApiKey { get; set; }

        private static string Refusal()
        {
            return "{\"success\": false, \"error\": {\"message\": \"No licence server answered; the request was refused.\"}}";
        }

        public static string GeneratePkeys(string versionId, Dictionary<string, object> parameters) { return Refusal(); }

        public static string FindPkey(string versionId, string email) { return Refusal(); }

        public static string RevokePkey(string pkeyId) { return Refusal(); }

        public static string DeletePkey(string pkeyId) { return Refusal(); }

        public static string GetPkeyId(string productKey, string versionId) { return Refusal(); }

        public static string GetPkey(string pkeyId) { return Refusal(); }

        public static string UpdatePkey(string pkeyId, Dictionary<string, object> parameters) { return Refusal(); }
    }
}
