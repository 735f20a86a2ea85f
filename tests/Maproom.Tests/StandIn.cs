using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Maproom.Tests
{
    /// <summary>
    /// The stand-in of stubs/services for the servers named in the code, started once for the run on
    /// a free port with a data folder made anew in the test output; it stops with the test process.
    /// The code reaches it as its proxy (HttpWebRequest through the default proxy, HttpClient through
    /// https_proxy) and trusts its certificate through a Mono trust store of its own (cert-sync
    /// --user under XDG_CONFIG_HOME).
    /// </summary>
    public static class StandIn
    {
        private static readonly Lazy<string> dataFolder = new Lazy<string>(Start);

        public static string DataFolder => dataFolder.Value;

        /// <summary>Writes one table of the table service: an array of {"id", "fields"}.</summary>
        public static void Table(string baseId, string table, string records)
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, baseId));
            File.WriteAllText(Path.Combine(DataFolder, baseId, table + ".json"), records.Replace('\'', '"'));
        }

        private static string Start()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory, folder = Path.Combine(root, "services");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            while (!File.Exists(Path.Combine(root, "stubs", "services", "standin.py"))) root = Path.GetDirectoryName(root);
            var service = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(root, "stubs", "services", "standin.py")}\" 0 \"{folder}\" {Process.GetCurrentProcess().Id}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string proxy = "http://127.0.0.1:" + service.StandardOutput.ReadLine();

            var sync = new ProcessStartInfo("cert-sync", $"--quiet --user \"{Path.Combine(folder, "standin.pem")}\"") { UseShellExecute = false };
            sync.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(folder, "config");
            Process.Start(sync).WaitForExit();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            Environment.SetEnvironmentVariable("https_proxy", proxy);
            WebRequest.DefaultWebProxy = new WebProxy(proxy, true);
            return folder;
        }
    }
}
