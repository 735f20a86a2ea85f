namespace SyviMex.Maproom
{
    /// <summary>
    /// Base of every record kept in the table service; id is the record's key there.
    /// </summary>
    public class fieldbookItem
    {
        public string id { get; set; }
    }
}
