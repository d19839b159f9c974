/*
 * Signs PDF files with a certificate picked from the current user's personal store, after checking
 * that it allows digital signature, has not expired, is in a Trusted Service List, and is not
 * revoked according to OCSP or a CRL. The constructor must run first: it loads the first active
 * TSL and chooses a time-stamp authority, preferring one whose certificate is in that TSL, and
 * later signing calls rely on both. firmarPdf fills a DatosFirmaBean and calls ejecutaFirmaPDF.
 * That method signs with FirmarPDFOcsp when OCSP reports the certificate as good, and with
 * FirmarPDFitext otherwise. Both create a visible or invisible signature field with iTextSharp,
 * reserve room in /Contents, sign the covered byte range and write the padded signature into that
 * space.
 */
using AppFirmaCYLARIA.Model;
using AppFirmaCYLARIA.View;
using CertUtil;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using System.Drawing.Imaging;
using TslUtil;


namespace AppFirmaCYLARIA
{
    /// <summary>
    /// One instance holds the loaded TSL, the chosen TSA and the revocation clients for all later
    /// signing calls. It also holds mutable layout fields that CaracteresCargoxIdFirma sets and
    /// getCargo reads, so these calls share state.
    /// </summary>
    class ServiceFirma
    {

        /// <summary>
        /// CRL client. ejecutaFirmaPDF asks it only when OCSP returns no response, or a status that
        /// is neither Correcto nor Revocado.
        /// </summary>
        private UtilCrl utilCrl;
        /// <summary>
        /// OCSP client. FirmarPDFOcsp embeds its raw response bytes in the signed attributes when
        /// the status is Correcto.
        /// </summary>
        private UtilOcsp ocspClient;
        /// <summary>
        /// Trust list loaded in the constructor. It vets the TSA certificates there and the signer
        /// certificate in ejecutaFirmaPDF.
        /// </summary>
        public TslUtil.TslXml tsldoc;

        /// <summary>
        /// Cargo layout limits. CaracteresCargoxIdFirma sets them per IdFirma; getCargo copies LF1
        /// and LF2 to the appearance and uses LC1 and LC2 as the widths of the first and second
        /// cargo lines. They start at zero and keep their earlier values when IdFirma matches no
        /// case.
        /// </summary>
        public int LF1, LF2, LC1, LC2;

        /// <summary>
        /// Name of the first TSL entry whose load left tsldoc active. It stays null when no entry
        /// did.
        /// </summary>
        public String rutaTSL { get; set; }

        public Boolean inTsa { get; set; }
        /// <summary>
        /// Most recent certificate-selection window, kept in a property so the catch in
        /// SeleccionarCertificado can close it.
        /// </summary>
        public WpfSeleccionaCertificado wpfSeleccionaCertificado { get; set; }

        /// <summary>
        /// Digest used by FirmarContenidoV2 for the CMS signer. The constructor sets it to SHA256.
        /// </summary>
        public CertUtil.HashAlgorithm HashAlgorithm { get; set; }

        /// <summary>
        /// Set to true just before the constructor throws, when no TSA could be checked and the
        /// configuration requires a time stamp.
        /// </summary>
        public bool errorSelloTiempo { get; set; }

        private PosicionFirmaService posicionFirmaService = new PosicionFirmaService();

        /// <summary>
        /// Logger tagged with the full name of the declaring type, found by reflection when the
        /// instance is built.
        /// </summary>
        public LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

        private LeerImagen leerImagen = new LeerImagen();

        private ValidarDatos validarDatos = new ValidarDatos();

        private ServiceUtils serviceUtils = new ServiceUtils();

        /// <summary>
        /// Time-stamp service. In both signing paths, its inActivo flag decides whether the sign
        /// date comes from the TSA and whether a time-stamp token is attached.
        /// </summary>
        public ServiceTsa serviceTSA= new ServiceTsa();

        /// <summary>
        /// Revocation data handed to the CMS generator in FirmarContenidoV2. In this class it is
        /// only created, as an empty list.
        /// </summary>
        private List<byte[]> CRLRevocationInfo = new List<byte[]>();

