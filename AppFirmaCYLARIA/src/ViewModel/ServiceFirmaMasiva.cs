/*
 * Signs a batch of PDF files with one certificate and shows the input and output files in the main
 * window's list. cargarDataConfigurar must run first, because it builds serviceFirma and the CRL,
 * OCSP and TSL helpers and picks the first usable TSL and TSA. abrirListaPDF fills
 * listaFilePdfBean and the list view with file details. firmarListaPdf pairs each file with a
 * parameter entry by position, asks for confirmation and calls ejecutaFirmaMasivaPDF. That method
 * checks the chosen certificate once, signs the files in order, stops at the first failure and
 * replaces the list with the signed outputs.
 */
using AppFirmaCYLARIA.Properties;
using AppFirmaCYLARIA.View;
using iTextSharp.text;
using iTextSharp.text.pdf;
using LogUtil;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;

namespace AppFirmaCYLARIA.ViewModel
{
    // Declaración de la clase
    class ServiceFirmaMasiva
    {
        public Log log = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
        private ValidarDatos validarDatos = new ValidarDatos();
        /// <summary>
        /// Scratch slot that getAsignaValorFilePdfBean rewrites on every call; the same object is
        /// also what that call returns.
        /// </summary>
        private FilePdfBean filePdfBean;
        private ServiceUtils serviceUtils = new ServiceUtils();
        private ServiceFirma serviceFirma;

        /// <summary>
        /// Holds the opened files after abrirListaPDF and, once the first file has been signed, the
        /// signed outputs instead.
        /// </summary>
        public List<FilePdfBean> listaFilePdfBean { get; set; }

        /// <summary>
        /// Built in cargarDataConfigurar and used for the TSL membership check before signing.
        /// </summary>
        public TslUtil.TslXml tsldoc;
        public ServiceTsa serviceTSA = new ServiceTsa();        
        private CertUtil.UtilCrl utilCrl;
        private CertUtil.UtilOcsp ocspClient;
        /// <summary>
        /// Name of the first configured TSL that loaded as active; it stays unset if none did.
        /// </summary>
        public string rutaTSL { get; set; }
        /// <summary>
        /// True only until the first file has been tried; that is the only call in which
        /// FirmarPDFitext is passed true.
        /// </summary>
        public bool pidePassword;

