// Stands in for the customised library's CmsSignedDataGenerator overloads AddSigner(X509Certificate2, ...)
// and Generate(X509Certificate2, ..., List<byte[]> crls): BouncyCastle 1.9 builds the CMS, the signature
// comes from the certificate's private key (X509Certificate2Signature), the CRLs go into the CMS.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using iTextSharp.text.pdf.security;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Org.BouncyCastle.Cms
{
    public static class CmsSignedDataGeneratorExtensions
    {
        /// <summary>Adds a signer whose signature is made with signerCert's private key.</summary>
        public static void AddSigner(this CmsSignedDataGenerator generator, X509Certificate2 signerCert, X509Certificate cert, string digestOid)
        {
            generator.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder().Build(new CertificateSignatureFactory(signerCert, digestOid), cert));
        }

        /// <summary>Generates the CMS of the signers added with AddSigner (signerCert's), with the
        /// given DER CRLs; the content is enclosed only when encapsulate is set and detached is not.</summary>
        public static CmsSignedData Generate(this CmsSignedDataGenerator generator, X509Certificate2 signerCert, bool detached, string signedContentType, CmsProcessable content, bool encapsulate, List<byte[]> crls)
        {
            if (crls != null && crls.Count > 0)
            {
                var parser = new X509CrlParser();
                generator.AddCrls(X509StoreFactory.Create("CRL/Collection", new X509CollectionStoreParameters(crls.Select(parser.ReadCrl).ToList())));
            }
            return generator.Generate(signedContentType, content, encapsulate && !detached);
        }

        private sealed class CertificateSignatureFactory : ISignatureFactory
        {
            private readonly X509Certificate2Signature signature;

            public CertificateSignatureFactory(X509Certificate2 certificate, string digestOid)
            {
                string digest = DigestUtilities.GetAlgorithmName(new DerObjectIdentifier(digestOid));
                signature = new X509Certificate2Signature(certificate, digest);
                AlgorithmDetails = new DefaultSignatureAlgorithmIdentifierFinder().Find(digest.Replace("-", "") + "WITH" + signature.GetEncryptionAlgorithm());
            }

            public object AlgorithmDetails { get; }

            public IStreamCalculator CreateCalculator() => new Calculator(signature);
        }

        private sealed class Calculator : IStreamCalculator
        {
            private readonly X509Certificate2Signature signature;
            private readonly MemoryStream data = new MemoryStream();

            public Calculator(X509Certificate2Signature signature)
            {
                this.signature = signature;
            }

            public Stream Stream => data;

            public object GetResult()
            {
                byte[] message = data.ToArray();
                byte[] signed;
                try
                {
                    signed = signature.Sign(message);
                }
                catch (CryptographicException)
                {
                    signed = signature.SignToken(message);
                }
                return new SimpleBlockResult(signed);
            }
        }
    }
}
