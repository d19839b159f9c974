/*
 * Queries a certificate's OCSP responder and turns the answer into an OcspStatus. Both public
 * entry points convert the certificate and its issuer to BouncyCastle form and read the responder
 * URLs from the Authority Information Access extension, using only the first. They POST a SHA-1
 * based request and then check the response: responder signature, certificate ID, ThisUpdate
 * within the clock-skew window and NextUpdate in the future. Any exception along the way,
 * including a failed validation, becomes OcspStatus.Error; a certificate without an OCSP URL stays
 * NoExiste. obtenerRespuesta also returns encoded OCSP bytes from the iTextSharp client.
 */
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using System;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1.Ocsp;
using System.Collections;
using System.Net;
using System.IO;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto;

namespace CertUtil
{
    public enum HashAlgorithm
    {
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }

    /// <summary>
    /// Numeric values are explicit. NoExiste is the starting status and is kept when no OCSP URL is
    /// found; Error is set when any step throws.
    /// </summary>
    public enum OcspStatus
    {
        Correcto = 0,
        Revocado = 1,
        Desconocido = 2,
        NoExiste = 8,
        Error = 9
    }

    public class UtilOcsp
    {
        /// <summary>
        /// Chunk size used by ToByteArray when copying the response stream.
        /// </summary>
        public readonly int BufferSize = 32768;
        /// <summary>
        /// Allowed difference between a response's ThisUpdate and now, in milliseconds: 36,000,000
        /// ms is 10 hours.
        /// </summary>
        private readonly int MaxClockSkew = 36000000;

        public UtilOcsp() { }

        public byte[] obtenerRespuesta(ref OcspStatus status, X509Certificate2 objCert)
        {
            // status is set through ref even on failure. The return value is null when no OCSP URL
            // exists.
            status = OcspStatus.NoExiste;
            byte[] ocspB = null;
            try
            {

                //Obtenemos Certificado
                Org.BouncyCastle.X509.X509Certificate issuerCert = CertUtilService.getX509CertificateFromIssuer(objCert);
                Org.BouncyCastle.X509.X509Certificate cert = CertUtilService.getX509Certificate(objCert);


                //Obtenemos Info Acceso de la autoridad certificadora digital
                List<string> lstrUrlOcsp = GetAuthorityInformationAccessOcspUrl(cert);

                //Usamos Primera URL de Consultas OCSP
                if (lstrUrlOcsp != null && lstrUrlOcsp.Count > 0)
                {
                    string urlPt = lstrUrlOcsp[0];
                    //Generamos el OCSP
                    OcspReq ocspReq = GenerateOcspRequest(issuerCert, cert.SerialNumber);

                    //Consultamos a Acces Info OCPS
                    ocspB = PostData(urlPt, ocspReq.GetEncoded(), "application/ocsp-request", "application/ocsp-response");
                    status = ProcessOcspResponse(cert, issuerCert, ocspB);
                    // The returned bytes are replaced by the encoding from the iTextSharp OCSP
                    // client for the same certificate, issuer and URL, not by the response just
                    // checked. If that call throws, status becomes Error even after a successful
                    // check, and the earlier response bytes are returned.
                    ocspB = new OcspClientBouncyCastle(cert, issuerCert, urlPt).GetEncoded();
                }
            }
            catch (Exception ex)
            {
                status = OcspStatus.Error;
            }

            return ocspB;
        }

        public OcspStatus Consultar(X509Certificate2 objCert)
        {
            // Same steps as obtenerRespuesta, without keeping any response bytes.
            OcspStatus status = OcspStatus.NoExiste;
            try
            {
                //Obtenemos Certificado
                Org.BouncyCastle.X509.X509Certificate issuerCert = CertUtilService.getX509CertificateFromIssuer(objCert);
                Org.BouncyCastle.X509.X509Certificate cert = CertUtilService.getX509Certificate(objCert);


                //Obtenemos Info Acceso de la autoridad certificadora digital
                List<string> lstrUrlOcsp = GetAuthorityInformationAccessOcspUrl(cert);

                //Usamos Primera URL de Consultas OCSP
                if (lstrUrlOcsp != null && lstrUrlOcsp.Count > 0)
                {
                    string urlPt = lstrUrlOcsp[0];
                    //Generamos el OCSP
                    OcspReq ocspReq = GenerateOcspRequest(issuerCert, cert.SerialNumber);

                    //Consultamos a Acces Info OCPS
                    byte[] ocspB = PostData(urlPt, ocspReq.GetEncoded(), "application/ocsp-request", "application/ocsp-response");
                    status = ProcessOcspResponse(cert, issuerCert, ocspB);
                }

            }
            catch (Exception ex)
            {
                status = OcspStatus.Error;
            }

            return status;
        }