        public void cargarDataConfigurar(DataConfigurar dataConfigurar)
        {
            try
            {
                serviceFirma = new ServiceFirma(dataConfigurar);
                log.SetMensajeLog("Inicio de serviceFirma", false);
                utilCrl = new CertUtil.UtilCrl(serviceUtils.userFolderPathCache);
                ocspClient = new CertUtil.UtilOcsp();
                tsldoc = new TslUtil.TslXml(serviceUtils.userFolderPathCache);
                log.SetMensajeLog("Inicio de comprobación. TSL", false);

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
                // TSLs are tried in list order and the first one left active wins; if none is
                // active, the method still continues, having only logged each error.
                foreach (TslBean dataTSLBean in dataConfigurar.ListTsl)
                {
                    tsldoc.initXml(dataTSLBean.Nombre);
                    if (tsldoc.activo)
                    {
                        rutaTSL = dataTSLBean.Nombre;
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
                else //Cuando la lista de Tsa no esta vacia.
                {
                    log.SetMensajeLog("Iniciamos verificación de datos TSA.", false);
                    foreach (TsaBean tsaBean in dataConfigurar.ListTsa)
                    {
                        try
                        {
                            log.SetMensajeLog("TSA: " + tsaBean.Url, false);
                            log.SetMensajeLog("Validamos la TSA si existe en la TSL", false);
                            // Each TSA is first set up with false and its certificate is fetched.
                            // Any exception moves on to the next entry, and only an entry that
                            // passes is set up again with true before the loop stops. If every TSA
                            // fails, nothing is thrown.
                            serviceTSA.initTSA(false, tsaBean);
                            CertUtil.CertUtilService.getX509CertificateFromBouncyCastle(serviceTSA.GetCertTimeStampTSA());
                            //Si la TSA se valida correctamente, entonces inicializa y sale del for
                            serviceTSA.initTSA(true, tsaBean);
                            break;
                        }
                        catch (Exception ex)
                        {
                            log.SetMensajeLog("Error al verificar la TSA. " + ex.Message, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers receive a new plain Exception that carries only the message, without the
                // original type or stack.
                throw new Exception(ex.Message);
            }
        }

        public MensajeBean abrirListaPDF(String[] rutasPdf, MainWindow owner)
        {
            MensajeBean mensajeBean = new MensajeBean();
            // Each call discards the previous list and view contents. No exception is caught here,
            // so a path that PdfReader cannot open stops the loop, with the earlier files already
            // listed.
            listaFilePdfBean = new List<FilePdfBean>();
            owner.lvListaPdf.Items.Clear();
            for (int i = 0; i < rutasPdf.Length; i++)
            {
                String f = rutasPdf[i];
                FileInfo info = new FileInfo(f);
                filePdfBean = getAsignaValorFilePdfBean(f, info);
                listaFilePdfBean.Add(filePdfBean);
                owner.lvListaPdf.Items.Add(filePdfBean);
            }
            owner.lvListaPdf.Visibility = Visibility.Visible;
            return mensajeBean;
        }

        public MensajeBean firmarListaPdf(List<FilePdfBean> listFilePdfBean, FirmaBean firmaBean, List<EjecutaParam> listaFirmaParam, DataConfigurar dataConfigurar, MainWindow owner)
        {
            MensajeBean mensajeBean = new MensajeBean();
            try
            {
                List<DatosFirmaBean> listDatosFirmaBean = new List<DatosFirmaBean>();
                string mensajeRptaFin = "";

                // The parameters are copied to an array so that PDF j uses entry j. With 3 PDFs
                // and 2 entries, the third lookup throws and the outer catch returns FirmaError.
                EjecutaParam[] arrayFirmaParam = new EjecutaParam[listaFirmaParam.Count];
                int c = 0;
                foreach (EjecutaParam p in listaFirmaParam)
                {
                    arrayFirmaParam[c] = p;
                    c++;
                }

                int j = 0;
                foreach (FilePdfBean beanPdf in listFilePdfBean)
                {
                    DatosFirmaBean datosFirmaBean = new DatosFirmaBean();
                    // The PDF path is set on entry j before validation, so validaBeanXml sees the
                    // file it is paired with.
                    arrayFirmaParam[j].rutaPdf = beanPdf.rutaFilePdf;
                    datosFirmaBean = validarDatos.validaBeanXml(firmaBean, arrayFirmaParam[j], false);
                    datosFirmaBean.firmaTodasLasPaginas = firmaBean.firmaTodasLasPaginas;
                    listDatosFirmaBean.Add(datosFirmaBean);
                    // Ends as the output path of the last file, which becomes the Descripcion on
                    // success.
                    mensajeRptaFin = datosFirmaBean.pdfFirma;
                    j++;
                }

                // A null message is shown as empty text in the dialog.
                string mensaje = dataConfigurar.mensajeFirmaMasiva;
                MensajeConfirmFirmaMasiva mensajeConfirmFirmaMasivaUS = new MensajeConfirmFirmaMasiva(mensaje ?? "", "Confirmación de la Firma Digital Masiva");
                mensajeConfirmFirmaMasivaUS.Owner = owner;
                mensajeConfirmFirmaMasivaUS.ShowDialog();
                // The dialog reports acceptance as ConfirmRpta2.si; any other value is
                // treated as a cancel.
                if (mensajeConfirmFirmaMasivaUS.confirmRpta2 == ConfirmRpta2.si)
                {
                    try
                    {
                        log.SetMensajeLog("Se envia para ejecución de firma pdf.", false);
                        //llamado firmar
                        if (ejecutaFirmaMasivaPDF(listDatosFirmaBean, mensajeBean, owner))
                        {
                            log.SetMensajeLog("Terminó de ejecutar firma pdf.", false);
                            mensajeBean.Tipo = TipoMensaje.FirmaOk;
                            mensajeBean.Codigo = "001";
                            mensajeBean.Descripcion = mensajeRptaFin;
                        }
                        else
                        {
                            // On false, ejecutaFirmaMasivaPDF has already set Tipo and
                            // Descripcion, so they are only logged here.
                            log.SetMensajeLog(mensajeBean.Descripcion + mensajeBean.Tipo, true);
                        }
                        log.SetMensajeLog("Se terminó la función firma pdf", false);
                    }
                    catch (Exception exg)
                    {
                        mensajeBean.Tipo = TipoMensaje.FirmaError;
                        mensajeBean.Descripcion = exg.Message;
                        log.SetMensajeLog(exg.Message, true);
                    }
                }
                else
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaCancelar;
                    log.SetMensajeLog("Se canceló la acción.", false);
                }
            }
            catch (Exception ex)
            {
                mensajeBean.Tipo = TipoMensaje.FirmaError;
                mensajeBean.Descripcion = ex.Message;
                log.SetMensajeLog(ex.Message, true);
            }
            return mensajeBean;
        }

        public bool ejecutaFirmaMasivaPDF(List<DatosFirmaBean> listDatosFirmaBean, MensajeBean mensajeBean, MainWindow owner)
        {
            string mensajeF = "";
            WpfProgressBar progressBar = new WpfProgressBar(listDatosFirmaBean.Count, "Firmando..");
            bool flag = true;
            
            //GetCert
            log.SetMensajeLog("Se envia el diálogo de seleccionar certificado.", false);
            string mensajeTSL;
            // Selection runs outside this method's try, so an exception from it reaches
            // firmarListaPdf, which reports FirmaError.
            X509Certificate2 x509Certificate2 = serviceFirma.SeleccionarCertificado(owner);
            log.SetMensajeLog("Se termina la selección del certificado.", false);
            // The result starts as success, and each failing check below overwrites it.
            mensajeBean.Tipo = TipoMensaje.FirmaOk;
            mensajeBean.Codigo = "001";
            mensajeBean.Descripcion = "OK";

            try
            {
                #region \\Validacion de caducidad, crl
                // A null result, meaning no certificate was chosen, returns at once with
                // FirmaCancelar, before any window state changes.
                if (x509Certificate2 == null)
                {
                    mensajeF = "No selecciono ningun certificado";
                    flag = false;
                    mensajeBean.Tipo = TipoMensaje.FirmaCancelar;
                    mensajeBean.Descripcion = mensajeF;
                    log.SetMensajeLog(mensajeF, false);
                    return flag;
                }

                //Cert de Firma
                flag = ValidarCertificado.paraFirmaDigital(x509Certificate2);
                if (!flag)
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaError;
                    mensajeF = "Certificado: No valido para Firma de Documentos ";
                    log.SetMensajeLog(mensajeF, true);
                    // Every FirmaException thrown in this region lands in this method's own catch,
                    // which sets Tipo to FirmaError and a fixed Descripcion, so the caller sees
                    // that pair and the detail is kept in the log.
                    throw new FirmaException(mensajeF);
                }

                //validar caducidad certificado
                log.SetMensajeLog("Validamos la caducidad del Certificado", false);
                // Here true stops signing, as with the CRL check; for the TSL check, false stops
                // it.
                flag = CertUtil.CertUtilService.CheckCertificateExpired(x509Certificate2, out mensajeF);
                if (flag)
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaErrorCaduca;
                    log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                    throw new FirmaException("Firma : " + mensajeF);
                }

                //Validar si el certificado está en TSL
                log.SetMensajeLog("Validamos la TSL", false);
                flag = tsldoc.IsCertificateInTSL(x509Certificate2, out mensajeTSL);
                if (!flag)
                {
                    mensajeBean.Tipo = TipoMensaje.FirmaErrorTSL;
                    log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                    throw new FirmaException("TSL: " + mensajeTSL);
                }

                //Validar OCSP para OFICIO VIRTUAL (SGD)
                log.SetMensajeLog("Validamos la OCSP - SGD", false);
                CertUtil.OcspStatus ocspStatus = CertUtil.OcspStatus.Desconocido;
                // Revocado stops signing, Correcto skips the CRL, and any other status, including
                // the starting Desconocido, falls back to the CRL check. A non-null response later
                // sends every file through FirmarPDFOcsp with these bytes.
                byte[] ocspResponseData = ocspClient.obtenerRespuesta(ref ocspStatus, x509Certificate2);
                log.SetMensajeLog("ocspStatus: " + ocspStatus, false);
                if (ocspStatus == CertUtil.OcspStatus.Revocado)
                {
                    mensajeF = "OCSP: Certificado Revocado";
                    mensajeBean.Tipo = TipoMensaje.FirmaCRLServer;
                    log.SetMensajeLog("OCSP: " + mensajeF, true);
                    throw new FirmaException("OCSP: " + mensajeF);
                }
                else
                {
                    if (ocspStatus != CertUtil.OcspStatus.Correcto)
                    {
                        log.SetMensajeLog("Validamos la CRL", false);
                        flag = utilCrl.IsCertificatesInCrl(x509Certificate2, out mensajeF);
                        if (flag)
                        {
                            mensajeBean.Tipo = TipoMensaje.FirmaCRLServer;
                            log.SetMensajeLog("Error: " + mensajeBean.Tipo, true);
                            throw new FirmaException("CRL: " + mensajeF);
                        }
                    }

                }
                #endregion

                // Set just before the loop so that the first file, and only that file, takes the
                // branch that clears the list.
                pidePassword = true;

                bool init = true;
                log.SetMensajeLog("Firmando Masivamente.", false);
                int i = 0;
                foreach (DatosFirmaBean datosFirmaBean in listDatosFirmaBean)
                {

                    i++;

                    // Firmar
                    if (pidePassword)
                    {
                        // With OCSP data, both branches make the same call; pidePassword changes
                        // only the last argument of FirmarPDFitext and whether the list is
                        // cleared.
                        if (ocspResponseData != null)
                        {
                            flag = serviceFirma.FirmarPDFOcsp(x509Certificate2, datosFirmaBean, ocspResponseData);
                        }
                        else
                        {
                            flag = serviceFirma.FirmarPDFitext(x509Certificate2, datosFirmaBean, owner, true);
                        }
                        // Cleared after the first attempt, whether it succeeded or not.
                        pidePassword = false;
                        //Si realizo la firma por primera vez, entonces limpio la lista.
                        if (flag)
                        {
                            //Limpia la lista de un solo PI
                            listaFilePdfBean = new List<FilePdfBean>();
                            // The source entries are dropped so that the list then fills with the
                            // signed files; if the first attempt fails, the sources stay and the
                            // loop ends.
                            owner.lvListaPdf.Items.Clear();
                        }
                    }
                    else
                    {
                        if (ocspResponseData != null)
                        {
                            flag = serviceFirma.FirmarPDFOcsp(x509Certificate2, datosFirmaBean, ocspResponseData);
                        }
                        else
                        {
                            flag = serviceFirma.FirmarPDFitext(x509Certificate2, datosFirmaBean, owner, false);
                        }
                    }

                    if (flag)
                    {
                        // The progress bar appears and the window is disabled only after the first
                        // success; with 3 files, the bar is shown after file 1 and receives 1, 2
                        // and 3.
                        if (init)
                        {
                            progressBar.Show();
                            owner.IsEnabled = false;
                            init = false;
                        }

                        //Agrega a la lista los pdfs generados.
                        FileInfo info = new FileInfo(datosFirmaBean.pdfFirma);
                        filePdfBean = getAsignaValorFilePdfBean(datosFirmaBean.pdfFirma, info);
                        listaFilePdfBean.Add(filePdfBean);
                        owner.lvListaPdf.Items.Add(filePdfBean);
                        // i counts the files tried, starting at 1, matching the total given to the
                        // progress bar; a failure breaks out before i is reported.
                        progressBar.enviarProgreso(i, datosFirmaBean.pdfFirma);
                    }

                    if (!flag)
                    {
                        // A failed file's output is deleted if it was written. Outputs already
                        // signed stay, the remaining files are left unsigned, and the window is
                        // restored before leaving the loop.
                        bool existePdfFirma = System.IO.File.Exists(datosFirmaBean.pdfFirma);
                        if (existePdfFirma)
                        {
                            System.IO.File.Delete(datosFirmaBean.pdfFirma);
                        }

                        serviceFirma.cancelaPasswordCertificado(mensajeBean);
                        owner.cerrarCarpetaPDF();
                        owner.setFirmaMasiva(false);
                        progressBar.Close();
                        owner.IsEnabled = true;
                        break;
                    }
                }
                // For a non-empty list, flag holds the last file's result, so it is true only when
                // every file was signed.
                if (flag)
                {
                    owner.lvListaPdf.Visibility = Visibility.Visible;
                    progressBar.Close();
                    owner.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                flag = false;
                mensajeBean.Tipo = TipoMensaje.FirmaError;
                String mensajeError = "Ocurrió un error al firmar la carpeta.";
                mensajeBean.Descripcion = mensajeError;
                log.SetMensajeLog("Error: " + mensajeError + ex.Message, false);
                // The bar is closed and the window re-enabled here too, since an exception can
                // come after the bar was shown.
                progressBar.Close();
                owner.IsEnabled = true;
                owner.cerrarCarpetaPDF();
            }
            return flag;
        }



        /// <summary>
        /// For "C:\docs\a.pdf" this returns "C:\docs".
        /// </summary>
        public string getRutaOrigen(string origen)
        {
            FileInfo fileInfoX = new FileInfo(origen);
            return fileInfoX.DirectoryName;
        }

        public FilePdfBean getAsignaValorFilePdfBean(String f, FileInfo info)
        {
            filePdfBean = new FilePdfBean();
            // The name is the text after the last backslash; a path with none gives index -1, so
            // the whole string is used.
            int index = f.LastIndexOf(@"\");
            filePdfBean.rutaFilePdf = f;
            filePdfBean.nameFilePdf = f.Substring(index + 1);
            // "hh" and "tt" give a 12-hour clock with the current culture's AM/PM mark, and "/"
            // becomes the culture's date separator.
            filePdfBean.fechaModificacionPdf = info.LastWriteTime.ToString("dd/MM/yyyy hh:mm:ss tt");
            filePdfBean.tamañoPdf = convertirByteInKBMB(info.Length);
            filePdfBean.fechaCreacionPdf = info.CreationTime.ToString("dd/MM/yyyy hh:mm:ss tt");
            Bitmap bmp = Resources.pdf01;
            ConvertirImagen con = new ConvertirImagen();
            filePdfBean.ImagePdf = con.BipmapToBitmapImage(bmp);
            bmp.Dispose();
            // Each file is opened with PdfReader only to count its signatures, so this method
            // throws for any file that PdfReader cannot read.
            PdfReader reader = new PdfReader(f);
            AcroFields fields = reader.AcroFields;
            ArrayList names = fields.GetSignatureNames();
            filePdfBean.totalFirmas = names.Count;
            reader.Close();

            return filePdfBean;
        }

        /// <summary>
        /// Integer division truncates sizes rather than rounding them: 1536 gives "1 KB" and
        /// 5,500,000 gives "5 MB". Negative values land in the Bytes branch.
        /// </summary>
        public string convertirByteInKBMB(Int64 Byte)
        {
            Int32 nroInInt32 = 0;
            string convertirKBMB = "-";

            if (Byte < 1024)
            {
                convertirKBMB = Byte.ToString() + " Bytes";
            }
            else if ((Byte >= 1024) && (Byte < 1048576))
            {
                // The value is below 1048576 here, so Convert.ToInt32 cannot overflow.
                nroInInt32 = Convert.ToInt32(Byte) / 1024;
                convertirKBMB = nroInInt32.ToString() + " KB";
            }
            else if (Byte >= 1048576)
            {
                // The division happens on Int64 first, so only the megabyte count has to fit in
                // Int32.
                nroInInt32 = Convert.ToInt32(Byte / 1048576);
                convertirKBMB = nroInInt32.ToString() + " MB";
            }

            return convertirKBMB;
        }

    }
}
