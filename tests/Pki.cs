/*
 * Runs a throwaway certificate authority for the tests. An HttpListener on a free loopback port
 * serves byte arrays stored by path and answers OCSP requests live. BouncyCastle builds RSA keys,
 * certificates and CRLs whose extensions point back at that server. The constructor starts the
 * server before issuing anything, because every certificate embeds BaseUrl; it then creates the CA
 * and the Good, Revoked and Expired signers and publishes ca.cer and ca.crl. Tests add their own
 * certificates and files through Issue, Put and PutCrl while the server thread reads the same file
 * map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Security.Tests
{
    /// <summary>
    /// A test CA on 127.0.0.1: its certificate, CRL and OCSP responder, and any file a test puts at a path.
    /// </summary>
    public sealed class Pki
    {
        /// <summary>
        /// Built once per test process on first use, so all test classes share its port, CA, files
        /// and revoked list.
        /// </summary>
        public static readonly Pki Local = new Pki();

        public readonly string BaseUrl;
        public readonly AsymmetricCipherKeyPair CaKeys;
        public readonly X509Certificate CaCert;
        public readonly X509Certificate2 Good, Revoked, Expired;
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly List<BigInteger> revoked = new List<BigInteger>();
        private readonly SecureRandom random = new SecureRandom();
        /// <summary>
        /// Interlocked.Increment returns the new value, so the CA gets serial 2 and each later
        /// certificate a distinct serial, even when tests run in parallel.
        /// </summary>
        private int serial = 1;

        private Pki()
        {
            // Binding to port 0 lets the OS choose a free port. The port is read and then released
            // so HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            // The loop never ends, and requests are answered one at a time on this thread.
            // IsBackground lets the process exit while the thread is blocked in GetContext.
            new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();

            CaKeys = NewKeys();
            CaCert = Issue("CN=CA de Prueba", CaKeys, null, DateTime.UtcNow.AddDays(30), true);
            Put("ca.cer", CaCert.GetEncoded());
            Good = ToX509(Issue("CN=Firmante Vigente", NewKeys(), CaKeys, DateTime.UtcNow.AddDays(30), false));
            Revoked = ToX509(Issue("CN=Firmante Revocado", NewKeys(), CaKeys, DateTime.UtcNow.AddDays(30), false));
            Expired = ToX509(Issue("CN=Firmante Caducado", NewKeys(), CaKeys, DateTime.UtcNow.AddDays(-1), false));
            // X509Certificate2.SerialNumber is a hex string, so it is parsed in base 16 back to
            // the BigInteger the generator assigned. Ocsp and ca.crl both rely on this entry.
            revoked.Add(new BigInteger(Revoked.SerialNumber, 16));

            PutCrl("ca.crl", CaCert, CaKeys, revoked[0]);
        }

        public void PutCrl(string path, X509Certificate issuer, AsymmetricCipherKeyPair issuerKeys, params BigInteger[] revokedSerials)
        {
            var crl = new X509V2CrlGenerator();
            crl.SetIssuerDN(issuer.SubjectDN);
            // thisUpdate five minutes back keeps the CRL already in force for a reader comparing
            // against the current time. nextUpdate one day ahead keeps it current. With no
            // serials, the CRL has no entries.
            crl.SetThisUpdate(DateTime.UtcNow.AddMinutes(-5));
            crl.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            foreach (BigInteger revokedSerial in revokedSerials)
                crl.AddCrlEntry(revokedSerial, DateTime.UtcNow.AddMinutes(-5), CrlReason.KeyCompromise);
            Put(path, crl.Generate(new Asn1SignatureFactory("SHA256WITHRSA", issuerKeys.Private)).GetEncoded());
        }

        public AsymmetricCipherKeyPair NewKeys()
        {
            var gen = new RsaKeyPairGenerator();
            // Each pair is 2048-bit RSA drawn from the shared SecureRandom.
            gen.Init(new KeyGenerationParameters(random, 2048));
            return gen.GenerateKeyPair();
        }

        public static X509Certificate2 ToX509(X509Certificate cert)
        {
            // Round-trips through the DER encoding to give the .NET type the helpers take. No
            // private key is attached.
            return new X509Certificate2(cert.GetEncoded());
        }

        /// <summary>Self-signed when issuerKeys is null; otherwise issued by issuer (this CA when null), with its CRL, OCSP and
        /// issuer certificate at these paths of the local server (a null path is left out).</summary>
        public X509Certificate Issue(string subject, AsymmetricCipherKeyPair keys, AsymmetricCipherKeyPair issuerKeys, DateTime notAfter, bool ca,
            X509Certificate issuer = null, string crl = "ca.crl", string ocsp = "ocsp", string caIssuers = "ca.cer")
        {
            // issuer defaults to CaCert. When issuerKeys is null it is not used for naming,
            // because the subject then serves as issuer.
            issuer = issuer ?? CaCert;
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.ValueOf(Interlocked.Increment(ref serial)));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetIssuerDN(issuerKeys == null ? new X509Name(subject) : issuer.SubjectDN);
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            gen.SetNotAfter(notAfter);
            gen.SetPublicKey(keys.Public);
            // BasicConstraints and KeyUsage are critical. A CA gets KeyCertSign and CrlSign, an
            // end entity DigitalSignature and NonRepudiation.
            gen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            gen.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(keys.Public));
            gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(ca ? KeyUsage.KeyCertSign | KeyUsage.CrlSign : KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            if (issuerKeys != null)
            {
                // The AuthorityKeyIdentifier is taken from the issuer certificate, which ties the
                // child to the issuer's subject key identifier. Only issued certificates get it.
                gen.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(issuer));
                if (crl != null)
                    gen.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { new DistributionPoint(
                        new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + crl))), null, null) }));
                var aia = new Asn1EncodableVector();
                if (ocsp != null)
                    aia.Add(new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + ocsp)));
                if (caIssuers != null)
                    aia.Add(new AccessDescription(AccessDescription.IdADCAIssuers, new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + caIssuers)));
                // AuthorityInfoAccess is added only when at least one of ocsp and caIssuers is
                // non-null.
                if (aia.Count > 0)
                    gen.AddExtension(X509Extensions.AuthorityInfoAccess, false, new DerSequence(aia));
            }
            // Signed with the issuer's private key, or with the certificate's own key when
            // self-signed.
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", (issuerKeys ?? keys).Private));
        }

        public void Put(string path, byte[] content)
        {
            // Replaces any earlier content at the path. Storing null makes Answer return 404
            // there, which is how a published file is taken offline.
            lock (files) files[path] = content;
        }

        private void Answer(HttpListenerContext context)
        {
            // The leading slash is stripped so paths match keys such as "ca.crl".
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            byte[] body;
            if (path == "ocsp")
                body = Ocsp(new OcspReq(new BinaryReader(context.Request.InputStream).ReadBytes((int)context.Request.ContentLength64)));
            else
                lock (files) files.TryGetValue(path, out body);
            // Unknown paths and paths stored as null both get a 404 with an empty body.
            if (body == null)
                context.Response.StatusCode = 404;
            else
                context.Response.OutputStream.Write(body, 0, body.Length);
            // Closing the response sends it. Without this the client would keep waiting for the
            // reply.
            context.Response.Close();
        }

        private byte[] Ocsp(OcspReq request)
        {
            var basic = new BasicOcspRespGenerator(CaKeys.Public);
            foreach (Req req in request.GetRequestList())
            {
                CertificateID id = req.GetCertID();
                // Each requested CertificateID is answered revoked, with KeyCompromise five
                // minutes ago, only if its serial is in the revoked list; otherwise it is good.
                // Serials revoked only through PutCrl are not seen here.
                basic.AddResponse(id, revoked.Contains(id.SerialNumber)
                    ? new RevokedStatus(DateTime.UtcNow.AddMinutes(-5), CrlReason.KeyCompromise) : CertificateStatus.Good);
            }
            // Signed by the CA key with CaCert attached and producedAt now. No nextUpdate is set,
            // unlike the stale answer built in CertUtilTests.
            var resp = basic.Generate("SHA256WITHRSA", CaKeys.Private, new[] { CaCert }, DateTime.UtcNow);
            return new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, resp).GetEncoded();
        }

        public static string TempFolder()
        {
            // Each call makes a unique folder under the system temp path. The trailing separator
            // lets callers append a file or subfolder name by plain concatenation.
            string path = Path.Combine(Path.GetTempPath(), "security-tests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