        public byte[] PostData(string url, byte[] data, string contentType, string accept)
        {
            // Synchronous POST with a 5000 ms timeout. Any status other than 200 OK is thrown as
            // an exception carrying the numeric code.
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            httpWebRequest.Method = "POST"; httpWebRequest.ContentType = contentType;
            httpWebRequest.ContentLength = data.Length;
            httpWebRequest.Timeout = 5000;
            httpWebRequest.Accept = accept;
            Stream outp = httpWebRequest.GetRequestStream();
            outp.Write(data, 0, data.Length);
            outp.Close();
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {

                if (httpWebResponse.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception("No se puede Acceder a OCSP:" + (int)httpWebResponse.StatusCode);

                }
                Stream stream = httpWebResponse.GetResponseStream();
                byte[] respBytes = ToByteArray(stream);
                stream.Close();
                return respBytes;
            }
        }

        public byte[] ToByteArray(Stream stream)
        {
            // Copies until Read returns 0, so it blocks until the response stream ends.
            byte[] buffer = new byte[BufferSize];
            MemoryStream ms = new MemoryStream();
            int read = 0;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }
            return ms.ToArray();
        }


        public static List<String> GetAuthorityInformationAccessOcspUrl(Org.BouncyCastle.X509.X509Certificate cert)
        {

            // Returns null when the certificate has no AIA extension and an empty list when it has
            // no OCSP entry. Both callers treat either case as having no responder.
            List<string> ocspUrls = new List<string>();

            try
            {
                Asn1Object obj = GetExtensionValue(cert, X509Extensions.AuthorityInfoAccess.Id);
                if (obj == null)
                {
                    return null;
                }

                Asn1Sequence AccessDescriptions = (Asn1Sequence)obj;
                IEnumerator elements = AccessDescriptions.GetEnumerator();

                while (elements.MoveNext())
                {
                    Asn1Sequence AccessDescription = (Asn1Sequence)elements.Current;
                    DerObjectIdentifier oid = (DerObjectIdentifier)AccessDescription[0];
                    // 1.3.6.1.5.5.7.48.1 is the id-ad-ocsp access method; other access methods are
                    // skipped. The location is read as a GeneralName whose value is an IA5String
                    // URI.
                    if (oid.Id.Equals("1.3.6.1.5.5.7.48.1"))
                    {
                        Asn1TaggedObject taggedObject = (Asn1TaggedObject)AccessDescription[1];
                        var gn = GeneralName.GetInstance(taggedObject);
                        ocspUrls.Add(DerIA5String.GetInstance(gn.Name).GetString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any cast or parse failure is rethrown wrapped, and both callers turn it into
                // OcspStatus.Error.
                throw new Exception("Error parsing AIA.", ex);
            }
            return ocspUrls;
        }

        protected static Asn1Object GetExtensionValue(Org.BouncyCastle.X509.X509Certificate cert, string oid)
        {
            if (cert == null)
            {
                return null;
            }

            // The extension value comes wrapped in an OCTET STRING. Its content is parsed to reach
            // the inner ASN.1 structure.
            Asn1OctetString bytes = cert.GetExtensionValue(new DerObjectIdentifier(oid));

            if (bytes == null)
            {
                return null;
            }

            byte[] octets = bytes.GetOctets();
            Asn1InputStream aIn = new Asn1InputStream(octets);
            return aIn.ReadObject();
        }

        private OcspStatus ProcessOcspResponse(Org.BouncyCastle.X509.X509Certificate eeCert, Org.BouncyCastle.X509.X509Certificate issuerCert, byte[] binaryResp)
        {

            OcspResp response = new OcspResp(binaryResp);
            OcspStatus status = OcspStatus.Desconocido;
            // Only a Successful response status is interpreted. Any other status throws, and the
            // caller reports Error.
            switch (response.Status)
            {
                case OCSPRespGenerator.Successful:
                    BasicOcspResp or = (BasicOcspResp)response.GetResponseObject();
                    ValidateResponse(or, issuerCert);
                    // A response that does not hold exactly one SingleResp leaves the status
                    // Desconocido, and the ID and dates are not checked.
                    if (or.Responses.Length == 1)
                    {
                        SingleResp resp = or.Responses[0];
                        ValidateCertificateId(issuerCert, eeCert, resp.GetCertID());
                        ValidateThisUpdate(resp);
                        ValidateNextUpdate(resp);
                        object certificateStatus =
                       resp.GetCertStatus();
                        // BouncyCastle represents Good as null, so this equality test is how a
                        // good status is detected.
                        if (certificateStatus == CertificateStatus.Good)
                        {
                            status = OcspStatus.Correcto;
                        }
                        else if (certificateStatus is RevokedStatus)
                        {
                            status = OcspStatus.Revocado;
                        }
                        else if (certificateStatus is UnknownStatus)
                        {
                            status = OcspStatus.Desconocido;
                        }
                    }
                    break;
                default:
                    throw new Exception("Estado Desconocido '" + response.Status + "'.");
            }

            return status;
        }

        private void ValidateResponse(BasicOcspResp or, Org.BouncyCastle.X509.X509Certificate issuerCert)
        {
            // The issuer key is tried first. If the issuer did not sign the response, the first
            // embedded certificate is treated as a delegated responder.
            if (or.Verify(issuerCert.GetPublicKey()))
            {
                return;
            }

            Org.BouncyCastle.X509.X509Certificate[] certs = or.GetCerts();
            if (certs == null || certs.Length == 0)
            {
                throw new Exception("Firma invalida de OCSP");
            }

            Org.BouncyCastle.X509.X509Certificate signerCert = certs[0];
            ValidateSignerAuthorization(issuerCert, signerCert);
            ValidateResponseSignature(or, signerCert.GetPublicKey());
        }


        private void ValidateSignerAuthorization(Org.BouncyCastle.X509.X509Certificate issuerCert, Org.BouncyCastle.X509.X509Certificate signerCert)
        {
            try
            {
                // The delegated responder must be signed by the issuer, be within its validity
                // period and carry the OCSP-signing extended key usage.
                signerCert.Verify(issuerCert.GetPublicKey());
                signerCert.CheckValidity();
            }
            catch (Exception ex)
            {
                throw new Exception("Inválido firmante OCSP", ex);
            }

            IList eku = signerCert.GetExtendedKeyUsage();
            if (eku == null || !eku.Contains(KeyPurposeID.IdKPOcspSigning.Id))
            {
                throw new Exception("Inválido firmante OCSP");
            }
        }

        private void ValidateResponseSignature(BasicOcspResp or, AsymmetricKeyParameter asymmetricKeyParameter)
        {
            if (!or.Verify(asymmetricKeyParameter))
            {
                throw new Exception("Firma invalida de OCSP");
            }
        }

        private void ValidateNextUpdate(SingleResp resp)
        {
            // NextUpdate is optional, so a response without it passes.
            if (resp.NextUpdate != null
                            && resp.NextUpdate.Value <= DateTime.UtcNow)
            {
                throw new Exception("Inválido fecha próxima actualización.");
            }
        }

        private void ValidateThisUpdate(SingleResp resp)
        {
            // Example: a ThisUpdate 11 hours away from now, in either direction, is outside the
            // 10-hour window and throws.
            if (Math.Abs(resp.ThisUpdate.Ticks
                            - DateTime.UtcNow.Ticks) > MaxClockSkew * TimeSpan.TicksPerMillisecond)
            {
                throw new Exception("Max clock skew reached.");
            }
        }

        private void ValidateCertificateId(Org.BouncyCastle.X509.X509Certificate issuerCert, Org.BouncyCastle.X509.X509Certificate eeCert, CertificateID certificateId)
        {


            // Rebuilds the expected ID with SHA-1 from the issuer and the certificate's serial
            // number. It then compares the serial number and the issuer-name hash with the ID in
            // the response.
            CertificateID id = new CertificateID(CertificateID.HashSha1,
            issuerCert, eeCert.SerialNumber);
            if (!id.SerialNumber.Equals(certificateId.SerialNumber))
            {
                throw new Exception("ID certificado no válido como respuesta");
            }
            if (!Org.BouncyCastle.Utilities.Arrays.AreEqual(id.GetIssuerNameHash(),
                            certificateId.GetIssuerNameHash()))
            {
                throw new Exception("Emisor de certificado no válido como respuesta");
            }
        }


        private OcspReq GenerateOcspRequest(Org.BouncyCastle.X509.X509Certificate issuerCert, BigInteger serialNumber)
        {

            // SHA-1 CertID built from the issuer and the serial number; the same hash is used
            // again when checking the response ID.
            CertificateID id = new CertificateID(CertificateID.HashSha1, issuerCert, serialNumber);

            return GenerateOcspRequest(id);



        }

        private OcspReq GenerateOcspRequest(CertificateID id)
        {
            OcspReqGenerator ocspRequestGenerator = new OcspReqGenerator();
            // Builds an unsigned request for one certificate, with one non-critical extension
            // under the PkixOcsp OID whose value is a fixed byte array wrapped in two OCTET
            // STRINGs.
            ocspRequestGenerator.AddRequest(id);

            // to create the request Extension
            BigInteger nonce = BigInteger.ValueOf(new DateTime().Ticks);
            ArrayList extOids = new ArrayList();
            Hashtable extValues = new Hashtable();
            extOids.Add(OcspObjectIdentifiers.PkixOcsp);
            Asn1OctetString extValue = new DerOctetString(new DerOctetString(new byte[]
            { 1, 3, 6, 1, 5, 5, 7, 48, 1, 1 }));
            extValues.Add(OcspObjectIdentifiers.PkixOcsp, new Org.BouncyCastle.Asn1.X509.X509Extension(false, extValue));
            ocspRequestGenerator.SetRequestExtensions(new X509Extensions(extOids, extValues));
            return ocspRequestGenerator.Generate();
        }


    }
}
