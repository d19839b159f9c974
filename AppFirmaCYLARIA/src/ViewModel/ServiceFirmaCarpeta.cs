/*
 * Drives folder-level PDF signing for the WPF main window. Opening a folder fills a list of file
 * entries and the window's list view, while signing checks one chosen certificate and signs every
 * file in a given list with it. The constructor loads the first active TSL from the configuration
 * and initialises the first TSA whose timestamp certificate can be read. abrirCarpetaPDF builds
 * FilePdfBean entries through getAsignaValorFilePdfBean, and firmarCarpetaPdf turns file entries
 * into DatosFirmaBean items for ejecutaFirmaCarpetaPDF, which validates the certificate against
 * expiry, TSL, OCSP and CRL before signing. The listaFilePdfBean and filePdfBean fields are shared
 * state that both paths overwrite; after signing, the list holds the signed output files instead
 * of the originals.
 */
using AppFirmaCYLARIA.View;
using CertUtil;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using TslUtil;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Chain = System.Security.Cryptography.X509Certificates.X509Chain;
using X509Store = System.Security.Cryptography.X509Certificates.X509Store;

namespace AppFirmaCYLARIA.ViewModel
{
    class ServiceFirmaCarpeta
    {
        /// <summary>
        /// Built in the constructor from the same DataConfigurar; it supplies certificate
        /// selection, the signing calls and password cancellation.
        /// </summary>
        ServiceFirma serviceFirma;
        ValidarDatos validarDatos = new ValidarDatos();
        public String rutaTSL { get; set; }
        public LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
        ServiceApp serviceApp = new ServiceApp();
        /// <summary>
        /// The OCSP and CRL clients are created in the constructor, and the CRL client is given the
        /// user's cache folder.
        /// </summary>
        private CertUtil.UtilOcsp ocspClient;
        private CertUtil.UtilCrl utilCrl;
        /// <summary>
        /// Holds the last TSL the constructor tried; ejecutaFirmaCarpetaPDF asks it whether the
        /// signer's certificate is listed.
        /// </summary>
        public TslUtil.TslXml tsldoc;
        /// <summary>
        /// abrirCarpetaPDF replaces this with a fresh instance for each accepted file, so
        /// afterwards it only describes the last one.
        /// </summary>
        EjecutaParam firmaParam = new EjecutaParam();
        ServiceUtils serviceUtils = new ServiceUtils();

        /// <summary>
        /// Scratch field that getAsignaValorFilePdfBean overwrites with each entry it returns.
        /// </summary>
        private FilePdfBean filePdfBean;
        /// <summary>
        /// Set true just before the signing loop so that only the first signing call can pass true,
        /// then cleared after that first attempt.
        /// </summary>
        public bool pidePassword = false;
        /// <summary>
        /// abrirCarpetaPDF fills this with the opened files; after the first successful signature
        /// it is replaced by a list of the signed output files.
        /// </summary>
        public List<FilePdfBean> listaFilePdfBean { get; set; }
        public ServiceTsa serviceTSA = new ServiceTsa();


