// Stands in for the customised iTextSharp's PDF objects (PdfObject, PdfName, PdfDictionary, PdfArray,
// PdfNumber, PdfString, PdfDate, PdfSignature with the fork's Cargo): each wraps iTextSharp.LGPLv2.Core's.
extern alias lgpl;
using System;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public abstract class PdfObject
    {
        internal readonly L.PdfObject O;

        internal PdfObject(L.PdfObject o)
        {
            O = o;
        }
    }

    public class PdfName : PdfObject
    {
        public static readonly PdfName CONTENTS = new PdfName(L.PdfName.Contents);
        public static readonly PdfName RECT = new PdfName(L.PdfName.Rect);
        public static readonly PdfName ADBE_PKCS7_DETACHED = new PdfName(L.PdfName.AdbePkcs7Detached);
        public static readonly PdfName ADOBE_PPKLITE = new PdfName(L.PdfName.AdobePpklite);

        /// <summary>
        /// The constructor is internal, so only the four names above can be made, unlike
        /// iTextSharp, where new PdfName(string) is public.
        /// </summary>
        internal PdfName(L.PdfName n) : base(n) { }

        internal L.PdfName N => (L.PdfName)O;

        public override bool Equals(object obj) => obj is PdfName other && N.Equals(other.N);

        public override int GetHashCode() => N.GetHashCode();
    }

    public class PdfDictionary : PdfObject
    {
        public PdfDictionary() : base(new L.PdfDictionary()) { }

        internal PdfDictionary(L.PdfDictionary d) : base(d) { }

        internal L.PdfDictionary D => (L.PdfDictionary)O;

        public void Put(PdfName key, PdfObject value) => D.Put(key.N, value.O);

        public PdfArray GetAsArray(PdfName key)
        {
            L.PdfArray a = D.GetAsArray(key.N);
            return a == null ? null : new PdfArray(a);
        }
    }

    public class PdfArray : PdfObject
    {
        internal PdfArray(L.PdfArray a) : base(a) { }

        public PdfNumber GetAsNumber(int idx)
        {
            L.PdfNumber n = ((L.PdfArray)O).GetAsNumber(idx);
            return n == null ? null : new PdfNumber(n);
        }
    }

    public class PdfNumber : PdfObject
    {
        internal PdfNumber(L.PdfNumber n) : base(n) { }

        public int IntValue => ((L.PdfNumber)O).IntValue;
    }

    public class PdfString : PdfObject
    {
        public PdfString(byte[] bytes) : base(new L.PdfString(bytes)) { }

        internal PdfString(L.PdfString s) : base(s) { }

        public PdfString SetHexWriting(bool hexWriting)
        {
            ((L.PdfString)O).SetHexWriting(hexWriting);
            return this;
        }
    }

    public class PdfDate : PdfString
    {
        public PdfDate(DateTime d) : base(new L.PdfDate(d)) { }
    }

    public class PdfSignature : PdfDictionary
    {
        internal static readonly L.PdfName CargoKey = new L.PdfName("Cargo");

        public PdfSignature(PdfName filter, PdfName subFilter) : base(new L.PdfSignature(filter.N, subFilter.N)) { }

        private L.PdfSignature S => (L.PdfSignature)O;

        public PdfDate Date { set => S.Date = (L.PdfDate)value.O; }
        public string Name { set => S.Name = value; }
        public string Reason { set => S.Reason = value; }
        public string Location { set => S.Location = value; }
        public string Contact { set => S.Contact = value; }

        /// <summary>The signer's job title, kept under /Cargo so that PdfPKCS7.Cargo reads it back.</summary>
        public string Cargo { set => S.Put(CargoKey, new L.PdfString(value, L.PdfObject.TEXT_UNICODE)); }
    }
}
