/*
 * Pairs RSA keys with a SHA256 digest and PKCS#1 v1.5 padding for SignedXml. The name fields say
 * which types to build, and both overrides build their object on the given key with the hash
 * already set to SHA256, so signing and checking agree on the algorithm.
 */
using System.Security.Cryptography;

namespace TslUtil
{
    /// <summary>
    /// Descripción de la firma http://www.w3.org/2001/04/xmldsig-more#rsa-sha256 para SignedXml:
    /// llave RSA, resumen SHA256 y formato PKCS#1.
    /// </summary>
    public class RSAPKCS1SHA256SignatureDescription : SignatureDescription
    {
        public RSAPKCS1SHA256SignatureDescription()
        {
            KeyAlgorithm = typeof(RSA).AssemblyQualifiedName;
            DigestAlgorithm = "SHA256";
            FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
            DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(key);
            // Without SetHashAlgorithm the deformatter has no hash identifier to compare with the
            // one inside the signature, and VerifySignature throws instead of answering.
            deformatter.SetHashAlgorithm("SHA256");
            return deformatter;
        }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(key);
            formatter.SetHashAlgorithm("SHA256");
            return formatter;
        }
    }
}
