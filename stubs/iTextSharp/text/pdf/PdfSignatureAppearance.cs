// Stands in for the customised iTextSharp's PdfSignatureAppearance (with the fork's stamp fields,
// SetVisibleSignatureAll, PreClose2 and numbered field names): records what the callers set and, at
// PreClose2, signs through iTextSharp.LGPLv2.Core's appearance, drawing the stamp into its layer 2.
extern alias lgpl;
extern alias bc2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LT = lgpl::iTextSharp.text;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class PdfSignatureAppearance
    {
        public enum SignatureRender
        {
            Description,
            GraphicAndDescription,
            /// <summary>Graphic and description under the document's number and date.</summary>
            GraphicAndDescriptionAndNumber
        }

        private readonly L.PdfReader reader;
        private readonly Stream os;
        private readonly char pdfVersion;
        private readonly string tempFile;
        private readonly bool append;
        private readonly List<Rectangle> pageRects = new List<Rectangle>();
        private Rectangle rect;
        private int page;
        private string fieldName;
        private bc2::Org.BouncyCastle.Crypto.ICipherParameters privKey;
        private bc2::Org.BouncyCastle.X509.X509Certificate[] certChain;
        private object[] crlList;
        private L.PdfName filter;
        private L.PdfReader signedReader;
        private L.PdfSignatureAppearance sap;

        internal PdfSignatureAppearance(L.PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            this.reader = reader;
            this.os = os;
            this.pdfVersion = pdfVersion;
            this.tempFile = tempFile;
            this.append = append;
        }

        public DateTime SignDate { get; set; } = DateTime.Now;
        public string Reason { get; set; }
        public string Location { get; set; }
        public string Contact { get; set; }
        public bool Acro6Layers { get; set; }
        public SignatureRender Render { get; set; }
        public Image SignatureGraphic { get; set; }
        public PdfDictionary CryptoDictionary { get; set; }

        /// <summary>1: the stamp shows the document's date before its number; otherwise number first.</summary>
        public int FechaNumeral { get; set; }
        /// <summary>Id of the signature profile; kept as given.</summary>
        public string IdFirma { get; set; }
        /// <summary>Stamp type: VB_* marks an approval ("visado"), the others a signature.</summary>
        public string IdTipoFirma { get; set; }
        /// <summary>With SetVisibleSignatureAll: one field with a widget on every page.</summary>
        public bool firmaTodasLasPaginas { get; set; }
        /// <summary>The document's page count as the caller gives it; the widgets follow the
        /// SetVisibleSignatureAll calls.</summary>
        public int NumPages { get; set; }
        /// <summary>Pages sharing the chosen page's box; every widget gets its own appearance anyway.</summary>
        public List<int> PagesIguales { get; } = new List<int>();
        public string Area { get; set; }
        public string Telefono { get; set; }
        public string Anexo { get; set; }
        public string Url { get; set; }
        /// <summary>The signer's job title; null until set.</summary>
        public string Cargo { get; set; }
        public string NumeroDoc { get; set; }
        public string FechaDoc { get; set; }
        /// <summary>Line metrics of a two-line Cargo; the stamp wraps text itself.</summary>
        public int LF1 { get; set; }
        public int LF2 { get; set; }

        /// <summary>A visible signature on one page, in a new field named fieldName + first free N.</summary>
        public void SetVisibleSignature(Rectangle pageRect, int page, string fieldName)
        {
            rect = pageRect;
            this.page = page;
            this.fieldName = fieldName;
        }

        /// <summary>Called once per page in page order: the k-th call gives page k's box.</summary>
        public void SetVisibleSignatureAll(Rectangle pageRect, int page, string fieldName)
        {
            pageRects.Add(pageRect);
            this.fieldName = fieldName;
        }

        public void SetCrypto(Org.BouncyCastle.Crypto.ICipherParameters privKey, Org.BouncyCastle.X509.X509Certificate[] certChain, object[] crlList, PdfName filter)
        {
            this.privKey = Bc.ToBc2(privKey);
            this.certChain = Bc.ToBc2(certChain);
            this.crlList = Bc.ToBc2(crlList);
            this.filter = filter?.N;
        }

        /// <summary>Writes the document with the signature field, its stamp and the caller's
        /// CryptoDictionary, leaving the given sizes (boxed int per PdfName) for Close.</summary>
        public void PreClose2(Hashtable exclusionSizes)
        {
            bool allPages = firmaTodasLasPaginas && pageRects.Count > 0;
            string name = allPages || rect != null ? FreeName(fieldName ?? "Signature") : null;
            signedReader = allPages ? AddFieldOnEveryPage(name) : reader;
            L.PdfStamper stamper = L.PdfStamper.CreateSignature(signedReader, os, pdfVersion, tempFile, append);
            sap = stamper.SignatureAppearance;
            if (allPages)
            {
                sap.SetVisibleSignature(name);
                sap.SignatureEvent = new ValueOnField(stamper.AcroFields, name);
            }
            else if (rect != null)
            {
                sap.SetVisibleSignature(rect.R, page, name);
            }
            sap.SignDate = SignDate;
            sap.Reason = Reason;
            sap.Location = Location;
            sap.Contact = Contact;
            sap.Acro6Layers = Acro6Layers;
            sap.SetCrypto(privKey, certChain, crlList, filter);
            if (!sap.IsInvisible())
                DrawStamp(sap.GetLayer(2), sap.Rect.Width, sap.Rect.Height);
            sap.CryptoDictionary = CryptoDictionary?.D;
            var exclusions = new lgpl::System.util.NullValueDictionary<L.PdfName, int>();
            foreach (DictionaryEntry e in exclusionSizes)
                exclusions[((PdfName)e.Key).N] = (int)e.Value;
            sap.PreClose(exclusions);
        }

        public Stream RangeStream => sap.RangeStream;

        /// <summary>Writes the update (the /Contents) and closes the output stream.</summary>
        public void Close(PdfDictionary update)
        {
            sap.Close(update.D);
            os.Close();
            if (signedReader != reader)
                signedReader.Close();
        }

        private string FreeName(string baseName)
        {
            ICollection<string> names = reader.AcroFields.Fields.Keys;
            for (int n = 1; ; n++)
            {
                string name = baseName + n;
                if (!names.Any(k => k == name || k.StartsWith(name + ".", StringComparison.Ordinal)))
                    return name;
            }
        }

        /// <summary>Adds a revision holding an unsigned signature field with one widget per page
        /// (page order), each with its stamp; returns a reader on the result.</summary>
        private L.PdfReader AddFieldOnEveryPage(string name)
        {
            var ms = new MemoryStream();
            var stamper = new L.PdfStamper(reader, ms, '\0', true);
            L.PdfFormField field = L.PdfFormField.CreateSignature(stamper.Writer);
            field.FieldName = name;
            for (int i = 0; i < pageRects.Count; i++)
            {
                var r = new LT.Rectangle(pageRects[i].R);
                r.Normalize();
                L.PdfFormField widget = L.PdfFormField.CreateEmpty(stamper.Writer);
                widget.SetWidget(r, null);
                widget.Flags = L.PdfAnnotation.FLAGS_PRINT | L.PdfAnnotation.FLAGS_LOCKED;
                widget.PlaceInPage = i + 1;
                widget.Put(L.PdfName.P, reader.GetPageOrigRef(i + 1));
                L.PdfTemplate stamp = L.PdfTemplate.CreateTemplate(stamper.Writer, r.Width, r.Height);
                DrawStamp(stamp, r.Width, r.Height);
                Upright(stamp, reader.GetPageRotation(i + 1), r.Width, r.Height);
                widget.SetAppearance(L.PdfAnnotation.AppearanceNormal, stamp);
                field.AddKid(widget);
            }
            stamper.AddAnnotation(field, 1);
            stamper.Close();
            return new L.PdfReader(ms.ToArray());
        }

        /// <summary>Turns a w x h appearance against the page's rotation, as the port does for its own.</summary>
        private static void Upright(L.PdfTemplate t, int rotation, float w, float h)
        {
            if (rotation == 90)
                t.SetMatrix(0, 1, -1, 0, h, 0);
            else if (rotation == 180)
                t.SetMatrix(-1, 0, 0, -1, w, h);
            else if (rotation == 270)
                t.SetMatrix(0, -1, 1, 0, 0, w);
        }

        /// <summary>The stamp in a w x h box: number and date on top (number mode), the graphic on the
        /// left of a wide box or above in a tall one, and the description in the rest.</summary>
        private void DrawStamp(L.PdfContentByte cb, float w, float h)
        {
            float top = h;
            if (Render == SignatureRender.GraphicAndDescriptionAndNumber)
            {
                string[] block = FechaNumeral == 1 ? new[] { FechaDoc, NumeroDoc } : new[] { NumeroDoc, FechaDoc };
                float bh = Math.Min(h / 3, 30);
                WriteText(cb, string.Join("\n", block.Where(s => !string.IsNullOrEmpty(s))), L.BaseFont.HELVETICA_BOLD, new LT.Rectangle(1, h - bh, w - 1, h - 1), 11);
                top = h - bh;
            }
            var text = new LT.Rectangle(1, 1, w - 1, top - 1);
            if (Render != SignatureRender.Description && SignatureGraphic != null)
            {
                bool side = w >= 2 * top;
                float gw = side ? Math.Min(top, w / 3) : w, gh = side ? top : top / 2;
                LT.Image img = SignatureGraphic.I;
                img.ScaleToFit(gw - 2, gh - 2);
                img.SetAbsolutePosition((gw - img.ScaledWidth) / 2, top - gh + (gh - img.ScaledHeight) / 2);
                cb.AddImage(img);
                text = side ? new LT.Rectangle(gw + 1, 1, w - 1, top - 1) : new LT.Rectangle(1, 1, w - 1, top - gh - 1);
            }
            WriteText(cb, Description(), L.BaseFont.HELVETICA, text, 8);
        }

        private string Description()
        {
            bool approval = IdTipoFirma != null && IdTipoFirma.StartsWith("VB", StringComparison.Ordinal);
            string cn = certChain != null && certChain.Length > 0 ? L.PdfPkcs7.GetSubjectFields(certChain[0]).GetField("CN") : null;
            var sb = new StringBuilder(approval ? "Visado digitalmente por: " : "Firmado digitalmente por: ").Append(cn);
            Line(sb, Cargo);
            Line(sb, Area);
            Line(sb, string.Join(" ", new[] { Labelled("Telf.: ", Telefono), Labelled("Anexo: ", Anexo) }.Where(s => s != null)));
            Line(sb, Labelled("Motivo: ", Reason));
            Line(sb, Labelled("Lugar: ", Location));
            Line(sb, Url);
            Line(sb, "Fecha: " + SignDate.ToString("yyyy/MM/dd HH:mm:ss zzz", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        private static string Labelled(string label, string value) => string.IsNullOrWhiteSpace(value) ? null : label + value;

        private static void Line(StringBuilder sb, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                sb.Append('\n').Append(value.Replace("\r\n", "\n"));
        }

        private static void WriteText(L.PdfContentByte cb, string text, string fontName, LT.Rectangle r, float maxSize)
        {
            if (text.Length == 0)
                return;
            var font = new LT.Font(L.BaseFont.CreateFont(fontName, L.BaseFont.CP1252, false));
            font.Size = L.PdfSignatureAppearance.FitText(font, text, r, maxSize, L.PdfWriter.RUN_DIRECTION_NO_BIDI);
            var ct = new L.ColumnText(cb);
            ct.SetSimpleColumn(new LT.Phrase(text, font), r.Left, r.Bottom, r.Right, r.Top, font.Size, LT.Element.ALIGN_LEFT);
            ct.Go();
        }

        /// <summary>The port puts /V on the existing field's first widget only; puts it on the field and
        /// on every widget (readers such as poppler take each widget with a /Parent as a field).</summary>
        private sealed class ValueOnField : L.PdfSignatureAppearance.ISignatureEvent
        {
            private const int ValueAndWidgets = L.AcroFields.Item.WRITE_VALUE | L.AcroFields.Item.WRITE_WIDGET;
            private readonly L.AcroFields fields;
            private readonly string name;

            public ValueOnField(L.AcroFields fields, string name)
            {
                this.fields = fields;
                this.name = name;
            }

            public void GetSignatureDictionary(L.PdfDictionary sig)
            {
                L.AcroFields.Item item = fields.GetFieldItem(name);
                item.WriteToAll(L.PdfName.V, item.GetWidget(0).Get(L.PdfName.V), ValueAndWidgets);
                item.MarkUsed(fields, ValueAndWidgets);
            }
        }
    }
}
