/*
 * Exercises the revocation and certificate-inspection helpers against the shared local test CA. It
 * covers CRL lookups for a certificate and for its issuer chain, OCSP queries, the raw responder
 * answer, expiry reporting and key-identifier extraction. Every CRL, issuer certificate and OCSP
 * answer the helpers fetch comes from the in-process HTTP server behind Pki.Local. Those files are
 * put there either by the Pki constructor or by the test itself. Each CRL check gets its own fresh
 * temp folder, so no test sees a CRL another one kept.
 */
using System;
using CertUtil;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Xunit;

namespace Security.Tests
{
    public class CertUtilTests
    {
        /// <summary>
        /// Pki.Local is one static instance, so every test class shares the same server, CA key,
        /// serial counter and published files.
        /// </summary>
        private readonly Pki pki = Pki.Local;

        [Fact]
        public void IsCertificateInCrl_DownloadsTheCrlOfTheCertificateAndFindsTheRevokedOne()
        {
            string mensaje;
            // The Pki constructor lists pki.Revoked's serial in ca.crl but not pki.Good's. So the
            // same lookup yields true with "Certificado Revocado" for one and false with "OK" for
            // the other.
            Assert.True(new UtilCrl(Pki.TempFolder()).IsCertificateInCrl(pki.Revoked, out mensaje));
            Assert.Equal("Certificado Revocado", mensaje);
            Assert.False(new UtilCrl(Pki.TempFolder()).IsCertificateInCrl(pki.Good, out mensaje));
            Assert.Equal("OK", mensaje);
        }

        [Fact]
        public void IsCertificateInCrl_CountsAsRevokedWhenTheCrlCannotBeKept()
        {
            string mensaje;
            // The "no-existe/" subfolder is never created, so the downloaded CRL cannot be kept.
            // The expected outcome is true with a message starting "Error", meaning the failure
            // counts as revoked rather than as a pass.
            Assert.True(new UtilCrl(Pki.TempFolder() + "no-existe/").IsCertificateInCrl(pki.Good, out mensaje));
            Assert.StartsWith("Error", mensaje);
        }

        [Fact]
        public void IsCertificateInCrl_TakesNoCrlItCannotVerifyWithTheIssuer()
        {
            var emisorKeys = pki.NewKeys();
            X509Certificate emisor = pki.Issue("CN=CA Sin Publicar", emisorKeys, null, DateTime.UtcNow.AddDays(30), true);
            // Both ocsp and caIssuers are null here, so Issue adds no AuthorityInfoAccess
            // extension. The certificate points only at sin-publicar.crl, and the emisor
            // certificate is never published.
            X509Certificate cert = pki.Issue("CN=Firmante de CA Sin Publicar", pki.NewKeys(), emisorKeys, DateTime.UtcNow.AddDays(30), false, emisor, "sin-publicar.crl", null, null);
            pki.PutCrl("sin-publicar.crl", emisor, emisorKeys);
            string mensaje;
            // The CRL is validly signed by emisor, yet the expected result is true and not "OK". A
            // CRL whose issuer cannot be fetched to check it is not taken as proof of good
            // standing.
            Assert.True(new UtilCrl(Pki.TempFolder()).IsCertificateInCrl(Pki.ToX509(cert), out mensaje));
            Assert.NotEqual("OK", mensaje);
        }