        /// <summary>
        /// Checks the configuration, loads a TSL and then selects a TSA, in that order, because the
        /// TSA check needs the loaded TSL. A null configuration, a null TSL list or a null TSA list
        /// throws.
        /// </summary>
        public ServiceFirma(DataConfigurar dataConfigurar)
        {

            try
            {
                errorSelloTiempo = false;
                HashAlgorithm = CertUtil.HashAlgorithm.SHA256;
                // The CRL client and the TSL reader share the user cache folder supplied by
                // ServiceUtils.
                utilCrl = new CertUtil.UtilCrl(serviceUtils.userFolderPathCache);
                ocspClient = new CertUtil.UtilOcsp();
                tsldoc = new TslUtil.TslXml(serviceUtils.userFolderPathCache);


                if (dataConfigurar == null)
                {
                    log.SetMensajeLog("error dataconfigurar null", false);
                    throw new Exception("error dataconfigurar null");
                }

                if (dataConfigurar.ListTsl == null)
                {
                    log.SetMensajeLog("error Lista de tsl null", false);
                    throw new Exception("error Lista de tsl null");
                }

                // Tries each TSL in list order and stops at the first one that initXml leaves
                // active; failures are only logged. If none becomes active, tsldoc keeps the state
                // of the last attempt, rutaTSL stays null, and construction goes on to the TSA
                // step.
                foreach (TslBean item in dataConfigurar.ListTsl)
                {
                    tsldoc.initXml(item.Nombre);
                    if (tsldoc.activo)
                    {
                        this.rutaTSL = item.Nombre;
                        log.SetMensajeLog("TSL Cargado : " + tsldoc.UrlTsl, false);
                        break;
                    }
                    else
                    {
                        log.SetMensajeLog("TSL Error : " + tsldoc.Mensaje, true);
                    }
                }

                if (dataConfigurar.ListTsa == null)
                {
                    log.SetMensajeLog("error listaTsa null", false);
                    throw new Exception("error listaTsa null");
                }

                //buscar la TSA

                log.SetMensajeLog("Iniciamos verificación de datos TSA.", false);
                // These flags record the best TSA found. One whose certificate is in the TSL wins
                // at once; otherwise the last one that answered is kept, even though it is outside
                // the TSL.
                Boolean encontroServidorTSAFueraDelTSL = false;
                Boolean encontroServidorTSADentroDelTSL = false;
                TsaBean tsaTMP = null;


                // Example: with TSAs A (not in the TSL), B (throws) and C (in the TSL), A sets the
                // outside flag, B is logged and skipped, and C sets the inside flag and ends the
                // loop. C is then initialized for real below.
                foreach (TsaBean item in dataConfigurar.ListTsa)
                {
                    try
                    {

                        log.SetMensajeLog("Validamos la TSA si existe en la TSL", false);

                        // Initializing with false lets the TSA certificate be read for the TSL
                        // check. The chosen entry is initialized again with true after the loop.
                        serviceTSA.initTSA(false, item);


                        X509Certificate2 cert = CertUtilService.getX509CertificateFromBouncyCastle(serviceTSA.GetCertTimeStampTSA());
                        string mensaje = "";

                        Boolean resultado = tsldoc.IsCertificateOneInTSL(cert, out mensaje);
                        if (resultado)
                        {
                            log.SetMensajeLog("encontroServidorTSADentroDelTSL true", false);
                            encontroServidorTSADentroDelTSL = true;
                            tsaTMP = item;
                            break;
                        }
                        else
                        {
                            log.SetMensajeLog("- encontroServidorTSAFueraDelTSL true", false);
                            encontroServidorTSAFueraDelTSL = true;
                            tsaTMP = item;
                        }
                    }
                    catch (Exception e)
                    {
                        log.SetMensajeLog("Error al verificar la TSA. " + e.Message, true);
                    }
                }

                // Preferred case: the TSA whose certificate the TSL lists is initialized for use.
                if (encontroServidorTSADentroDelTSL)
                {
                    log.SetMensajeLog("Se encontro La Autoridad de Sello de Tiempo que pertence a la TSL.", false);
                    serviceTSA.initTSA(true, tsaTMP);
                    
                }
                else
                {
                    // A TSA outside the TSL is still used; only an error line is logged.
                    if (encontroServidorTSAFueraDelTSL)
                    {
                        log.SetMensajeLog("Error TSA: La Autoridad de Sello de Tiempo no pertence a la TSL.", true);
                        serviceTSA.initTSA(true, tsaTMP);
                       
                    }
                    else
                    {
                        // When no TSA answered, signing goes on without a time stamp unless
                        // firmarConTSA is set. In that case errorSelloTiempo is raised and
                        // construction fails with the application's TSA error text.
                        if(dataConfigurar.firmarConTSA)
                        {
                            log.SetMensajeLog("Este documento necesita sello de tiempo, se procedera a cerrar el programa.", true);
                            errorSelloTiempo = true;
                            throw new Exception(ConstantesBean.APLICATION_ERROR_TSA);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the message only, so callers always see a plain Exception,
                // whatever the original type.
                throw new Exception(ex.Message);
            }

        }



        /// <summary>
        /// Entry point for one signature. It copies the contact fields from the parameters into
        /// firmaBean, builds DatosFirmaBean through validaBeanXml, sets the document-type flag,
        /// then hands off to ejecutaFirmaPDF. Every outcome comes back in the returned MensajeBean:
        /// on success Descripcion holds the signed file path, and any exception thrown here becomes
        /// FirmaError with its message.
        /// </summary>
        public MensajeBean firmarPdf(FirmaBean firmaBean, EjecutaParam firmaParam, System.Windows.Window owner)
        {
            log.SetMensajeLog("Inicio de Firma pdf", false);
            MensajeBean mensajeBean = new MensajeBean();
            try
            {
                DatosFirmaBean datosFirmaBean = new DatosFirmaBean();
                // Area, Telefono, Anexo and Url are copied before validation so that validaBeanXml
                // finds them in the bean.
                firmaBean.Area = firmaParam.Area;
                firmaBean.Telefono = firmaParam.Telefono;
                firmaBean.Anexo = firmaParam.Anexo;
                firmaBean.Url = firmaParam.Url;
                datosFirmaBean = validarDatos.validaBeanXml(firmaBean, firmaParam,false);
                datosFirmaBean.firmaTodasLasPaginas = firmaBean.firmaTodasLasPaginas;
                
                // TipoDocumento becomes 1 when the request type exactly matches an entry of this
                // list (case-sensitive), and 0 otherwise. It later feeds the appearance's
                // FechaNumeral. With an empty list the loop never runs, and the value stays as
                // validaBeanXml left it.
                ArrayList arrayList = serviceUtils.listaDocumentosFirmaNumeralFechaInvertido();
                foreach (String var_tmp in arrayList)
                {
                    if (firmaParam.TipoDocumento.Equals(var_tmp) == true)
                    {
                        datosFirmaBean.TipoDocumento = 1;
                        break;
                    }
                    else
                    {
                        datosFirmaBean.TipoDocumento = 0;
                    }
                }


                log.SetMensajeLog("datosFirmaBean.TipoDocumento: " + datosFirmaBean.TipoDocumento, false);
                log.SetMensajeLog("datosFirmaBean.Area:; " + datosFirmaBean.Area, false);
                log.SetMensajeLog("Se envia para ejecución de firma pdf.", false);

                // On failure, ejecutaFirmaPDF has already filled Tipo and Descripcion, so they are
                // only logged here.
                if (ejecutaFirmaPDF(datosFirmaBean, mensajeBean, owner) == true)
                {
                    log.SetMensajeLog("Terminó de ejecutar firma pdf.", false);
                    mensajeBean.Tipo = TipoMensaje.FirmaOk;
                    mensajeBean.Codigo = "001";
                    // The success message carries the output path in Descripcion instead of a
                    // text.
                    mensajeBean.Descripcion = datosFirmaBean.pdfFirma;
                }
                else
                {
                    log.SetMensajeLog(mensajeBean.Descripcion + mensajeBean.Tipo, true);
                }

                log.SetMensajeLog("Se terminó la función firma pdf", false);
            }
            catch (Exception ex)
            {
                mensajeBean.Tipo = TipoMensaje.FirmaError;
                mensajeBean.Descripcion = ex.Message;
                log.SetMensajeLog(ex.Message, true);
            }
            return mensajeBean;
        }

        /// <summary>
        /// Copies the signed file to the original path, only when the signed file exists. The
        /// two-argument File.Copy does not overwrite, so an existing destination raises
        /// IOException, which is written to the console and swallowed. Other exception types
        /// propagate.
        /// </summary>
        public void duplicatePDF(String nombre_ori, String nombre_fir)
        {
            if (File.Exists(nombre_fir))
            {


                try
                {
                    File.Copy(nombre_fir, nombre_ori);
                }
                catch (IOException ex)
                {
                    System.Console.WriteLine("Error Duplicar: {0}", ex.Message);
                }
            }
        }


        /// <summary>
        /// Runs the checks in a fixed order, and any failure stops the signature: a certificate was
        /// chosen, it allows digital signature, it has not expired, it is in the TSL, it is not
        /// revoked per OCSP or CRL; then signing. Returns true only when signing reports success.
        /// Failing checks set mensajeBean.Tipo before throwing FirmaException, so the catch keeps
        /// that type.
        /// </summary>
        public bool ejecutaFirmaPDF(DatosFirmaBean datosBean, MensajeBean mensajeBean, System.Windows.Window owner)
        {

            bool estado = true;

            log.SetMensajeLog("Se envia el diálogo de seleccionar certificado.", false);
            X509Certificate2 x509cert = null;

            // Selection runs before the try, so an exception thrown while choosing reaches
            // firmarPdf rather than the catch below.
            x509cert = SeleccionarCertificado(owner);


            log.SetMensajeLog("Se termina la selección del certificado.", false);
            // The message starts as success and is overwritten on each failure path.
            mensajeBean.Tipo = TipoMensaje.FirmaOk;
            mensajeBean.Codigo = "001";
            mensajeBean.Descripcion = "OK";
            try
            {

                // Choosing nothing counts as a cancel, not an error: the method returns false
                // without throwing.
                if (x509cert == null)
                {
                    string mensajeError = "No seleccionó ningún certificado";
                    estado = false;
                    mensajeBean.Tipo = TipoMensaje.FirmaCancelar;
                    mensajeBean.Descripcion = mensajeError;
                    log.SetMensajeLog(mensajeError, false);
                    return estado;
                }

                estado = ValidarCertificado.paraFirmaDigital(x509cert);

                if (estado == false)
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaError;
                    string mensajeError = "Certificado: No valido para Firma de Documentos ";
                    log.SetMensajeLog(mensajeError, true);
                    throw new FirmaException(mensajeError);
                }

                string menError = "";
                // Valida si el  Certificado se encuentra caducado.                
                log.SetMensajeLog("Validamos la caducidad del Certificado", false);
                // A true result from CheckCertificateExpired is treated as expired, the opposite
                // sense of the checks around it. menError receives the text used in the exception.
                estado = CertUtilService.CheckCertificateExpired(x509cert, out menError);
                if (estado == true)
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaErrorCaduca;                    
                    log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                    throw new FirmaException("Firma : "+ menError);

                }

                log.SetMensajeLog("Validamos la TSL", false);
                // Unlike the TSA check in the constructor, a signer certificate outside the TSL
                // stops the signature.
                estado = tsldoc.IsCertificateInTSL(x509cert, out menError);
                if (estado == false)
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaErrorTSL;
                    log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                    throw new FirmaException("TSL: " + menError);
                }

                log.SetMensajeLog("Validamos la OCSP", false);
                OcspStatus ocspStatus = OcspStatus.Desconocido; ;
                // ocspStatus is passed by ref and starts as Desconocido, so it keeps that value
                // unless obtenerRespuesta changes it.
                byte[] ocsp= ocspClient.obtenerRespuesta(ref ocspStatus, x509cert);
              
                log.SetMensajeLog("ocsp: " + ocsp, false);
                log.SetMensajeLog("ocspStatus: " + ocspStatus, false);
                // A null response goes to the CRL check. With a response, Revocado stops the
                // signature, Correcto signs with the response embedded, and any other status falls
                // back to the CRL check and the plain signing path.
                if (ocsp != null)
                {
                    if (ocspStatus == OcspStatus.Revocado)
                    {
                        menError = "OCSP: Certificado Revocado";
                        mensajeBean.Tipo = TipoMensaje.FirmaCRLServer;
                        log.SetMensajeLog("OCSP: " + menError, true);
                        throw new FirmaException("OCSP: " + menError);
                    }
                    else
                    {
                        if (ocspStatus == OcspStatus.Correcto)
                        {
                            log.SetMensajeLog("Firmando File PDF con FirmarPDFOcsp", false);
                            // A false result from signing is reported to the caller as a user
                            // cancel.
                            estado = FirmarPDFOcsp(x509cert, datosBean, ocsp);
                            if (estado == false)
                            {
                                cancelaPasswordCertificado(mensajeBean);
                            }
                        }else
                        {
                            // Valida si el  Certificado se encuentra en un CRL.

                            log.SetMensajeLog("Validamos la CRL", false);
                            // IsCertificatesInCrl returning true means the certificate is listed,
                            // which stops the signature with FirmaCRLServer.
                            estado = utilCrl.IsCertificatesInCrl(x509cert, out menError);
                            if (estado == true)
                            {
                                mensajeBean.Tipo = TipoMensaje.FirmaCRLServer;                               
                                log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                                throw new FirmaException("CRL: " + menError);
                            }
                            else{
                                log.SetMensajeLog("Firmando File PDF con FirmarPDFitext", false);
                                // Signs without embedding OCSP data. Time stamping still follows
                                // serviceTSA.inActivo.
                                estado = FirmarPDFitext(x509cert, datosBean, owner, true);
                                if (estado == false)
                                {
                                    cancelaPasswordCertificado(mensajeBean);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Valida si el  Certificado se encuentra en un CRL.

                    log.SetMensajeLog("Validamos la CRL", false);
                    // Same CRL gate as in the branch above, reached here when the OCSP client
                    // returned no response at all.
                    estado = utilCrl.IsCertificatesInCrl(x509cert, out menError);
                    if (estado == true)
                    {
                        mensajeBean.Tipo = TipoMensaje.FirmaCRLServer;                        
                        log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                        throw new FirmaException("CRL: " + menError);
                    }
                    else
                    {
                        log.SetMensajeLog("Firmando File PDF con FirmarPDFitext", false);
                        estado = FirmarPDFitext(x509cert, datosBean, owner, true);
                        if (estado == false)
                        {
                            cancelaPasswordCertificado(mensajeBean);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // A FirmaException keeps the Tipo set before it was thrown. Any other exception,
                // for example from the PDF or crypto libraries, is reported as FirmaCancelar with
                // its message.
                estado = false;
                if (!(ex is FirmaException))
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaCancelar;
                }
                mensajeBean.Descripcion = ex.Message;
                log.SetMensajeLog("Error: " + mensajeBean.Descripcion, true);
            }
            return estado;
        }

        /// <summary>
        /// Marks the message as a user cancel. ejecutaFirmaPDF calls it whenever a signing method
        /// returns false.
        /// </summary>
        public void cancelaPasswordCertificado(MensajeBean mensajeBean)
        {
            string mensajeError = "Alerta: Se canceló la firma.";
            mensajeBean.Tipo = TipoMensaje.FirmaCancelar;
            mensajeBean.Descripcion = mensajeError;
            log.SetMensajeLog(mensajeError, false);
        }

        /// <summary>
        /// Same as cancelaPasswordCertificado, but with the FirmaCancelar2 type and its own text.
        /// </summary>
        public void cancelaPasswordCertificado2(MensajeBean mensajeBean)
        {
            string mensajeError = "Alerta: Se canceló la firma 2.";
            mensajeBean.Tipo = TipoMensaje.FirmaCancelar2;
            mensajeBean.Descripcion = mensajeError;
            log.SetMensajeLog(mensajeError, false);
        }

        /// <summary>
        /// Mostrar diálogo para que seleccione el certificado.
        /// </summary>
        public X509Certificate2 SeleccionarCertificado(System.Windows.Window owner)
        {
            // Offers the current user's personal certificates that pass paraFirmaDigital, and
            // returns the one picked, or null when nothing is chosen. The store is opened
            // read-only and is closed on the normal path and again in finally.
            X509Store certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            try
            {
                certStore.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection certCollection;
                X509Certificate2Collection certFirmaDigital = new X509Certificate2Collection();

                log.SetMensajeLog("Verificamos los Certificados y que sean para uso de Firma Digital", false);
                foreach (X509Certificate2 item in certStore.Certificates)
                {
                    if (ValidarCertificado.paraFirmaDigital(item))
                    {
                        certFirmaDigital.Add(item);
                    }
                }

                X509Certificate2 sCertificate = null;
                try
                {
                    // The WPF dialog is modal over owner. certSelected is read after it closes and
                    // is null if the user picked nothing.
                    wpfSeleccionaCertificado = new WpfSeleccionaCertificado(certFirmaDigital);
                    wpfSeleccionaCertificado.Owner = owner;
                    wpfSeleccionaCertificado.ShowDialog();
                    sCertificate = wpfSeleccionaCertificado.certSelected;

                }
                catch (Exception e)
                {
                    // If the WPF dialog fails, it is closed when still enabled and the error is
                    // shown. The standard Windows selection UI is then offered over the same
                    // filtered collection, and the first selected entry is returned.
                    if (wpfSeleccionaCertificado.IsEnabled)
                    {
                        wpfSeleccionaCertificado.Close();
                    }

                    System.Windows.MessageBox.Show(e.Message);
                    certCollection = X509Certificate2UI.SelectFromCollection(certFirmaDigital, "Firma CYLARIA", "Seleccione un Certificado para firmar el documento", X509SelectionFlag.SingleSelection);
                    if (certCollection.Count > 0)
                    {
                        X509Certificate2Enumerator en = certCollection.GetEnumerator();
                        en.MoveNext();
                        sCertificate = en.Current;
                    }
                }

                certStore.Close();
                return sCertificate;
            }
            finally
            {
                certStore.Close();
            }
        }
        /// <summary>
        ///Firmar archivo PDF con iTexts 
        /// </summary>
        /// <param name="Certificate"></param>
        /// <param name="datosBean"></param>
        /// <param name="pPassword"></param>
        /// <returns></returns>
        public bool FirmarPDFitext(X509Certificate2 Certificate, DatosFirmaBean datosBean, System.Windows.Window owner,bool pPassword)
        {
            // Builds the CMS by hand. After the field and appearance are set up, PreClose2
            // reserves the /Contents space and the remaining bytes are read. They are signed by
            // FirmarContenidoTSA when the TSA is active, or by FirmarContenidoV2 otherwise. Close
            // writes the padded result into the reserved space. Returns true when the CMS is
            // longer than one byte; otherwise it deletes the output file.
            bool flag = false;
            DateTime now = DateTime.Now;


            // This BouncyCastle copy of the signer certificate is the one-element chain given to
            // SetCrypto, and the source of the CN written to the signature dictionary.
            X509CertificateParser x509CertificateParser = new X509CertificateParser();
            // Convertir el Certificado en un X509Certificate.
            Org.BouncyCastle.X509.X509Certificate[] certPath = { x509CertificateParser.ReadCertificate(Certificate.RawData) };
            // Local time is the sign date unless the TSA is active, in which case the TSA's time
            // replaces it.
            if (serviceTSA.inActivo==true)
            {
                now = serviceTSA.getDateTimeTSA();
            }

            
            // Creamos el objeto del documento con su ruta original.
            PdfReader pdfReader = new PdfReader(datosBean.pdfOrigen);
            // create a context for the write operation
            FileStream fsPDfFirmado = new FileStream(datosBean.pdfFirma, FileMode.Create, System.IO.FileAccess.Write);
            // Estampamos el Nuevo pdf desde la ruta original.
            PdfStamper pdfStamper = PdfStamper.CreateSignature(pdfReader, fsPDfFirmado, '\0', null, true);
            // Obtener el objeto de la apariencia de la firma 
            PdfSignatureAppearance objPdfSignatureAppearance = pdfStamper.SignatureAppearance;

            objPdfSignatureAppearance.FechaNumeral = datosBean.TipoDocumento;
            objPdfSignatureAppearance.IdFirma = datosBean.IdFirma;
            objPdfSignatureAppearance.IdTipoFirma = datosBean.IdTipoFirma;

            // All-pages mode. The page in PageFirma is the reference. A page of the same size
            // within 5 points and the same rotation gets the reference position. Other pages get a
            // position from getPosicion2 or getPosicion, depending on IdTipoFirma.
            if (datosBean.firmaTodasLasPaginas == true)
            {
                objPdfSignatureAppearance.firmaTodasLasPaginas = true;
                int TotalPages = pdfReader.NumberOfPages;
                // Read before the loop because the loop overwrites datosBean.PageFirma with each
                // page number; afterwards PageFirma holds the last page.
                int pageNumberElegida = datosBean.PageFirma;
                objPdfSignatureAppearance.NumPages = TotalPages;

                // Width and height are truncated to int, so the 5-point tolerance below compares
                // whole points.
                iTextSharp.text.Rectangle sizePagina = pdfReader.GetPageSize(pageNumberElegida);

                int widthPagina = (int)sizePagina.Width;
                int heightPagina = (int)sizePagina.Height;


                int rotacionElegida = pdfReader.GetPageRotation(pageNumberElegida);

                log.SetMensajeLog("rotacionElegida: " + rotacionElegida, false);

                //casos firma desde frontEnd
                PosicionBean nuevaPosicion = posicionFirmaService.getPosicion(datosBean, pdfReader);

                //logica para reposicion en caso el Acuseco de RECIBO IGUALES
                int minHeightPages = 0;
                // Finds the shortest page by rotated height; on a tie the earlier page is kept.
                // Example: heights 842, 595, 595 give minHeightPages 595 on page 2. That page
                // number goes to getPosicion2.
                int pagina_minHeightPages = 1;
                for (int i = 0; i < TotalPages; i++)
                {
                    iTextSharp.text.Rectangle sizeTMP = pdfReader.GetPageSizeWithRotation(i + 1);
                    int height_tmp = (int)sizeTMP.Height;
                    if (i == 0)
                    {
                        minHeightPages = height_tmp;
                    }
                    if (height_tmp < minHeightPages)
                    {
                        minHeightPages = height_tmp;
                        pagina_minHeightPages = i + 1;
                    }
                }

                // PdfReader page numbers start at 1, hence i + 1.
                for (int i = 0; i < TotalPages; i++)
                {
                    // Unlike the scan above, this reads the unrotated size and compares rotation
                    // separately.
                    iTextSharp.text.Rectangle size = pdfReader.GetPageSize(i + 1);
                    int width = (int)size.Width;
                    int height = (int)size.Height;

                    int rotacionDimension = pdfReader.GetPageRotation(i + 1);

                    log.SetMensajeLog("rotacionDimension: " + rotacionDimension, false);

                    if (datosBean.Visible == true)
                    {
                        //Marcando que pagina sera la que debe mostrar el sello de firma Visible
                        datosBean.PageFirma = i + 1;

                        // On the chosen page, VB_DIN takes its rectangle from getPosicion2. Any
                        // other type uses the precomputed nuevaPosicion and is added to
                        // PagesIguales.
                        if (pageNumberElegida == (i + 1))
                        {
                            if (datosBean.IdTipoFirma.Equals("VB_DIN"))
                            {
                                PosicionBean posicionBean1 = posicionFirmaService.getPosicion2(datosBean, pdfReader, i + 1, pagina_minHeightPages, 1);

                                sizePagina = new iTextSharp.text.Rectangle(posicionBean1.llx, posicionBean1.lly, posicionBean1.urx, posicionBean1.ury);
                            }
                            else
                            {
                                sizePagina = new iTextSharp.text.Rectangle(nuevaPosicion.llx, nuevaPosicion.lly, nuevaPosicion.urx, nuevaPosicion.ury);

                                objPdfSignatureAppearance.PagesIguales.Add(i + 1);
                            }
                        }
                        else
                        {
                            // Example: the chosen page is 595×842 at rotation 0. A page of 597×840
                            // at rotation 0 falls inside the window and is treated like the chosen
                            // one; 842×595, or rotation 90, does not.
                            if (widthPagina - 5 <= width && width <= widthPagina + 5 &&
                                heightPagina - 5 <= height && height <= heightPagina + 5 &&
                                rotacionElegida == rotacionDimension)
                            {
                                if (datosBean.IdTipoFirma.Equals("VB_DIN"))
                                {
                                    PosicionBean posicionBean1 = posicionFirmaService.getPosicion2(datosBean, pdfReader, i + 1,pagina_minHeightPages,1);

                                    sizePagina = new iTextSharp.text.Rectangle(posicionBean1.llx, posicionBean1.lly, posicionBean1.urx, posicionBean1.ury);


                                    objPdfSignatureAppearance.PagesIguales.Add(i + 1);
                                }
                                else
                                {
                                    sizePagina = new iTextSharp.text.Rectangle(nuevaPosicion.llx, nuevaPosicion.lly, nuevaPosicion.urx, nuevaPosicion.ury);
                                    objPdfSignatureAppearance.PagesIguales.Add(i + 1);
                                }

                            }
                            else
                            if (datosBean.IdTipoFirma.Equals("FIRMA_AVA") || datosBean.IdTipoFirma.Equals("VB_AVA"))
                            {
                                // For FIRMA_AVA and VB_AVA on a page that differs, getPosicion2
                                // gets the chosen page number as its last argument, while VB_DIN
                                // passes 1. Pages handled here are not added to PagesIguales.
                                PosicionBean posicionBean1 = posicionFirmaService.getPosicion2(datosBean,pdfReader,i+1, pagina_minHeightPages,pageNumberElegida);


                                sizePagina = new iTextSharp.text.Rectangle(posicionBean1.llx, posicionBean1.lly, posicionBean1.urx, posicionBean1.ury);

                            }
                            else if (datosBean.IdTipoFirma.Equals("VB_DIN"))
                            {
                                PosicionBean posicionBean1 = posicionFirmaService.getPosicion2(datosBean, pdfReader, i + 1, pagina_minHeightPages,1);

                                sizePagina = new iTextSharp.text.Rectangle(posicionBean1.llx, posicionBean1.lly, posicionBean1.urx, posicionBean1.ury);
                            }
                            else
                            {

                                // Other types on a differing page recompute the same getPosicion
                                // call that produced nuevaPosicion.
                                PosicionBean posicionBean2 = posicionFirmaService.getPosicion(datosBean, pdfReader);

                                sizePagina = new iTextSharp.text.Rectangle(posicionBean2.llx, posicionBean2.lly, posicionBean2.urx, posicionBean2.ury);

                            }



                        }
                        // Called once per page while Visible is set, with that page's rectangle.
                        // The page argument is always the chosen page, not i + 1.
                        objPdfSignatureAppearance.SetVisibleSignatureAll(sizePagina, pageNumberElegida, datosBean.NombreCampoFirma);
                    }


                }
            }

            // Single-page mode. The rectangle from getPosicion is stored in PosicionXY and placed
            // on PageFirma. When Visible is false in either mode, no rectangle is set and the
            // signature has no visible stamp.
            if (datosBean.firmaTodasLasPaginas == false)
            {
                if (datosBean.Visible == true)
                {
                    datosBean.PosicionXY = posicionFirmaService.getPosicion(datosBean, pdfReader);

                    iTextSharp.text.Rectangle sizePagina = new iTextSharp.text.Rectangle(datosBean.PosicionXY.llx, datosBean.PosicionXY.lly, datosBean.PosicionXY.urx, datosBean.PosicionXY.ury);

                    objPdfSignatureAppearance.SetVisibleSignature(sizePagina, datosBean.PageFirma, datosBean.NombreCampoFirma);
                }
            }


            // These four values are copied unconditionally, nulls included.
            objPdfSignatureAppearance.Area = datosBean.Area;
            objPdfSignatureAppearance.Telefono = datosBean.Telefono;
            objPdfSignatureAppearance.Anexo = datosBean.Anexo;
            objPdfSignatureAppearance.Url = datosBean.Url;
            objPdfSignatureAppearance.SignDate = now;
            objPdfSignatureAppearance.Acro6Layers = true;
            /* Set the certificate that will sign the PDF */
            objPdfSignatureAppearance.SetCrypto(null, certPath, null, null);



            // Cargo is skipped when it is null or the text "null" in any case. Otherwise it is
            // lowercased, title-cased with en-US rules and cut to 55 characters. Example: "JEFE DE
            // AREA" becomes "Jefe De Area". Lowercasing first matters because ToTitleCase leaves
            // all-uppercase words unchanged. datosBean.Cargo keeps the lowercased form.
            if (datosBean.Cargo != null)
            {
                if (datosBean.Cargo.ToLower() != "null")
                {
                    datosBean.Cargo = datosBean.Cargo.ToLower();

                    System.Globalization.CultureInfo cultInfo = new System.Globalization.CultureInfo("en-US", false);
                    TextInfo txtInfo = cultInfo.TextInfo;

                    String cargoTMP = txtInfo.ToTitleCase(datosBean.Cargo);

                    // A title of exactly 55 characters is unchanged; a longer one loses everything
                    // past the 55th character.
                    if (cargoTMP.Length >= 55)
                    {
                        cargoTMP = cargoTMP.Substring(0, 55);
                    }
                    objPdfSignatureAppearance.Cargo = cargoTMP;
                }
            }

            

            if (datosBean.Motivo != null)
            {
                objPdfSignatureAppearance.Reason = datosBean.Motivo;
            }

            if (datosBean.Lugar != null)
            {
                objPdfSignatureAppearance.Location = datosBean.Lugar;
            }

            // The document number goes into both Contact and NumeroDoc. FechaDoc is set only
            // together with it.
            if (datosBean.NumeroDoc != null)
            {
                objPdfSignatureAppearance.Contact = datosBean.NumeroDoc;

                objPdfSignatureAppearance.NumeroDoc = datosBean.NumeroDoc;
                objPdfSignatureAppearance.FechaDoc = datosBean.FechaDoc;
            }

            // The image bytes are read as PNG. With an image, the render mode depends on
            // datosBean.Tipo; without one, only the description is drawn.
            if (datosBean.ImagenFirma != null)
            {
                objPdfSignatureAppearance.SignatureGraphic = Image.GetInstance(datosBean.ImagenFirma, ImageFormat.Png);
                if (datosBean.Tipo == TipoFirmaEstilo.GraphicAndDescriptionAndNumber)
                {
                    objPdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescriptionAndNumber;
                }
                else
                {
                    objPdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
                }

            }
            else
            {
                objPdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.Description;
            }



            // The signature dictionary uses the Adobe.PPKLite handler and the adbe.pkcs7.detached
            // subfilter. It gets the date, the signer CN, and the optional fields copied from the
            // appearance.
            PdfName filtro = PdfName.ADBE_PKCS7_DETACHED;
            PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKLITE, filtro);

            dic.Date = new PdfDate(objPdfSignatureAppearance.SignDate);

            string valor_cn=iTextSharp.text.pdf.PdfPKCS7.GetSubjectFields(certPath[0]).GetField("CN");
            dic.Name = valor_cn;

            // The test reads the appearance's title-cased Cargo, but the value written is
            // datosBean.Cargo in lowercase.
            if (objPdfSignatureAppearance.Cargo != null)
            {
                dic.Cargo = datosBean.Cargo;
            }

            if (objPdfSignatureAppearance.Reason != null)
            {
                dic.Reason = objPdfSignatureAppearance.Reason;
            }

            if (objPdfSignatureAppearance.Location != null)
            {
                dic.Location = objPdfSignatureAppearance.Location;
            }

            if (objPdfSignatureAppearance.Contact != null)
            {
                dic.Contact = objPdfSignatureAppearance.Contact;
            }
            objPdfSignatureAppearance.CryptoDictionary = dic;

            // This Windows chain is built only to size the reserved space.
            X509Chain x509Chain = X509Chain.Create();
            x509Chain.Build(Certificate);


            // Space reserved for the signature, including the certificate chain
            int estimatedSize = 8000;


            // Example: 8000 plus a chain of 1500, 1200 and 1100 bytes gives 11800. /Contents is
            // written as hex, two characters per byte plus the two angle brackets, so 11800 × 2 +
            // 2 = 23602 characters are reserved.
            foreach (X509ChainElement element in x509Chain.ChainElements)
            {
                estimatedSize += element.Certificate.RawData.Length;
            }
            Hashtable exc = new Hashtable();
            exc[PdfName.CONTENTS] = estimatedSize * 2 + 2;
            // PreClose2 writes everything except the /Contents value. RangeStream then yields
            // exactly the bytes the signature must cover.
            objPdfSignatureAppearance.PreClose2(exc);
            // The thing that was hashed is now .GetRangeStream()
            Stream s = objPdfSignatureAppearance.RangeStream;


            MemoryStream ms = new MemoryStream();

            byte[] buf = new byte[8192];
            int count;
            byte[] signedBytes;

            // Copies the range in 8192-byte chunks into memory, since both CMS builders take a
            // byte array.
            while ((count = s.Read(buf, 0, 8192)) > 0)
            {
                ms.Write(buf, 0, count);
            }

            // With an active TSA, the CMS gets a time-stamp token as an unsigned attribute;
            // otherwise it is the plain CMS from FirmarContenidoV2.
            if (serviceTSA.inActivo == true)
            {
                signedBytes = FirmarContenidoTSA(ms.ToArray(), (Certificate), fsPDfFirmado);
            }
            else
            {
                // Versión Standar sin Tsa y con CRL.
                try
                {
                   signedBytes = FirmarContenidoV2(ms.ToArray(), (Certificate), fsPDfFirmado);
                }
                catch (CmsException e)
                {
                    // On a CMS failure, the output stream is closed and the partly written file is
                    // deleted before rethrowing.
                    fsPDfFirmado.Close();
                    File.Delete(datosBean.pdfFirma);
                    throw new CmsException(e.Message, e);
                }
            }
            // paddedSig starts zero-filled, so the unused tail of the reserved space becomes hex
            // zeros. An encoded CMS longer than estimatedSize makes Array.Copy throw.
            byte[] paddedSig = new byte[estimatedSize];

            PdfDictionary dic2 = new PdfDictionary();

            System.Array.Copy(signedBytes, 0, paddedSig, 0, signedBytes.Length);
            dic2.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));
            // Close writes the hex /Contents into the reserved space and finishes the file.
            objPdfSignatureAppearance.Close(dic2);

            // closes the reader
            pdfReader.Close();

            // A result of one byte or less counts as failure, and the file just written is
            // removed.
            if (signedBytes.Length > 1)
            {
                flag = true;
            }
            else
            {
                flag = false;
                Borrar_Archivo(datosBean.pdfFirma);
            }
            return flag;

        }

        /// <summary>
        /// Builds an encoded CMS SignedData over msg with BouncyCastle. It embeds every certificate
        /// of the signer's Windows chain, or only the signer when GetChain returns null. On any
        /// failure it closes the PDF output stream and rethrows.
        /// </summary>
        private byte[] FirmarContenidoV2(byte[] msg, X509Certificate2 signerCert, FileStream fileStreamPDFfirmado)
        {
            
            X509CertificateParser x509CertificateParser;
            X509Chain x509Chain;
            IList certList;
            IX509Store x509CertStore;
            CmsSignedDataGenerator cmsGenerator;
            byte[] signedBytes;

            try
            {
                
                x509CertificateParser = new X509CertificateParser();
                x509Chain = GetChain(signerCert);
                certList = new ArrayList();

                if (x509Chain != null)
                {
                    foreach (X509ChainElement element in x509Chain.ChainElements)
                    {
                        certList.Add(x509CertificateParser.ReadCertificate(element.Certificate.RawData));
                    }
                }
                else{
                    //Esta Firmando solo con el Certificado.
                    certList.Add(x509CertificateParser.ReadCertificate(signerCert.RawData));
                }

                // Wraps the parsed certificates in a collection store so the generator can embed
                // them.
                x509CertStore = X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certList));

                cmsGenerator = new CmsSignedDataGenerator();

                cmsGenerator.AddCertificates(x509CertStore);

                // The digest OID comes from the HashAlgorithm enum name through the Oid
                // friendly-name lookup; for example, SHA256 maps to its dotted OID value.
                cmsGenerator.AddSigner(signerCert, x509CertificateParser.ReadCertificate(signerCert.RawData), new Oid(HashAlgorithm.ToString()).Value);

                bool detached = false;

                // This overload receives the Windows certificate along with the shared
                // CRLRevocationInfo list. The content-type OID is passed as a string, and detached
                // is false.
                signedBytes = cmsGenerator.Generate(signerCert, detached, "1.2.840.113549.1.7.1", new CmsProcessableByteArray(msg),false,CRLRevocationInfo).GetEncoded();
            }
            catch
            {

                fileStreamPDFfirmado.Close();
                throw;
            }

            return signedBytes;

        }

        /// <summary>
        /// Time-stamps the signature produced by FirmarContenidoV2. It hashes the first signer's
        /// signature value with the TSA's hash algorithm, asks the TSA for a token over that hash,
        /// and stores the token as the signer's unsigned attributes. The rebuilt store holds only
        /// that first signer, the single one FirmarContenidoV2 adds.
        /// </summary>
        private byte[] FirmarContenidoTSA(byte[] msg, X509Certificate2 signerCert, FileStream fileStreamPDFfirmado)
        {           

            try
            {
               
                CmsSignedData cmsSigned = new CmsSignedData(FirmarContenidoV2(msg, signerCert, fileStreamPDFfirmado));

               
                // get our brand-new SignerInformationStore
                SignerInformationStore signerInformationStore = cmsSigned.GetSignerInfos();
                SignerInformation signerInformation = null;
                // Takes the first signer and stops.
                foreach (SignerInformation item in signerInformationStore.GetSigners())
                {
                    signerInformation = item;
                    break;
                }

                // obtain the bytestream from the signed Message([Hash]) 
                // and from the signed and timestamped message ([Hash])
                Asn1InputStream asn1InputStream = new Asn1InputStream(new System.IO.MemoryStream(serviceTSA.GetTimestampTokenV2(serviceTSA.ComputeHash(signerInformation.GetSignature(), this.serviceTSA.TimeStamping.HashAlgorithm))));

                // ***************************************************
                // *  create a new Signer Info with a new Attributes *
                // ***************************************************

                Asn1EncodableVector unsignedAttributes = new Asn1EncodableVector();
                // The attribute is built as SEQUENCE { attribute type from ID_TIME_STAMP_TOKEN,
                // SET { token } }, the shape AttributeTable reads.
                Asn1EncodableVector timeStampAttribute = new Asn1EncodableVector();

                timeStampAttribute.Add(new Asn1Encodable[] { new DerObjectIdentifier(serviceTSA.ID_TIME_STAMP_TOKEN) });
                // The TSA reply is read as one ASN.1 sequence; a reply of another type fails this
                // cast.
                Asn1Sequence asn1Sequence = (Asn1Sequence)asn1InputStream.ReadObject();
                timeStampAttribute.Add(new Asn1Encodable[] { new DerSet(asn1Sequence) });
                unsignedAttributes.Add(new Asn1Encodable[] { new DerSequence(timeStampAttribute) });

                AttributeTable attributeTable = new AttributeTable(unsignedAttributes);

                // ReplaceUnsignedAttributes replaces rather than merges, so this table becomes the
                // signer's whole unsigned set.
                SignerInformation signerInformationNew = SignerInformation.ReplaceUnsignedAttributes(signerInformation, attributeTable);

                // and create a new SignerInformationStore to replace the existing one.
                IList arrayListSigner = new ArrayList();
                arrayListSigner.Add(signerInformationNew);
                SignerInformationStore newSignerInformationStore = new SignerInformationStore(arrayListSigner);

                // ReplaceSigners keeps the certificates and content and swaps in the new signer
                // store.
                return CmsSignedData.ReplaceSigners(cmsSigned, newSignerInformationStore).GetEncoded();


                
                
            }
            catch
            {

                // The PDF output stream is closed before rethrowing, even if FirmarContenidoV2
                // already closed it on its own failure.
                fileStreamPDFfirmado.Close();
                throw;
            }

        }

        /// <summary>
        /// Builds the Windows chain with revocation checking off. The result of Build is not read,
        /// so whatever elements it gathered are returned. Only an exception yields null, which
        /// makes FirmarContenidoV2 embed the signer certificate alone.
        /// </summary>
        private X509Chain GetChain(X509Certificate2 signingCertificate)
        {
            try
            {
                X509Chain subChain = new X509Chain();

                    subChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    subChain.Build(signingCertificate);


                return subChain;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Signs through iTextSharp's PdfPKCS7 instead of a hand-built CMS. It embeds the OCSP
        /// response bytes in the signed attributes and, when the TSA is active, gets a time stamp
        /// through TSAClientBouncyCastle. Field placement and appearance setup follow the same
        /// steps as FirmarPDFitext. Any exception from signing onward closes the streams, deletes
        /// the output file and is rethrown.
        /// </summary>
        public bool FirmarPDFOcsp(X509Certificate2 Certificate, DatosFirmaBean datosBean, byte[] ocsp)
        {
            bool flag = false;
            DateTime now = DateTime.Now;

            // Obtener el objeto Certificado o X509Certificate2
            Org.BouncyCastle.X509.X509Certificate x509Certificate2 = CertUtilService.getX509Certificate(Certificate);

            X509CertificateParser x509CertificateParser = new X509CertificateParser();
            // Convertir el Certificado en un X509Certificate.
            Org.BouncyCastle.X509.X509Certificate[] certPath = { x509CertificateParser.ReadCertificate(Certificate.RawData) };

            iTextSharp.text.pdf.ITSAClient tsaClient = null;
            if (serviceTSA.inActivo == true)
            {
                now = serviceTSA.getDateTimeTSA();
                // The TSA client uses the URL and credentials of the TSA chosen in the
                // constructor.
                tsaClient = new iTextSharp.text.pdf.TSAClientBouncyCastle(serviceTSA.timeStamp.Url, serviceTSA.timeStamp.User, serviceTSA.timeStamp.Password);
            }


            // Creamos el objeto del documento con su ruta original.
            PdfReader pdfReader = new PdfReader(datosBean.pdfOrigen);
            // create a context for the write operation
            FileStream fsPDfFirmado = new FileStream(datosBean.pdfFirma, FileMode.Create, System.IO.FileAccess.Write);
            // Estampamos el Nuevo pdf desde la ruta original.
            PdfStamper pdfStamper = PdfStamper.CreateSignature(pdfReader, fsPDfFirmado, '\0', null, true);
            // Obtener el objeto de la apariencia de la firma 
            PdfSignatureAppearance objPdfSignatureAppearance = pdfStamper.SignatureAppearance;

            objPdfSignatureAppearance.FechaNumeral = datosBean.TipoDocumento;
            objPdfSignatureAppearance.IdFirma = datosBean.IdFirma;
            objPdfSignatureAppearance.IdTipoFirma = datosBean.IdTipoFirma;

            // Same all-pages placement as FirmarPDFitext: pages within 5 points of the chosen
            // page's size, with the same rotation, share its position; the others get positions by
            // signature type.
            if (datosBean.firmaTodasLasPaginas == true)
            {
                objPdfSignatureAppearance.firmaTodasLasPaginas = true;
                int TotalPages = pdfReader.NumberOfPages;
                // Read before the loop, because the loop overwrites PageFirma.
                int pageNumberElegida = datosBean.PageFirma;
                objPdfSignatureAppearance.NumPages = TotalPages;

                iTextSharp.text.Rectangle sizePagina = pdfReader.GetPageSize(pageNumberElegida);

                int widthPagina = (int)sizePagina.Width;
                int heightPagina = (int)sizePagina.Height;

                int rotacionElegida = pdfReader.GetPageRotation(pageNumberElegida);

                log.SetMensajeLog("rotacionElegida: " + rotacionElegida, false);

                //casos firma desde frontEnd
                PosicionBean nuevaPosicion = posicionFirmaService.getPosicion(datosBean, pdfReader);


                //logica para reposicion en caso el Acuseco de RECIBO IGUALES
                int minHeightPages = 0;
                // Shortest page by rotated height, the first one on ties. Its number goes to
                // getPosicion2.
                int pagina_minHeightPages = 1;
                for (int i = 0; i < TotalPages; i++)
                {
                    iTextSharp.text.Rectangle sizeTMP = pdfReader.GetPageSizeWithRotation(i + 1);
                    int height_tmp = (int)sizeTMP.Height;
                    if (i == 0)
                    {
                        minHeightPages = height_tmp;
                    }
                    if (height_tmp < minHeightPages)
                    {
                        minHeightPages = height_tmp;
                        pagina_minHeightPages = i + 1;
                    }
                }

                for (int i = 0; i < TotalPages; i++)
                {
                    iTextSharp.text.Rectangle size = pdfReader.GetPageSize(i + 1);
                    int width = (int)size.Width;
                    int height = (int)size.Height;

                    int rotacionDimension = pdfReader.GetPageRotation(i + 1);
                    log.SetMensajeLog("rotacionDimension: " + rotacionDimension, false);

                    if (datosBean.Visible == true)
                    {
                        // Marcando que pagina sea la que mostrará el sello de firma visible
                        datosBean.PageFirma = i + 1;

                        if (pageNumberElegida == (i + 1))
                        {
                            if (datosBean.IdTipoFirma.Equals("VB_DIN"))
                            {
                                PosicionBean posicionBean1 = posicionFirmaService.getPosicion2(datosBean, pdfReader, i + 1, pagina_minHeightPages,1);

                                sizePagina = new iTextSharp.text.Rectangle(posicionBean1.llx, posicionBean1.lly, posicionBean1.urx, posicionBean1.ury);
                               

                            }
                            else
                            {
                                sizePagina = new iTextSharp.text.Rectangle(nuevaPosicion.llx, nuevaPosicion.lly, nuevaPosicion.urx, nuevaPosicion.ury);

                                objPdfSignatureAppearance.PagesIguales.Add(i + 1);
                            }

                        }
                        else
                        {
                            // Same 5-point size tolerance and rotation match as in FirmarPDFitext.
                            if (widthPagina - 5 <= width && width <= widthPagina + 5 &&
                                heightPagina - 5 <= height && height <= heightPagina + 5 &&
                                rotacionElegida == rotacionDimension)
                            {
                                if (datosBean.IdTipoFirma.Equals("VB_DIN"))
                                {
                                    PosicionBean posicionBean1 = posicionFirmaService.getPosicion2(datosBean, pdfReader, i + 1, pagina_minHeightPages,1);

                                    sizePagina = new iTextSharp.text.Rectangle(posicionBean1.llx, posicionBean1.lly, posicionBean1.urx, posicionBean1.ury);


                                    objPdfSignatureAppearance.PagesIguales.Add(i + 1);

                                }
                                else
                                {
                                    sizePagina = new iTextSharp.text.Rectangle(nuevaPosicion.llx, nuevaPosicion.lly, nuevaPosicion.urx, nuevaPosicion.ury);

                                    objPdfSignatureAppearance.PagesIguales.Add(i + 1);
                                }

                            }
                            else
                            if (datosBean.IdTipoFirma.Equals("FIRMA_AVA") || datosBean.IdTipoFirma.Equals("VB_AVA"))
                            {

                                PosicionBean posicionBean1 = posicionFirmaService.getPosicion2(datosBean, pdfReader, i + 1, pagina_minHeightPages,pageNumberElegida);


                                sizePagina = new iTextSharp.text.Rectangle(posicionBean1.llx, posicionBean1.lly, posicionBean1.urx, posicionBean1.ury);

                            }
                            else if (datosBean.IdTipoFirma.Equals("VB_DIN"))
                            {

                                PosicionBean posicionBean1 = posicionFirmaService.getPosicion2(datosBean, pdfReader, i + 1, pagina_minHeightPages,1);

                                sizePagina = new iTextSharp.text.Rectangle(posicionBean1.llx, posicionBean1.lly, posicionBean1.urx, posicionBean1.ury);

                            }
                            else
                            {
                                PosicionBean posicionBean2 = posicionFirmaService.getPosicion(datosBean, pdfReader);

                                sizePagina = new iTextSharp.text.Rectangle(posicionBean2.llx, posicionBean2.lly, posicionBean2.urx, posicionBean2.ury);

                            }



                        }
                        // Placed with the chosen page number for every page the loop visits.
                        objPdfSignatureAppearance.SetVisibleSignatureAll(sizePagina, pageNumberElegida, datosBean.NombreCampoFirma);
                    }


                }
            }

            if (datosBean.firmaTodasLasPaginas == false)
            {
                if (datosBean.Visible == true)
                {
                    datosBean.PosicionXY = posicionFirmaService.getPosicion(datosBean, pdfReader);

                    iTextSharp.text.Rectangle sizePagina = new iTextSharp.text.Rectangle(datosBean.PosicionXY.llx, datosBean.PosicionXY.lly, datosBean.PosicionXY.urx, datosBean.PosicionXY.ury);

                    objPdfSignatureAppearance.SetVisibleSignature(sizePagina, datosBean.PageFirma, datosBean.NombreCampoFirma);
                }
            }


            objPdfSignatureAppearance.Area = datosBean.Area;
            objPdfSignatureAppearance.Telefono = datosBean.Telefono;
            objPdfSignatureAppearance.Anexo = datosBean.Anexo;
            objPdfSignatureAppearance.Url = datosBean.Url;
            objPdfSignatureAppearance.SignDate = now;
            objPdfSignatureAppearance.Acro6Layers = true;
            /* Set the certificate that will sign the PDF */
            objPdfSignatureAppearance.SetCrypto(null, certPath, null, null);



            // Same cargo handling as FirmarPDFitext: skipped for null or "null"; otherwise
            // lowercased, title-cased and cut at 55 characters.
            if (datosBean.Cargo != null)
            {
                if (datosBean.Cargo.ToLower() != "null")
                {
                    datosBean.Cargo = datosBean.Cargo.ToLower();

                    System.Globalization.CultureInfo cultInfo = new System.Globalization.CultureInfo("en-US", false);
                    TextInfo txtInfo = cultInfo.TextInfo;

                    String cargoTMP = txtInfo.ToTitleCase(datosBean.Cargo);

                    if (cargoTMP.Length >= 55)
                    {
                        cargoTMP = cargoTMP.Substring(0, 55);
                    }
                    objPdfSignatureAppearance.Cargo = cargoTMP;
                }
            }



            if (datosBean.Motivo != null)
            {
                objPdfSignatureAppearance.Reason = datosBean.Motivo;
            }

            if (datosBean.Lugar != null)
            {
                objPdfSignatureAppearance.Location = datosBean.Lugar;
            }

            if (datosBean.NumeroDoc != null)
            {
                objPdfSignatureAppearance.Contact = datosBean.NumeroDoc;

                objPdfSignatureAppearance.NumeroDoc = datosBean.NumeroDoc;
                objPdfSignatureAppearance.FechaDoc = datosBean.FechaDoc;
            }

            if (datosBean.ImagenFirma != null)
            {
                objPdfSignatureAppearance.SignatureGraphic = Image.GetInstance(datosBean.ImagenFirma, ImageFormat.Png);
                if (datosBean.Tipo == TipoFirmaEstilo.GraphicAndDescriptionAndNumber)
                {
                    objPdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescriptionAndNumber;
                }
                else
                {
                    objPdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
                }

            }
            else
            {
                objPdfSignatureAppearance.Render = PdfSignatureAppearance.SignatureRender.Description;
            }



            PdfName filtro = PdfName.ADBE_PKCS7_DETACHED;
            PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKLITE, filtro);

            dic.Date = new PdfDate(objPdfSignatureAppearance.SignDate);

            string valor_cn = iTextSharp.text.pdf.PdfPKCS7.GetSubjectFields(certPath[0]).GetField("CN");
            dic.Name = valor_cn;

            if (objPdfSignatureAppearance.Cargo != null)
            {
                dic.Cargo = datosBean.Cargo;
            }

            if (objPdfSignatureAppearance.Reason != null)
            {
                dic.Reason = objPdfSignatureAppearance.Reason;
            }

            if (objPdfSignatureAppearance.Location != null)
            {
                dic.Location = objPdfSignatureAppearance.Location;
            }

            if (objPdfSignatureAppearance.Contact != null)
            {
                dic.Contact = objPdfSignatureAppearance.Contact;
            }
            objPdfSignatureAppearance.CryptoDictionary = dic;

            X509Chain x509Chain = X509Chain.Create();
            x509Chain.Build(Certificate);



            // Space reserved for the signature, including the certificate chain
            int estimatedSize = 8000;
            // Same sizing rule: 8000 plus the DER length of each chain certificate, then doubled
            // for hex with two brackets added.
            foreach (X509ChainElement element in x509Chain.ChainElements)
            {
                estimatedSize += element.Certificate.RawData.Length;
            }



            Hashtable exc = new Hashtable();
            exc[PdfName.CONTENTS] = estimatedSize * 2 + 2;
            objPdfSignatureAppearance.PreClose2(exc);
           

            // X509Certificate2Signature signs with the Windows certificate's key using SHA-256.
            // Its hash name drives both PdfPKCS7 and the digest of the byte range.
            IExternalSignature externalSignature = new X509Certificate2Signature(Certificate, "SHA-256");
            String hashAlgorithm = externalSignature.GetHashAlgorithm();


            iTextSharp.text.pdf.PdfPKCS7 pdfPKCS7 = new iTextSharp.text.pdf.PdfPKCS7(null, certPath, null, hashAlgorithm, false);
            Org.BouncyCastle.Crypto.IDigest iDigest = Org.BouncyCastle.Security.DigestUtilities.GetDigest(hashAlgorithm);

            Stream s = objPdfSignatureAppearance.RangeStream;
            // The range stream is digested directly, without buffering it as FirmarPDFitext does.
            byte[] hash = DigestAlgorithms.Digest(s, hashAlgorithm);

            /*seccion de ocsp y crl*/
            byte[] sh = pdfPKCS7.GetAuthenticatedAttributeBytes(hash, now, (ocsp));

            /*firmar el sh*/
            byte[] extSignature = null;
            try
            {
                // If the signature from Sign is not exactly 256 bytes long, SignToken is run on
                // the same attribute bytes and its result is used instead.
                extSignature = externalSignature.Sign(sh);
                if (extSignature.Length != 256)
                {
                    extSignature = externalSignature.SignToken(sh);
                }
                // GetEncodedPKCS7 rebuilds the authenticated attributes from hash, now and ocsp.
                // These must be the same values used to build sh, or the stored signature would
                // not match the attributes.
                pdfPKCS7.SetExternalDigest(extSignature, null, externalSignature.GetEncryptionAlgorithm());



                byte[] paddedSig = new byte[estimatedSize];

                // With a tsaClient, GetEncodedPKCS7 requests the time stamp itself; with null it
                // adds none.
                byte[] encodedSig = pdfPKCS7.GetEncodedPKCS7(hash, now, tsaClient, ocsp);

                System.Array.Copy(encodedSig, 0, paddedSig, 0, encodedSig.Length);

                if (estimatedSize + 2 < encodedSig.Length)
                    throw new Exception("No hay espacio para la Firma");

                PdfDictionary dic2 = new PdfDictionary();

                dic2.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));
                objPdfSignatureAppearance.Close(dic2);

                // closes the reader
                pdfReader.Close();

                // Success is judged on the length of the authenticated-attribute bytes, not on the
                // encoded signature.
                if (sh.Length > 1)
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                    fsPDfFirmado.Close();
                }


            }
            catch (Exception)
            {
                // Any failure while signing or writing closes both streams, removes the output
                // file and rethrows, so ejecutaFirmaPDF receives the exception.
                flag = false;
                fsPDfFirmado.Close();
                pdfReader.Close();
                Borrar_Archivo(datosBean.pdfFirma);
                throw;
            }