        /// <summary>
        /// The null checks run after ServiceFirma, UtilCrl, UtilOcsp and TslXml are created. A null
        /// configuration or a null TSL or TSA list throws, and the outer catch rethrows only the
        /// message as a plain Exception.
        /// </summary>
        public ServiceFirmaCarpeta(DataConfigurar dataConfigurar)
        {
            try
            {
                serviceFirma = new ServiceFirma(dataConfigurar);
                log.SetMensajeLog("Inicio de serviceFirma", false);
                utilCrl = new UtilCrl(serviceUtils.userFolderPathCache);
                ocspClient = new UtilOcsp();
                tsldoc = new TslXml(serviceUtils.userFolderPathCache);
                log.SetMensajeLog("Inicio de comprobación. TSL", false);
                if (dataConfigurar == null)
                {
                    log.SetMensajeLog("error dataconfigurar null", false);
                    throw new System.Exception("error dataconfigurar null");
                }
                if (dataConfigurar.ListTsl == null)
                {
                    log.SetMensajeLog("error Lista de tsl null", false);
                    throw new System.Exception("error Lista de tsl null");
                }

                // Tries each configured TSL in order and stops at the first one that initXml
                // leaves active. If none is active, rutaTSL stays null and tsldoc keeps the state
                // of the last one tried, which the TSL check during signing then uses.
                foreach (TslBean tsl in dataConfigurar.ListTsl)
                {
                    log.SetMensajeLog("init initXml", false);
                    tsldoc.initXml(tsl.Nombre);
                    log.SetMensajeLog("fin initXml", false);
                    if (tsldoc.activo)
                    {
                        rutaTSL = tsl.Nombre;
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
                    throw new System.Exception("error listaTsa null");
                }

                log.SetMensajeLog("Iniciamos verificación de datos TSA.", false);
                // A TSA is accepted when initTSA(false) and reading its timestamp certificate both
                // succeed; it is then initialised again with true and the loop stops. A failing
                // TSA is only logged, so construction still completes when no TSA works.
                foreach (TsaBean tsa in dataConfigurar.ListTsa)
                {
                    try
                    {
                        log.SetMensajeLog("TSA: " + tsa.Url, false);
                        log.SetMensajeLog("Validamos la TSA si existe en la TSL", false);
                        serviceTSA.initTSA(false, tsa);

                        CertUtilService.getX509CertificateFromBouncyCastle(serviceTSA.GetCertTimeStampTSA());

                        serviceTSA.initTSA(true, tsa);
                        break;
                    }
                    catch (System.Exception err)
                    {
                        log.SetMensajeLog("Error al verificar la TSA. " + err.Message, true);
                    }
                }

            }
            catch (System.Exception err)
            {
                throw new System.Exception(err.Message);
            }

        }

        /// <summary>
        /// Every file is validated against the same firmaBean through one shared firmaParam object
        /// whose rutaPdf is overwritten per file; validaBeanXml reads it within the same iteration.
        /// </summary>
        public MensajeBean firmarCarpetaPdf(List<FilePdfBean> listFilePdfBean, FirmaBean firmaBean, EjecutaParam firmaParam, MainWindow owner)
        {
            log.SetMensajeLog("Inicio de firmar Carpeta Pdf", false);
            MensajeBean mensaje = new MensajeBean();
            try
            {

                List<DatosFirmaBean> listaDatosFirmaBean = new List<DatosFirmaBean>();

                String imageFirmaDefault = "";

                
                foreach (FilePdfBean file in listFilePdfBean)
                {
                    DatosFirmaBean datosFirmaBean = new DatosFirmaBean();
                    firmaParam.rutaPdf = file.rutaFilePdf;
                    log.SetMensajeLog("firmaParam.rutaPdf: " + firmaParam.rutaPdf, false);
                    datosFirmaBean = validarDatos.validaBeanXml(firmaBean, firmaParam, true);
                    datosFirmaBean.firmaTodasLasPaginas = firmaBean.firmaTodasLasPaginas;
                    listaDatosFirmaBean.Add(datosFirmaBean);
                    log.SetMensajeLog("datosFirmaBean.pdfFirma: " + datosFirmaBean.pdfFirma, false);
                    // Only the last file's output path survives the loop. On success it becomes
                    // the message description, and it stays an empty string when the list is
                    // empty.
                    imageFirmaDefault = datosFirmaBean.pdfFirma;
                }

                log.SetMensajeLog("Se envia para ejecución de firma pdf.", false);

                // On failure, mensaje already carries the type and text that
                // ejecutaFirmaCarpetaPDF set, so it is only logged here.
                if (ejecutaFirmaCarpetaPDF(listaDatosFirmaBean, mensaje, owner))
                {
                    log.SetMensajeLog("Terminó de ejecutar firma pdf.", false);
                    mensaje.Tipo = TipoMensaje.FirmaOk;
                    mensaje.Codigo = "001";
                    mensaje.Descripcion = imageFirmaDefault;
                }
                else
                {
                    log.SetMensajeLog(mensaje.Descripcion + mensaje.Tipo, true);
                }

                log.SetMensajeLog("Se terminó la función firma pdf", false);
            }
            catch (System.Exception err)
            {
                // Exceptions from validaBeanXml, and from certificate selection, which runs before
                // ejecutaFirmaCarpetaPDF's own try, end here as FirmaError.
                mensaje.Tipo = TipoMensaje.FirmaError;
                mensaje.Descripcion = err.Message;
                log.SetMensajeLog(err.Message, true);

            }

            return mensaje;
        }

        /// <summary>
        /// Signs every item with one certificate that the user picks once. The certificate is
        /// checked for signing use, expiry, TSL membership and OCSP, plus CRL when OCSP does not
        /// report it as correct. Items are then signed in order and the window's list switches to
        /// the signed files. At the first failing item the method stops, deletes that item's output
        /// and returns false.
        /// </summary>
        public bool ejecutaFirmaCarpetaPDF(List<DatosFirmaBean> listDatosFirmaBean, MensajeBean mensajeBean, MainWindow owner)
        {

            // The bar is created up front but shown only once the first file is signed.
            WpfProgressBar progressBar = new WpfProgressBar(listDatosFirmaBean.Count, "Firmando..");
            bool resp = true;

            log.SetMensajeLog("Se envia el diálogo de seleccionar certificado.", false);
            String msgcert;
            X509Certificate2 x509Certificate2 = serviceFirma.SeleccionarCertificado(owner);
            log.SetMensajeLog("Se termina la selección del certificado.", false);

            // Success is assumed up front, and each failure branch below overwrites these fields.
            mensajeBean.Tipo = TipoMensaje.FirmaOk;
            mensajeBean.Codigo = "001";
            mensajeBean.Descripcion = "OK";

            try
            {
                // A cancelled selection returns false with FirmaCancelar and never reaches the
                // generic catch.
                if (x509Certificate2 == null)
                {
                    msgcert = "No selecciono ningun certificado";
                    resp = false;
                    mensajeBean.Tipo = TipoMensaje.FirmaCancelar;
                    mensajeBean.Descripcion = msgcert;
                    log.SetMensajeLog(msgcert, false);
                    return resp;
                }

                resp = ValidarCertificado.paraFirmaDigital(x509Certificate2);
                if (!resp)
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaError;
                    string msgParaFirmaDigital = "Certificado: No valido para Firma de Documentos ";
                    log.SetMensajeLog(msgParaFirmaDigital, true);
                    throw new FirmaException(msgParaFirmaDigital);
                }

                //Validar Certificate Expired
                log.SetMensajeLog("Validamos la caducidad del Certificado", false);
                // CheckCertificateExpired returns true for an expired certificate, so true is the
                // failure case here, unlike the TSL check below.
                resp = CertUtilService.CheckCertificateExpired(x509Certificate2, out msgcert);
                if (resp)
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaErrorCaduca;
                    log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                    throw new FirmaException("Firma : " + msgcert);
                }


                //Validar IsCertificateTsl
                log.SetMensajeLog("Validamos la TSL", false);
                resp = tsldoc.IsCertificateInTSL(x509Certificate2, out msgcert);
                if (!resp)
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaErrorTSL;
                    log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                    throw new FirmaException("TSL: " + msgcert);
                }


