using CertUtil;
using Org.BouncyCastle.Ocsp;
using Xunit;

namespace Security.Tests
{
    public class CertUtilTests
    {
        private readonly Pki pki = Pki.Local;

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
        public void Consultar_AsksTheResponderOfTheCertificate()
        {
            Assert.Equal(OcspStatus.Correcto, new UtilOcsp().Consultar(pki.Good));
            Assert.Equal(OcspStatus.Revocado, new UtilOcsp().Consultar(pki.Revoked));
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
    }
}