            return flag;
        }

        /**
	 * Firma el contenido (datos) con el SignedData.
	 * 
	 * @param msg
	 *            Mensaje a firmar
	 * @param signerCert
	 *            Certificado de Firma
	 * @param detached
	 * @return Retorna la firma  
	 */
        private byte[] FirmarContenido(byte[] msg, X509Certificate2 signerCert, bool detached, System.Windows.Window owner, bool pidPassword)
        {
            // Chooses how to build the CMS. With pidPassword true, WpfComputeSignatureModal
            // computes it modally over owner and its signedBytes is read after the dialog closes.
            // Otherwise FirmarContenido_NoModal does it directly. Both receive the same TSA
            // service and logger.
            byte[] signedBytes = null;

            if (pidPassword == true)
            {
                // Usa el Modal.
                WpfComputeSignatureModal wpfComputeSignatureModal = new WpfComputeSignatureModal(msg, signerCert, detached, serviceTSA, log);
                wpfComputeSignatureModal.Owner = owner;
                wpfComputeSignatureModal.ShowDialog();
                signedBytes = wpfComputeSignatureModal.signedBytes;
                
            }
            else
            {
                //método alterno no modal.
                signedBytes = FirmarContenido_NoModal(msg, signerCert, detached, serviceTSA, log);
            }
            return signedBytes;
        }
        /// <summary>
        /// Borrar archivo.
        /// </summary>
        /// <param name="archivo_tmp"></param>
        public void Borrar_Archivo(String archivo_tmp)
        {


            // Only IOException is caught and written to the console; an access-denied error still
            // propagates.
            if (File.Exists(archivo_tmp))
            {
                try
                {
                    File.Delete(archivo_tmp);
                }
                catch (IOException ex)
                {
                    System.Console.WriteLine("Error Borrando: {0}", ex.Message);
                }
            }

        }

