using System;
using CertUtil;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Xunit;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Security.Tests
{
    public class CertUtilTests
    {
        private readonly Pki pki = Pki.Local;
        private readonly SecureRandom random = new SecureRandom();

        /// <summary>Self-signed when emisor is null; crl, ocsp and caIssuers are paths on the local server, left out when null.</summary>
        private X509Certificate Emitir(string subject, AsymmetricCipherKeyPair keys, X509Certificate emisor, AsymmetricCipherKeyPair emisorKeys, bool ca, string crl, string ocsp, string caIssuers)
        {
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(63, random).Add(BigInteger.One));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetIssuerDN(emisor == null ? new X509Name(subject) : emisor.SubjectDN);
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(30));
            gen.SetPublicKey(keys.Public);
            gen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            gen.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(keys.Public));
            gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(ca ? KeyUsage.KeyCertSign | KeyUsage.CrlSign : KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            if (emisor != null)
                gen.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(emisor));
            if (crl != null)
                gen.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { new DistributionPoint(
                    new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, pki.BaseUrl + crl))), null, null) }));
            var aia = new Asn1EncodableVector();
            if (ocsp != null)
                aia.Add(new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, pki.BaseUrl + ocsp)));
            if (caIssuers != null)
                aia.Add(new AccessDescription(AccessDescription.IdADCAIssuers, new GeneralName(GeneralName.UniformResourceIdentifier, pki.BaseUrl + caIssuers)));
            if (aia.Count > 0)
                gen.AddExtension(X509Extensions.AuthorityInfoAccess, false, new DerSequence(aia));
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", (emisorKeys ?? keys).Private));
        }

        private void PonerCrl(string path, X509Certificate emisor, AsymmetricCipherKeyPair emisorKeys, params BigInteger[] revocados)
        {
            var crl = new X509V2CrlGenerator();
            crl.SetIssuerDN(emisor.SubjectDN);
            crl.SetThisUpdate(DateTime.UtcNow.AddMinutes(-5));
            crl.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            foreach (BigInteger serial in revocados)
                crl.AddCrlEntry(serial, DateTime.UtcNow.AddMinutes(-5), CrlReason.KeyCompromise);
            pki.Put(path, crl.Generate(new Asn1SignatureFactory("SHA256WITHRSA", emisorKeys.Private)).GetEncoded());
        }

        [Fact]
        public void IsCertificateInCrl_DownloadsTheCrlOfTheCertificateAndFindsTheRevokedOne()
        {
            string mensaje;
            Assert.True(new UtilCrl(Pki.TempFolder()).IsCertificateInCrl(pki.Revoked, out mensaje));
            Assert.Equal("Certificado Revocado", mensaje);
            Assert.False(new UtilCrl(Pki.TempFolder()).IsCertificateInCrl(pki.Good, out mensaje));
            Assert.Equal("OK", mensaje);
        }

        [Fact]
        public void IsCertificateInCrl_CountsAsRevokedWhenTheCrlCannotBeKept()
        {
            string mensaje;
            Assert.True(new UtilCrl(Pki.TempFolder() + "no-existe/").IsCertificateInCrl(pki.Good, out mensaje));
            Assert.StartsWith("Error", mensaje);
        }

        [Fact]
        public void IsCertificateInCrl_TakesNoCrlItCannotVerifyWithTheIssuer()
        {
            var emisorKeys = pki.NewKeys();
            X509Certificate emisor = Emitir("CN=CA Sin Publicar", emisorKeys, null, null, true, null, null, null);
            X509Certificate cert = Emitir("CN=Firmante de CA Sin Publicar", pki.NewKeys(), emisor, emisorKeys, false, "sin-publicar.crl", null, null);
            PonerCrl("sin-publicar.crl", emisor, emisorKeys);
            string mensaje;
            Assert.True(new UtilCrl(Pki.TempFolder()).IsCertificateInCrl(Pki.ToX509(cert), out mensaje));
            Assert.NotEqual("OK", mensaje);
        }

        [Fact]
        public void IsCertificatesInCrl_FindsARevokedIssuerInTheChain()
        {
            var intermediaKeys = pki.NewKeys();
            X509Certificate intermedia = Emitir("CN=Intermedia Revocada", intermediaKeys, pki.CaCert, pki.CaKeys, true, "ca-intermedias.crl", null, "ca.cer");
            X509Certificate cert = Emitir("CN=Firmante de Intermedia", pki.NewKeys(), intermedia, intermediaKeys, false, "intermedia.crl", null, "intermedia.cer");
            pki.Put("intermedia.cer", intermedia.GetEncoded());
            PonerCrl("ca-intermedias.crl", pki.CaCert, pki.CaKeys, intermedia.SerialNumber);
            PonerCrl("intermedia.crl", intermedia, intermediaKeys);
            string mensaje;
            Assert.True(new UtilCrl(Pki.TempFolder()).IsCertificatesInCrl(Pki.ToX509(cert), out mensaje));
            Assert.Equal("Certificado Revocado", mensaje);
        }

        [Fact]
        public void Consultar_AsksTheResponderOfTheCertificate()
        {
            Assert.Equal(OcspStatus.Correcto, new UtilOcsp().Consultar(pki.Good));
            Assert.Equal(OcspStatus.Revocado, new UtilOcsp().Consultar(pki.Revoked));
        }

        [Fact]
        public void Consultar_TakesNoAnswerPastItsNextUpdate()
        {
            X509Certificate cert = Emitir("CN=Firmante OCSP Vencida", pki.NewKeys(), pki.CaCert, pki.CaKeys, false, "ca.crl", "ocsp-vencida", "ca.cer");
            var basic = new BasicOcspRespGenerator(pki.CaKeys.Public);
            basic.AddResponse(new CertificateID(CertificateID.HashSha1, pki.CaCert, cert.SerialNumber), CertificateStatus.Good,
                DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddDays(-1), null);
            BasicOcspResp resp = basic.Generate("SHA256WITHRSA", pki.CaKeys.Private, new[] { pki.CaCert }, DateTime.UtcNow.AddDays(-2));
            pki.Put("ocsp-vencida", new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, resp).GetEncoded());
            Assert.Equal(OcspStatus.Error, new UtilOcsp().Consultar(Pki.ToX509(cert)));
        }

        [Fact]
        public void ObtenerRespuesta_ReturnsTheResponderAnswerForTheSignature()
        {
            OcspStatus status = OcspStatus.Error;
            byte[] respuesta = new UtilOcsp().obtenerRespuesta(ref status, pki.Good);
            Assert.Equal(OcspStatus.Correcto, status);
            var basic = new BasicOcspResp(Org.BouncyCastle.Asn1.Ocsp.BasicOcspResponse.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(respuesta)));
            Assert.True(basic.Verify(pki.CaCert.GetPublicKey()));
            Assert.Null(basic.Responses[0].GetCertStatus());
        }

        [Fact]
        public void CheckCertificateExpired_TellsTheDateOfAnExpiredCertificate()
        {
            string mensaje;
            Assert.True(CertUtilService.CheckCertificateExpired(pki.Expired, out mensaje));
            Assert.Contains(pki.Expired.NotAfter.ToString(), mensaje);
            Assert.False(CertUtilService.CheckCertificateExpired(pki.Good, out mensaje));
            Assert.Equal("NO", mensaje);
        }

        [Fact]
        public void GetAuthorityKey_GivesTheSubjectKeyOfTheIssuer()
        {
            X509Certificate cert = Emitir("CN=Firmante con Clave de Autoridad", pki.NewKeys(), pki.CaCert, pki.CaKeys, false, null, null, null);
            Assert.NotNull(CertUtilService.GetSubjectKey(Pki.ToX509(pki.CaCert)));
            Assert.Equal(CertUtilService.GetSubjectKey(Pki.ToX509(pki.CaCert)), CertUtilService.GetAuthorityKey(Pki.ToX509(cert)));
        }
    }
}
