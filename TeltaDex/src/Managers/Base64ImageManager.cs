/*
 * Converts a Base64-encoded SVG document into a frozen WPF BitmapImage. It decodes the bytes,
 * renders the SVG to a GDI+ bitmap with the Svg library, saves that as PNG into memory and loads
 * the PNG into the BitmapImage.
 */
using System;
using System.Drawing.Imaging;
using System.IO;

using System.Windows;
using System.Windows.Media.Imaging;
using Svg;

namespace TeltaDex.Managers
{
    public static class Base64ImageManager
    {
        public static BitmapImage Base64StringToBitmap(string base64string)
        {
            // Input must be Base64 of SVG markup; Convert.FromBase64String throws FormatException
            // on text that is not valid Base64.
            using var bitmap = SvgDocument.Open<SvgDocument>(new MemoryStream(Convert.FromBase64String(base64string))).Draw();
            BitmapImage bitmapImage = new BitmapImage();
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                // Rewinds so the decoder reads the PNG from its first byte.
                ms.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                // OnLoad reads all pixels during EndInit, so the image no longer needs the stream
                // once the using block disposes it.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                // A frozen image is read-only and can be used from threads other than the one that
                // created it.
                bitmapImage.Freeze();
            }
            return bitmapImage;
        }
    }
}
