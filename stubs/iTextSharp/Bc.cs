// Part of the iTextSharp replacement: converts BouncyCastle objects between the program's
// BouncyCastle 1.9 and the BouncyCastle 2.x of iTextSharp.LGPLv2.Core, by their DER encoding.
extern alias bc2;

namespace iTextSharp
{
    internal static class Bc
    {
        internal static bc2::Org.BouncyCastle.X509.X509Certificate ToBc2(Org.BouncyCastle.X509.X509Certificate cert)
        {
            return cert == null ? null : new bc2::Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(cert.GetEncoded());
        }

        internal static Org.BouncyCastle.X509.X509Certificate ToBc1(bc2::Org.BouncyCastle.X509.X509Certificate cert)
        {
            return cert == null ? null : new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(cert.GetEncoded());
        }
    }
}