                //Validar Ocsp
                log.SetMensajeLog("Validamos la OCSP", false);
                CertUtil.OcspStatus ocspStatus = OcspStatus.Desconocido;
                // ocspStatus is filled by reference. When the returned response bytes are not
                // null, every item is signed through FirmarPDFOcsp with them instead of
                // FirmarPDFitext.
                byte[] ocsp = ocspClient.obtenerRespuesta(ref ocspStatus, x509Certificate2);
                log.SetMensajeLog("ocsp: " + ocsp, false);
                log.SetMensajeLog("ocspStatus: " + ocspStatus, false);
                if (ocspStatus == OcspStatus.Revocado)
                {
                    msgcert = "OCSP: Certificado Revocado";
                    mensajeBean.Tipo = TipoMensaje.FirmaCRLServer;
                    log.SetMensajeLog("OCSP: " + msgcert, true);
                    throw new FirmaException("OCSP: " + msgcert);
                }

                //Validar Crl
                if (ocspStatus != OcspStatus.Correcto)
                {
                    // The CRL is consulted only when OCSP did not answer Correcto, for example
                    // when the status stays Desconocido; a certificate found in the CRL fails with
                    // FirmaCRLServer.
                    log.SetMensajeLog("Validamos la CRL", false);
                    resp = utilCrl.IsCertificatesInCrl(x509Certificate2, out msgcert);
                    if (resp)
                    {
                        mensajeBean.Tipo = TipoMensaje.FirmaCRLServer;
                        log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                        throw new FirmaException("CRL: " + msgcert);
                    }
                }
                pidePassword = true;
                bool flagFile = true;
                string msgAbrirCarpetaPdf = "";
                log.SetMensajeLog("Firmando Carpeta PDF con FirmarPDFitext", false);
                int count = 0;
                // The first iteration is the only one that may ask for the certificate password.
                // If it succeeds, the opened-file list and the list view are emptied so they can
                // be refilled with the signed outputs.
                foreach (DatosFirmaBean item in listDatosFirmaBean)
                {
                    log.SetMensajeLog("item.pdfFirma: " + item.pdfFirma, false);
                    count++;
                    if (pidePassword)
                    {
                        if (ocsp != null)
                        {
                            resp = serviceFirma.FirmarPDFOcsp(x509Certificate2, item, ocsp);
                        }
                        else
                        {
                            resp = serviceFirma.FirmarPDFitext(x509Certificate2, item, owner, pidePassword);
                        }
                        pidePassword = false;
                        if (resp)
                        {
                            // The list is recreated only here, so the later Add depends on the
                            // first item having signed; a failing first item breaks out before
                            // reaching that Add.
                            listaFilePdfBean = new List<FilePdfBean>();
                            owner.lvListaPdf.Items.Clear();
                        }
                    }
                    else
                    {
                        if (ocsp != null)
                        {
                            resp = serviceFirma.FirmarPDFOcsp(x509Certificate2, item, ocsp);
                        }
                        else
                        {
                            resp = serviceFirma.FirmarPDFitext(x509Certificate2, item, owner, pidePassword);
                        }
                    }

                    if (resp)
                    {
                        // Runs once, on the first success. It shows the progress bar, disables the
                        // window while the rest are signed, and stores the source folder with an
                        // "[F]" suffix for the status bar.
                        if (flagFile)
                        {
                            progressBar.Show();
                            owner.IsEnabled = false;
                            msgAbrirCarpetaPdf = getRutaOrigen(item.pdfOrigen) + "[F]";
                            flagFile = false;
                        }

                        // Entries describe the signed output file (pdfFirma), not the source, so
                        // size, dates and signature count are read from the new file.
                        FileInfo info = new FileInfo(item.pdfFirma);
                        filePdfBean = getAsignaValorFilePdfBean(item.pdfFirma, info);
                        listaFilePdfBean.Add(filePdfBean);
                        owner.lvListaPdf.Items.Add(filePdfBean);
                        progressBar.enviarProgreso(count, item.pdfFirma);
                    }

                    // For a failed item, its output file is removed if it was created, the
                    // password session is cancelled through serviceFirma, the folder view is
                    // closed and the loop stops. Items signed earlier keep their outputs.
                    if (!resp)
                    {
                        bool existePdfFirma = File.Exists(item.pdfFirma);
                        if (existePdfFirma)
                        {
                            File.Delete(item.pdfFirma);
                        }
                        serviceFirma.cancelaPasswordCertificado(mensajeBean);
                        owner.cerrarCarpetaPDF();
                        progressBar.Close();
                        owner.IsEnabled = true;
                        break;
                    }
                }

