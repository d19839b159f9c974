/*
 * Loads a signed ETSI trust service list, keeps it in a local file cache, and answers whether
 * certificates belong to the listed services. initXml drives the flow: it uses the cached copy
 * unless its NextUpdate time has passed, otherwise downloads into the cache and rereads it. Either
 * way it hands the bytes to cargaXml, which verifies the XML signature before flattening every
 * provider service into listProvider. activo, listProvider and Mensaje are shared state: success
 * sets activo and fills the list, while a failure clears both and leaves the reason in Mensaje.
 * Lookups match certificates by thumbprint against the list entries, and those that check activo
 * refuse to run before a successful load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Security.Cryptography;
using System.IO;

using LogUtil;
using UrlUtil;


namespace TslUtil
{
    public class TslXml
    {
        /// <summary>
        /// Becomes true only when cargaXml has built a non-empty provider list from a
        /// signature-checked document. The failure paths in initXml and cargaXml reset it to false.
        /// </summary>
        private bool _activo;
        private string _Subject;
        private string _UrlTsl;
        private X509Certificate2 _certSubject;
        /// <summary>
        /// Holds one entry per TSPService element, not per provider. It is set to null whenever a
        /// load fails, so readers check activo first.
        /// </summary>
        private List<TslStruct> _listProvider;
        /// <summary>
        /// Prefixed verbatim to cache file names, so it must end with a path separator. The
        /// parameterless constructor leaves it empty, which resolves files against the current
        /// directory.
        /// </summary>
        private string _rutaCache;
        /// <summary>
        /// Last error text. The validation steps write it, cargaXml turns it into its exception
        /// message, and verifyValidTsl copies it out.
        /// </summary>
        private string _Mensaje;
        /// <summary>
        /// Logger named after the declaring type, which reflection resolves when the field
        /// initializer runs.
        /// </summary>
        LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString());

        public bool activo
        {
            get { return _activo; }
            set { _activo = value; }
        }
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }
        public string UrlTsl
        {
            get { return _UrlTsl; }
            set { _UrlTsl = value; }
        }
        public X509Certificate2 certSubject
        {
            get { return _certSubject; }
            set { _certSubject = value; }
        }
        public List<TslStruct> listProvider
        {
            get { return _listProvider; }
            set { _listProvider = value; }
        }
        public string rutaCache
        {
            get { return _rutaCache; }
            set { _rutaCache = value; }
        }
        public string Mensaje
        {
            get { return _Mensaje; }
            set { _Mensaje = value; }
        }

        public TslXml()
        {
            // The algorithm must be registered before any CheckSignature call, so both
            // constructors do it first.
            this.Register();
            listProvider = new List<TslStruct>();
            certSubject = null;
            this.Mensaje = null;
            this.activo = false;
            rutaCache = "";
        }
        public TslXml(string pRutaCache)
        {
            this.Register();
            listProvider = new List<TslStruct>();
            certSubject = null;
            this.Mensaje = null;
            this.activo = false;
            rutaCache = pRutaCache;
        }

        /// <summary>
        /// Maps the XML-DSig rsa-sha256 algorithm URI to RSAPKCS1SHA256SignatureDescription in
        /// CryptoConfig, so SignedXml can verify lists signed with RSA and SHA-256. The mapping is
        /// process-wide, so each new instance sets the same mapping again.
        /// </summary>
        private void Register()
        {
            System.Security.Cryptography.CryptoConfig.AddAlgorithm(typeof(RSAPKCS1SHA256SignatureDescription), new string[] { "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256" });
        }

        /// <summary>
        /// Loads the list for urlTsl and reports through state instead of throwing. Success sets
        /// activo to true; failure leaves activo false, listProvider null and the reason in
        /// Mensaje.
        /// </summary>
        public void initXml(string urlTsl)
        {
            try
            {
                UrlTsl = urlTsl;
                Uri uri = new Uri(urlTsl);
                // The cache name is the host plus the path with slashes turned into underscores:
                // host h and path /a/b.xml give h_a_b.xml. Query and port are not part of it, so
                // URLs that differ only there share one cache file.
                string fileName = uri.Host + uri.AbsolutePath.Replace("/", "_");
                string mensaje;
                // With validate set, the cached copy counts only while its NextUpdate has not
                // passed. A missing, malformed or expired file yields null.
                byte[] rawTsl = getTslFromCache(fileName, out mensaje, true);
                if (rawTsl != null)
                {
                       log.SetMensajeLog("init cargarxmlTSL archivo local", false);
                    cargaXml(rawTsl);
                       log.SetMensajeLog("end cargarxmlTSL archivo local", false);
                }
                // Reached when there was no usable cache and also when the cached bytes failed
                // signature or format checks in cargaXml, so a rejected cache file is replaced by
                // a fresh download.
                if (!activo)
                {
                       log.SetMensajeLog("init descargar tsl from web:"+urlTsl, false);

                    // download
                    log.SetMensajeLog("init getTslWebToCache", false);
                    string error = getTslWebToCache(urlTsl, fileName);
                    log.SetMensajeLog("end getTslWebToCache", false);

                    log.SetMensajeLog("init getTslFromCache", false);
                    // The fresh copy is reread without the NextUpdate check, so a downloaded list
                    // is loaded even if its NextUpdate has already passed.
                    rawTsl = getTslFromCache(fileName, out mensaje, false);
                    log.SetMensajeLog("end getTslFromCache", false);
                       log.SetMensajeLog("end descargar tsl from web:"+urlTsl, false);

                    if (rawTsl == null)
                        throw new TslException(error == "OK" ? "No se puede obtener la TSL" : error);
                    cargaXml(rawTsl);
                }
            }

            catch (Exception e)
            {
                
                // Only exceptions from this method's own steps land here. cargaXml catches its own
                // failures and sets the same state itself.
                listProvider = null;
                this.activo = false;
                this.Mensaje = e.Message;
            }
        }

        /// <summary>
        /// Parses and verifies the raw list, then rebuilds listProvider from scratch. Every failure
        /// is reported through activo, listProvider, certSubject and Mensaje instead of being
        /// thrown.
        /// </summary>
        private void cargaXml(byte[] rgRawTsl)
        {
            try
            {
                listProvider = new List<TslStruct>();
                certSubject = null;
                XmlDocument receipt = new XmlDocument();
                // A null resolver keeps the parser from fetching external DTDs or entities.
                receipt.XmlResolver = null;
                using (MemoryStream stream = new MemoryStream(rgRawTsl))
                {
                    // Whitespace must be preserved before loading, or the canonicalized content
                    // differs from what was signed and CheckSignature fails.
                    receipt.PreserveWhitespace = true;
                    receipt.Load(stream);
                }

                bool tsl_valido = false;
                tsl_valido = ValidateXml(receipt);

                // ValidateXml has already put the failure reason in Mensaje, which becomes this
                // exception's message.
                if (!tsl_valido)
                    throw new TslException(Mensaje);
                try
                {
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(receipt.NameTable);
                    nsmgr.AddNamespace("tsl", "http://uri.etsi.org/02231/v2#");
                    // Matches providers at any depth in the tsl namespace. Each service of each
                    // provider becomes its own TslStruct.
                    XmlNodeList TspInfo = receipt.SelectNodes("//tsl:TrustServiceProvider", nsmgr);
                    foreach (XmlNode node in TspInfo)
                    {
                        XmlNodeList tspServiceInfo = node.SelectNodes("tsl:TSPServices/tsl:TSPService", nsmgr);
                        foreach (XmlNode srv in tspServiceInfo)
                        {
                            TslStruct tsl = new TslStruct();
                            XmlNode tspInfo = node.SelectSingleNode("tsl:TSPInformation", nsmgr);
                            // This lookup sits outside the per-service try. A provider without
                            // TSPInformation or TSPName throws NullReferenceException, and the
                            // whole load is rejected as an invalid format.
                            tsl.TSPName = tspInfo.SelectSingleNode("tsl:TSPName[1]", nsmgr).InnerText.Trim();
                            // A service lacking ServiceInformation or ServiceName throws inside
                            // this try and is caught below, so only that service is skipped.
                            try
                            {
                                XmlNode tspServInfo = srv.SelectSingleNode("tsl:ServiceInformation", nsmgr);
                                tsl.ServiceName = tspServInfo.SelectSingleNode("tsl:ServiceName/tsl:Name[1]", nsmgr).InnerText.Trim();
                                XmlNode tspServDigId = tspServInfo.SelectSingleNode("tsl:ServiceDigitalIdentity/tsl:DigitalId/tsl:X509Certificate", nsmgr);
                                // The first attempt reads the element as base64 of text-form
                                // certificate data and passes that text's ASCII bytes to the
                                // constructor. If that throws, the element is decoded straight to
                                // certificate bytes. If that also fails, or the element is absent,
                                // the entry keeps a null certificate and an empty thumbprint.
                                try
                                {
                                    string base64 = Base64Decode(tspServDigId.InnerText.Trim());
                                    tsl.ServiceCert = new X509Certificate2(Encoding.ASCII.GetBytes(base64));
                                    tsl.Thumbprint = tsl.ServiceCert.Thumbprint;
                                }
                                catch
                                {
                                    try
                                    {
                                        tsl.ServiceCert = new X509Certificate2(Convert.FromBase64String(tspServDigId.InnerText.Trim()));
                                        tsl.Thumbprint = tsl.ServiceCert.Thumbprint;

                                    }
                                    catch
                                    {
                                        tsl.ServiceCert = null;
                                        tsl.Thumbprint = "";
                                    }

                                }
                                // The null-conditional operators give null dates when no
                                // certificate was read.
                                tsl.notBefore = tsl.ServiceCert?.NotBefore.ToString();
                                tsl.notAfter = tsl.ServiceCert?.NotAfter.ToString();
                                try
                                {
                                    tsl.SubjectName = tspServInfo.SelectSingleNode("tsl:ServiceDigitalIdentity/tsl:DigitalId/tsl:X509SubjectName", nsmgr).InnerText.Trim();
                                }
                                catch
                                {
                                    tsl.SubjectName = "";
                                }
                                // Only the first postal address is used. If the address node is
                                // missing, each field lookup below throws and falls back to an
                                // empty string.
                                XmlNode tspAddress = node.SelectSingleNode("tsl:TSPInformation/tsl:TSPAddress/tsl:PostalAddresses/tsl:PostalAddress[1]", nsmgr);
                                try
                                {
                                    tsl.streetAddress = tspAddress.SelectSingleNode("tsl:StreetAddress", nsmgr).InnerText;
                                }
                                catch
                                {
                                    tsl.streetAddress = "";
                                }
                                try
                                {
                                    tsl.locality = tspAddress.SelectSingleNode("tsl:Locality", nsmgr).InnerText;
                                }
                                catch
                                {
                                    tsl.locality = "";
                                }
                                try
                                {
                                    tsl.stateOrProvince = tspAddress.SelectSingleNode("tsl:StateOrProvince", nsmgr).InnerText;
                                }
                                catch
                                {
                                    tsl.stateOrProvince = "";
                                }
                                try
                                {
                                    tsl.postalCode = tspAddress.SelectSingleNode("tsl:PostalCode", nsmgr).InnerText;
                                }
                                catch
                                {
                                    tsl.postalCode = "";
                                }
                                try
                                {
                                    tsl.countryName = tspAddress.SelectSingleNode("tsl:CountryName", nsmgr).InnerText;
                                }
                                catch
                                {
                                    tsl.countryName = "";
                                }

                                // URI[1] and URI[2] select the first two electronic addresses by
                                // position. Missing ones become empty strings.
                                XmlNode tspEAddress = node.SelectSingleNode("tsl:TSPInformation/tsl:TSPAddress/tsl:ElectronicAddress", nsmgr);
                                try
                                {
                                    tsl.electronicAdress1 = tspEAddress.SelectSingleNode("tsl:URI[1]", nsmgr).InnerText;
                                }
                                catch
                                {
                                    tsl.electronicAdress1 = "";
                                }
                                try
                                {
                                    tsl.electronicAdress2 = tspEAddress.SelectSingleNode("tsl:URI[2]", nsmgr).InnerText;
                                }
                                catch
                                {
                                    tsl.electronicAdress2 = "";
                                }

                            }
                            catch (Exception ex2)
                            {
                                // Drops this service only, and the loop moves on to the next one.
                                tsl = null;
                            }
                            if (tsl != null)
                            {
                                listProvider.Add(tsl);
                            }
                        }

                    }
                }
                catch
                {
                    // Any error escaping the per-service handling, such as a missing TSPName, is
                    // reported with this single format message.
                    throw new TslException("El formato de la TSL no valido");
                }
                // A signed list with no readable service is still rejected, so activo never
                // becomes true with an empty list.
                if (listProvider.Count > 0)
                    activo = true;
                else
                    throw new TslException("El formato de la TSL no valido");

            }
            catch (Exception e)
            {
                // After any failure the list is null rather than empty, and the verified signer is
                // forgotten.
                listProvider = null;
                certSubject = null;
                this.activo = false;
                this.Mensaje = e.Message;
                log.SetMensajeLog(e.Message, true);
            }

        }

        /// <summary>
        /// Reads the whole cache file into memory. mensaje is OK on success. The method returns
        /// null with a message when the file cannot be opened or parsed, or, with validate set,
        /// when verifyValidTsl rejects it; in that case verifyValidTsl's reason is replaced by a
        /// fixed text.
        /// </summary>
        public byte[] getTslFromCache(string fileName, out string mensaje, bool validate)
        {
            byte[] rawTsl = null;
            string fullfileName = rutaCache + fileName;
            mensaje = "OK";
            try
            {
                using (FileStream st = new FileStream(fullfileName, FileMode.Open, FileAccess.Read))
                {
                    rawTsl = new byte[st.Length];
                    st.Read(rawTsl, 0, (int)st.Length);
                }
                if (validate)
                {
                    if (!verifyValidTsl(rawTsl, out mensaje))
                    {
                        mensaje = "La CRL no es valida";
                        rawTsl = null;
                    }
                }

            }
            catch
            {
                rawTsl = null;
                mensaje = "No se pude leer el archivo CRL";
            }
            return rawTsl;
        }


        /// <summary>
        /// Downloads url into the cache file and returns OK or an error text rather than throwing.
        /// Only http, https and ftp URLs are fetched; ldap gets an error, and any other scheme does
        /// nothing and still returns OK.
        /// </summary>
        public string getTslWebToCache(string url, string fileName)
        {
            // procedimiento para obtener el archivo de la TSL via web URL no LDAP
            // actualiza la informacion en cache
            string error = "OK";
            string fullfileName = rutaCache + fileName;
            log.SetMensajeLog("Inicio Descarga TSL:" + url, false);
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("ftp://"))
                {
                    UrlUtil.UrlService.downloadFile(url, fullfileName);
                }
                else
                    if (url.StartsWith("ldap://"))
                    {
                        error = "Error en acceder a :" + url;
                    }
            }
            catch (UrlUtil.UrlException eu)
            {
                // UrlException messages are passed through as they are. Other exceptions are
                // replaced by a generic access message naming the URL.
                log.SetMensajeLog(eu.Message + " : " + url, true);
                error = eu.Message;
            }
            catch (System.Exception ex)
            {
                log.SetMensajeLog(ex.Message + " : " + url, true);
                error = "Error en acceder a :" + url;
            }
            log.SetMensajeLog("Fin Descarga TSL:" + url, false);
            return error;
        }

        /// <summary>
        /// Checks freshness only, not the signature. Null bytes fail, and a document without
        /// SchemeInformation/NextUpdate passes. One whose NextUpdate dateTime is missing,
        /// unparsable or not in the future fails with the reason from validateNexUpdate. Malformed
        /// XML makes Load throw to the caller.
        /// </summary>
        public bool verifyValidTsl(byte[] rgRawTsl, out string mensaje)
        {
            bool ret = false;
            mensaje = "OK";
            if (rgRawTsl != null)
            {
                ret = true;
                // una TSL en cache cuya siguiente actualizacion ya paso se vuelve a descargar
                XmlDocument receipt = new XmlDocument();
                receipt.XmlResolver = null;
                using (MemoryStream stream = new MemoryStream(rgRawTsl))
                {
                    receipt.Load(stream);
                }
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(receipt.NameTable);
                nsmgr.AddNamespace("tsl", "http://uri.etsi.org/02231/v2#");
                if (receipt.SelectSingleNode("//tsl:SchemeInformation/tsl:NextUpdate", nsmgr) != null && !validateNexUpdate(receipt))
                {
                    ret = false;
                    // validateNexUpdate has just stored its reason in Mensaje, so it is copied out
                    // here.
                    mensaje = Mensaje;
                }
            }
            else
            {
                ret = false;
                mensaje = "TSL no fue cargado";
            }

            return ret;
        }

        /// <summary>
        /// Verifies the XML signature with the key carried in its own KeyInfo. On success it
        /// records the signer certificate in certSubject and Subject; on any failure it returns
        /// false with the reason in Mensaje.
        /// </summary>
        private bool ValidateXml(XmlDocument receipt)
        {
            bool ret = false;
            try
            {
                SignedXml SingnedXRecepcion = new SignedXml(receipt);
                XmlElement SignatureNode = null;
                SignatureNode = GetSignatureNode(receipt);
                if (SignatureNode == null)
                    throw new TslException("TSL no tiene Firma Digital");
                SingnedXRecepcion.LoadXml(SignatureNode);
                // This throws when the first KeyInfo clause is not X.509 data, and returns null
                // when that clause holds no certificate. Reading Subject below then throws, so a
                // signature checkable only through a bare key value still fails the load.
                X509Certificate2 certificate = GetVerificationCertificate(SingnedXRecepcion);
                ret = SingnedXRecepcion.CheckSignature();
                if (!ret) throw new TslException("No se puede validar la Firma de la TSL");
                certSubject = certificate;
                Subject = certificate.Subject;
            }
            catch (System.Exception ex1)
            {
                Mensaje = ex1.Message;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Accepts a root element named Signature, checked by local name only, or a ds:Signature
        /// element that is a direct child of the root. A signature nested deeper is not found.
        /// </summary>
        private XmlElement GetSignatureNode(XmlDocument document)
        {
            if (document == null)
            {
                throw new TslException("TSL esta vacio");
            }
            if (document.DocumentElement == null)
            {
                throw new TslException("TSL: no se encuentra datos");
            }
            if (document.DocumentElement.LocalName.Equals("Signature"))
            {
                return document.DocumentElement;
            }
            else
            {
                var namespaceManager = new XmlNamespaceManager(document.NameTable);
                namespaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
                XmlElement signature = document.DocumentElement.SelectSingleNode("ds:Signature", namespaceManager) as XmlElement;
                if (signature == null)
                    throw new TslException("TSL no esta Firmado");
                return signature;
            }
        }

        /// <summary>
        /// Looks only at the first KeyInfo clause and its first certificate. The direct cast throws
        /// InvalidCastException when that clause is of another type, and ValidateXml turns that
        /// into a failure.
        /// </summary>
        private X509Certificate2 GetVerificationCertificate(SignedXml signedXml)
        {
            X509Certificate2 certificate = null;
            if (signedXml.KeyInfo != null)
            {
                var keyInfoClauses = signedXml.KeyInfo.GetEnumerator();
                if (keyInfoClauses.MoveNext())
                {
                    var keyInfoData = (KeyInfoX509Data)keyInfoClauses.Current;
                    if (keyInfoData != null)
                    {
                        if (keyInfoData.Certificates.Count > 0)
                        {
                            certificate = (X509Certificate2)keyInfoData.Certificates[0];
                        }
                    }
                }
            }
            return certificate;
        }
       

        #region validaciones
        /// <summary>
        /// Returns false with the reason in Mensaje when NextUpdate has no dateTime child, the text
        /// does not parse, or the time is not strictly later than now. A dateTime equal to the
        /// current moment already counts as expired.
        /// </summary>
        private bool validateNexUpdate(XmlDocument receipt)
        {
            bool ret = true;
            try
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(receipt.NameTable);
                nsmgr.AddNamespace("tsl", "http://uri.etsi.org/02231/v2#");
                XmlNode fecha = receipt.SelectSingleNode("//tsl:SchemeInformation/tsl:NextUpdate/tsl:dateTime", nsmgr);
                if (fecha == null) throw new TslException("La TSL esta caduca");
                string fechaSt = fecha.InnerText;
                // ToLocalTime treats a value parsed without an offset as UTC. One parsed with an
                // offset is already local and stays as it is.
                DateTime date = DateTime.Parse(fechaSt).ToLocalTime(); // es GMT
                if (date <= DateTime.Now) throw new TslException("La TSL esta caduca");
            }
            catch (System.Exception e)
            {
                Mensaje = e.Message;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Builds cert's chain without revocation checks and compares its last element with each
        /// list thumbprint. The Build result is ignored, so a chain that does not validate is still
        /// compared. It returns true with mensaje OK on a match, false with the default message
        /// otherwise, and false with an error text when no list is loaded.
        /// </summary>
        public bool IsCertificateInTSL(X509Certificate2 cert, out string mensaje)
        {
            // validacion adicional donde la CA del certificado esta dentro de TSL (para validar seriedad de la CA)
            bool valido = false;
            mensaje = "Certificado no pertenece a TSL";
            X509Chain ch = new X509Chain();
            try
            {
                if (!activo)
                    throw new TslException("No se encuentra cargado TSL");
                else
                {

                    ch.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    ch.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                    ch.Build(cert);

                    // For a leaf issued by an intermediate under a root, ChainElements holds three
                    // entries and index 2 is the root. An incomplete chain ends at the farthest
                    // issuer that was found.
                    int chainlength = ch.ChainElements.Count - 1;
                    valido = false;
                    foreach (var item in listProvider)
                    {
                        if (ch.ChainElements[chainlength].Certificate.Thumbprint == item.Thumbprint)
                        {
                            valido = true;
                            mensaje = "OK";
                            break;
                        }
                    }


                }
            }
            catch (System.Exception ex)
            {
                valido = false;
                mensaje = ex.Message;
            }
            return valido;

        }

        /// <summary>
        /// Matches cert's own thumbprint against the list without building a chain, so only
        /// certificates listed directly as service certificates pass.
        /// </summary>
        public bool IsCertificateOneInTSL(X509Certificate2 cert, out string mensaje)
        {
            // sin proceso de cadena con CA en la TSL
            bool valido = false;
            mensaje = "Certificado no pertenece a TSL";
            try
            {
                if (!activo)
                    throw new TslException("No se encuentra cargado TSL");
                else
                {
                    valido = false;
                    foreach (var item in listProvider)
                    {
                        if (cert.Thumbprint == item.Thumbprint)
                        {
                            valido = true;
                            mensaje = "OK";
                            break;
                        }
                    }


                }
            }
            catch (System.Exception ex)
            {
                valido = false;
                mensaje = ex.Message;
            }
            return valido;

        }

        /// <summary>
        /// Returns the list entry whose certificate is the last element of cert's chain. It returns
        /// null when no list is loaded, no root matches or any error occurs, with no message saying
        /// which.
        /// </summary>
        public TslStruct getTslStructCertificateInTSL(X509Certificate2 cert)
        {
            // envia informacion del proveedor asociado a un certificado en TSL
            // obtiene Certificado raiz del certificado 
            TslStruct ret = null;
            try
            {
                if (!activo)
                    throw new TslException("No se encuentra cargado TSL");
                else
                {
                    // getCertificateFromRoot has already searched the list, so the scan below
                    // finds the same first entry with that thumbprint.
                    X509Certificate2 certRoot = getCertificateFromRoot(cert);

                    if (certRoot == null)
                        throw new TslException("No tiene certificados Raiz");

                    foreach (var item in listProvider)
                    {
                        if (certRoot.Thumbprint == item.Thumbprint)
                        {
                            ret = item;
                            break;
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                ret = null;
            }

            return ret;
        }
        #endregion
        #region getCertificate
        /// <summary>
        /// Builds the chain with the default policy and returns the element whose Subject string
        /// equals cert's Issuer string, or null if none does. For a self-signed certificate that is
        /// the certificate itself, the first element. It neither checks activo nor uses the list.
        /// </summary>
        public X509Certificate2 getCertificateFromIssuer(X509Certificate2 certificate)
        {
            // obtiene Certificado CA a partir del certificado 
            X509Certificate2 retCert = null;
            X509Chain ch = X509Chain.Create();
            ch.Build(certificate);
            foreach (X509ChainElement ele in ch.ChainElements)
            {
                if (ele.Certificate.Subject == certificate.Issuer)
                {
                    retCert = ele.Certificate;
                    break;
                }
            }
            return retCert;
        }

        /// <summary>
        /// Unlike IsCertificateInTSL, this uses the default chain policy and does not check activo,
        /// so it needs the list from a successful load. It returns the listed service certificate
        /// matching the chain's last element, or null.
        /// </summary>
        public X509Certificate2 getCertificateFromRoot(X509Certificate2 certificate)
        {
            // obtiene Certificado raiz de la cadena a partir del certificado 
            X509Certificate2 retCert = null;
            X509Chain ch = X509Chain.Create();
            ch.Build(certificate);
            int chainlength = ch.ChainElements.Count - 1;

            foreach (var item in listProvider)
            {
                if (ch.ChainElements[chainlength].Certificate.Thumbprint == item.Thumbprint)
                {
                    retCert = item.ServiceCert;
                    break;
                }
            }
            return retCert;
        }
        #endregion
        #region conversiones
        /// <summary>
        /// Decodes base64 and reads the bytes as UTF-8 text. Invalid base64 throws FormatException,
        /// which sends cargaXml to its plain-bytes fallback.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
        #endregion
    }
}