        /// <summary>
        /// Title-cases the cargo word by word, then splits it into at most two display lines using
        /// LC1 and LC2 from CaracteresCargoxIdFirma. The result is stored in both
        /// datosFirmaBean.Cargo and objSA.Cargo. datosFirmaBean.Cargo must not be null, since it is
        /// split at once.
        /// </summary>
        public String getCargo(DatosFirmaBean datosFirmaBean, PdfSignatureAppearance objSA)
        {
            String cargoTMP = "";
            String cargoCompleto = "";

            String[] cargo_part = null;

            CultureInfo cultInfo = new System.Globalization.CultureInfo("en-US", false);
            TextInfo txtInfo = cultInfo.TextInfo;

            cargo_part = datosFirmaBean.Cargo.Split(' ');

            int ii = 0;

            foreach (String cargo_sep in cargo_part)
            {
                ii++;
                // Sets cargoTMP to the separator for this word: empty before the first word, then
                // one space, because cargoTMP is no longer empty once a word is added. Example:
                // "jefe de area" yields "Jefe", " de", " Area", joined as "Jefe de Area".
                cargoTMP = cargoTMP.Equals("") ? "" : " ";
                // Words longer than three characters are title-cased. Shorter ones keep their
                // case, except "sub", which is title-cased.
                if (cargo_sep.Length > 3)
                {
                    if (ii == cargo_part.Length)
                    {
                        //COORDINADOR(A)
                        String[] cargo_parse = cargo_sep.Split('(');

                        // For the last word, a single '(' splits it so that only the part before
                        // it is title-cased and the suffix is kept; for example, "coordinador(a)"
                        // becomes "Coordinador(a)". With no '(' or with more than one, only the
                        // first piece is kept.
                        if (cargo_parse.Length == 2)
                        {
                            cargoTMP = cargoTMP + (txtInfo.ToTitleCase(cargo_parse[0]) + "(" + cargo_parse[1]);
                            cargoCompleto = cargoCompleto + cargoTMP;
                        }
                        else
                        {
                            cargoTMP = cargoTMP + txtInfo.ToTitleCase(cargo_parse[0]);
                            cargoCompleto = cargoCompleto + cargoTMP;
                        }
                    }
                    else
                    {
                        cargoTMP = cargoTMP + txtInfo.ToTitleCase(cargo_sep);
                        cargoCompleto = cargoCompleto + cargoTMP;
                    }

                }
                else
                {
                    if(cargo_sep=="sub")
                    {
                        cargoTMP = cargoTMP + txtInfo.ToTitleCase(cargo_sep);
                        cargoCompleto = cargoCompleto + cargoTMP;
                    }
                    else{
                        cargoTMP = cargoTMP + cargo_sep;
                        cargoCompleto = cargoCompleto + cargoTMP;
                    }
                }
            }

            datosFirmaBean.Cargo = cargoCompleto;


            // Sets LF1, LF2, LC1 and LC2 for this IdFirma before they are read below.
            CaracteresCargoxIdFirma(datosFirmaBean);

            objSA.LF1 = LF1;
            objSA.LF2 = LF2;
            int k = datosFirmaBean.Cargo.Length;

            // Example with LC1 27 and LC2 34. A 40-character cargo gives n 13: the first 27
            // characters, a line break, then the last 13 trimmed. A 70-character cargo gives n 43,
            // which is over 34, so only 34 characters go on the second line and the rest is
            // dropped.
            if (k > LC1)
            {
                int n = k - LC1;
                if (n > LC2)
                {
                    objSA.Cargo = datosFirmaBean.Cargo.Substring(0, LC1) + "\r\n" + datosFirmaBean.Cargo.Substring(LC1, LC2).Trim();
                }
                else
                {
                    objSA.Cargo = datosFirmaBean.Cargo.Substring(0, LC1) + "\r\n" + datosFirmaBean.Cargo.Substring(LC1, n).Trim();
                }
            }
            else
            {
                objSA.Cargo = datosFirmaBean.Cargo;
            }
            return objSA.Cargo;

        }