                // After a run that ends with a successful signature, the status bar shows the
                // source folder and the list view is made visible.
                if (resp)
                {
                    owner.StatusBarItemPDF.Content = msgAbrirCarpetaPdf;
                    owner.lvListaPdf.Visibility = Visibility.Visible;
                    progressBar.Close();
                    owner.IsEnabled = true;
                }
            }
            catch (System.Exception err)
            {
                // Every exception here, including the FirmaException validation branches above, is
                // reported as FirmaError with a fixed text that replaces the more specific Tipo
                // those branches set; the exception message reaches only the log.
                resp = false;
                mensajeBean.Tipo = TipoMensaje.FirmaError;
                String msgError = "Ocurrió un error al firmar la carpeta.";
                mensajeBean.Descripcion = msgError;
                log.SetMensajeLog("Error: " + msgError + err.Message, false);
                progressBar.Close();
                owner.IsEnabled = true;
                owner.cerrarCarpetaPDF();
            }

            return resp;
        }

        /// <summary>
        /// Returns the folder that contains the given path; for example, C:\docs\a.pdf gives
        /// C:\docs.
        /// </summary>
        public String getRutaOrigen(String origen)
        {
            FileInfo info = new FileInfo(origen);
            return info.DirectoryName;
        }

        /// <summary>
        /// Returns true only when every path ends in an extension equal to .pdf in any letter case,
        /// and an empty array gives true. The extension runs from the last dot of the whole path,
        /// so "a.PDF" passes, while "notes.txt" or a path with no dot fails and ends the scan.
        /// </summary>
        public bool getVerifyExtensionFiles(String[] lAllFiles)
        {
            bool resp = true;
            String extension = "";
            String nameEx = "";
            //get and set file
            foreach (var item in lAllFiles)
            {
                int posPunto = item.LastIndexOf(".");
                if (posPunto < 0)
                {
                    resp = false;
                    break;
                }
                extension = item.Substring(posPunto);
                nameEx = extension.ToLower();
                if (nameEx != ".pdf")
                {
                    resp = false;
                    break;
                }
            }

            return resp;
        }

        /// <summary>
        /// Loads the top level of a folder into the list and the window. The folder is rejected if
        /// any file in it is not a PDF; otherwise each .pdf file is added in sorted order after
        /// checks on its extension, PDF content, existence and whether it is in use. The result is
        /// CarpetaOk, FileError at the first rejected file, or CarpetaError for a non-PDF folder,
        /// an empty folder or any exception.
        /// </summary>
        public MensajeBean abrirCarpetaPDF(String rCarpetaPdf, MainWindow owner)
        {
            MensajeBean mensaje = new MensajeBean();
            mensaje.Tipo = TipoMensaje.CarpetaOk;
            WpfProgressBar progressBar = null;
            try
            {
                string[] files = null;
                string[] filesAll;

                var sCarpeta = rCarpetaPdf;
                log.SetMensajeLog("Se abre la carpeta: " + sCarpeta, false);
                //obtenemos la cantidad de archivos no validos
                filesAll = System.IO.Directory.GetFiles(sCarpeta, "*.*");
                // The *.* listing is checked first, so a single non-PDF file rejects the whole
                // folder before anything is cleared or shown.
                bool resp = getVerifyExtensionFiles(filesAll);

                //obtenemos los archivos validos
                files = System.IO.Directory.GetFiles(sCarpeta, "*.pdf");
                //ordenamos su stack de archivos
                var orderedFiles = files.OrderBy(f => f);
                //check if file type is Pdf

                if (resp)
                {
                    log.SetMensajeLog("Carpeta tiene solo files PDF's.", false);

                    // The previous list and view are cleared only at this point, so a rejected or
                    // empty folder leaves them as they were.
                    if (files.Length != 0)
                    {
                        log.SetMensajeLog("Carpeta no esta vacia.", false);
                        listaFilePdfBean = new List<FilePdfBean>();
                        owner.lvListaPdf.Items.Clear();

                        progressBar = new WpfProgressBar(files.Length, "Abriendo..");
                        progressBar.Owner = owner;
                        progressBar.Show();
                        owner.IsEnabled = false;

                        log.SetMensajeLog("Procediendo a comprobar y agregar al view '"
                                           + files.Length + "' archivos de carpeta.", false);
                        int count = 0;

                        // The loop stops at the first file that fails a check, leaving the files
                        // already added in the list and view while mensaje is set to FileError.
                        foreach (var f in orderedFiles)
                        {
                            count++;

                            if (serviceApp.tieneExtencionPDF(f))
                            {

                                //check is PDF
                                if (serviceApp.esUnArchivoPDF(f))
                                {
                                    if (File.Exists(f))
                                    {
                                        FileInfo info = new FileInfo(f);
                                        if (!serviceApp.IsFileinUse(info))
                                        {
                                            firmaParam = new EjecutaParam();
                                            firmaParam.rutaPdf = f;
                                            firmaParam.inTipo = "0";
                                            firmaParam.numeroDoc = null;
                                            filePdfBean = getAsignaValorFilePdfBean(f, info);
                                            listaFilePdfBean.Add(filePdfBean);
                                            owner.lvListaPdf.Items.Add(filePdfBean);
                                            progressBar.enviarProgreso(count, f);
                                            progressBar.Refresh();

                                        }
                                        else
                                        {
                                            string fileOpen = "El archivo Pdf: '" + info + "' esta en uso.";
                                            mensaje.Tipo = TipoMensaje.FileError;
                                            mensaje.Descripcion = fileOpen;
                                            log.SetMensajeLog(fileOpen, false);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        string noFile = "El archivo Pdf: '" + f + "' no existe.";
                                        mensaje.Tipo = TipoMensaje.FileError;
                                        mensaje.Descripcion = noFile;
                                        log.SetMensajeLog(noFile, false);
                                        break;
                                    }
                                }
                                else
                                {
                                    String esArchivoPDF = "El archivo Pdf: '" + f + "' no es un tipo de archivo admitido o se encuentra dañado.";
                                    mensaje.Tipo = TipoMensaje.FileError;
                                    mensaje.Descripcion = esArchivoPDF;
                                    log.SetMensajeLog(esArchivoPDF, false);
                                    break;
                                }
                            }
                            else
                            {
                                string tipoArchivoFile = "El archivo: '" + f + "' no tiene el formato .pdf";
                                mensaje.Tipo = TipoMensaje.FileError;
                                mensaje.Descripcion = tipoArchivoFile;
                                log.SetMensajeLog(tipoArchivoFile, false);
                                break;
                            }

                        }
                        log.SetMensajeLog("Comprobado y agregado de: '" + files.Length + "' archivos de carpeta. Ok.", false);
                        // Reached both after a full pass and after a break, so the bar is closed
                        // and the window re-enabled in either case.
                        progressBar.Close();
                        owner.IsEnabled = true;
                    }
                    else
                    {
                        String archivoError = "La carpeta no contiene archivos PDF.";
                        mensaje.Tipo = TipoMensaje.CarpetaError;
                        mensaje.Descripcion = archivoError;
                        log.SetMensajeLog(archivoError, false);
                    }
                }
                else
                {
                    String extError = "La carpeta debe contener solo archivos PDF.";
                    mensaje.Tipo = TipoMensaje.CarpetaError;
                    mensaje.Descripcion = extError;
                    log.SetMensajeLog(extError, false);
                }
            }
            catch (Exception err)
            {
                // Covers errors such as a missing folder, which makes Directory.GetFiles throw, or
                // a PDF that iTextSharp cannot read in getAsignaValorFilePdfBean; the progress bar
                // is closed only if it was created.
                mensaje.Tipo = TipoMensaje.CarpetaError;
                String errorMsg = "Ocurrió un error al abrir carpeta.";
                mensaje.Descripcion = errorMsg;
                log.SetMensajeLog("Error: " + errorMsg + err.Message, true);
                if (progressBar != null)
                {
                    progressBar.Close();
                }
                owner.IsEnabled = true;
            }

            return mensaje;
        }

        /// <summary>
        /// Builds a list entry for path f. The name is the text after the last backslash, and the
        /// dates use day/month/year with a 12-hour clock and AM/PM designator. The size comes from
        /// convertirByteInKBMB, and the signature count is the number of signature field names
        /// iTextSharp reports. The entry is also stored in the filePdfBean field.
        /// </summary>
        public FilePdfBean getAsignaValorFilePdfBean(string f, FileInfo info)
        {
            filePdfBean = new FilePdfBean();

            int index = f.LastIndexOf("\\");
            filePdfBean.rutaFilePdf = f;
            filePdfBean.nameFilePdf = f.Substring(index + 1);
            filePdfBean.fechaModificacionPdf = info.LastWriteTime.ToString("dd/MM/yyyy hh:mm:ss tt");
            filePdfBean.tamañoPdf = convertirByteInKBMB(info.Length);
            filePdfBean.fechaCreacionPdf = info.CreationTime.ToString("dd/MM/yyyy hh:mm:ss tt");

            System.Drawing.Bitmap imagen = Properties.Resources.pdf01;
            ConvertirImagen convertir = new ConvertirImagen();
            filePdfBean.ImagePdf = convertir.BipmapToBitmapImage(imagen);
            // The bitmap has already been encoded into the image's memory stream, so it can be
            // disposed here.
            imagen.Dispose();
            // The PDF is opened only to count its signatures and is closed again right after.
            PdfReader readPdf = new PdfReader(f);
            AcroFields fields = readPdf.AcroFields;
            System.Collections.ArrayList names = fields.GetSignatureNames();
            filePdfBean.totalFirmas = names.Count;
            readPdf.Close();

            return filePdfBean;
        }

        public List<FilePdfBean> getLista()
        {
            return listaFilePdfBean;
        }

        /// <summary>
        /// Integer division truncates, so 1536 gives "1 KB" and 5767168 gives "5 MB".
        /// </summary>
        public String convertirByteInKBMB(long Byte)
        {
            // The thresholds are 1024 and 1048576 bytes; for example, 1023 gives "1023 Bytes" and
            // 1024 gives "1 KB".
            int tamaño = 0;
            String msgTamaño = "-";

            if (Byte < 1024) //bytes
            {
                msgTamaño = Byte.ToString() + " Bytes";
            }
            else if (Byte >= 1024 && Byte < 1048576) //kilobytes
            {
                // The value in this branch is below 1048576, so it fits in an int before the
                // division.
                tamaño = (Convert.ToInt32(Byte) / 1024);
                msgTamaño = tamaño.ToString() + " KB";
            }
            else if (Byte >= 1048576) //megabytes
            {
                // The division is done on the long first, so a file over 2 GB still gives a small
                // int count such as 2048 MB.
                tamaño = Convert.ToInt32(Byte / 1048576);
                msgTamaño = tamaño.ToString() + " MB";
            }

            return msgTamaño;
        }
    }
}
