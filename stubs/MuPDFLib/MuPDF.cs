// Plain stand-in for the MuPDF page renderer (MuPDFLib), which is not served and is not rebuilt:
// it gives each page as a blank white bitmap of the page's real size at the resolution asked.
// The page sizes are read through the iTextSharp replacement.
using System;
using System.Drawing;

namespace MuPDFLib
{
    public enum RenderType
    {
        RGB
    }

    public class MuPDF : IDisposable
    {
        private readonly iTextSharp.text.pdf.PdfReader reader;

        /// <summary>Página que se dibuja, desde 1.</summary>
        public int Page { get; set; }

        public int PageCount
        {
            get { return reader.NumberOfPages; }
        }

        /// <summary>Ancho en píxeles del último dibujo.</summary>
        public double Width { get; private set; }

        /// <summary>Alto en píxeles del último dibujo.</summary>
        public double Height { get; private set; }

        public MuPDF(string file, string password)
        {
            reader = new iTextSharp.text.pdf.PdfReader(file);
            Page = 1;
        }

        /// <summary>Dibuja la página actual a dpiX x dpiY puntos por pulgada.</summary>
        public Bitmap GetBitmap(float width, int height, int dpiX, int dpiY, int rotation, RenderType type, bool antiAlias, bool rotateLandscape, int maxSize)
        {
            iTextSharp.text.Rectangle size = reader.GetPageSizeWithRotation(Page);
            Width = Math.Round(size.Width * dpiX / 72.0);
            Height = Math.Round(size.Height * dpiY / 72.0);
            Bitmap bitmap = new Bitmap((int)Width, (int)Height);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(Color.White);
            return bitmap;
        }

        public void Dispose()
        {
            reader.Close();
        }
    }
}
