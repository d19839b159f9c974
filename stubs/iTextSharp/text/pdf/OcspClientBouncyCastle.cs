// Stands in for the customised iTextSharp's OcspClientBouncyCastle: asks the OCSP responder through
// iTextSharp.LGPLv2.Core's client; the BouncyCastle 1.9 certificates cross by their encoding.
extern alias lgpl;
extern alias bc2;

namespace iTextSharp.text.pdf
{
    public class OcspClientBouncyCastle
    {
        private readonly lgpl::iTextSharp.text.pdf.OcspClientBouncyCastle client;

        public OcspClientBouncyCastle(Org.BouncyCastle.X509.X509Certificate checkCert, Org.BouncyCastle.X509.X509Certificate rootCert, string url)
        {
            client = new lgpl::iTextSharp.text.pdf.OcspClientBouncyCastle(Bc.ToBc2(checkCert), Bc.ToBc2(rootCert), url);
        }

        public byte[] GetEncoded()
        {
            return client.GetEncoded();
        }
    }
}
