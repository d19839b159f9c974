/*
 * Converts a GDI+ bitmap by encoding it as BMP into a memory stream. BipmapToBitmapImage wraps the
 * rewound stream in a WPF BitmapImage, and convertToByte returns the encoded bytes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.IO;

namespace AppFirmaCYLARIA
{
    public class ConvertirImagen
    {

        public BitmapImage BipmapToBitmapImage(System.Drawing.Bitmap bmp)
        {

            MemoryStream ms = new MemoryStream();

            // Save to a memory stream...
            bmp.Save(ms, ImageFormat.Bmp);

            // Rewind the stream...
            ms.Position = 0;

            // Tell the WPF image to use this stream...

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = ms;
            bi.EndInit();

            return bi;
        }


        public byte[] convertToByte(System.Drawing.Bitmap bitmapFirma)
        {
            MemoryStream ms = new MemoryStream();

            bitmapFirma.Save(ms, ImageFormat.Bmp);
            // ToArray copies the whole buffer whatever the stream Position is, so no rewind is
            // needed here.
            return ms.ToArray();
        }
    }
}
