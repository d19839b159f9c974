/*
 * Builds a PDF report of signature verification results in two passes. crearReporte first copies
 * each DatosFirmaDocBean in listDatosFirmaDoc into labelled strings held by
 * reporteVerificacionBean. construirPdf then lays those strings out with iTextSharp into
 * tempInputPdfFile and stamps the total page count onto every page of a copy at tempOutputPdfFile.
 * The caller must set pdfFile, listDatosFirmaDoc, nFirmas and nReviciones before crearReporte,
 * since nFirmas and nReviciones decide the overall integrity verdict. Errors while building the
 * PDF are logged and shown in a message box rather than thrown.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using LogUtil;
using TslUtil;

#endregion

namespace AppFirmaCYLARIA
{
    public class ServiceReportePdf
    {
        //log proceso
        public Log log = new Log(MethodInfo.GetCurrentMethod().DeclaringType.ToString());

        /// <summary>
        /// Both temporary paths come from the same serviceUtils.tempFileName: the first pass writes
        /// to the name itself, and the page-numbered copy goes to that name with .pdf appended.
        /// </summary>
        public ServiceReportePdf()
        {
            serviceUtils = new ServiceUtils();
            serviceParceX509ToCertBean = new ServiceParceX509ToCertBean();
            tempInputPdfFile = serviceUtils.tempFileName;
            tempOutputPdfFile = serviceUtils.tempFileName + ".pdf";
            listDatosFirmaDoc = new List<DatosFirmaDocBean>();
            reporteVerificacionBean = new ReporteVerificacionBean();
        }

        public ServiceUtils serviceUtils { get; set; }
        public ServiceParceX509ToCertBean serviceParceX509ToCertBean { get; set; }
        public string tempInputPdfFile { get; set; }
        public string tempOutputPdfFile { get; set; }
        public List<DatosFirmaDocBean> listDatosFirmaDoc { get; set; }
        public string pdfFile { get; set; }
        public ReporteVerificacionBean reporteVerificacionBean { get; set; }

        public int nFirmas { get; set; }

        public int nReviciones { get; set; }

        /// <summary>
        /// The order matters, because construirPdf reads only reporteVerificacionBean and would
        /// render empty fields if the bean had not been filled first.
        /// </summary>
        public void crearReporte()
        {
            fillReporteVerificacionBean();
            construirPdf();
        }

        /// <summary>
        /// Each call appends one CertInfoReport per signature, in the order of listDatosFirmaDoc,
        /// to reporteVerificacionBean.listCertInfoReport. Calling it twice on one instance
        /// therefore lists every signature twice in the PDF.
        /// </summary>
        public void fillReporteVerificacionBean()
        {
            log.SetMensajeLog("Llenamos la información básica del documento.", false);
            reporteVerificacionBean.documento = "Documento: " + pdfFile;
            reporteVerificacionBean.fechaVerificacion = "Fecha verificación: " + DateTime.Now.ToString();

            log.SetMensajeLog("Llenamos la informacion de las firmas.", false);
            //Informacion de las firmas
            foreach (var datosFirmaDocBean in listDatosFirmaDoc)
            {
                var pdfInfo = new CertInfoReport();
                // The boolean is kept beside the display text because construirPdf tests
                // esIntegro, not the string, to decide the document verdict.
                pdfInfo.integridad = datosFirmaDocBean.verifyIntegrity ? "Integridad: OK" : "Integridad: ERROR";
                pdfInfo.esIntegro = datosFirmaDocBean.verifyIntegrity;
                pdfInfo.algoritmo = datosFirmaDocBean.digestAlgorithm;
                pdfInfo.fechaFirmaDoc = datosFirmaDocBean.horaFirmaString;
                pdfInfo.estadoHoraFirma = "Marca de tiempo: " + datosFirmaDocBean.estadoHoraFirma;
                pdfInfo.firmadoPor = "Firmado por: " + datosFirmaDocBean.singName;
                // The cargo and location values are compared with their bare labels, so a label
                // with nothing after it leaves the report field unset. For example, 'Cargo: ' is
                // skipped and 'Cargo: Director' is copied.
                if (datosFirmaDocBean.cargo != "Cargo: ")
                {
                    pdfInfo.cargo = datosFirmaDocBean.cargo;
                }
                if (datosFirmaDocBean.location != "Lugar: ")
                {
                    pdfInfo.lugar = datosFirmaDocBean.location;
                }
                pdfInfo.razon = datosFirmaDocBean.reason;

                log.SetMensajeLog("Ruta de certificacion.", false);
                //Ruta de certificación 
                if (datosFirmaDocBean.certificadoListaDelCertFirmante != null)
                {
                    foreach (var certificadoBean in datosFirmaDocBean.certificadoListaDelCertFirmante)
                    {
                        var certCertificacion = new ChainCertReport();
                        certCertificacion.subjectName = "Subject Name: " + certificadoBean.x509Certificate2.SubjectName.Name;
                        certCertificacion.emisor = "Emisor: " +
                                                   certificadoBean.x509Certificate2.IssuerName.Name;
                        certCertificacion.numeroSerie = "Número de serie: " + certificadoBean.x509Certificate2.SerialNumber.ToString();
                        certCertificacion.vigencia = certificadoBean.validez;
                        // The revocation text is rebuilt here from the isRevocated flag rather
                        // than taken from the bean's own text.
                        if (!certificadoBean.isRevocated)
                        {
                            certCertificacion.estado = "Estado actual: El certificado no está revocado.";
                        }
                        else
                        {
                            certCertificacion.estado = "Estado actual: El certificado está revocado.";
                        }
                        pdfInfo.listChainCertReport.Add(certCertificacion);
                    }
                }

                log.SetMensajeLog("Ingresamos la información del TSL", false);
                //Informacion TSL
                var tslInfoReport = new TslInfoReport();
                tslInfoReport.nombre = "Nombre: " + datosFirmaDocBean.certificadoTSL.TSPName;
                tslInfoReport.direccionPostal = "Dirección postal: " + datosFirmaDocBean.certificadoTSL.streetAddress + " " +
                  datosFirmaDocBean.certificadoTSL.postalCode + " " + datosFirmaDocBean.certificadoTSL.stateOrProvince + " " +
                  datosFirmaDocBean.certificadoTSL.countryName;
                tslInfoReport.direccionElectronica1 = "Dirección electronica: " + datosFirmaDocBean.certificadoTSL.electronicAdress1;
                tslInfoReport.direccionElectronica2 = "Dirección electronica: " + datosFirmaDocBean.certificadoTSL.electronicAdress2;
                pdfInfo.tslInfoReport = tslInfoReport;

                log.SetMensajeLog("Verificamos e ingresamos el certificado de firma de tiempo.", false);
                //Informacion del certificado de marca de tiempo
                if (datosFirmaDocBean.certTimeStampToken != null)
                {
                    var timeStampInfo = new TimeStapCertInfoReport();
                    timeStampInfo.CN = "CN: " + datosFirmaDocBean.certificadoTiempo.CN;
                    timeStampInfo.validez = "Vigencia: " + datosFirmaDocBean.certificadoTiempo.validez;
                    timeStampInfo.subjectName = "Subject Name: " +
                                                datosFirmaDocBean.certificadoTiempo.x509Certificate2.SubjectName.Name;
                    timeStampInfo.emisor = "Emisor: " +
                                           datosFirmaDocBean.certificadoTiempo.x509Certificate2.IssuerName
                                               .Name;
                    pdfInfo.timeStapCertInfoReport = timeStampInfo;
                }
                else
                {
                    pdfInfo.timeStapCertInfoReport = null;
                }
                reporteVerificacionBean.listCertInfoReport.Add(pdfInfo);
                // This is rewritten on every pass with the same value taken from the bean's own
                // nFirmas, and it stays unset when the list is empty.
                reporteVerificacionBean.numeroFirmas = "Número de firmas: " +
                                                       reporteVerificacionBean.nFirmas.ToString();
            }
        }

        /// <summary>
        /// The report is written with the Document API first and then reopened with PdfStamper to
        /// add ' de N' after each footer page number, because the total page count is known only
        /// once the document has been closed.
        /// </summary>
        public void construirPdf()
        {
            try
            {
                log.SetMensajeLog("Inicio de la creación del reporte PDF de verificación de firmas.", false);

                var helvetica = BaseFont.CreateFont("Helvetica", BaseFont.CP1252, false);
                var pageNumberFont = new Font(helvetica, 7, Font.NORMAL,
                    Color.BLACK);
                var tituloFont = new Font(helvetica, 10, Font.BOLD | Font.UNDERLINE,
                    Color.BLACK);
                var btitulo = new Font(helvetica, 10, Font.BOLD,
                    Color.BLACK);
                var bbtitulo = new Font(helvetica, 10, Font.BOLDITALIC,
                    Color.BLACK);
                var iitulo = new Font(helvetica, 10, Font.BOLDITALIC,
                    Color.BLACK);
                var bbbtitulo = new Font(helvetica, 13, Font.BOLD, Color.BLACK);

                var normalFont = new Font(helvetica, 7, Font.ITALIC | Font.UNDERLINE,
                    Color.BLACK);
                var errorFont = new Font(helvetica, 14, Font.UNDERLINE,
                    Color.RED);
                var okFont = new Font(helvetica, 7, Font.UNDERLINE,
                    Color.BLUE);
                var margin = 50;
                // A4 page with 50pt left, 70pt right, 10pt top and 20pt bottom margins.
                Document document = new Document(PageSize.A4, margin, margin + 20, 10, 20);

                // Creates or overwrites tempInputPdfFile; the content written there is only
                // complete after document.Close.
                PdfWriter.GetInstance(document, new FileStream(tempInputPdfFile, FileMode.Create));
                HeaderFooter header = new HeaderFooter(new Phrase("Software de Firma CYLARIA\nReporte de verificación de firmas.", pageNumberFont), false);
                // The footer is numbered, so each page prints 'Página: ' followed by its number,
                // and the stamping pass later writes the ' de total' text just to its right.
                HeaderFooter footer = new HeaderFooter(new Phrase("Página: ", pageNumberFont), true);
                document.Footer = footer;
                document.Header = header;
                document.Open();

                // The title paragraph is wrapped in a new Paragraph and centred again on that
                // outer paragraph.
                var tituloParagraph = new Paragraph(p("INFORME DE VERIFICACIÓN DE FIRMAS", tituloFont, true, 2));
                tituloParagraph.SetAlignment("Center");

                document.Add(tituloParagraph);
                document.Add(p("Infomación general del documento", btitulo, false, 1));
                document.Add(p(reporteVerificacionBean.documento, pageNumberFont, false, 1));
                document.Add(p(reporteVerificacionBean.fechaVerificacion, pageNumberFont, false, 1));
                document.Add(p(reporteVerificacionBean.numeroFirmas, pageNumberFont, false, 1));
                document.Add(p("Número de revisiones: " + nReviciones, pageNumberFont, false, 1));

                log.SetMensajeLog("Verificación de integridad de todas las firmas.", false);
                // A failed integrity check on any signature marks the document as not intact.
                // Signatures are numbered from Count down to 1, so the first list entry gets the
                // highest number: with 3 entries, a failure at index 0 is reported as firma N° 3.
                bool esIntegroDoc = true;
                for (int i = 0; i < reporteVerificacionBean.listCertInfoReport.Count; i++)
                {
                    if (!reporteVerificacionBean.listCertInfoReport[i].esIntegro)
                    {
                        document.Add(p("Error de integridad", errorFont, true, 1));
                        document.Add(p("En la firma N° " + (reporteVerificacionBean.listCertInfoReport.Count - i).ToString(), pageNumberFont, false, 1));
                        esIntegroDoc = false;
                    }
                }
                if (esIntegroDoc)
                {
                    // Even when every signature is intact, the document is reported OK only if the
                    // revision count equals the signature count. For example, 3 revisions and 2
                    // signatures produce the 'modified' message.
                    if (nReviciones == nFirmas)
                    {
                        document.Add(p("Integridad del documento: OK", okFont, false, 1));
                    }
                    else
                    {
                        document.Add(p("Error de integridad, el documento ha sido modificado.", errorFont, true, 1));
                    }
                }

                // This warning is added whenever revisions outnumber signatures, whatever the
                // per-signature results. Fewer revisions than signatures with all signatures
                // intact gives the 'modified' message but no warning.
                if (nReviciones > nFirmas)
                {
                    document.Add(p("Alerta: el documento tiene cambios no firmados después de la última firma.",
                        errorFont, true, 1));
                }
                log.SetMensajeLog("Ruta de certiticación.", false);
                // One section per signature, each preceded by a full-width black rule and numbered
                // the same way as in the integrity check above.
                for (int i = 0; i < reporteVerificacionBean.listCertInfoReport.Count; i++)
                {
                    int n = reporteVerificacionBean.listCertInfoReport.Count - i;
                    LineSeparator line = new LineSeparator(0.0F, 100.0F, Color.BLACK, Element.ALIGN_LEFT, 1);
                    document.Add(new Chunk(line));
                    document.Add(p("[ Información de la Firma N° " + n.ToString() + " ]", bbbtitulo, true, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].integridad, normalFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].algoritmo, pageNumberFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].fechaFirmaDoc, normalFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].estadoHoraFirma, pageNumberFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].firmadoPor, normalFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].cargo, normalFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].lugar, pageNumberFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].razon, normalFont, false, 1));

                    log.SetMensajeLog("Se verifica si tiene un certificado de marca de tiempo.", false);
                    // The timestamp block is left out for signatures whose timestamp report was
                    // set to null.
                    if (reporteVerificacionBean.listCertInfoReport[i].timeStapCertInfoReport != null)
                    {
                        document.Add(p("[ Certificado de tiempo ]", iitulo, true, 1));
                        document.Add(p(reporteVerificacionBean.listCertInfoReport[i].timeStapCertInfoReport.CN, pageNumberFont, false, 1));
                        document.Add(p(reporteVerificacionBean.listCertInfoReport[i].timeStapCertInfoReport.validez, pageNumberFont, false, 1));
                        document.Add(p(reporteVerificacionBean.listCertInfoReport[i].timeStapCertInfoReport.subjectName, pageNumberFont, false, 1));
                        document.Add(p(reporteVerificacionBean.listCertInfoReport[i].timeStapCertInfoReport.emisor, pageNumberFont, false, 1));
                    }

                    document.Add(p("Ruta de certificación", iitulo, true, 1));
                    // Chain certificates are numbered from 1 in the order they were stored, which
                    // is the order of the chain elements.
                    int certificado = 1;
                    foreach (var chainCertReport in reporteVerificacionBean.listCertInfoReport[i].listChainCertReport)
                    {
                        document.Add(p("- Certificado N° " + certificado.ToString(), bbtitulo, true, 1));
                        document.Add(p(chainCertReport.subjectName, pageNumberFont, false, 1));
                        document.Add(p(chainCertReport.emisor, pageNumberFont, false, 1));
                        document.Add(p(chainCertReport.numeroSerie, pageNumberFont, false, 1));
                        document.Add(p(chainCertReport.vigencia, normalFont, false, 1));
                        document.Add(p(chainCertReport.estado, normalFont, false, 1));
                        certificado++;
                    }

                    document.Add(p("TSL", iitulo, true, 1));
                    // tslInfoReport is set for every entry by fillReporteVerificacionBean, so it
                    // is read here without a check.
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].tslInfoReport.nombre, pageNumberFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].tslInfoReport.direccionPostal, pageNumberFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].tslInfoReport.direccionElectronica1, pageNumberFont, false, 1));
                    document.Add(p(reporteVerificacionBean.listCertInfoReport[i].tslInfoReport.direccionElectronica2, pageNumberFont, false, 1));
                }
                // Closing ends the first pass and completes tempInputPdfFile, which the stamping
                // pass below opens for reading.
                document.Close();

                log.SetMensajeLog("Creamos otro documento para ponerle el numero de página al final del mismo.", false);
                using (var inStream = new FileStream(tempInputPdfFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var outStream = new FileStream(tempOutputPdfFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var reader = new PdfReader(inStream);
                    var stamper = new PdfStamper(reader, outStream);
                    PdfContentByte pdfContentByte = null;
                    //Total de la páginas del documento
                    var pageCount = reader.NumberOfPages;
                    // Sets the x position of the ' de N' text from the number of digits in the
                    // page number, so that it follows 'Página: N': 80 for pages 1 to 9, 84 for 10
                    // to 99, and 91 from 100 up. The y value of 20 places it on the footer line.
                    var numCaracteres = 80;
                    //Recorrido de las páginas del documento
                    for (var i = 1; i <= pageCount; ++i)
                    {
                        //Lienzo en el cual se inserta el texto
                        pdfContentByte = stamper.GetOverContent(i);
                        //Se pone la Fuente y el tamaño
                        pdfContentByte.SetFontAndSize(helvetica, 7);
                        //Se inicia el texto
                        pdfContentByte.BeginText();
                        if (i <= 9) { numCaracteres = 80; }
                        if (i >= 10 && i <= 99) { numCaracteres = 84; }
                        if (i >= 100) { numCaracteres = 91; }
                        //Se fija la posición del todo en el documento
                        pdfContentByte.SetTextMatrix(numCaracteres, 20);
                        //Se agrega el texto
                        pdfContentByte.ShowText(" de " + pageCount);
                        //Se termina el texto
                        pdfContentByte.EndText();
                    }
                    // Closing the stamper writes the numbered copy to tempOutputPdfFile before the
                    // using blocks release both streams.
                    stamper.Close();
                }
                log.SetMensajeLog("Fin de la creación del reporte PDF.", false);

            }
            catch (Exception ex)
            {

                // Any failure, including I/O on either temporary file, ends up here; it is logged
                // as an error and shown to the user, and the method then returns normally.
                log.SetMensajeLog("Error al construir el PDF: " + ex.Message, true);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one paragraph with 1pt spacing before and after; titles get 4pt after, while
        /// other text uses a leading of 1 times the font size. aligOption 1 and 3 both justify, 2
        /// centres, and any other value aligns left; every call in this class passes 1 except the
        /// title, which passes 2.
        /// </summary>
        public Paragraph p(string texto, Font font, bool esTitulo = false, int aligOption = 1)
        {
            var paragraph = new Paragraph(texto, font);
            paragraph.SpacingAfter = 1.0F;
            paragraph.SpacingBefore = 1.0F;
            if (!esTitulo)
            {
                paragraph.SetLeading(0, 1);
            }
            else
            {
                paragraph.SpacingAfter = 4.0F;
            }
            switch (aligOption)
            {
                case 1:
                    paragraph.Alignment = Element.ALIGN_JUSTIFIED;
                    break;

                case 2:
                    paragraph.SetAlignment("Center");
                    break;

                case 3:
                    paragraph.Alignment = Element.ALIGN_JUSTIFIED;
                    break;

                default:
                    paragraph.SetAlignment("Left");
                    break;
            }
            return paragraph;
        }
    }
}
