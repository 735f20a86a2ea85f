using System;
using System.CodeDom;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SyviMex.Json;
using SyviMex.Maproom.Table;

namespace SyviMex.Maproom
{
    public class User
    {
        /// <summary>
        /// The account holder
        /// </summary>
        public license license { get; set; }
        /// <summary>
        /// Downloaded permissions packed in separe file
        /// </summary>
        public PermissionPackage permissionPackage { get; set; }
        /// <summary>
        /// Downloaded app package
        /// </summary>
        public AppPackage appPackage { get; set; }
        /// <summary>
        /// The unpacked permissions for the account.
        /// Cannot be downloaded in one package, as different accounts 
        /// will possess different permissions and presets.
        /// </summary>
        public Permissions permissions { get; set; }

        public User()
        {
        }

        /// <summary>
        /// Build the user.
        /// 1. Build a license from info passed.
        /// 2. Download or use cache for permissions.
        /// 3. Download current maproom version.
        /// </summary>
        /// <param name="productkeyVerified">If the productkey was verified, the license gets the email and account type passed.
        /// If not, user gets a free license.
        /// </param>
        /// <param name="email">current user email (as it's defined in Settings.ini)</param>
        /// <param name="accounttype">account type, "free" when none is given</param>
        public void BuildUser(string cacheRoot, bool productkeyVerified,
            ref string msg, string email, string accounttype)
        {
            // Restarting after each step makes every printed value the time of that step alone.
            Stopwatch stopwatch = Stopwatch.StartNew();
            Console.WriteLine("Setup activator: {0}", stopwatch.ElapsedMilliseconds);
            stopwatch.Restart();

            // Get latest common package - do not wait yet
            var appPackageResultTask = Airtable.GetLatestPackage();

            // Get latest permission package - do not wait yet
            var permissionPackageResultTask = Airtable.GetLatestPermissionSet();

            Console.WriteLine("Start two fieldbook tasks: {0}", stopwatch.ElapsedMilliseconds);
            stopwatch.Restart();

            if (productkeyVerified)
            {
                msg += "Product key verified" + $"{Environment.NewLine}";

                license = new license();
                license.email = email;

                // A missing account type becomes "free" in this branch only. The unverified branch
                // leaves license.accounttype as the new license sets it.
                if (accounttype == null) accounttype = "free";
                license.accounttype = accounttype;

                // msg already holds whatever text the caller passed in, and all of it is added to
                // the license message.
                this.license.message += msg;
            }
            else
            {
                license = new license();
                msg += "Issued a free license.";
                this.license.message += msg;
            }

            // Get permissions for account.
            // If permission set exists in cache, use it, if not download it.
            if (!Directory.Exists(cacheRoot)) Directory.CreateDirectory(cacheRoot);
            string permissionsPath = Path.Combine(cacheRoot, @"AllEncryptedPermissionSet.pms");

            //Path to local dirty
            string dirtyPath = Path.Combine(cacheRoot, @"dirty.json");
            Console.WriteLine($"dirtyPath: {dirtyPath}");
            dirty localDirtyObject = new dirty(dirtyPath);

            // Wait for permission set download
            permissionPackageResultTask.Wait();
            permissionPackage = permissionPackageResultTask.Result;

            Console.WriteLine("Getting permission package: {0}", stopwatch.ElapsedMilliseconds);
            stopwatch.Restart();

            var pb = new PermissionsBuilder();

            msg += "Accounttype: " + accounttype + $"{Environment.NewLine}";
            // The account type is the key used to pick this user's set from the shared permission
            // file.
            permissions = pb.GetPermissionSet(permissionsPath,
                this.license.accounttype, localDirtyObject, permissionPackage);

            foreach (rasterprovider r in permissions.rasterprovider)
                msg += r.name + $"{Environment.NewLine}";

            Console.WriteLine("Getting permissionset: {0}", stopwatch.ElapsedMilliseconds);

            // Wait for common package download
            appPackageResultTask.Wait();
            appPackage = appPackageResultTask.Result;

            Console.WriteLine("Getting app package: {0}", stopwatch.ElapsedMilliseconds);
            stopwatch.Restart();
        }

        public delegate Boolean GetCustomDataDelegate(string fieldId, ref string msg, ref string theData);

        public bool VerifySubscription(string theDate, ref string msg)
        {
            bool success = true;
            return success;
        }
    }
}
