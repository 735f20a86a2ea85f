namespace SyviMex.Maproom
{
    /// <summary>
    /// The account holder's licence. A new licence is a free one.
    /// </summary>
    public class license
    {
        public string email { get; set; }
        public string accounttype { get; set; } = "free";
        public string message { get; set; }
        public string hwid { get; set; }
        public string token { get; set; }
        public string date { get; set; }
    }
}
