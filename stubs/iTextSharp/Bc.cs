// Part of the iTextSharp replacement: converts BouncyCastle objects between the program's
// BouncyCastle 1.9 and the BouncyCastle 2.x of iTextSharp.LGPLv2.Core, by their DER encoding.
extern alias bc2;
using System;
using System.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using B2 = bc2::Org.BouncyCastle;

namespace iTextSharp
{
    internal static class Bc
    {
        internal static B2.X509.X509Certificate ToBc2(X509Certificate cert)
        {
            return cert == null ? null : new B2.X509.X509CertificateParser().ReadCertificate(cert.GetEncoded());
        }

        internal static X509Certificate ToBc1(B2.X509.X509Certificate cert)
        {
            return cert == null ? null : new X509CertificateParser().ReadCertificate(cert.GetEncoded());
        }

        internal static B2.X509.X509Certificate[] ToBc2(X509Certificate[] certs) => certs?.Select(ToBc2).ToArray();

        internal static X509Certificate[] ToBc1(B2.X509.X509Certificate[] certs) => certs?.Select(ToBc1).ToArray();

        /// <summary>A private key, through its PKCS#8 encoding.</summary>
        internal static B2.Crypto.ICipherParameters ToBc2(ICipherParameters key)
        {
            return key == null ? null : B2.Security.PrivateKeyFactory.CreateKey(PrivateKeyInfoFactory.CreatePrivateKeyInfo((AsymmetricKeyParameter)key).GetDerEncoded());
        }

        /// <summary>A CRL list (X509Crl objects).</summary>
        internal static object[] ToBc2(object[] crls)
        {
            return crls?.Select(c => (object)new B2.X509.X509CrlParser().ReadCrl(((X509Crl)c).GetEncoded())).ToArray();
        }
    }
}