        /// <summary>
        /// Sets the layout limits by IdFirma: "1", "2" and "4" share one set, "3" and "5" another.
        /// Any other value, null included, leaves the fields as they were.
        /// </summary>
        public void CaracteresCargoxIdFirma(DatosFirmaBean datosBean)
        {
            if (datosBean.IdFirma == "1" || datosBean.IdFirma == "2" || datosBean.IdFirma == "4")
            {
                LF1 = 8;
                LF2 = 28;
                LC1 = 27;
                LC2 = 34;
            }
            else if (datosBean.IdFirma == "3" || datosBean.IdFirma == "5")
            {

                LF1 = 7;
                LF2 = 29;
                LC1 = 25;
                LC2 = 33;
            }
        }

        /**
    * Firma el contenido con el SignedData.
    * 
    * @param msg
    *            Mensaje a firmar
    * @param signerCert
    *            Certificado
    * @param detached
    * @param serviceTSA 
    * @param log 
    * @return Retorna la firma  
    */
        public byte[] FirmarContenido_NoModal(byte[] msg, X509Certificate2 signerCert, bool detached, ServiceTsa serviceTSA, LogUtil.Log log)
        {

            // Signs msg with the .NET SignedCms API, using a SHA-256 digest, embedding only the
            // end certificate, with detached as given. When the TSA is active, each signer's
            // unsigned attributes are replaced by a table from the TSA. Any exception is logged
            // and turned into the one-byte array {0}, which the Length > 1 checks in this class
            // read as failure.
            byte[] signedBytes = null;
            System.Security.Cryptography.Pkcs.ContentInfo contentInfo = new System.Security.Cryptography.Pkcs.ContentInfo(msg);
            System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms(contentInfo, detached);
            System.Security.Cryptography.Pkcs.CmsSigner cmsSigner = new System.Security.Cryptography.Pkcs.CmsSigner(signerCert);
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
            cmsSigner.DigestAlgorithm = new Oid("sha256");


            try
            {
                // Passing silent as false lets Windows show a prompt, such as a key PIN request,
                // while signing.
                signedCms.ComputeSignature(cmsSigner, false);

                signedBytes = signedCms.Encode();


                if (serviceTSA.inActivo == true)
                {
                    CmsSignedData cmsSigned = new CmsSignedData(signedBytes);
                    SignerInformationStore signerInfos = cmsSigned.GetSignerInfos();


                    IList arrayList = new ArrayList();

                    // we could be signing multiple signatures, 
                    /// so this usually iterates only once.
                    foreach (SignerInformation item in signerInfos.GetSigners())
                    {
                        byte[] signature = item.GetSignature();

                        /// create a new Signer Info with a new Attributes ///
                        AttributeTable tstAttributeTable = new Org.BouncyCastle.Asn1.Cms.AttributeTable(serviceTSA.GetTimestamp(signature));

                        SignerInformation signerInformationNew = SignerInformation.ReplaceUnsignedAttributes(item, tstAttributeTable);

                        /// newSigners to replace the existing one.
                        arrayList.Add(signerInformationNew);
                    }

                    SignerInformationStore replacementSigners = new SignerInformationStore(arrayList);

                    /// replace the existing one with the new with the response included.
                    CmsSignedData replacementCmsSigned = CmsSignedData.ReplaceSigners(cmsSigned, replacementSigners);

                    // Re-encodes with the replaced signers, so the returned bytes carry the
                    // time-stamp attributes.
                    signedBytes = replacementCmsSigned.GetEncoded();

                }
            }
            catch (Exception ex)
            {
                log.SetMensajeLog(ex.Message, false);
                // A single zero byte is the failure marker instead of null, so callers can test
                // the length without a null check.
                signedBytes = new byte[] { 0 };
            }







            return signedBytes;
        }


    }
}
