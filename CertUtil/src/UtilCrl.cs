/*
 * Checks whether a certificate, or any certificate in its chain, is listed on a CRL, and keeps
 * downloaded CRLs as files in a cache directory. For each certificate, the CRL URLs come from the
 * distribution-points extension. A cached file named after the thumbprint is tried first; on a
 * miss the CRL is downloaded through the URL service and read again. Every CRL read is
 * signature-checked with the issuer's public key, which is found by building an X509Chain. A CRL
 * that cannot be read or verified counts the same as a revoked certificate. Results come back as a
 * bool, with a Spanish message in an out parameter.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using LogUtil;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using UrlUtil;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using System.IO;

namespace CertUtil
{
    public class UtilCrl
    {
        private const string CERT_CRL_EXTENSION = "2.5.29.31";
        /// <summary>
        /// Cache directory prefix. File paths are built by plain string concatenation, so it must
        /// end with a directory separator.
        /// </summary>
        private string _rutaCache;
        public string rutaCache
        {
            get { return _rutaCache; }
            set { _rutaCache = value; }
        }
        /// <summary>
        /// Logger named after this class; cache hits, downloads and CRL read failures are reported
        /// through it.
        /// </summary>
        public Log log = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
        /// <summary>
        /// Construimos el objeto para Usar utiles para CRL
        /// </summary>
        /// <param name="pRutaChache">Ruta de Cache</param>
        public UtilCrl(string pRutaChache)
        {
            rutaCache = pRutaChache;
        }


        public bool IsCertificatesInCrl(X509Certificate2 cert, out string mensaje)
        {
            bool result = false;
            mensaje = "OK";

            //Certificado
            try
            {

                string revocado;
                X509Chain chain = X509Chain.Create();
                // Each chain element, from the certificate itself up to the root, is checked in
                // turn. The loop stops at the first one reported as revoked or unverifiable, so
                // mensaje holds that element's message, or the last element's when none fails. Any
                // exception is reported as a failure (true).
                chain.Build(cert);

                foreach (X509ChainElement el in chain.ChainElements)
                {
                    result = IsCertificateInCrl(el.Certificate, out revocado);
                    mensaje = revocado;
                    if (result)
                        break;
                }
            }
            catch
            {
                mensaje = "ERROR en CRL: No se pudo validar datos";
                result = true;
            }
            return result;

        }

        public bool IsCertificateInCrl(X509Certificate2 cert, out string mensaje)
        {

            // true means revoked or not verifiable. With no CRL URL the result is false and the
            // message stays "No Existe CRL". A true result, from revocation or from a missing CRL,
            // is overwritten by the next URL; the first URL that gives false ends the loop. So
            // true survives only when every URL fails or revokes.
            bool result = false;
            Org.BouncyCastle.X509.X509Certificate issuerCert = null;
            Org.BouncyCastle.X509.X509Crl crl = null;

            try
            {
                mensaje = "No Existe CRL";

                //Obtenemos URL CRL
                string downloadCrl;
                List<string> lstCrl = GetCrlUrl(cert);
                if (lstCrl != null && lstCrl.Count > 0)
                {
                    //Obtenemos el Certificado, El Emisor y su PK
                    foreach (string CrlUrl in lstCrl)
                    {
                        AsymmetricKeyParameter pk = null;
                        // The issuer lookup does not depend on the URL but runs once per URL.
                        // Without an issuer, pk stays null and getCrlFromCache returns null for
                        // every CRL.
                        issuerCert = this.getCertificateFromIssuer(cert);

                        if (issuerCert != null)
                            pk = issuerCert.GetPublicKey();

                        // Constructing the Uri throws on a malformed URL, which the outer catch
                        // reports as an error with result true.
                        System.Uri crldpUri = new System.Uri(CrlUrl);

                        //Preparamos el archivo local

                        string fileName = cert.Thumbprint.Replace("/", "_").Trim() + ".crl";

                        //Buscamos en el cache
                        log.SetMensajeLog("Verificamos si CRL esta en el cache: " + cert.SubjectName, false);
                        // The cache file name comes from the certificate's thumbprint, so all URLs
                        // of one certificate share one file, and a download for a later URL
                        // replaces the earlier one. The cached copy is read with validate true, so
                        // a copy past its NextUpdate counts as a miss.
                        crl = getCrlFromCache(fileName, out mensaje, pk, true);

                        //Descargamos el CRL sino esta en cache
                        downloadCrl = "ERROR";
                        if (crl == null)
                        {
                            log.SetMensajeLog("Descargando CRL : " + CrlUrl, false);
                            // A freshly downloaded CRL is read with validate false: an expired
                            // NextUpdate is only logged, but the signature check still applies.
                            downloadCrl = getCrlWebToCache(CrlUrl, fileName);

                            if (downloadCrl == "OK")
                                crl = getCrlFromCache(fileName, out mensaje, pk, false);
                            else
                                mensaje = downloadCrl;


                        }
                        if (crl != null)
                        {

                            //Verificamos que este revocado
                            Org.BouncyCastle.X509.X509Certificate bouncyCert = DotNetUtilities.FromX509Certificate(cert);
                            // Looks the certificate up among the CRL's revoked entries.
                            result = crl.IsRevoked(bouncyCert);

                            if (result)
                            {
                                mensaje = "Certificado Revocado";
                            }
                        }
                        else
                        {
                            // Having no usable CRL for this URL is a failure, reported the same
                            // way as a revocation.
                            result = true;
                        }


                        if (result == false)
                        {
                            break;
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                mensaje = "ERROR en CRL: " + ex.Message;
                result = true;
            }

            return result;

        }

        private string GetBaseCrlUrl(X509Certificate2 cert)
        {
            try
            {
                // Requires exactly one distribution-points extension. Otherwise, or on any parse
                // error, the result is null.
                return cert.Extensions.Cast<X509Extension>()
                                        .Where(extension => extension.Oid.Value.Equals(CERT_CRL_EXTENSION))
                                        .Select(extension => GetCrlUrlFromExtension(extension))
                                        .Single();
            }
            catch
            {
                return null;
            }
        }
        public string GetCrlUrlFromExtension(X509Extension extension)
        {
            try
            {
                AsnEncodedData asndata = new AsnEncodedData(extension.Oid, extension.RawData);
                // Format(false) renders the extension as single-line text. The URL is cut from the
                // first "http" to the end of the first ".crl". If either marker is missing,
                // Substring throws and the result is null.
                string extensionString = asndata.Format(false);

                int indexOf = extensionString.IndexOf("http");
                int inLast = extensionString.IndexOf(".crl") + 4;
                return extensionString.Substring(indexOf, inLast - indexOf);
            }
            catch
            {
                return null;
            }

        }

        public string[] GetCrlDistributionPoints(X509Certificate2 certificate)
        {
            string[] crlUrls = new string[0];

            var ext = certificate
                .Extensions
                .Cast<X509Extension>()
                .FirstOrDefault(e => e.Oid.Value == CERT_CRL_EXTENSION);

            // Extensions shorter than 11 bytes are treated as carrying no URL.
            if (ext == null || ext.RawData == null || ext.RawData.Length < 11)
                return crlUrls;

            // Scans the raw DER bytes for 0x86, the context tag of a URI GeneralName, instead of
            // decoding the structure. The first search starts at byte 8, and -2 means no marker
            // has been seen yet. Each URL runs from two bytes after one marker (skipping tag and
            // length) up to the next marker, and the last one runs to the end of RawData. Example:
            // markers at 10 and 40 in 70 bytes give bytes 12–39 and 42–69.
            var offset = -2;

            var urlList = new List<string>();
            while (offset != -1 && ext.RawData.Length > offset + 1)
            {
                var newOffset = IndexOf(ext.RawData, 0x86, offset == -2 ? 8 : offset + 1);
                if (newOffset == -1)
                {
                    if (offset >= 0)
                    {
                        var urlStr = System.Text.Encoding.UTF8.GetString(ext.RawData, offset + 2, ext.RawData.Length - (offset + 2));
                        urlList.Add(urlStr);
                    }
                    break;
                }
                if (offset >= 0 && newOffset > offset)
                {
                    var urlStr = System.Text.Encoding.UTF8.GetString(ext.RawData, offset + 2, newOffset - (offset + 2));
                    urlList.Add(urlStr);
                }
                offset = newOffset;
            }
            return urlList.ToArray();
        }

        public List<string> GetCrlUrl(X509Certificate2 certificate)
        {
            List<String> results = new List<string>();

            try
            {
                var ext = certificate
                .Extensions
                .Cast<X509Extension>()
                .FirstOrDefault(e => e.Oid.Value == CERT_CRL_EXTENSION);




                if (ext == null || ext.RawData == null || ext.RawData.Length < 11)
                    return results;

                // Uses the length byte after each 0x86 marker instead of the next marker. Example:
                // a marker at 20 followed by 0x1A yields the 26 bytes 22–47 as one URL. Only
                // single-byte lengths are read, and a URL is kept only when its length is non-zero
                // and passes the bound check against RawData.
                var offset = -2;
                while (offset != -1 && ext.RawData.Length > offset + 1)
                {
                    var newOffset = IndexOf(ext.RawData, 0x86, offset == -2 ? 8 : offset + 1);
                    int totalLen = 0;
                    if (newOffset > 0 && newOffset < ext.RawData.Length)
                    {
                        totalLen = ext.RawData[newOffset + 1];
                        if (totalLen > 0 && totalLen + newOffset <= ext.RawData.Length)
                        {
                            var urlStr = System.Text.Encoding.UTF8.GetString(ext.RawData, newOffset + 2, totalLen);
                            results.Add(urlStr);
                        }

                    }
                    // When no further marker is found, newOffset is -1, which ends the loop.
                    offset = newOffset;
                }
            }
            catch
            {
                // Any exception discards the URLs already found and returns an empty list.
                results = new List<string>();
            }
            return results;
        }


        /// <summary>
        /// Linear search for a byte from start. Returns -1 when the byte is absent or start is past
        /// the end.
        /// </summary>
        private static int IndexOf(byte[] instance, byte item, int start)
        {
            for (int index = start, len = instance.Length; index < len; ++index)
            {
                if (instance[index] == item)
                    return index;
            }
            return -1;
        }

        public string getCrlWebToCache(string url, string fileName)
        {
            string result = "OK";
            // Downloads into the same cache path that getCrlFromCache reads, and returns "OK" on
            // success. ldap URLs are not fetched and return an error text. A URL with any other
            // scheme downloads nothing but still returns "OK".
            string sPath = this.rutaCache + fileName;
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("ftp://"))
                {
                    UrlService.downloadFile(url, sPath);
                }

                else if (url.StartsWith("ldap://"))
                {

                    result = "Error en acceder a :" + url;
                }
            }
            catch (UrlException ex)
            {
                // UrlException messages are passed through as the result text; other exceptions
                // become a generic message naming the URL.
                result = ex.Message;
            }
            catch
            {
                result = "Error en acceder a :" + url;
            }

            return result;
        }

        public Org.BouncyCastle.X509.X509Crl getCrlFromCache(string fileName, out string mensaje, AsymmetricKeyParameter pubKeyIssuer, bool validate)
        {
            byte[] result = null;
            Org.BouncyCastle.X509.X509Crl x509Crl = null;


            string filePath = this.rutaCache + fileName;
            mensaje = "OK";
            try
            {
                // The whole file is read into memory with a single Read call.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    result = new byte[fs.Length];
                    fs.Read(result, 0, (int)fs.Length);
                }

                X509CrlParser crlpar = new X509CrlParser();
                x509Crl = crlpar.ReadCrl(result);

                // Si no hay error verificamos con la cert del emisor; sin ella la CRL no es valida
                if (pubKeyIssuer != null)
                    x509Crl.Verify(pubKeyIssuer);
                else
                    throw new CryptographicException("No se encontro el emisor de la CRL");

                // NextUpdate.Value throws when the CRL has no next-update time, which lands in the
                // catch and yields null. The comparison uses UTC.
                DateTime nextUpdate = x509Crl.NextUpdate.Value;
                if (nextUpdate < DateTime.UtcNow)
                {
                    // With validate false, an out-of-date CRL is still returned and only logged.
                    if (validate)
                    {
                        x509Crl = null;
                        mensaje = "La CRL no es valida";
                    }
                    log.SetMensajeLog("La fecha de la CRL no es valida.", true);
                }
            }
            catch (Exception)
            {
                // A missing file, a parse error, a missing issuer key or a bad signature all end
                // here with null.
                x509Crl = null;
                mensaje = "No se pude leer el archivo CRL";
                log.SetMensajeLog("No se pude leer el archivo CRL.", true);
            }

            return x509Crl;

        }


        public Org.BouncyCastle.X509.X509Certificate getCertificateFromIssuer(X509Certificate2 certificate)
        {
            X509Certificate2 issuerCert = null;
            Org.BouncyCastle.X509.X509Certificate bouncyIssuerCert = null;
            X509Chain chain = X509Chain.Create();
            // Same chain search as CertUtilService.getX509CertificateFromIssuer, returning the
            // BouncyCastle form or null.
            chain.Build(certificate);

            foreach (X509ChainElement el in chain.ChainElements)
            {
                if (el.Certificate.Subject == certificate.Issuer)
                {
                    issuerCert = el.Certificate;
                    bouncyIssuerCert = DotNetUtilities.FromX509Certificate(issuerCert);
                    break;
                }
            }
            return bouncyIssuerCert;
        }
    }
}
