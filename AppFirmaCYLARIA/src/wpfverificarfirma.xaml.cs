/*
 * Verifies a signed PDF and shows the result. The constructor builds ServiceValidationSignedDoc
 * from the PDF and TSL paths. verFirmantesDelDocPdf fills the signature list and shows the counts.
 * It compares the per-signature integrity and TSL flags with the signature and revision totals,
 * sets labels and a result icon, and then generates a report PDF shown in pdfViewer. A signature
 * can be chosen by its button or by double-click; currentIdSelected and the flyout's open state
 * decide whether the panel toggles or switches. The panel then lists that signature's TSL,
 * timestamp and chain certificates.
 */
using LogUtil;
using MahApps.Metro.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Lógica de interacción para WpfVerificarFirma.xaml
    /// </summary>
    public partial class WpfVerificarFirma : MetroWindow
    {
        public ServiceValidationSignedDoc serviceValidationSignedDoc { get; set; }
        public ServiceParceX509ToCertBean serviceParceX509ToCertBean { get; set; }
        public ServiceReportePdf serviceReportePdf { get; set; }
        public ServiceTime serviceTime { get; set; }
        public List<CertificadoBean>       listDetalleCertificadosBean { get; set; }
        public List<TslUtil.TslStruct>    listDetalleTslStruct { get; set; }
        public List<CertificadoBean>       listDetalleCertTimeStamp { get; set; }
        /// <summary>
        /// Id of the signature whose details were last requested; -1 means none, so the first click
        /// on any signature opens the flyout.
        /// </summary>
        public Int32                    currentIdSelected { get; set; }
        /// <summary>
        /// First entry of the window's Flyouts collection, the detail panel; the as cast yields
        /// null if that entry is not a Flyout.
        /// </summary>
        public Flyout                   flyout { get; set; }
        public string                   pdfFile { get; set; }
        public UserControlPdfViewer     pdfViewer { get; set; }

        public Log log = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

        public WpfVerificarFirma(string pFilePdf, string pRutaTsl)
        {
            try
            {
                // Runs first because Flyouts and the named controls used below exist only after
                // it.
                InitializeComponent();                
                serviceValidationSignedDoc      = new ServiceValidationSignedDoc(pFilePdf, pRutaTsl);
                serviceParceX509ToCertBean      = new ServiceParceX509ToCertBean();
                serviceReportePdf               = new ServiceReportePdf();
                serviceTime                     = new ServiceTime();
                listDetalleCertificadosBean     = new List<CertificadoBean>();
                listDetalleTslStruct            = new List<TslUtil.TslStruct>();
                listDetalleCertTimeStamp        = new List<CertificadoBean>();
                currentIdSelected               = -1;
                flyout                          = Flyouts.Items[0] as Flyout;
                pdfFile                         = pFilePdf;

                // Verification and report creation run inside the constructor; any exception is
                // only logged, so the window can still open with partly filled content.
                verFirmantesDelDocPdf();
            }
            catch (Exception ex){
                log.SetMensajeLog("Error en el constructor wpfVerificarFirma. " + ex.Message, true);
            }
        }

        private void verFirmantesDelDocPdf()
        {
            // Must run before listDatosFirmaDoc, totalSings and totalRevisions are read by the two
            // calls below.
            serviceValidationSignedDoc.fillListDatosFirmaDoc();
            lbListFirmasDoc.ItemsSource = serviceValidationSignedDoc.listDatosFirmaDoc;
            mostrarTotalFirmasEnDocumento();
            mostrarResultadoVerificacionYReportePDF();
        }

        private void mostrarResultadoVerificacionYReportePDF() {
            int nefirmasVerificadas         = 0;
            int nefirmasConDatosConfiables  = 0;
            int nefirmas                    = serviceValidationSignedDoc.totalSings;
            int nRevisiones                 = serviceValidationSignedDoc.totalRevisions;
            bool firmasValidas              = false;
            bool firmasEnTsl                = false;

            // With no signatures, only labelRestVerific changes and no report is built, so
            // pdfViewer stays null and btn_imprimir does nothing.
            if (nefirmas >= 1)
            {
                foreach (DatosFirmaDocBean firma in serviceValidationSignedDoc.listDatosFirmaDoc)
                {
                    if (firma.verifyIntegrity == true)
                    {
                        nefirmasVerificadas ++;
                    }
                    if (firma.signingCertificateFoundedInTsl == true)
                    {
                        nefirmasConDatosConfiables ++;
                    }
                }

                if (nefirmas == nefirmasVerificadas)
                {
                    // nefirmas already equals nefirmasVerificadas here, so this reduces to
                    // revisions matching signatures. For example, 3 signatures, 3 verified and 3
                    // revisions count as valid, while 3 verified with 4 revisions do not.
                    if (nRevisiones == nefirmas && nRevisiones == nefirmasVerificadas)
                    {
                        firmasValidas = true;
                    }
                    else {
                        firmasValidas = false;
                    }
                }
                else
                {
                    firmasValidas = false;
                }


                // Every signature needs signingCertificateFoundedInTsl true; one miss among three
                // makes firmasEnTsl false.
                if (nefirmas == nefirmasConDatosConfiables)
                {
                    firmasEnTsl = true;
                }
                else
                {
                    firmasEnTsl = false;
                }

                if (firmasValidas)
                {                 
                    labelIntegridadDoc.Content = "La integridad del documento es correcta.";
                    labelIntegridadDoc.Foreground = new SolidColorBrush(Colors.Green);
                }
                else
                {
					labelIntegridadDoc.Content = "Error con la integridad del documento.";
					labelIntegridadDoc.Foreground = new SolidColorBrush(Colors.Red);
				}

                if (firmasEnTsl)
                {
                    // Only the failure branch sets a colour; on success labelTsl keeps its
                    // existing foreground.
                    labelTsl.Content = "La entidad emisora fue encontrada en el TSL.";
                }
                else
                {
					labelTsl.Content = "Error no se encontro la entidad emisora en el TSL.";
					labelTsl.Foreground = new SolidColorBrush(Colors.Red);
				}

                // More revisions than signatures takes precedence: the alert is shown and neither
                // icon's visibility is changed, even if every signature verified.
                if (nRevisiones > nefirmas)
                {
                    txtMensaje.Text = "Alerta: el documento tiene cambios no firmados después de la última firma.";
                    txtMensaje.Foreground = new SolidColorBrush(Colors.Red);
                }
                else if (firmasValidas && firmasEnTsl != false)
                {
                    iconResuOk.Visibility   = System.Windows.Visibility.Visible;
                    iconResuFail.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    iconResuFail.Visibility = System.Windows.Visibility.Visible;
                    iconResuOk.Visibility   = System.Windows.Visibility.Hidden;
                }
                crearReportePDF();
            }
            else{
                labelRestVerific.Content = "No se encontro ninguna firma en el documento.";
            }            
        }

        /// <summary>
        /// Feeds serviceReportePdf the file, signatures and totals, writes the report with
        /// crearReporte, and opens its temporary file in a new UserControlPdfViewer. It then reads
        /// that file with iTextSharp to record each page's rotated size and find the widest page,
        /// and passes those sizes to the viewer before hosting it.
        /// </summary>
        private void crearReportePDF() {
            log.SetMensajeLog("Iniciamos lo parametros para el reporte", false);
            serviceReportePdf.pdfFile               = pdfFile;
            serviceReportePdf.listDatosFirmaDoc     = serviceValidationSignedDoc.listDatosFirmaDoc;
            serviceReportePdf.nFirmas               = serviceValidationSignedDoc.totalSings;
            serviceReportePdf.nReviciones            = serviceValidationSignedDoc.totalRevisions;
            log.SetMensajeLog("Creamos reporte de verificación para el documento.", false);
            serviceReportePdf.crearReporte();
            string temporaryPdfFileReport = serviceReportePdf.tempOutputPdfFile;
            pdfViewer = new UserControlPdfViewer(temporaryPdfFileReport);

            iTextSharp.text.pdf.PdfReader pdfReader = new iTextSharp.text.pdf.PdfReader(temporaryPdfFileReport);
            int pagesCount = pdfReader.NumberOfPages;
            int maxWidth = 0, eachWidth = 0, biggestWidthPage = 0;
            ArrayList ArrayListaWidth = new ArrayList();
            ArrayList ArrayListaHeight = new ArrayList();

            for (int k = 0; k < pagesCount; k++)
            {
                // iTextSharp pages start at 1, hence k + 1, and biggestWidthPage is kept 1-based.
                // The comparison uses truncated widths and a strict greater-than, so the first of
                // equally wide pages wins: widths 612, 842, 842 select page 2.
                iTextSharp.text.Rectangle pageRec = pdfReader.GetPageSizeWithRotation(k + 1);
                eachWidth = (int)pageRec.Width;                                             
                if (eachWidth > maxWidth)
                {
                    maxWidth = eachWidth;
                    biggestWidthPage = k+1; 
                }

                string pageWidth = pageRec.Width.ToString();
                string pageHeight = pageRec.Height.ToString();

                // The float goes to text and back and is rounded to the nearest integer, so 595.3
                // becomes 595 and 841.9 becomes 842; list index k is page k + 1.
                int pageWidthInt = Convert.ToInt32(Convert.ToDouble(pageWidth));
                int pageHeightInt = Convert.ToInt32(Convert.ToDouble(pageHeight));
                ArrayListaWidth.Add(pageWidthInt);
                ArrayListaHeight.Add(pageHeightInt);
            }

            // The rotated size, as in the loop, so a rotated widest page keeps its shown width.
            iTextSharp.text.Rectangle biggestPage = pdfReader.GetPageSizeWithRotation(biggestWidthPage);
            // Closed only after the last page size has been read; the values below come from the
            // Rectangle already obtained.
            pdfReader.Close();
            string theBiggestPageWidth    = biggestPage.Width.ToString();
            string theBiggestPageHeight   = biggestPage.Height.ToString();
            int theBiggestPageWidthInt    = Convert.ToInt32(Convert.ToDouble(theBiggestPageWidth));
            int theBiggestPageHeightInt   = Convert.ToInt32(Convert.ToDouble(theBiggestPageHeight));

            // The viewer takes height before width, both here and in the per-page lists.
            pdfViewer.PdfDimension(theBiggestPageHeightInt, theBiggestPageWidthInt);
            pdfViewer.ListaPdfDimension(ArrayListaHeight, ArrayListaWidth);
            // The viewer is attached last, after its dimensions are set.
            pdfViewerHost.Child = pdfViewer;
        }

        private void mostrarTotalFirmasEnDocumento()
        {
            labelTotal.Content           = "Total de número de firmas: " + serviceValidationSignedDoc.totalSings;
            labelTotalRevisiones.Content = "Total de revisiones del doc: " + serviceValidationSignedDoc.totalRevisions;
        }

        private void btn_salir(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnDetCert_Click(object sender, RoutedEventArgs e)
        {   
            log.SetMensajeLog("Se captura un certificado de la lista de certificados del documento.", false);              
            // The clicked button's DataContext is the signature row it sits in.
            DatosFirmaDocBean datosFirmaBean     = (DatosFirmaDocBean)((Button)sender).DataContext;
            // Order matters: the row is selected, the flyout is toggled or opened, and only then
            // are details filled, since getAndShowDetalleFirmaDigital does nothing if the flyout
            // ends up closed.
            seleccionIndexListBox(datosFirmaBean);
            setCurrentIDAndShowFlyOutPanel(datosFirmaBean.idFirmaDocBean);            
            getAndShowDetalleFirmaDigital(datosFirmaBean);
        }

        /// <summary>
        /// Matches rows by idFirmaDocBean, not by reference, and the first match wins; with no
        /// match the selection is left unchanged.
        /// </summary>
        private void seleccionIndexListBox(DatosFirmaDocBean datosFirmaDocBean)
        {   //Metodo que se asegura de seleccionar el DatoFirmaDocBean dentro del Listbox
            List<DatosFirmaDocBean> lFirmas = serviceValidationSignedDoc.listDatosFirmaDoc;
            foreach (DatosFirmaDocBean datos in lFirmas)
            {
                if(datosFirmaDocBean.idFirmaDocBean == datos.idFirmaDocBean) {
                    lbListFirmasDoc.SelectedIndex = lFirmas.IndexOf(datos);                        
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the panel only while the flyout is open, so a click that just closed it leaves the
        /// old contents. The lists are cleared and unbound before being refilled and rebound,
        /// because a List&lt;T&gt; raises no change notifications.
        /// </summary>
        private void getAndShowDetalleFirmaDigital(DatosFirmaDocBean datosFirmaDocBean)
        {
            if (flyout.IsOpen)
            {
                txtSigName.Text = datosFirmaDocBean.singName;                
                limpiarListasDetalles();

                if (datosFirmaDocBean.certificadoTSL != null)
                {
                    listDetalleTslStruct.Add(datosFirmaDocBean.certificadoTSL);
                    lbTSLCert.ItemsSource = listDetalleTslStruct;
                }

                if(datosFirmaDocBean.certificadoTiempo != null)
                {
                    listDetalleCertTimeStamp.Add(datosFirmaDocBean.certificadoTiempo);
                    lbTimeStampCert.ItemsSource = listDetalleCertTimeStamp;
                    verDetalleFirmaTiempo(true);
                }
                else
                {
                    verDetalleFirmaTiempo(false);
                }
                // Assigns the bean's own chain list by reference, so limpiarListasDetalles never
                // clears it.
                listDetalleCertificadosBean = datosFirmaDocBean.certificadoListaDelCertFirmante;
                lbListChainCert.ItemsSource = listDetalleCertificadosBean;
            }
        }

        private void limpiarListasDetalles()
        {
            listDetalleTslStruct.Clear();
            listDetalleCertTimeStamp.Clear();
            lbTimeStampCert.ItemsSource = null;
            lbTSLCert.ItemsSource = null;
            lbListChainCert.ItemsSource = null;
         }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the timestamp section's layout space when there is no
        /// timestamp certificate.
        /// </summary>
        private void verDetalleFirmaTiempo(bool ver)
        {
            if (ver)
            {
                txtCertTimeStamp.Visibility = System.Windows.Visibility.Visible;
                gridCertTimeStamp.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                txtCertTimeStamp.Visibility = System.Windows.Visibility.Hidden;
                gridCertTimeStamp.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// The same id toggles the flyout; a different id is recorded and opens the flyout if it is
        /// closed, and never closes it. For example, with id 2 shown, clicking 2 closes the panel,
        /// clicking 2 again reopens it, and clicking 3 keeps it open for 3.
        /// </summary>
        private void setCurrentIDAndShowFlyOutPanel(int idFirmaDocBean)
        {
            if (currentIdSelected == idFirmaDocBean)
            {
                flyout.IsOpen = (!flyout.IsOpen) ? true : false;
            }
            else
            {
                currentIdSelected = idFirmaDocBean;
                if (!flyout.IsOpen)
                {
                    flyout.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Shows the system dialog for the row's x509Certificate2, owned by this window's handle;
        /// any exception is logged and no dialog appears.
        /// </summary>
        private void Button_Click_VerDetalleCertWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                CertificadoBean datosCertBean = (CertificadoBean)((Button)sender).DataContext;
                IntPtr winHandle = new WindowInteropHelper(this).Handle;
                X509Certificate2 selectedCertServer = datosCertBean.x509Certificate2;
                X509Certificate2UI.DisplayCertificate(selectedCertServer, winHandle);
            }
            catch (Exception ex)
            {
                log.SetMensajeLog(ex.Message, false);
            }
        }

        /// <summary>
        /// Same as above for a TSL row, using its ServiceCert.
        /// </summary>
        private void Button_Click_VerDetalleCertTSLWindow(object sender, RoutedEventArgs e)
        {
            try
            {
                TslUtil.TslStruct tslbean = (TslUtil.TslStruct)((Button)sender).DataContext;
                IntPtr winHandle = new WindowInteropHelper(this).Handle;
                X509Certificate2 selectedCertServer = tslbean.ServiceCert;
                X509Certificate2UI.DisplayCertificate(selectedCertServer, winHandle);
            }
            catch (Exception ex)
            {
                log.SetMensajeLog(ex.Message, false);
            }
        }

        /// <summary>
        /// pdfViewer exists only after crearReportePDF, which runs only when the document has at
        /// least one signature.
        /// </summary>
        private void btn_imprimir(object sender, RoutedEventArgs e) {
            if (pdfViewer != null)
            {
                pdfViewer.imprimirPDF();
            }
        }

        private void lbListFirmasDoc_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            log.SetMensajeLog("Se captura un certificado de la lista de certificados del documento con el evento double click.", false);            
            ListBox lb = (ListBox)sender;
            // SelectedItem can still be null when the double-click hits no row, hence both checks.
            // The click has already set the selection, so seleccionIndexListBox is not needed.
            if (lb.Items.Count != 0)
            {
                DatosFirmaDocBean datosFirmaBean = (DatosFirmaDocBean)lb.SelectedItem;
                if (datosFirmaBean != null )
                {
                    setCurrentIDAndShowFlyOutPanel(datosFirmaBean.idFirmaDocBean);                   
                    getAndShowDetalleFirmaDigital(datosFirmaBean);  
                }
            }
        }

        private void btn_click_ocultarPanel(object sender, RoutedEventArgs e)
        {
            // currentIdSelected is kept, so the next click on the same signature reopens the panel
            // by toggling.
            flyout.IsOpen = false;
        }

        private void btn_click_ShowTabInforme(object sender, RoutedEventArgs e)
        {
            tabInforme.IsSelected = true;
        }

        private void btn_click_ShowTabFirmas(object sender, RoutedEventArgs e)
        {
            tabFirmas.IsSelected = true;
        }
    }
}
