using System.IO;
using Newtonsoft.Json;

namespace SyviMex.Maproom.Table
{
    /// <summary>
    /// The cache's record of the permission set release it holds, kept as JSON at filepath.
    /// </summary>
    public class dirty : fieldbookItem
    {
        [JsonIgnore]
        public string filepath { get; set; }
        public int permissionsRelease { get; set; }

        /// <summary>
        /// Reads the record at filepath when the file is there; otherwise release 0.
        /// </summary>
        public dirty(string filepath)
        {
            if (File.Exists(filepath)) JsonConvert.PopulateObject(File.ReadAllText(filepath), this);
            this.filepath = filepath;
        }
    }
}
