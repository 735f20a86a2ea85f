/*
 * Wraps the LexActivator native licensing library so the application can activate, verify and
 * deactivate a license or trial, and read license details. The constructor points the library at
 * its DLL folder and registers the product, and every later call relies on that set-up. Each
 * operation stores its numeric result in a shared status code and a readable StatusLabel. A
 * library exception puts the exception code and message there instead, so both describe whichever
 * call wrote them last. Getter methods fill public properties or return values, and fall back to
 * null or the Unix epoch when the library throws.
 */
using System;
using System.Windows;



namespace SyviMex.Maproom
{
    public class LicenseManager {

        // cryptlex variables
        private const string productData = "YOUR_PRODUCT_DATA";
        private const string productId = "YOUR_PRODUCT_ID";


        // Cryptlex status
        private int _status { get; set; }

        // Labels
        public string StatusLabel { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string TrialId { get; set; }
        public string LicenseKey { get; set; }
        public bool IsExpired { get; set; }


        // constructor to set dll folder and cryptlex variables
        public LicenseManager(string dllDir) {
            // The DLL directory is set before any other library call so the native library can be
            // found. Product data and ID are then registered with user-level permission, and later
            // activation and verification calls depend on that.
            try {
                LexActivator.SetDllDirectory(dllDir);
                LexActivator.SetProductData(productData);
                LexActivator.SetProductId(productId, LexActivator.PermissionFlags.LA_USER);
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
            catch {
                // Any exception that is not a LexActivatorException gets a fixed label and status
                // 999 in place of an exception code, so callers can still read a status after
                // construction.
                StatusLabel = "Failed to load libraries";
                _status = 999;
            }
        }

        // get error / status code
        public int Status() {
            // Holds the return code of the last activation, verification or deactivation call, or
            // the code of the last caught library exception.
            return _status;
        }

        // return cryptlex product id
        public string ProductID() {
            return productId;
        }

        // set error / status code and label form Cryptlex exception
        public void SetExceptionStatusLabel(LexActivatorException ex) {
            // The exception's code becomes the status, and the label joins code and message: code
            // 20 with message M gives "20: M".
            _status = ex.Code;
            StatusLabel = ex.Code.ToString() + ": " + ex.Message;
        }

        // return status message for a license status / error code
        static public string GetLicenseMessage(int code) {
            // Maps a license status code to display text with the code appended. For example, 21
            // gives "License suspended: 21", and an unlisted code such as 5 falls to the Unknown
            // text.
            switch (code) {
                case 0:
                    return ("License activated: " + code.ToString());
                case 20:
                    return ("The license has expired: " + code.ToString());
                case 21:
                    return ("License suspended: " + code.ToString());
                case 22:
                    return ("The grace period for server sync is over.: " + code.ToString());
                default:
                    return ("Unknown license status: " + code.ToString());
            }
        }

        // return status message for trial status / error code
        static public string GetTrialMessage(int code) {
            // Only 0 and 25 have specific text, so 26 yields "Unknown trial status: 26".
            switch (code) {
                case 0:
                    return ("Trial activated: " + code.ToString());
                case 25:
                    return ("The trial has expired: " + code.ToString());
                default:
                    return ("Unknown trial status: " + code.ToString());
            }
        }


        // Activate a license on the client side
        public void ActivateLicense(string productKey, string version) {
            try {
                // The key must be set before ActivateLicense, which activates the currently set
                // key. The returned code is turned into the label through GetLicenseMessage.
                LexActivator.SetLicenseKey(productKey);
                _status = LexActivator.ActivateLicense();
                StatusLabel = GetLicenseMessage(_status);

                // version metadata

                LexActivator.SetActivationMetadata("version", version);
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
        }


        // Deactivate a license on the client side
        public void DeactivateLicense() {
            try {
                _status = LexActivator.DeactivateLicense();
                // Zero is the only success code here; every other return value is reported as a
                // failure with its number.
                if (_status == 0) {
                    StatusLabel = "License is deactivated: " + _status.ToString();
                }
                else {
                    StatusLabel = "License deactivation failed: " + _status.ToString();
                }
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
        }


        // Verify license
        public void VerifyLicense() {
            try {
                // The genuine-check result uses the license message table, so 20, 21 and 22 get
                // specific text and other non-zero codes show as unknown.
                _status = LexActivator.IsLicenseGenuine();
                StatusLabel = GetLicenseMessage(_status);
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
        }


        // Activate a trial on the client side
        public void ActivateTrial() {
            try {
                LexActivator.SetTrialActivationMetadata("script", "bodyobjectworker");
                _status = LexActivator.ActivateTrial();
                StatusLabel = GetTrialMessage(_status);
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
        }


        // Verify trial
        public void VerifyTrial() {
            try {
                _status = LexActivator.IsTrialGenuine();
                // Builds its own wording in place of GetTrialMessage: 0 and 25 are named, and any
                // other code is a verification failure.
                if (_status == 0) {
                    StatusLabel = "Trial is activated: " + _status.ToString();
                }
                else if (_status == 25) {
                    StatusLabel = "Trial has expired: " + _status;
                }
                else {
                    StatusLabel = "Trial verification failed: " + _status.ToString();
                }
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
        }


        // Get user name and email
        public void GetLicenseUserName() {
            // Cleared first so that a failed lookup leaves null, not a value from an earlier call.
            // Email, TrialId and LicenseKey follow the same pattern.
            Username = null;
            try {
                Username = LexActivator.GetLicenseUserName();
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
        }
        public void GetLicenseUserEmail() {
            Email = null;
            try {
                Email = LexActivator.GetLicenseUserEmail();
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
        }


        // Cryptlex license meta data
        public string GetLicenseMetadata(string key) {
            // Returns null when the library throws, with the error recorded in the status and
            // label.
            string meta = null;
            try {
                meta = LexActivator.GetLicenseMetadata(key);
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }

            return (meta);
        }


        // Cryptlex license type
        public string GetLicenseType() {
            string type = null;
            try {
                type = LexActivator.GetLicenseType();
            }
            catch(LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
            return type;
        }


        // Cryptlex license expiry date
        public DateTime GetLicenseExpiryDate() {
            try {
                // The library reports expiry as seconds since the Unix epoch. The value is
                // converted to a DateTime and then to local time.
                uint unixTimeExpiry = LexActivator.GetLicenseExpiryDate();
                return DateTimeOffset.FromUnixTimeSeconds(unixTimeExpiry).DateTime.ToLocalTime();
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
                // On failure the epoch itself is returned, a date in the past, so IsLicenseExpired
                // treats an unreadable expiry as expired.
                return DateTimeOffset.FromUnixTimeSeconds(0).DateTime.ToLocalTime();
            }
        }


        /// Cryptlex trial expiry date
        public DateTime GetTrialExpiryDate() {
            try {
                uint unixTimeExpiry = LexActivator.GetTrialExpiryDate();
                return DateTimeOffset.FromUnixTimeSeconds(unixTimeExpiry).DateTime.ToLocalTime();
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
                return DateTimeOffset.FromUnixTimeSeconds(0).DateTime.ToLocalTime();
            }
        }
        
        // Cryptlex trial days left
        public double GetTrialDaysLeft() {
            try {
                // The result is the signed difference from now, rounded to two places. An expiry 2
                // days 8 hours ahead gives 2.333… and returns 2.33, and a past expiry gives a
                // negative number. A failed read yields the epoch, which gives a large negative
                // value.
                DateTime expiryDate = GetTrialExpiryDate();
                DateTime today = DateTime.Now;
                TimeSpan ts = expiryDate - today;
                double diff  = Math.Round(ts.TotalDays, 2);

                return (diff);
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
                return (0);
            }
        }
    
        // Get Cryptlex trial ID
        public void GetTrialId() {
            TrialId = null;
            try {
                TrialId = LexActivator.GetTrialId();
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
        }


        // Get Cryptlex license key
        public void GetLicenseKey() {
            LicenseKey = null;
            try {
                LicenseKey = LexActivator.GetLicenseKey();
            }
            catch (LexActivatorException ex) {
                SetExceptionStatusLabel(ex);
            }
        }


        // Check expiry date of license
        public void IsLicenseExpired() {
            DateTime licenseExpiryDate = GetLicenseExpiryDate();
            DateTime today = DateTime.Now;

            // Compare is negative only when expiry is strictly before now, so an expiry equal to
            // now counts as not expired.
            int result = DateTime.Compare(licenseExpiryDate, today);

            IsExpired = (result < 0) ? true : false;
        }


        // Build user structure from Cryptlex user data
        public void BuildUser(User theUser, string cacheRoot, bool productkeyVerified, ref string msg) {
            // Email must be fetched first because the call below reads the Email property. The
            // type comes from metadata key "type" and is null if that lookup throws.
            GetLicenseUserEmail();

            string type = GetLicenseMetadata("type");

            theUser.BuildUser(cacheRoot, productkeyVerified, ref msg, Email, type);
        }
    }
}
