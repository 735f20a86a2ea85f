/*
 * Helpers around Azure block blobs addressed by a URI plus SAS token. CreateCloudBlockBlob builds
 * the blob reference, VerifyCredentials checks it by asking whether the blob exists, and the
 * download methods write blob contents to local files asynchronously.
 */
using System;
using System.Collections.Generic;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace SyviMex.Maproom
{
    public static class CloudStorage
    {
        public static async System.Threading.Tasks.Task DownloadBlob(CloudBlockBlob blob, string localFileName )
        {
            // FileMode.Create overwrites any existing file of that name, and the stream is closed
            // once the download finishes.
            using (System.IO.Stream outputFile =
                new System.IO.FileStream(localFileName, System.IO.FileMode.Create))
            {
                await blob.DownloadToStreamAsync(outputFile).ConfigureAwait(false);

            }

        }
        public static async System.Threading.Tasks.Task DownloadBlobs(CloudBlockBlob blob)
        {
            List<System.Threading.Tasks.Task> allTasks = new List<System.Threading.Tasks.Task>();
            // Starts ten concurrent downloads of the same blob into SRTM_0.zip through SRTM_9.zip
            // in the working directory. A failure in any one of them surfaces when WhenAll is
            // awaited.
            for (int n = 0; n < 10; n++)
            {
                string localFileName = "SRTM_" + n.ToString() + ".zip";

                allTasks.Add(CloudStorage.DownloadBlob(blob, localFileName));


            }
            await System.Threading.Tasks.Task.WhenAll(allTasks).ConfigureAwait(false);

        }




        public static bool VerifyCredentials(Uri Uri, string sasToken)
        {

            CloudBlockBlob sasBlob = CloudStorage.CreateCloudBlockBlob(Uri, sasToken);
            if (sasBlob == null) return false;
            try
            {
                // Exists makes a request to the service, so a rejected token or unreachable
                // account ends in the StorageException branch and gives false.
                var result = sasBlob.Exists();
                return result;
            }
            catch (Microsoft.WindowsAzure.Storage.StorageException)
            {
                return false;
            }
        }

        public static CloudBlockBlob CreateCloudBlockBlob(Uri blobUri, string sasToken)
        {
            StorageCredentials accountSAS = new StorageCredentials(sasToken);
            CloudBlockBlob blob = null;
            try
            {
                blob = new CloudBlockBlob(blobUri, accountSAS);
            }
            catch (UriFormatException)
            {
                throw;
            }
            return blob;
        }




    }
}
