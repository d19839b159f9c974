// Stands in for the customised iTextSharp's PdfPKCS7 (with the fork's Cargo), ITSAClient and
// TSAClientBouncyCastle: wraps iTextSharp.LGPLv2.Core's PdfPkcs7, ITsaClient and TsaClientBouncyCastle;
// the BouncyCastle objects cross by their encoding.
extern alias lgpl;
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class PdfPKCS7
    {
        internal readonly L.PdfPkcs7 P;

        internal PdfPKCS7(L.PdfPkcs7 p)
        {
            P = p;
        }

        /// <summary>For signing; the certificates (and key, CRLs when given) cross to the port.</summary>
        public PdfPKCS7(ICipherParameters privKey, X509Certificate[] certChain, object[] crlList, string hashAlgorithm, bool hasRSAdata)
            : this(new L.PdfPkcs7(Bc.ToBc2(privKey), Bc.ToBc2(certChain), Bc.ToBc2(crlList), hashAlgorithm, hasRSAdata)) { }

        public static X509Name GetSubjectFields(X509Certificate cert) => new X509Name(L.PdfPkcs7.GetSubjectFields(Bc.ToBc2(cert)));

        /// <summary>The DER of the signed attributes; GetEncodedPKCS7 must get the same arguments.</summary>
        public byte[] GetAuthenticatedAttributeBytes(byte[] secondDigest, DateTime signingTime, byte[] ocsp)
        {
            return L.PdfPkcs7.GetAuthenticatedAttributeBytes(secondDigest, signingTime, ocsp);
        }

        public void SetExternalDigest(byte[] digest, byte[] rsaData, string digestEncryptionAlgorithm)
        {
            P.SetExternalDigest(digest, rsaData, digestEncryptionAlgorithm);
        }

        public byte[] GetEncodedPKCS7(byte[] secondDigest, DateTime signingTime, ITSAClient tsaClient, byte[] ocsp)
        {
            return P.GetEncodedPkcs7(secondDigest, signingTime, tsaClient == null ? null : new TsaOnPort(tsaClient, this), ocsp);
        }

        public bool Verify() => P.Verify();

        public string GetDigestAlgorithm() => P.GetDigestAlgorithm();

        public DateTime SignDate => P.SignDate;

        public string Reason => P.Reason;

        public string Location => P.Location;

        /// <summary>The /Cargo of the signature dictionary; null when absent.</summary>
        public string Cargo { get; internal set; }

        public X509Certificate SigningCertificate => Bc.ToBc1(P.SigningCertificate);

        public X509Certificate[] SignCertificateChain => Bc.ToBc1(P.SignCertificateChain);

        public TimeStampToken TimeStampToken
        {
            get
            {
                var token = P.TimeStampToken;
                // Each read re-parses the token's encoding into a new object, unlike iTextSharp,
                // which returns the same stored token on every read.
                return token == null ? null : new TimeStampToken(new CmsSignedData(token.GetEncoded()));
            }
        }

        public DateTime TimeStampDate => P.TimeStampDate;

        public BasicOcspResp Ocsp
        {
            get
            {
                var ocsp = P.Ocsp;
                // Each read builds a new response from the port's encoding, so two reads give
                // distinct objects, unlike iTextSharp, which returns the same stored response.
                return ocsp == null ? null : new BasicOcspResp(BasicOcspResponse.GetInstance(Asn1Object.FromByteArray(ocsp.GetEncoded())));
            }
        }

        public bool IsRevocationValid() => P.IsRevocationValid();

        /// <summary>
        /// Only GetField is offered, unlike iTextSharp's X509Name, which also has GetFieldArray and
        /// ToString.
        /// </summary>
        public class X509Name
        {
            private readonly L.PdfPkcs7.X509Name name;

            internal X509Name(L.PdfPkcs7.X509Name name)
            {
                this.name = name;
            }

            public string GetField(string field) => name.GetField(field);
        }

        /// <summary>Hands the caller's time-stamp client to the port.</summary>
        private sealed class TsaOnPort : L.ITsaClient
        {
            private readonly ITSAClient client;
            private readonly PdfPKCS7 caller;

            public TsaOnPort(ITSAClient client, PdfPKCS7 caller)
            {
                this.client = client;
                this.caller = caller;
            }

            public byte[] GetTimeStampToken(L.PdfPkcs7 p, byte[] imprint) => client.GetTimeStampToken(caller, imprint);

            public int GetTokenSizeEstimate() => client.GetTokenSizeEstimate();
        }
    }

    public interface ITSAClient
    {
        byte[] GetTimeStampToken(PdfPKCS7 caller, byte[] imprint);

        int GetTokenSizeEstimate();
    }

    public class TSAClientBouncyCastle : ITSAClient
    {
        private readonly L.TsaClientBouncyCastle client;

        public TSAClientBouncyCastle(string url, string username, string password)
        {
            client = new L.TsaClientBouncyCastle(url, username, password);
        }

        public byte[] GetTimeStampToken(PdfPKCS7 caller, byte[] imprint) => client.GetTimeStampToken(caller?.P, imprint);

        public int GetTokenSizeEstimate() => client.GetTokenSizeEstimate();
    }
}
