/*
 * Obtains time-stamp tokens from a timestamping authority over HTTP and wraps them for CMS
 * signatures. There are two request paths. GetTimestamp, GetTimeStampToken and GetTSAResponse read
 * the URL and credentials from the timeStamp bean. GetTimestampTokenV2 and GetTSAResponseV2 read
 * the TimeStamping settings, which only initTSA fills, so initTSA must run before the V2 path.
 * valid fetches the authority's signing certificate through GetCertTimeStampTSA and checks it
 * against a trust list, recording the outcome in inActivo and the bean's DetalleEst.
 * getDateTimeTSA asks the same authority for its current time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.util;

using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Nist;

using CertUtil;
using TslUtil;

namespace AppFirmaCYLARIA
{
    public class ServiceTsa
    {
        /// <summary>
        /// False after construction; set by initTSA from its argument, set true by valid only after
        /// both checks pass, and reset to false by valid on any failure. No method in this class
        /// reads it.
        /// </summary>
        public bool inActivo;
        /// <summary>
        /// Attribute type placed first in the { type, SET { token } } sequence that GetTimestamp
        /// builds.
        /// </summary>
        public string ID_TIME_STAMP_TOKEN = "1.2.840.113549.1.9.16.2.14";
        /// <summary>
        /// Stays 0 until GetTimeStampToken succeeds; then holds the encoded token length plus 32.
        /// </summary>
        protected int tokSzEstimate;
        public TsaBean timeStamp { get; set; }
        public TimeStamping.TimestampSettings TimeStamping { get; set; }

        public ServiceTsa()
        {
            inActivo = false;
        }
        /// <summary>
        /// Copies the bean into the settings used only by the V2 path, with SHA-256 and a 2000 ms
        /// timeout (the V1 path uses 5000 ms). new Uri throws if pTsa.Url is null or not an
        /// absolute URI, leaving TimeStamping half set.
        /// </summary>
        public void initTSA(Boolean TSAactivo, TsaBean pTsa)
        {
            inActivo = TSAactivo;
            timeStamp = pTsa;
            TimeStamping = new TimeStamping.TimestampSettings();
            TimeStamping.HashAlgorithm = CertUtil.HashAlgorithm.SHA256;
            TimeStamping.ServerUrl = new Uri(pTsa.Url);
            TimeStamping.UserName = pTsa.User;
            TimeStamping.Password = pTsa.Password;
            TimeStamping.ServerTimeout = 2000;
        }

        /// <summary>
        /// Never throws for a failed check: it clears inActivo first, stores any exception's
        /// message in DetalleEst and leaves inActivo false. Callers must read inActivo and
        /// DetalleEst instead of catching. It makes a live timestamp request to the server.
        /// </summary>
        public void valid(TsaBean pTsa, TslXml tsldoc)
        {
            inActivo = false;
            timeStamp = pTsa;
            try
            {
                // GetCertTimeStampTSA performs a full timestamp round trip to get the signer
                // certificate, so network, parse and validation errors all land in the catch
                // below.
                System.Security.Cryptography.X509Certificates.X509Certificate2 tsaX509Cert = CertUtilService.getX509CertificateFromBouncyCastle(GetCertTimeStampTSA());
                if (tsaX509Cert == null)
                {
                    throw new FirmaException("Error TSA: No se pudo verificar el Certificado de la Autoridad de Sello de Tiempo");
                }
                string mensaje = "";
                // Only the boolean result is used; the out message is discarded.
                bool tsaValida = tsldoc.IsCertificateOneInTSL(tsaX509Cert, out mensaje);
                if (!tsaValida)
                {
                    throw new FirmaException("Error TSA: La Autoridad de Sello de Tiempo no pertence a la TSL");
                }
                inActivo = true;
                timeStamp.DetalleEst = "OK";
            }
            catch (Exception ex)
            {
                inActivo = false;
                timeStamp.DetalleEst = ex.Message;
            }
        }

        /// <summary>
        /// Returns 0 if no GetTimeStampToken call has succeeded on this instance.
        /// </summary>
        public int GetTokenSizeEstimate()
        {
            return this.tokSzEstimate;
        }

        /// <summary>
        /// Hashes the signature with SHA-256, requests a token for that digest and returns a vector
        /// with one attribute sequence: { ID_TIME_STAMP_TOKEN, SET { token } }, ready to add as
        /// unsigned attributes.
        /// </summary>
        public Asn1EncodableVector GetTimestamp(byte[] signature)
        {
            SHA256 sha = new SHA256Managed();
            byte[] tsImprint = sha.ComputeHash(signature);
            Asn1EncodableVector unauthAttributes = new Asn1EncodableVector();
            try
            {
                // The encoded token is one DER sequence. Reading a single object and casting it
                // gives that sequence; a non-sequence reply throws InvalidCastException.
                Asn1InputStream tempstream = new Asn1InputStream(new System.IO.MemoryStream(GetTimeStampToken(tsImprint)));
                Asn1EncodableVector v = new Asn1EncodableVector();
                v.Add(new DerObjectIdentifier(ID_TIME_STAMP_TOKEN));
                Asn1Sequence seq = (Asn1Sequence)tempstream.ReadObject();
                v.Add(new DerSet(seq));
                unauthAttributes.Add(new DerSequence(v));
            }
            catch
            {
                throw;
            }
            return unauthAttributes;
        }
        public byte[] GetTimeStampToken(byte[] imprint)
        {
            byte[] respBytes = null;
            // Setup the time stamp request
            TimeStampRequestGenerator tsqGenerator = new TimeStampRequestGenerator();
            // Asks the server to include its certificate in the token, which the response Validate
            // call then expects.
            tsqGenerator.SetCertReq(true);
            // Nonce is the clock ticks plus the millisecond tick count, so it changes between
            // calls; the server echoes it and Validate compares it.
            BigInteger nonce = BigInteger.ValueOf(DateTime.Now.Ticks + Environment.TickCount);
            // The algorithm is declared as SHA-256, so imprint must be a 32-byte SHA-256 digest,
            // as GetTimestamp supplies.
            TimeStampRequest request = tsqGenerator.Generate(NistObjectIdentifiers.IdSha256.Id, imprint, nonce);
            byte[] requestBytes = request.GetEncoded();

            // Call the communications layer
            respBytes = GetTSAResponse(requestBytes);

            // Handle the TSA response
            TimeStampResponse response = new TimeStampResponse(respBytes);
            // Validate
            response.Validate(request);
            // Check for errors
            PkiFailureInfo failure = response.GetFailInfo();
            // A missing failInfo counts as 0; any set failure bit makes value nonzero and aborts.
            int value = (failure == null) ? 0 : failure.IntValue;
            if (value != 0)
            {
                // The URL and the code are concatenated with no separator.
                throw new Exception("TSA invalido: " + timeStamp.Url + value);
            }

            // Extract just the time stamp token (removes communication status info)
            TimeStampToken tsToken = response.TimeStampToken;
            // A rejected response without failInfo still arrives here with no token, and its
            // status text goes into the message.
            if (tsToken == null)
            {
                throw new Exception("TSA Error: " + timeStamp.Url + response.GetStatusString());
            }
            TimeStampTokenInfo tsTokenInfo = tsToken.TimeStampInfo;
            byte[] encoded = tsToken.GetEncoded();

            // 32 bytes are added as margin over the actual token size; GetTokenSizeEstimate
            // returns this value.
            this.tokSzEstimate = encoded.Length + 32;

            return encoded;

        }
        /// <summary>
        /// Shared transport for GetTimeStampToken and GetCertTimeStampTSA. It POSTs the DER request
        /// and returns the raw reply bytes, decoded from base64 when the server says so. Being
        /// protected internal virtual, a subclass can replace the transport.
        /// </summary>
        protected internal virtual byte[] GetTSAResponse(byte[] requestBytes)
        {
            // Setup the web request 
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(timeStamp.Url);
            httpWebRequest.ContentLength = requestBytes.Length;
            // 5000 ms, independent of the ServerTimeout that initTSA sets.
            httpWebRequest.Timeout = 5000;
            httpWebRequest.ContentType = "application/timestamp-query";
            httpWebRequest.Method = "POST";

            //si existen usuario y pass
            if (timeStamp.User != null && !timeStamp.User.Equals(""))
            {
                string credentials = timeStamp.User + ":" + timeStamp.Password;
                // Encoding.Default is the system code page, so non-ASCII credentials depend on the
                // machine; the V2 path uses ASCII instead.
                credentials = Convert.ToBase64String(Encoding.Default.GetBytes(credentials));
                httpWebRequest.Headers["Authorization"] = string.Format("Basic {0}", credentials);
            }
            // Write request to server
            Stream outputStream = httpWebRequest.GetRequestStream();
            outputStream.Write(requestBytes, 0, requestBytes.Length);
            outputStream.Close();

            // GetResponse throws WebException for HTTP error statuses, so the check below only
            // rejects other non-200 replies that did not throw.
            HttpWebResponse webResp = (HttpWebResponse)httpWebRequest.GetResponse();

            if (webResp.StatusCode != HttpStatusCode.OK)
            {
                throw new IOException("TSA Error: " + (int)webResp.StatusCode);
            }

            // Read back the response
            Stream tsaInput = webResp.GetResponseStream();
            MemoryStream volatileData = new MemoryStream();
            byte[] buffer = new byte[1024];

            int bytesRead = 0;

            // Copies in 1024-byte chunks until Read returns 0 at the end of the body.
            while ((bytesRead = tsaInput.Read(buffer, 0, buffer.Length)) > 0)
            {
                volatileData.Write(buffer, 0, bytesRead);
            }

            tsaInput.Close();
            String encoding = webResp.ContentEncoding;
            webResp.Close();

            byte[] response = volatileData.ToArray();
            // When Content-Encoding equals base64 by Util.EqualsIgnoreCase, the body is ASCII
            // base64 text, so it is turned back into DER bytes.
            if (encoding != null && Util.EqualsIgnoreCase(encoding, "base64"))
            {
                response = Convert.FromBase64String(Encoding.ASCII.GetString(response));
            }
            return response;
        }

        /// <summary>
        /// Returns the authority's generation time in local time. It builds its own HTTP request
        /// rather than calling GetTSAResponse, so no base64 decoding happens here. Every failure
        /// throws, so the DateTime.Now initial value is never returned.
        /// </summary>
        public DateTime getDateTimeTSA()
        {
            DateTime fechaOrigen = DateTime.Now;
            //CALCULAMOS LA FECHA Y HORA DEL CUBO TSA
            TimeStampRequestGenerator timeStampRequestGenerator = new TimeStampRequestGenerator();
            // The imprint only needs SHA-256 length (32 bytes) because only the reply's time is
            // read; with the fixed nonce 100, Validate checks that the reply echoes 100. No
            // certificate is requested.
            TimeStampRequest timeStampRequest = timeStampRequestGenerator.Generate(TspAlgorithms.Sha256, new byte[32], BigInteger.ValueOf(100));
            byte[] encodedTimeStampRequest = timeStampRequest.GetEncoded();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(timeStamp.Url);
            httpWebRequest.Timeout = 5000;
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/timestamp-query";
            httpWebRequest.ContentLength = encodedTimeStampRequest.Length;

            //si existen usuario y pass
            if (timeStamp.User != null && !timeStamp.User.Equals(""))
            {
                string credentials = timeStamp.User + ":" + timeStamp.Password;
                credentials = Convert.ToBase64String(Encoding.Default.GetBytes(credentials));
                httpWebRequest.Headers["Authorization"] = string.Format("Basic {0}", credentials);
            }

            Stream requestStream = httpWebRequest.GetRequestStream();
            requestStream.Write(encodedTimeStampRequest, 0, encodedTimeStampRequest.Length);
            requestStream.Close();
            HttpWebResponse webResp = (HttpWebResponse)httpWebRequest.GetResponse();
            if (webResp.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("No se puede validar TSA:" + (int)webResp.StatusCode);
            }
            // The response is parsed straight from the stream instead of being copied into an
            // array first.
            Stream responseStream = new BufferedStream(webResp.GetResponseStream());
            TimeStampResponse timeStampResponse = new TimeStampResponse(responseStream);
            responseStream.Close();
            timeStampResponse.Validate(timeStampRequest);
            PkiFailureInfo failure = timeStampResponse.GetFailInfo();
            int value = (failure == null) ? 0 : failure.IntValue;
            if (value != 0)
            {
                throw new IOException("TSA Invalido'" + timeStamp.Url + "' response, code " + value);
            }

            // Extract just the time stamp token (removes communication status info)
            TimeStampToken timeStampToken = timeStampResponse.TimeStampToken;
            if (timeStampToken == null)
            {
                throw new IOException("TSA Error: " + timeStamp.Url + " : " + timeStampResponse.GetStatusString());
            }
            else
            {
                // GenTime is taken from the token in UTC and converted with the local time zone.
                fechaOrigen = timeStampToken.TimeStampInfo.GenTime.ToLocalTime();
            }
            return fechaOrigen;
        }

        /// <summary>
        /// Gets the authority's signing certificate. It requests a token with a certificate
        /// included, takes the first SignerInfo of the token's CMS data and looks up the
        /// certificate whose issuer and serial match its SignerID. Each First call throws
        /// InvalidOperationException if there is no signer or no matching certificate.
        /// </summary>
        public Org.BouncyCastle.X509.X509Certificate GetCertTimeStampTSA()
        {
            DateTime fechaOrigen = DateTime.Now;
            TimeStampRequestGenerator timeStampRequestGenerator = new TimeStampRequestGenerator();
            timeStampRequestGenerator.SetCertReq(true);
            BigInteger nonce = BigInteger.ValueOf(DateTime.Now.Ticks + Environment.TickCount);
            byte[] hashOriginal = new byte[32];
            TimeStampRequest timeStampRequest = timeStampRequestGenerator.Generate(NistObjectIdentifiers.IdSha256.Id, hashOriginal, nonce);
            byte[] encodedTimeStampRequest = timeStampRequest.GetEncoded();

            byte[] response = GetTSAResponse(encodedTimeStampRequest);
            // Handle the TSA response
            TimeStampResponse timeStampResponse = new TimeStampResponse(response);
            // Validate
            timeStampResponse.Validate(timeStampRequest);
            // Check for errors
            PkiFailureInfo failure = timeStampResponse.GetFailInfo();
            int value = (failure == null) ? 0 : failure.IntValue;
            if (value != 0)
            {
                throw new Exception("TSA invalido: " + timeStamp.Url + value);
            }

            // Extract just the time stamp token (removes communication status info)
            TimeStampToken timeStampToken = timeStampResponse.TimeStampToken;
            if (timeStampToken == null)
            {
                throw new Exception("TSA Error: " + timeStamp.Url + timeStampResponse.GetStatusString());
            }
            TimeStampTokenInfo tsTokenInfo = timeStampToken.TimeStampInfo;

            CmsSignedData signeddata = timeStampToken.ToCmsSignedData();
            SignerInformationStore signers = signeddata.GetSignerInfos();
            SignerInformation signer = signers.GetSigners().Cast<SignerInformation>().First();
            SignerID signerid = signer.SignerID;
            // Collection is the store type name that the BouncyCastle API takes here.
            IX509Store store = timeStampToken.GetCertificates("Collection");
            var matches = store.GetMatches(signerid);
            return matches.Cast<Org.BouncyCastle.X509.X509Certificate>().First();
        }
        /// <summary>
        /// V2 request built from TimeStamping rather than the bean. It returns only the encoded
        /// token and does not update tokSzEstimate.
        /// </summary>
        public byte[] GetTimestampTokenV2(byte[] imprint)
        {
            byte[] tsaResponse;
            try
            {
                // The enum name is resolved as a friendly name by Oid; for example SHA256 gives
                // 2.16.840.1.101.3.4.2.1.
                string oidStr = new Oid(TimeStamping.HashAlgorithm.ToString()).Value;

                TimeStampRequestGenerator timeStampRequestGenerator = new TimeStampRequestGenerator();
                timeStampRequestGenerator.SetCertReq(true);

                // A policy is requested only when one is configured; Validate then checks the
                // token against it.
                if (TimeStamping.PolicyOid != null)
                    timeStampRequestGenerator.SetReqPolicy(TimeStamping.PolicyOid.Value.ToString());

                TimeStampRequest timeStampRequest;
                // Without a nonce the request carries none, so the reply is matched only by
                // imprint and the other request fields.
                if (TimeStamping.UseNonce)
                {
                    BigInteger nonce = BigInteger.ValueOf(Environment.TickCount + DateTime.Now.Ticks);
                    timeStampRequest = timeStampRequestGenerator.Generate(oidStr, imprint, nonce);
                }
                else
                {
                    timeStampRequest = timeStampRequestGenerator.Generate(oidStr, imprint);
                }

                TimeStampResponse timeStampResponse = new TimeStampResponse(GetTSAResponseV2(timeStampRequest.GetEncoded()));
                timeStampResponse.Validate(timeStampRequest);
                // Any present failInfo counts as an error here, even one with no bits set, unlike
                // the value check in the V1 path.
                bool timeStampResponseHasError = timeStampResponse.GetFailInfo() != null;
                if (timeStampResponseHasError)
                {
                    throw new System.Exception("TSA Error: " + TimeStamping.ServerUrl + timeStampResponse.GetStatusString());
                }
                TimeStampToken timeStampToken = timeStampResponse.TimeStampToken;
                if (timeStampToken == null)
                    throw new System.Exception("TSA Error: " + TimeStamping.ServerUrl + timeStampResponse.GetStatusString());
                tsaResponse = timeStampToken.GetEncoded();
            }
            catch
            {
                throw;
            }
            return tsaResponse;
        }
        /// <summary>
        /// Transport for the V2 path. It uses ServerTimeout, ASCII Basic credentials and an
        /// optional client certificate for the TLS connection. It relies on GetResponse throwing
        /// for HTTP errors and never decodes base64.
        /// </summary>
        private Byte[] GetTSAResponseV2(byte[] requestBytes)
        {
            byte[] tsaResp;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(TimeStamping.ServerUrl);
                httpWebRequest.Timeout = TimeStamping.ServerTimeout;
                httpWebRequest.ContentType = "application/timestamp-query";
                httpWebRequest.Method = "POST";
                if (!String.IsNullOrEmpty(TimeStamping.UserName))
                {
                    string encodedHeader = Convert.ToBase64String(
                        Encoding.ASCII.GetBytes(TimeStamping.UserName + ":" + TimeStamping.Password));
                    httpWebRequest.Headers.Add("Authorization", "Basic " + encodedHeader);
                }

                if (TimeStamping.AuthenticationCertificate != null)
                {
                    httpWebRequest.ClientCertificates.Add(TimeStamping.AuthenticationCertificate);
                }

                httpWebRequest.ContentLength = requestBytes.Length;

                Stream reqStream = httpWebRequest.GetRequestStream();
                reqStream.Write(requestBytes, 0, requestBytes.Length);
                reqStream.Close();

                WebResponse webResp = httpWebRequest.GetResponse();
                Stream respStream = webResp.GetResponseStream();

                int bytesRead;
                byte[] buffer = new byte[4096];

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    do
                    {
                        // The do/while also writes the final zero-length read, which adds nothing.
                        bytesRead = respStream.Read(buffer, 0, buffer.Length);
                        memoryStream.Write(buffer, 0, bytesRead);
                    } while (bytesRead != 0);
                    tsaResp = memoryStream.ToArray();
                }

                webResp.Close();
            }
            catch
            {
                throw;
            }
            return tsaResp;
        }

        /// <summary>
        /// Selects the hash implementation from the enum and hashes msg. For any value other than
        /// the four handled, ha stays null and the call throws NullReferenceException.
        /// </summary>
        public Byte[] ComputeHash(byte[] msg, CertUtil.HashAlgorithm hashAlgorithm)
        {
            try
            {
                System.Security.Cryptography.HashAlgorithm ha = null;
                if (hashAlgorithm == CertUtil.HashAlgorithm.SHA1)
                {
                    ha = new SHA1CryptoServiceProvider();
                }
                if (hashAlgorithm == CertUtil.HashAlgorithm.SHA256)
                {
                    ha = new SHA256Managed();
                }
                if (hashAlgorithm == CertUtil.HashAlgorithm.SHA384)
                {
                    ha = new SHA384Managed();
                }
                if (hashAlgorithm == CertUtil.HashAlgorithm.SHA512)
                {
                    ha = new SHA512Managed();
                }
                return ha.ComputeHash(msg);
            }
            catch
            {
                throw;
            }
        }
    }
}
