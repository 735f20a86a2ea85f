using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using SyviMex.Json;
using SyviMex.Maproom;
using SyviMex.Maproom.Table;
using Newtonsoft.Json;

namespace SyviMex.Maproom
{
    public class PermissionsBuilder
    {
        /// <summary>
        /// Build a nested list, using keys where appropriate
        /// in the parent-child relationship.
        /// </summary>
        public IList<Permissions> BuildPermissionsList()
        {
            // Airtable
            IList<attribution> attributionList = Airtable.GetList_attribution();

            // Build some preliminary tables from their
            // own lists.
            // These are written to have their parent's key.
            // This is then used in the parent-child relationship.
            IList<rasterprovider> rasterproviderList = Airtable.GetList_rasterprovider(attributionList);    //Has a foreign key in attribution
            IList<preset> presetList = Airtable.GetList_preset();
            IList<projection> projectionList = Airtable.GetList_projection();
            IList<newlayer> newLayerList = Airtable.GetList_newlayer();
            IList<osmlimit> osmLimitList = Airtable.GetList_osmlimit();

            // Build the entire permission set, by making use of the previous
            // created lists.
            // These are linked where needed, using the parent primary-key id's.
            IList<Permissions> permissionsList = Airtable.GetList_permissions(
                rasterproviderList,
                presetList,
                projectionList,
                newLayerList,
                osmLimitList);

            return permissionsList;
        }

        public Permissions GetPermissionSet(string permissionsPath, string permissionName,
            dirty localDirtyObject, PermissionPackage permissionPackage)
        {
            byte[] data;

            // Downloads when the published release is newer than the one recorded locally or when
            // no cached file exists. Otherwise it reuses the cache.
            if ((permissionPackage.release > localDirtyObject.permissionsRelease) ||
                !File.Exists(permissionsPath))
            {
                using var client = new WebClient();

                // Overwrites local packed permissionFile
                data = client.DownloadData(permissionPackage.url);
                // The file is written before the release number is recorded, so a failed download
                // leaves the old release number and is retried next time.
                File.WriteAllBytes(permissionsPath, data);

                // Store the dirty in file.
                localDirtyObject.permissionsRelease = permissionPackage.release;

                var json = "";
                // The dirty file's folder is created first, so storing it does not fail on a fresh
                // cache.
                if (!Directory.Exists(Path.GetDirectoryName(localDirtyObject.filepath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(localDirtyObject.filepath));

                if (Serialize.ToSingle<dirty>(localDirtyObject, ref json)) JsonTools.StoreInFile(json, localDirtyObject.filepath);
            }
            else
            {
                // Read local packedpermissionfile
                data = File.ReadAllBytes(permissionsPath);
            }

            IList<Permissions> permissionsList = new List<Permissions>();

            // Decode the permissionFile and search for correct item
            var crypto = new Crypto();
            bool success;
            // Decrypts the whole package, which holds the permission sets of every account.
            var output = crypto.Decrypt(data, "<PERMISSIONS_PASSWORD>", out success);

            if (success)
            {
                JsonTools.ParseFromString(output, ref permissionsList);

                // Returns null when no entry's accountname matches, just as it does when
                // decryption fails.
                var permissions = permissionsList.FirstOrDefault(item => item.accountname == permissionName);

                return permissions;
            }
            else
            {
                return null;
            }
        }
    }
}
