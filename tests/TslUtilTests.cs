/*
 * Tests the TSL loader TslXml against trust lists built on the fly and served by the local Pki
 * server. Tsl writes a minimal ETSI list with one provider whose service certificate is the test
 * CA. It signs the list with an enveloped XML signature from a fresh throwaway key, optionally
 * alters it afterwards, and publishes it at a path. The tests cover parsing, reuse of the cache
 * folder once the download is gone, a new download past NextUpdate, rejection of a broken
 * signature, and chain lookups against the listed CA.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using TslUtil;
using Xunit;

namespace Security.Tests
{
    public class TslUtilTests
    {
        private readonly Pki pki = Pki.Local;

        /// <summary>A TSL with one provider whose service certificate is the test CA, signed by its own key.</summary>
        private string Tsl(string name, bool tampered, string nextUpdate = null)
        {
            // Whitespace is preserved so the serialized document keeps the exact content the
            // signature was computed over.
            var doc = new XmlDocument { PreserveWhitespace = true };
            // The SchemeInformation/NextUpdate element is written only when a nextUpdate is given.
            doc.LoadXml("<TrustServiceStatusList xmlns='http://uri.etsi.org/02231/v2#'>"
                + (nextUpdate == null ? "" : "<SchemeInformation><NextUpdate><dateTime>" + nextUpdate + "</dateTime></NextUpdate></SchemeInformation>")
                + "<TrustServiceProviderList><TrustServiceProvider>"
                + "<TSPInformation><TSPName><Name>Proveedor de Prueba</Name></TSPName><TSPAddress><PostalAddresses><PostalAddress>"
                + "<StreetAddress>Av. Uno 1</StreetAddress><Locality>Lima</Locality><CountryName>PE</CountryName></PostalAddress></PostalAddresses>"
                + "<ElectronicAddress><URI>mailto:ca@prueba.test</URI></ElectronicAddress></TSPAddress></TSPInformation>"
                + "<TSPServices><TSPService><ServiceInformation><ServiceName><Name>CA Raiz</Name></ServiceName><ServiceDigitalIdentity><DigitalId>"
                + "<X509Certificate>" + Convert.ToBase64String(pki.CaCert.GetEncoded()) + "</X509Certificate>"
                + "<X509SubjectName>" + pki.CaCert.SubjectDN + "</X509SubjectName></DigitalId></ServiceDigitalIdentity></ServiceInformation>"
                + "</TSPService></TSPServices></TrustServiceProvider></TrustServiceProviderList></TrustServiceStatusList>");
            // A new key and signer certificate on every call, so republishing the same name yields
            // a different signer thumbprint.
            using (RSA key = RSA.Create(2048))
            {
                // The self-signed signer is valid from one day back to one day ahead. It is
                // carried in KeyInfo so the verifier can find the public key.
                var signer = new CertificateRequest("CN=Firmante TSL", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                var signed = new SignedXml(doc) { SigningKey = key };
                // An empty URI with the enveloped transform covers the whole document except the
                // Signature element appended below.
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signed.AddReference(reference);
                signed.KeyInfo = new KeyInfo();
                signed.KeyInfo.AddClause(new KeyInfoX509Data(signer));
                signed.ComputeSignature();
                doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            }
            string xml = doc.OuterXml;
            // The text is replaced after signing, so the XML stays well-formed but no longer
            // matches its signature.
            if (tampered)
                xml = xml.Replace("Proveedor de Prueba", "Proveedor Cambiado");
            pki.Put(name, Encoding.UTF8.GetBytes(xml));
            return pki.BaseUrl + name;
        }

        [Fact]
        public void InitXml_LoadsTheSignedTslIntoTheCacheAndTheProviderList()
        {
            string cache = Pki.TempFolder();
            var tsl = new TslXml(cache);
            tsl.initXml(Tsl("tsl.xml", false));
            // The loader's Mensaje is passed as the failure text, so a failed load shows why.
            Assert.True(tsl.activo, tsl.Mensaje);
            TslStruct proveedor = Assert.Single(tsl.listProvider);
            Assert.Equal("Proveedor de Prueba", proveedor.TSPName);
            Assert.Equal("CA Raiz", proveedor.ServiceName);
            Assert.Equal("Lima", proveedor.locality);
            Assert.Equal(Pki.ToX509(pki.CaCert).Thumbprint, proveedor.Thumbprint);
            // The expected text is built from ServiceCert's dates in the default format, so it
            // matches in any culture.
            Assert.Equal("Válido del " + proveedor.ServiceCert.NotBefore + " al " + proveedor.ServiceCert.NotAfter, proveedor.validez);
            Assert.Equal("CN=Firmante TSL", tsl.Subject);

            // Storing null makes the URL answer 404. The second loader can only succeed from the
            // copy the first one wrote into the shared cache folder.
            pki.Put("tsl.xml", null);
            var desdeCache = new TslXml(cache);
            desdeCache.initXml(pki.BaseUrl + "tsl.xml");
            Assert.True(desdeCache.activo, desdeCache.Mensaje);
        }

        [Fact]
        public void InitXml_DownloadsAgainACachedTslPastItsNextUpdate()
        {
            string cache = Pki.TempFolder();
            // NextUpdate is yesterday in UTC ISO form, so the cached copy is already out of date.
            string url = Tsl("tsl-vencida.xml", false, DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ssZ"));
            var vieja = new TslXml(cache);
            vieja.initXml(url);
            Assert.True(vieja.activo, vieja.Mensaje);

            // The same URL is republished with a new signer and a NextUpdate 30 days out.
            // Differing certSubject thumbprints show the second loader downloaded again instead of
            // reusing the cache.
            Tsl("tsl-vencida.xml", false, DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-ddTHH:mm:ssZ"));
            var nueva = new TslXml(cache);
            nueva.initXml(url);
            Assert.True(nueva.activo, nueva.Mensaje);
            Assert.NotEqual(vieja.certSubject.Thumbprint, nueva.certSubject.Thumbprint);
        }

        [Fact]
        public void InitXml_RefusesATslWhoseSignatureDoesNotVerify()
        {
            var tsl = new TslXml(Pki.TempFolder());
            tsl.initXml(Tsl("tsl-alterada.xml", true));
            Assert.False(tsl.activo);
            Assert.Equal("No se puede validar la Firma de la TSL", tsl.Mensaje);
        }

        [Fact]
        public void IsCertificateInTsl_FollowsTheChainToACaOfTheList()
        {
            var tsl = new TslXml(Pki.TempFolder());
            tsl.initXml(Tsl("tsl-cadena.xml", false));
            // A self-signed CA that does not appear in the list.
            var ajeno = Pki.ToX509(pki.Issue("CN=CA Ajena", pki.NewKeys(), null, DateTime.UtcNow.AddDays(3), true));
            string mensaje;
            // pki.Good is issued by the test CA, which the list names as the service certificate.
            Assert.True(tsl.IsCertificateInTSL(pki.Good, out mensaje));
            Assert.Equal("OK", mensaje);
            Assert.False(tsl.IsCertificateInTSL(ajeno, out mensaje));
            Assert.Equal("Certificado no pertenece a TSL", mensaje);

            // The listed CA itself passes, but Good, which is only issued by it, is expected to
            // fail this direct check.
            Assert.True(tsl.IsCertificateOneInTSL(Pki.ToX509(pki.CaCert), out mensaje));
            Assert.False(tsl.IsCertificateOneInTSL(pki.Good, out mensaje));
        }

        [Fact]
        public void IsCertificateInTsl_RefusesWhileNoTslIsLoaded()
        {
            string mensaje;
            // No initXml call is made before the lookup, so no TSL is loaded.
            Assert.False(new TslXml(Pki.TempFolder()).IsCertificateInTSL(pki.Good, out mensaje));
            Assert.Equal("No se encuentra cargado TSL", mensaje);
        }
    }
}
