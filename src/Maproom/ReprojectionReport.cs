/*
 * Holds counts and text of a report; the constructor starts total at one, processed at zero and
 * both strings empty.
 */
using System.Web;

namespace SyviMex.Maproom
{
    public class ReprojectionReport
    {
        public int total { get; set; }
        public int processed { get; set; }
        public string quadkey { get; set; }
        public string message { get; set; }
        public ReprojectionReport()
        {
            total = 1;
            processed = 0;
            quadkey = "";
            message = "";
        }
    }

}
