// Stands in for the customised iTextSharp's iTextSharp.text.pdf.security types IExternalSignature (with the
// fork's SignToken), X509Certificate2Signature and DigestAlgorithms: wraps iTextSharp.LGPLv2.Core's.
extern alias lgpl;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using L = lgpl::iTextSharp.text.pdf.security;

namespace iTextSharp.text.pdf.security
{
    public interface IExternalSignature
    {
        string GetHashAlgorithm();

        string GetEncryptionAlgorithm();

        byte[] Sign(byte[] message);

        /// <summary>A second path for the same PKCS#1 v1.5 signature, for keys held by a token.</summary>
        byte[] SignToken(byte[] message);
    }

    public class X509Certificate2Signature : IExternalSignature
    {
        private readonly X509Certificate2 certificate;
        private readonly L.X509Certificate2Signature signature;

        public X509Certificate2Signature(X509Certificate2 certificate, string hashAlgorithm)
        {
            this.certificate = certificate;
            signature = new L.X509Certificate2Signature(certificate, hashAlgorithm);
        }

        public string GetHashAlgorithm() => signature.GetHashAlgorithm();

        public string GetEncryptionAlgorithm() => signature.GetEncryptionAlgorithm();

        public byte[] Sign(byte[] message) => signature.Sign(message);

        /// <summary>On .NET Framework signs through the key's CryptoAPI provider, re-opened as type 24
        /// (RSA and AES) when it is a software key so that SHA-2 works; elsewhere the same as Sign.</summary>
        public byte[] SignToken(byte[] message)
        {
#if NETFRAMEWORK
            if (certificate.GetRSAPrivateKey() is RSACryptoServiceProvider rsa)
            {
                CspKeyContainerInfo info = rsa.CspKeyContainerInfo;
                if (!info.HardwareDevice && info.ProviderType != 24)
                {
                    var csp = new CspParameters(24, null, info.KeyContainerName) { KeyNumber = (int)info.KeyNumber };
                    if (info.MachineKeyStore)
                        csp.Flags = CspProviderFlags.UseMachineKeyStore;
                    rsa = new RSACryptoServiceProvider(csp);
                }
                return rsa.SignData(message, GetHashAlgorithm());
            }
#endif
            return Sign(message);
        }
    }

    public static class DigestAlgorithms
    {
        public static byte[] Digest(Stream data, string hashAlgorithm) => L.DigestAlgorithms.Digest(data, hashAlgorithm);
    }
}
