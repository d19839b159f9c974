// Stands in for the customised iTextSharp's PdfStamper: a plain stamper over iTextSharp.LGPLv2.Core's for
// the report, and for signatures a holder of the appearance, which opens the port's stamper at PreClose2.
extern alias lgpl;
using System.IO;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class PdfStamper
    {
        private readonly L.PdfStamper stamper;

        public PdfStamper(PdfReader reader, Stream os)
        {
            stamper = new L.PdfStamper(reader.R, os);
        }

        private PdfStamper(PdfSignatureAppearance appearance)
        {
            SignatureAppearance = appearance;
        }

        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            return new PdfStamper(new PdfSignatureAppearance(reader.R, os, pdfVersion, tempFile, append));
        }

        public PdfSignatureAppearance SignatureAppearance { get; }

        public PdfContentByte GetOverContent(int pageNum) => new PdfContentByte(stamper.GetOverContent(pageNum));

        public void Close() => stamper.Close();
    }
}
