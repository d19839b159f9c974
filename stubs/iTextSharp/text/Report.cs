// Stands in for the customised iTextSharp's document-building types used by the verification report
// (Document, PdfWriter, HeaderFooter, IElement, Element, Phrase, Paragraph, Chunk, Font, Color, BaseFont,
// PdfContentByte, draw.LineSeparator): each wraps iTextSharp.LGPLv2.Core's.
extern alias lgpl;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using L = lgpl::iTextSharp.text;
using LP = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text
{
    public interface IElement { }

    internal interface IPortElement
    {
        L.IElement Port { get; }
    }

    public static class Element
    {
        public static readonly int ALIGN_LEFT = L.Element.ALIGN_LEFT;
        public static readonly int ALIGN_JUSTIFIED = L.Element.ALIGN_JUSTIFIED;
    }

    public class Document
    {
        internal readonly L.Document D;

        public Document(Rectangle pageSize, float marginLeft, float marginRight, float marginTop, float marginBottom)
        {
            D = new L.Document(pageSize.R, marginLeft, marginRight, marginTop, marginBottom);
        }

        public HeaderFooter Header { set => D.Header = value.H; }

        public HeaderFooter Footer { set => D.Footer = value.H; }

        public void Open() => D.Open();

        /// <summary>
        /// Any IElement that does not come from these wrappers fails the cast and throws
        /// InvalidCastException, unlike iTextSharp, whose Document.Add takes any IElement.
        /// </summary>
        public bool Add(IElement element) => D.Add(((IPortElement)element).Port);

        public void Close() => D.Close();
    }

    public class HeaderFooter
    {
        internal readonly L.HeaderFooter H;

        public HeaderFooter(Phrase before, bool numbered)
        {
            H = new L.HeaderFooter(before.P, numbered);
        }
    }

    public class Phrase : IElement, IPortElement
    {
        internal readonly L.Phrase P;

        internal Phrase(L.Phrase p)
        {
            P = p;
        }

        L.IElement IPortElement.Port => P;

        public Phrase(string text, Font font) : this(new L.Phrase(text, font.F)) { }
    }

    public class Paragraph : Phrase
    {
        public Paragraph(string text, Font font) : base(new L.Paragraph(text, font.F)) { }

        public Paragraph(Phrase phrase) : base(new L.Paragraph(phrase.P)) { }

        private L.Paragraph Para => (L.Paragraph)P;

        public int Alignment { set => Para.Alignment = value; }

        public float SpacingBefore { set => Para.SpacingBefore = value; }

        public float SpacingAfter { set => Para.SpacingAfter = value; }

        public void SetAlignment(string alignment) => Para.SetAlignment(alignment);

        public void SetLeading(float fixedLeading, float multipliedLeading) => Para.SetLeading(fixedLeading, multipliedLeading);
    }

    public class Chunk : IElement, IPortElement
    {
        private readonly L.Chunk c;

        public Chunk(IDrawInterface separator)
        {
            // A separator that is not this LineSeparator throws InvalidCastException here, unlike
            // iTextSharp, whose Chunk accepts any IDrawInterface.
            c = new L.Chunk(((LineSeparator)separator).S);
        }

        L.IElement IPortElement.Port => c;
    }

    public class Font
    {
        public static readonly int NORMAL = L.Font.NORMAL;
        public static readonly int BOLD = L.Font.BOLD;
        public static readonly int ITALIC = L.Font.ITALIC;
        public static readonly int UNDERLINE = L.Font.UNDERLINE;
        public static readonly int BOLDITALIC = L.Font.BOLDITALIC;

        internal readonly L.Font F;

        public Font(BaseFont bf, float size, int style, Color color)
        {
            F = new L.Font(bf.B, size, style, color.C);
        }
    }

    public class Color
    {
        public static readonly Color BLACK = new Color(L.BaseColor.Black);
        public static readonly Color RED = new Color(L.BaseColor.Red);
        public static readonly Color BLUE = new Color(L.BaseColor.Blue);

        internal readonly L.BaseColor C;

        /// <summary>
        /// The constructor is private, so only BLACK, RED and BLUE exist, unlike iTextSharp's
        /// Color, which has public RGB constructors.
        /// </summary>
        private Color(L.BaseColor c)
        {
            C = c;
        }
    }
}

namespace iTextSharp.text.pdf
{
    public class BaseFont
    {
        public static readonly string CP1252 = LP.BaseFont.CP1252;

        internal readonly LP.BaseFont B;

        private BaseFont(LP.BaseFont b)
        {
            B = b;
        }

        public static BaseFont CreateFont(string name, string encoding, bool embedded) => new BaseFont(LP.BaseFont.CreateFont(name, encoding, embedded));
    }

    public class PdfWriter
    {
        private PdfWriter() { }

        /// <summary>Ties the document to the stream; the writer itself is not used further.</summary>
        public static PdfWriter GetInstance(Document document, Stream os)
        {
            LP.PdfWriter.GetInstance(document.D, os);
            // The object returned is empty and not linked to the port's writer, unlike iTextSharp,
            // which returns the writer it attaches to the document.
            return new PdfWriter();
        }
    }

    public class PdfContentByte
    {
        private readonly LP.PdfContentByte cb;

        internal PdfContentByte(LP.PdfContentByte cb)
        {
            this.cb = cb;
        }

        public void SetFontAndSize(BaseFont bf, float size) => cb.SetFontAndSize(bf.B, size);

        public void BeginText() => cb.BeginText();

        public void SetTextMatrix(float x, float y) => cb.SetTextMatrix(x, y);

        public void ShowText(string text) => cb.ShowText(text);

        public void EndText() => cb.EndText();
    }
}

namespace iTextSharp.text.pdf.draw
{
    public interface IDrawInterface { }

    public class LineSeparator : IDrawInterface
    {
        internal readonly LP.draw.LineSeparator S;

        public LineSeparator(float lineWidth, float percentage, Color lineColor, int align, float offset)
        {
            S = new LP.draw.LineSeparator(lineWidth, percentage, lineColor.C, align, offset);
        }
    }
}
