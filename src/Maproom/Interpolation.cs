/*
 * Samples single colour channels from locked bitmap rows through raw pointers, either by taking
 * the nearest pixel or by blending its four neighbours, and uses this to copy an image file pixel
 * by pixel into a new PNG. Callers pass an array of row start pointers, so each sample is a row
 * lookup plus a byte offset of x times the pixel size plus the channel offset. The copy routine
 * locks both bitmaps, builds the row array, fills each target channel through the chosen method,
 * and unlocks before saving.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace SyviMex.Maproom
{
    public static class Interpolation
    {
        /// <summary>
        /// Contract for every sampler: returns one channel byte for pixel (x, y), with fractionX
        /// and fractionY expected between 0 and 1 as the position toward the next column and row;
        /// pixelOffset picks the channel within a pixel of pixelSize bytes.
        /// </summary>
        public unsafe delegate byte InterpolateMethod(byte*[] sourceByteRowArray, float fractionX, float fractionY, int imageWidth, int imageHeight, int x, int y, byte pixelSize, byte pixelOffset);

        /// <summary>
        /// Nearest-pixel sampling: the fractions and image size are ignored, and x and y must
        /// already lie inside the image.
        /// </summary>
        public static unsafe byte None(byte*[] sourceByteRowArray, float fractionX, float fractionY, int imageWidth, int imageHeight, int x, int y, byte pixelSize, byte pixelOffset)
        {
            byte* pPixelRow = sourceByteRowArray[y];
            return pPixelRow[(x * pixelSize) + pixelOffset];
        }

        /// <summary>
        /// Blends the pixel with its right, lower and lower-right neighbours; on the last column or
        /// row, the pixel itself stands in for the missing neighbour, so no read goes past the
        /// image. Example: pixel_00 100, pixel_10 200, pixel_01 50, pixel_11 150, fractionX 0.25
        /// and fractionY 0.5 give x1 125, x2 75 and a result of 100.
        /// </summary>
        public static unsafe byte Bilinear(byte*[] sourceByteRowArray, float fractionX, float fractionY, int imageWidth, int imageHeight, int x, int y, byte pixelSize, byte pixelOffset)
        {
            byte* pSourceRow0 = sourceByteRowArray[y];
            byte* pSourceRow1 = sourceByteRowArray[y];
            if (y < imageHeight - 1)
            {
                // Use next row if available
                pSourceRow1 = sourceByteRowArray[y + 1];
            }

            int nextPixelOffset = 0;
            if (x < imageWidth - 1)
            {
                // Use next pixel if available
                nextPixelOffset = 1;
            }

            byte pixel_00 = pSourceRow0[(x * pixelSize) + pixelOffset];
            byte pixel_01 = pSourceRow1[(x * pixelSize) + pixelOffset];
            byte pixel_10 = pSourceRow0[((x + nextPixelOffset) * pixelSize) + pixelOffset];
            byte pixel_11 = pSourceRow1[((x + nextPixelOffset) * pixelSize) + pixelOffset];

            float x1 = (1.0f - fractionX) * pixel_00 + fractionX * pixel_10;
            float x2 = (1.0f - fractionX) * pixel_01 + fractionX * pixel_11;
            // The cast truncates, so 99.9 becomes 99; results stay within 0 to 255 as long as both
            // fractions are between 0 and 1.
            return (byte)((1.0f - fractionY) * x1 + fractionY * x2);
        }

        // https://www.paintcodeapp.com/news/code-for-resampling-images
        public static unsafe void DEV_interpolateImage(string imagepath, string outputpath, string interpolator)
        {
            // Copies an image through a sampler into a PNG of the same size; the interpolator
            // string picks the sampler.
            Bitmap source = new Bitmap(imagepath);
            // Any format other than 24bpp RGB and 32bpp ARGB is copied to 32bpp ARGB first, so
            // every pixel has the blue, green and red bytes the loops below read.
            if (source.PixelFormat != PixelFormat.Format24bppRgb && source.PixelFormat != PixelFormat.Format32bppArgb)
            {
                Bitmap loaded = source;
                source = new Bitmap(loaded);
                loaded.Dispose();
            }
            Rectangle rectSource = new Rectangle(0, 0, source.Width, source.Height);
            BitmapData bmpSource = source.LockBits(rectSource, ImageLockMode.ReadWrite, source.PixelFormat);

            Bitmap target = new Bitmap(source.Width, source.Height, source.PixelFormat);
            Rectangle rectTarget = new Rectangle(0, 0, target.Width, target.Height);
            BitmapData bmpTarget = target.LockBits(rectTarget, ImageLockMode.ReadWrite, target.PixelFormat);

            // 24bpp RGB has 3 bytes per pixel and 32bpp ARGB 4.
            byte pixelSize = 3;
            if (source.PixelFormat == PixelFormat.Format32bppArgb)
            {
                pixelSize = 4;
            }

            InterpolateMethod interpolatormethod = None;
            // Any string other than bilinear, including none, null or a misspelling, falls back to
            // nearest sampling.
            switch (interpolator)
            {
                case "bilinear":
                    interpolatormethod = Bilinear;
                    break;
                case "none":
                    interpolatormethod = None;
                    break;
                default:
                    interpolatormethod = None;
                    break;
            }

            byte*[] sourceByteRowArray = new byte*[source.Height];
            for (int rowIndex = 0; rowIndex < source.Height; rowIndex++)
            {
                // Stride is used rather than width times pixel size because rows can be padded;
                // each entry points at the first byte of its row.
                sourceByteRowArray[rowIndex] = (byte*)bmpSource.Scan0 + (rowIndex * bmpSource.Stride);
            }

            for (int y = 0; y < source.Height; y++)
            {
                // struct with byte-data for the image
                byte* pTargetRow = (byte*)bmpTarget.Scan0 + (y * bmpTarget.Stride);

                for (int x = 0; x < source.Width; x++)
                {
                    // Determine source pixel coordinates: the target has the source's size, so
                    // each target pixel lies on its source pixel and the fractions are 0.
                    PointF sourceCoords = new PointF(0.0f, 0.0f);

                    // Source alpha is never sampled, so transparent source pixels come out opaque.
                    if (pixelSize == 4)
                    {
                        // Set alpha to fully opaque
                        pTargetRow[(x * pixelSize) + 3] = 255;
                    }

                    // final target color pixelrow
                    pTargetRow[(x * pixelSize) + 2] = interpolatormethod(sourceByteRowArray, sourceCoords.X, sourceCoords.Y, source.Width, source.Height, x, y, pixelSize, 2);
                    // Offset 2 is red, 1 is green and 0 is blue, the byte order GDI+ keeps in
                    // memory for these formats.
                    pTargetRow[(x * pixelSize) + 1] = interpolatormethod(sourceByteRowArray, sourceCoords.X, sourceCoords.Y, source.Width, source.Height, x, y, pixelSize, 1);
                    pTargetRow[(x * pixelSize) + 0] = interpolatormethod(sourceByteRowArray, sourceCoords.X, sourceCoords.Y, source.Width, source.Height, x, y, pixelSize, 0);
                }
            }

            // The bits are unlocked before the save, so the written pixels reach the file.
            target.UnlockBits(bmpTarget);
            target.Save(outputpath, ImageFormat.Png);
            target.Dispose();
            // The source is unlocked only after the target is saved, so the row pointers into it
            // stay valid through the whole loop.
            source.UnlockBits(bmpSource);
            source.Dispose();
        }
    }
}
