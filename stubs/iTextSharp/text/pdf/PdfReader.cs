// Stands in for the customised iTextSharp's PdfReader and AcroFields (with the fork's
// ArrayList signature names, Hashtable fields, PdfPKCS7 with Cargo):
// wraps iTextSharp.LGPLv2.Core's.
extern alias lgpl;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal readonly L.PdfReader R;
        private AcroFields acroFields;

        public PdfReader(string filename)
        {
            R = new L.PdfReader(filename);
        }

        public PdfReader(Stream isp)
        {
            R = new L.PdfReader(isp, true);
        }

        public int NumberOfPages => R.NumberOfPages;

        public AcroFields AcroFields => acroFields ?? (acroFields = new AcroFields(R.AcroFields));

        public Rectangle GetPageSize(int index) => new Rectangle(R.GetPageSize(index));

        public Rectangle GetPageSizeWithRotation(int index) => new Rectangle(R.GetPageSizeWithRotation(index));

        /// <summary>The page's /Rotate in degrees (0, 90, 180 or 270).</summary>
        public int GetPageRotation(int index) => R.GetPageRotation(index);

        public void Close() => R.Close();
    }

    public class AcroFields
    {
        private readonly L.AcroFields af;

        internal AcroFields(L.AcroFields af)
        {
            this.af = af;
        }

        /// <summary>Field name to Item, as the fork's Hashtable.</summary>
        public Hashtable Fields
        {
            get
            {
                var fields = new Hashtable();
                foreach (var entry in af.Fields)
                    fields[entry.Key] = new Item(entry.Value);
                return fields;
            }
        }

        public int TotalRevisions => af.TotalRevisions;

        public ArrayList GetSignatureNames() => new ArrayList(new List<string>(af.GetSignatureNames()));

        public Item GetFieldItem(string name)
        {
            L.AcroFields.Item item = af.GetFieldItem(name);
            return item == null ? null : new Item(item);
        }

        /// <summary>Verifies the named signature; the /Cargo of its dictionary comes along.</summary>
        public PdfPKCS7 VerifySignature(string name)
        {
            L.PdfPkcs7 pkcs7 = af.VerifySignature(name);
            if (pkcs7 == null)
                return null;
            L.PdfString cargo = af.GetSignatureDictionary(name)?.GetAsString(PdfSignature.CargoKey);
            return new PdfPKCS7(pkcs7) { Cargo = cargo?.ToUnicodeString() };
        }

        public class Item
        {
            private readonly L.AcroFields.Item item;

            internal Item(L.AcroFields.Item item)
            {
                this.item = item;
            }

            public int GetPage(int idx) => item.GetPage(idx);

            /// <summary>The idx-th widget, in page order; null when there is none.</summary>
            public PdfDictionary GetWidget(int idx)
            {
                return idx >= 0 && idx < item.Size ? new PdfDictionary(item.GetWidget(idx)) : null;
            }
        }
    }
}
