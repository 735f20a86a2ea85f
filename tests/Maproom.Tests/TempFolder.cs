/*
 * Gives each check its own folder under the system temp path, named by a fresh GUID. The folder is
 * created on construction and deleted with all its contents on Dispose.
 */
using System;
using System.IO;

namespace Maproom.Tests
{
    /// <summary>A fresh folder for one test, removed afterwards.</summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "maproom-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string Combine(params string[] parts)
        {
            return System.IO.Path.Combine(Path, System.IO.Path.Combine(parts));
        }

        public void Dispose()
        {
            // An IOException while deleting, such as one from a file still open, is ignored so
            // that cleanup does not fail the check.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
