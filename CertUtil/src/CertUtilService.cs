/*
 * Static helpers that read key identifiers from a .NET certificate, test its expiry, find its
 * issuer in a built chain and convert between .NET and BouncyCastle certificate types. The
 * identifier getters filter the extension collection by OID and pass the single match to a private
 * parser. No match, several matches, or any parse failure gives null instead of an exception. The
 * issuer lookups build an X509Chain and take the first element whose Subject string equals the
 * certificate's Issuer string, returning null when none matches.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;

namespace CertUtil
{
    public static class CertUtilService
    {
        /// <summary>
        /// Standard X.509 extension OIDs: authority key identifier, subject key identifier, CRL
        /// distribution points and freshest CRL.
        /// </summary>
        private const string CERT_AUTHORITY_KEY_IDENTIFIER = "2.5.29.35";
        private const string CERT_SUBJECT_KEY_IDENTIFIER = "2.5.29.14";
        private const string CERT_CRL_EXTENSION = "2.5.29.31";
        private const string CRL_CRL_EXTENSION = "2.5.29.46";

        /// <summary>
        /// Obtiene la llave de autoridad del certificado que viene en la extension 2.5.29.35
        /// </summary>
        /// <param name="cert">Certificado</param>
        /// <returns>Llave de Autoridad del certificado</returns>
        public static string GetAuthorityKey(X509Certificate2 cert)
        {
            try
            {
                // Single throws when the certificate has no authority key identifier or more than
                // one, and the catch turns that into null.
                return cert.Extensions.Cast<X509Extension>()
                                        .Where(extension => extension.Oid.Value.Equals(CERT_AUTHORITY_KEY_IDENTIFIER))
                                        .Select(extension => GetStringFromExtensionAuthorityKey(extension))
                                        .Single();
            }
            catch
            {
                return null;
            }
        }

        private static string GetStringFromExtensionAuthorityKey(X509Extension extension)
        {
            try
            {
                // RawData is parsed by BouncyCastle as an AuthorityKeyIdentifier structure. Only
                // its keyIdentifier field is used, written as upper-case hex; any parse failure
                // gives null.
                Org.BouncyCastle.Asn1.X509.AuthorityKeyIdentifier ext = Org.BouncyCastle.Asn1.X509.AuthorityKeyIdentifier.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(extension.RawData));
                return Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(ext.GetKeyIdentifier()).ToUpper();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Obtiene la llave del certificado que viene en la extension 2.5.29.14
        /// </summary>
        /// <param name="cert">Certificado</param>
        /// <returns>Llave del certificado</returns>
        public static string GetSubjectKey(X509Certificate2 cert)
        {
            try
            {
                // Same pattern as GetAuthorityKey: exactly one matching extension is required,
                // otherwise null.
                return cert.Extensions.Cast<X509Extension>()
                                        .Where(extension => extension.Oid.Value.Equals(CERT_SUBJECT_KEY_IDENTIFIER))
                                        .Select(extension => GetStringFromExtensionSubjectKey(extension))
                                        .Single();
            }
            catch
            {
                return null;
            }
        }

        private static string GetStringFromExtensionSubjectKey(X509Extension extension)
        {
            try
            {
                // The cast works only when the collection returns the typed subject-key-identifier
                // subclass. A plain X509Extension makes it throw, and the method returns null.
                X509SubjectKeyIdentifierExtension ext = (X509SubjectKeyIdentifierExtension)extension;
                return ext.SubjectKeyIdentifier;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// NotAfter is in local time and is compared with the local clock. mensaje stays "NO" while
        /// the certificate is valid; otherwise it carries the expiry time and the method returns
        /// true.
        /// </summary>
        public static bool CheckCertificateExpired(X509Certificate2 certificate, out string mensaje)
        {
            mensaje = "NO";
            if (certificate.NotAfter < DateTime.Now)
            {
                mensaje = "Certificado a Expirado el : " + certificate.NotAfter.ToString();
                return true;
            }
            return false;
        }

        public static X509Certificate2 getCertificateFromIssuer(X509Certificate2 certificate)
        {
            X509Certificate2 issuerCert = null;
            X509Chain chain = X509Chain.Create();
            // The Build result is ignored: ChainElements still holds whatever chain could be put
            // together, and the loop searches that. For a self-signed certificate the first
            // element already matches, so the certificate itself is returned.
            chain.Build(certificate);

            foreach (X509ChainElement el in chain.ChainElements)
            {
                if (el.Certificate.Subject == certificate.Issuer)
                {
                    issuerCert = el.Certificate;
                    break;
                }
            }
            return issuerCert;
        }

        public static Org.BouncyCastle.X509.X509Certificate getX509CertificateFromIssuer(X509Certificate2 certificate)
        {
            Org.BouncyCastle.X509.X509Certificate issuerCert = null;
            X509Chain chain = X509Chain.Create();
            chain.Build(certificate);

            foreach (X509ChainElement el in chain.ChainElements)
            {
                if (el.Certificate.Subject == certificate.Issuer)
                {
                    // Same search as getCertificateFromIssuer, converting the match to a
                    // BouncyCastle certificate. Returns null when no element's Subject equals the
                    // Issuer.
                    issuerCert = DotNetUtilities.FromX509Certificate(el.Certificate);
                    break;
                }
            }
            return issuerCert;
        }

        public static Org.BouncyCastle.X509.X509Certificate getX509Certificate(X509Certificate2 certificate)
        {
            return DotNetUtilities.FromX509Certificate(certificate);
        }

        public static X509Certificate2 getX509CertificateFromBouncyCastle(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            // Converts the BouncyCastle certificate to a .NET X509Certificate and wraps it in an
            // X509Certificate2.
            return new X509Certificate2(DotNetUtilities.ToX509Certificate(certificate));
        }
    }
}
