/*
 * Reads 32-bit integers and 64-bit doubles from a byte array whose byte order is named by the
 * caller rather than taken from the machine. Before each read, the method checks that enough bytes
 * remain after startIndex. If the host is little-endian and the data is big-endian, the bytes are
 * copied and reversed before BitConverter reads them. In every other case they are read in place.
 */
using System;

namespace SyviMex.Maproom
{
    public static class EndianBitConverter
    {
        public static Int32 ToInt32(byte[] value, int startIndex, ProvidedOrder order)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // For example, an array of length 6 with startIndex 3 gives 7 > 6 and throws. A
            // negative startIndex is not caught by this check.
            if (startIndex + 4 > value.Length)
            {
                throw new ArgumentException("startIndex invalid (not enough space in value to extract an integer",
                                            "startIndex");
            }
            // Only this combination swaps bytes. Any other combination of host and ProvidedOrder
            // reads the bytes as they are.
            if (BitConverter.IsLittleEndian && order == ProvidedOrder.Big)
            {
                // The bytes are reversed in a scratch copy, so the caller's array stays unchanged.
                byte[] reversed = new byte[4];
                Array.Copy(value, startIndex, reversed, 0, 4);
                Array.Reverse(reversed);
                return BitConverter.ToInt32(reversed, 0);
            }
            else
            {
                return BitConverter.ToInt32(value, startIndex);
            }
        }

        public static Double ToDouble(byte[] value, int startIndex, ProvidedOrder order)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // This is the same bounds rule as above, but with eight bytes for a double.
            if (startIndex + 8 > value.Length)
            {
                throw new ArgumentException("startIndex invalid (not enough space in value to extract a double",
                                            "startIndex");
            }
            if (BitConverter.IsLittleEndian && order == ProvidedOrder.Big)
            {
                byte[] reversed = new byte[8];
                Array.Copy(value, startIndex, reversed, 0, 8);
                Array.Reverse(reversed);
                return BitConverter.ToDouble(reversed, 0);
            }
            else
            {
                return BitConverter.ToDouble(value, startIndex);
            }
        }
    }
}