        [Fact]
        public void IsCertificatesInCrl_FindsARevokedIssuerInTheChain()
        {
            var intermediaKeys = pki.NewKeys();
            // The intermediate is issued by the test CA with its CRL at ca-intermedias.crl and no
            // OCSP URL. The leaf on the next line names intermedia.crl and intermedia.cer for its
            // own issuer.
            X509Certificate intermedia = pki.Issue("CN=Intermedia Revocada", intermediaKeys, pki.CaKeys, DateTime.UtcNow.AddDays(30), true, null, "ca-intermedias.crl", null);
            X509Certificate cert = pki.Issue("CN=Firmante de Intermedia", pki.NewKeys(), intermediaKeys, DateTime.UtcNow.AddDays(30), false, intermedia, "intermedia.crl", null, "intermedia.cer");
            pki.Put("intermedia.cer", intermedia.GetEncoded());
            // Only the CA's CRL lists the intermediate's serial, while intermedia.crl lists
            // nothing. The leaf itself is clean, so the revocation can only be found by walking up
            // through intermedia.cer.
            pki.PutCrl("ca-intermedias.crl", pki.CaCert, pki.CaKeys, intermedia.SerialNumber);
            pki.PutCrl("intermedia.crl", intermedia, intermediaKeys);
            string mensaje;
            Assert.True(new UtilCrl(Pki.TempFolder()).IsCertificatesInCrl(Pki.ToX509(cert), out mensaje));
            Assert.Equal("Certificado Revocado", mensaje);
        }

        [Fact]
        public void Consultar_AsksTheResponderOfTheCertificate()
        {
            // Both certificates carry the default OCSP URL BaseUrl + "ocsp". Pki.Ocsp answers
            // revoked only for serials in its revoked list, which holds just pki.Revoked.
            Assert.Equal(OcspStatus.Correcto, new UtilOcsp().Consultar(pki.Good));
            Assert.Equal(OcspStatus.Revocado, new UtilOcsp().Consultar(pki.Revoked));
        }

        [Fact]
        public void Consultar_TakesNoAnswerPastItsNextUpdate()
        {
            // The OCSP URL points at the fixed stored answer "ocsp-vencida" instead of the live
            // responder.
            X509Certificate cert = pki.Issue("CN=Firmante OCSP Vencida", pki.NewKeys(), pki.CaKeys, DateTime.UtcNow.AddDays(30), false, null, "ca.crl", "ocsp-vencida");
            var basic = new BasicOcspRespGenerator(pki.CaKeys.Public);
            // The status is Good, thisUpdate is two days ago and nextUpdate one day ago. The only
            // defect is staleness, and it must still give OcspStatus.Error.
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
            // status starts as Error, so the following assertion shows the call set it. The
            // returned bytes parse as the inner BasicOCSPResponse, not the outer OCSPResponse.
            byte[] respuesta = new UtilOcsp().obtenerRespuesta(ref status, pki.Good);
            Assert.Equal(OcspStatus.Correcto, status);
            var basic = new BasicOcspResp(Org.BouncyCastle.Asn1.Ocsp.BasicOcspResponse.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(respuesta)));
            Assert.True(basic.Verify(pki.CaCert.GetPublicKey()));
            // BouncyCastle represents a good status as null, so this checks that the responder
            // reported the certificate as good.
            Assert.Null(basic.Responses[0].GetCertStatus());
        }

        [Fact]
        public void CheckCertificateExpired_TellsTheDateOfAnExpiredCertificate()
        {
            string mensaje;
            // Expired's NotAfter is one day in the past. The message must contain that date in the
            // default ToString format, while a valid certificate gives "NO".
            Assert.True(CertUtilService.CheckCertificateExpired(pki.Expired, out mensaje));
            Assert.Contains(pki.Expired.NotAfter.ToString(), mensaje);
            Assert.False(CertUtilService.CheckCertificateExpired(pki.Good, out mensaje));
            Assert.Equal("NO", mensaje);
        }

        [Fact]
        public void GetAuthorityKey_GivesTheSubjectKeyOfTheIssuer()
        {
            X509Certificate cert = pki.Issue("CN=Firmante con Clave de Autoridad", pki.NewKeys(), pki.CaKeys, DateTime.UtcNow.AddDays(30), false);
            Assert.NotNull(CertUtilService.GetSubjectKey(Pki.ToX509(pki.CaCert)));
            // Issue builds the child's AuthorityKeyIdentifier from CaCert, so it should equal the
            // CA's subject key identifier. The NotNull check first keeps this equality from
            // passing on two nulls.
            Assert.Equal(CertUtilService.GetSubjectKey(Pki.ToX509(pki.CaCert)), CertUtilService.GetAuthorityKey(Pki.ToX509(cert)));
        }
    }
}
