namespace SyviMex.Maproom
{
    /// <summary>
    /// Byte order of the data handed to EndianBitConverter.
    /// </summary>
    public enum ProvidedOrder
    {
        Big,
        Little
    }
}
