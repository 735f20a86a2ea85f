/*
 * Reads 16-bit signed elevation samples from BIL rasters and the raster's layout from its header
 * file, overriding Dem hooks. GetDemData supplies the byte order and pixel type that ParseDemBytes
 * then needs for each sample.
 */
using System;

namespace SyviMex.Maproom
{
    public class BIL : Dem
    {
        public BIL()
        {
            demName = "BIL";
        }

        public override int ParseDemBytes(byte[] byteBuffer, int byteIndex, byte nbyte, string byteOrder, string pixelType)
        {
            int height = 0;
            if (nbyte == 2 && byteOrder == "M" && pixelType == "SIGNEDINT")
            {
                // BitConverter follows the machine's byte order, so reversing the two bytes lets a
                // little-endian host read a big-endian sample. Bytes 0xFF 0x38 give -200.
                height = BitConverter.ToInt16(new byte[] { byteBuffer[byteIndex + 1], byteBuffer[byteIndex] }, 0);
                // The nodata value -32768 becomes height 0. Any other byte width, byte order or
                // pixel type also leaves the result at 0.
                if (height == -32768) height = 0;
            }
            else if (nbyte == 2 && byteOrder == "I" && pixelType == "SIGNEDINT")
            {
                height = BitConverter.ToInt16(byteBuffer, byteIndex);
                if (height <= -32768) height = 0;
            }
            return height;
        }

        public override DemData GetDemData(string headerFilePath)
        {
            DemData demData = new DemData();
            demData.name = this.demName;
            demData.ncols = int.Parse(GetHeaderValue(headerFilePath, "NCOLS"));
            demData.nrows = int.Parse(GetHeaderValue(headerFilePath, "NROWS"));
            demData.byteorder = GetHeaderValue(headerFilePath, "BYTEORDER");
            // A null or non-numeric NCOLS, NROWS or NBITS makes Parse throw, so the header must
            // carry all three.
            demData.nbits = byte.Parse(GetHeaderValue(headerFilePath, "NBITS"));
            demData.pixeltype = GetHeaderValue(headerFilePath, "PIXELTYPE");
            // When GetHeaderValue gives null for PIXELTYPE, the default keeps ParseDemBytes on its
            // signed-integer branches.
            if (demData.pixeltype == null) demData.pixeltype = "SIGNEDINT";
            return demData;
        }
    }
}
