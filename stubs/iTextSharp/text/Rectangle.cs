// Stands in for the customised iTextSharp's Rectangle, PageSize and Image (with the fork's
// System.Drawing overload of Image.GetInstance): each wraps iTextSharp.LGPLv2.Core's.
extern alias lgpl;
using L = lgpl::iTextSharp.text;
#if NETFRAMEWORK
using System.Drawing.Imaging;
using System.IO;
#endif

namespace iTextSharp.text
{
    public class Rectangle
    {
        internal readonly L.Rectangle R;

        internal Rectangle(L.Rectangle r)
        {
            R = r;
        }

        public Rectangle(float llx, float lly, float urx, float ury) : this(new L.Rectangle(llx, lly, urx, ury)) { }

        public float Width => R.Width;

        public float Height => R.Height;
    }

    public static class PageSize
    {
        public static readonly Rectangle A4 = new Rectangle(L.PageSize.A4);
    }

    public class Image
    {
        internal readonly L.Image I;

        private Image(L.Image i)
        {
            I = i;
        }

#if NETFRAMEWORK
        /// <summary>Encodes the image in the given format and reads those bytes (the port's own
        /// image overloads need SkiaSharp).</summary>
        public static Image GetInstance(System.Drawing.Image image, ImageFormat format)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, format);
                return new Image(L.Image.GetInstance(ms.ToArray()));
            }
        }
#endif
    }
}
