/*
 * Downloads a batch of files over HTTP in parallel, with a counting semaphore limiting how many
 * run at once. DownloadMultipleFilesAsync takes one slot before starting each DownloadFileAsync,
 * and that download gives the slot back in its finally block whether it saved the file, got a
 * non-success status, or threw. A response body is written to the local path only on a success
 * status. Other statuses go to debug output only. Once every download has started, the caller
 * awaits them all together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Security;

namespace SyviMex.Maproom
{
    public static class Download
    {
        /// <summary>
        /// The caller must already hold one slot of throttler, and this method releases it exactly
        /// once.
        /// </summary>
        public static async Task DownloadFileAsync(string remoteUrl, string localUrl, Semaphore throttler)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("User-Agent", "Maproom for 3dsMax mail at contact dot example");
                    using (var responseMessage = await client.GetAsync(remoteUrl).ConfigureAwait(false))
                    {
                        if (responseMessage.IsSuccessStatusCode)
                        {
                            // The whole body is read into memory before the file is opened, so a
                            // failed read leaves no file behind.
                            var byteArray = await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            // FileMode.Create overwrites any existing file, and FileShare.None
                            // locks it while the bytes are written.
                            using (System.IO.FileStream filestream = new System.IO.FileStream(localUrl, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, 4096, true))
                            {
                                await filestream.WriteAsync(byteArray, 0, byteArray.Length).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            Debug.WriteLine(responseMessage.StatusCode.ToString());
                        }
                    }
                }
            }
            finally
            {
                // Without this release, a download that throws would keep its slot, and the
                // WaitOne loop would stall for good once five slots were lost.
                throttler.Release();
            }

        }

        public static async Task DownloadMultipleFilesAsync(List<List<string>> doclist)
        {

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // These ServicePointManager settings are process-wide, not limited to this batch.
            ServicePointManager.DefaultConnectionLimit = 2;

            var allTasks = new List<Task>();
            // The semaphore starts with five free slots and every release matches an earlier wait,
            // so at most five downloads are in flight.
            using var throttler = new Semaphore(5,10);
            foreach (var doc in doclist)
            {
                // WaitOne blocks the calling thread synchronously until a running download
                // releases a slot.
                throttler.WaitOne();
                // Each inner list needs at least two entries: index 1 is the remote URL and index
                // 0 is the local path.
                allTasks.Add(Download.DownloadFileAsync(doc[1], doc[0], throttler));
            }

            // An exception from any download is rethrown here only after all the tasks have
            // finished.
            await Task.WhenAll(allTasks).ConfigureAwait(false);
        }

    }
}
