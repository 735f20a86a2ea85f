// Stand-in for ZipStorer, the single-file zip reader the DEM classes use (not served by any
// package registry here), written for this project from the calls in Dem and SRTM1. The reading
// is handed on to the framework's System.IO.Compression.ZipArchive. Not the real library.
using System.Collections.Generic;
using System.Linq;

namespace System.IO.Compression
{
    public class ZipStorer
    {
        public class ZipFileEntry
        {
            internal ZipArchiveEntry Entry;

            public string FilenameInZip { get; internal set; }
        }

        private ZipArchive archive;

        public static ZipStorer Open(string path, FileAccess access)
        {
            return new ZipStorer { archive = new ZipArchive(new FileStream(path, FileMode.Open, access), ZipArchiveMode.Read) };
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            return archive.Entries.Select(e => new ZipFileEntry { Entry = e, FilenameInZip = e.FullName }).ToList();
        }

        /// <summary>Writes the entry to path, making its folder; false when that fails.</summary>
        public bool ExtractFile(ZipFileEntry entry, string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                using (Stream input = entry.Entry.Open())
                using (FileStream output = File.Create(path))
                {
                    input.CopyTo(output);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
            archive.Dispose();
        }
    }
}
