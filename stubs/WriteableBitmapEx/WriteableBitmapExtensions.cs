// Stand-in for the WriteableBitmapEx package, which the package registry does not serve: only
// GetPixel, the one member that WpfHairStudio calls.

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Pixel access for WriteableBitmap.
    /// </summary>
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Returns the colour of the pixel at (x, y), whatever the bitmap's pixel format: the one
        /// pixel is read through a Bgra32 conversion.
        /// </summary>
        public static Color GetPixel(this WriteableBitmap bitmap, int x, int y)
        {
            BitmapSource source = bitmap;
            if (bitmap.Format != PixelFormats.Bgra32)
                source = new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
            byte[] pixel = new byte[4];
            source.CopyPixels(new Int32Rect(x, y, 1, 1), pixel, 4, 0);
            return Color.FromArgb(pixel[3], pixel[2], pixel[1], pixel[0]);
        }
    }
}
