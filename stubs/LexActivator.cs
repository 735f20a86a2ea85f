// Stand-in for the LexActivator licence client (a native library and its wrapper, not served by
// any package registry here), written for this project from LicenseManager's calls. No licence
// server can be reached from this stand-in, so every activation, verification and deactivation,
// of a licence or a trial, is refused, and no licence or trial data can be read. Nothing here
// makes a check pass. Not the real library.
using System;

namespace SyviMex.Maproom
{
    public class LexActivatorException : Exception
    {
        public int Code { get; }

        public LexActivatorException(int code, string message) : base(message)
        {
            Code = code;
        }
    }

    public static class LexActivator
    {
        public enum PermissionFlags : uint { LA_USER = 1 }

        // Non-zero, and none of the codes LicenseManager reads as a licence or trial state.
        private const int Refused = 1;

        private static LexActivatorException Refusal()
        {
            return new LexActivatorException(Refused, "No licence server answered; the licence could not be checked.");
        }

        public static void SetDllDirectory(string path) { }

        public static void SetProductData(string productData) { }

        public static void SetProductId(string productId, PermissionFlags flags) { }

        public static void SetLicenseKey(string licenseKey) { }

        public static void SetActivationMetadata(string key, string value) { }

        public static void SetTrialActivationMetadata(string key, string value) { }

        public static int ActivateLicense() { throw Refusal(); }

        public static int DeactivateLicense() { throw Refusal(); }

        public static int IsLicenseGenuine() { throw Refusal(); }

        public static int ActivateTrial() { throw Refusal(); }

        public static int IsTrialGenuine() { throw Refusal(); }

        public static string GetLicenseUserName() { throw Refusal(); }

        public static string GetLicenseUserEmail() { throw Refusal(); }

        public static string GetLicenseMetadata(string key) { throw Refusal(); }

        public static string GetLicenseType() { throw Refusal(); }

        public static uint GetLicenseExpiryDate() { throw Refusal(); }

        public static uint GetTrialExpiryDate() { throw Refusal(); }

        public static string GetTrialId() { throw Refusal(); }

        public static string GetLicenseKey() { throw Refusal(); }
    }
}
