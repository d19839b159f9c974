/*
 * Reads every signature field of a PDF with iTextSharp and turns each one into a
 * DatosFirmaDocBean. Each bean holds the parsed signature, the signing time, any timestamp
 * certificate, the OCSP status, the TSL entry and the certification chain with the CRL status of
 * each certificate. The constructor loads the TSL from the given path and sets up CRL lookups.
 * fillListDatosFirmaDoc then fills listDatosFirmaDoc, totalSings and totalRevisions, which
 * ServiceReportePdf turns into its report. Failures are logged, not thrown.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using CertUtil;
using iTextSharp.text.pdf;
using LogUtil;
using TslUtil;

#endregion

namespace AppFirmaCYLARIA
{
    public class ServiceValidationSignedDoc
    {
        //log proceso
        public Log log = new Log(MethodInfo.GetCurrentMethod().DeclaringType.ToString());

        /// <summary>
        /// The TSL is loaded from pRutaTsl while the object is being built; the TSL and CRL helpers
        /// share serviceUtils.userFolderPathCache.
        /// </summary>
        public ServiceValidationSignedDoc(string filePdf, string pRutaTsl)
        {
            listDatosFirmaDoc = new List<DatosFirmaDocBean>();
            serviceApp = new ServiceApp();
            filePDF = filePdf;
            serviceUtils = new ServiceUtils();
            serviceTime = new ServiceTime();
            serviceParceX509ToCertBean = new ServiceParceX509ToCertBean();
            utilCrl = new UtilCrl(serviceUtils.userFolderPathCache);
            tsldoc = new TslXml(serviceUtils.userFolderPathCache);
            tsldoc.initXml(pRutaTsl);
        }

        public ServiceApp serviceApp { get; set; }
        public ServiceUtils serviceUtils { get; set; }
        public ServiceTime serviceTime { get; set; }
        public ServiceParceX509ToCertBean serviceParceX509ToCertBean { get; set; }
        public TslXml tsldoc { get; set; }
        public UtilCrl utilCrl { get; set; }
        public string filePDF { get; set; }
        public List<DatosFirmaDocBean> listDatosFirmaDoc { get; set; }

        public int totalSings { get; set; }

        public int totalRevisions { get; set; }

        /// <summary>
        /// Checks the file extension, then the file content, before opening the PDF; either
        /// rejection only writes an error log and leaves the list untouched. Each call appends to
        /// listDatosFirmaDoc.
        /// </summary>
        public void fillListDatosFirmaDoc()
        {
            try
            {
                log.SetMensajeLog("Inicio de recuperación de las claves públicas del doc PDF", false);
                if (serviceApp.tieneExtencionPDF(filePDF))
                {
                    if (serviceApp.esUnArchivoPDF(filePDF))
                    {
                        var reader = new PdfReader(filePDF);
                        var acroFields = reader.AcroFields;
                        //Nombre de los campos que son firmas
                        ArrayList firmas = acroFields.GetSignatureNames();

                        // totalSings counts signature fields and totalRevisions counts saved
                        // revisions; the report compares the two to judge whether the file changed
                        // after signing.
                        totalSings = firmas.Count;
                        totalRevisions = acroFields.TotalRevisions;
                        var i = 0;
                        foreach (string firma in firmas)
                        {
                            var datosFirmaDocBean = new DatosFirmaDocBean();

                            log.SetMensajeLog("Obtenemos la clave pública, pkcs7(Public Key Cryptography Standards)", false);
                            log.SetMensajeLog("Verificamos la firma, pkcs7(Public Key Cryptography Standards)", false);
                            datosFirmaDocBean.pkcs7 = acroFields.VerifySignature(firma);

                            // Ids start at 1 and follow the order in which the signature names are
                            // returned, not the sorted order set at the end.
                            datosFirmaDocBean.idFirmaDocBean = ++i;

                            var signCertificateChain = datosFirmaDocBean.pkcs7.SignCertificateChain; //Cadena del certificado de la firma.

                            log.SetMensajeLog("Recuperamos la hora en que se firmo el documento.", false);
                            log.SetMensajeLog("Determinamos si la clave publica tiene TimeStampToken", false);
                            // When the signature has an embedded timestamp token, the token's
                            // certificate is checked against the TSL and the signing time is taken
                            // from the token. Otherwise the time comes from singDateTime, and the
                            // text says it came from the signing computer's clock.
                            if (datosFirmaDocBean.pkcs7.TimeStampToken != null)
                            {
                                //Datos de certificado de tiempo
                                X509Certificate2 certTime = new X509Certificate2();
                                certTime.Import(datosFirmaDocBean.pkcs7.TimeStampToken.GetEncoded());
                                datosFirmaDocBean.certTimeStampToken = certTime;

                                string estadoCertTimeStampTsl = "";
                                datosFirmaDocBean.certTimeStampFoundedInTsl = tsldoc.IsCertificateInTSL(certTime, out estadoCertTimeStampTsl);
                                log.SetMensajeLog("¿Se encontro el cert de tiempo en la TSL? " + estadoCertTimeStampTsl, !datosFirmaDocBean.certTimeStampFoundedInTsl);
                                if (datosFirmaDocBean.certTimeStampFoundedInTsl)
                                {
                                    datosFirmaDocBean.estadoHoraFirma = "La firma incluye una marca de hora incrustada";
                                }
                                else
                                {
                                    datosFirmaDocBean.estadoHoraFirma = "La firma incluye una marca de hora incrustada, pero no se ha podido verificar la TSL.";
                                }
                                // The token time is converted to local time before formatting, so
                                // the offset shown is the local offset.
                                datosFirmaDocBean.horaFirmaString = "Fecha: " + serviceTime.getTimeSignedPdfUTCDate(datosFirmaDocBean.pkcs7.TimeStampDate.ToLocalTime());

                                //Pasamos la info del certificado a la entidad
                                log.SetMensajeLog("Ingresamos el certificado de tiempo en certificadoBean", false);
                                CertificadoBean certTimeStampBean = new CertificadoBean();
                                certTimeStampBean = serviceParceX509ToCertBean.ParseX509Certificate2ToCertificadoBean(certTime);
                                certTimeStampBean.x509Certificate2 = certTime;
                                datosFirmaDocBean.certificadoTiempo = certTimeStampBean;
                            }
                            else
                            {
                                datosFirmaDocBean.horaFirmaString = "Fecha: " + serviceTime.getTimeSignedPdfUTCDate(datosFirmaDocBean.singDateTime);
                                datosFirmaDocBean.estadoHoraFirma = "La hora procede del reloj del equipo firmante.";
                            }
                            var ocsp = datosFirmaDocBean.pkcs7.Ocsp;
                            // estadoOcsp stays null when the signature carries no OCSP response.
                            datosFirmaDocBean.estadoOcsp = null;
                            if (ocsp != null)
                            {
                                log.SetMensajeLog("Firma con respuesta OCSP", false);
                                ocsp.GetCerts();
                                // Only the first response is inspected; any status other than
                                // revoked is reported as not revoked.
                                if (ocsp.Responses[0].GetCertStatus() is Org.BouncyCastle.Ocsp.RevokedStatus)
                                {
                                    datosFirmaDocBean.estadoOcsp = "OCSP respuesta certificado REVOCADO";
                                }
                                else
                                {
                                    datosFirmaDocBean.estadoOcsp = "OCSP respuesta Correcta (certificado no esta revocado)";
                                }
                            }
                            // The signer name, certificadoTSL and the chain are filled only when a
                            // signing certificate is present, and the report reads certificadoTSL
                            // without checking for null.
                            if (datosFirmaDocBean.pkcs7.SigningCertificate != null)
                            {
                                //Recuperamos el certificado Firmante en un objeto X509Certificate
                                log.SetMensajeLog("Obtenemos el certificado del firmante del pkcs7 del tipo X509Certificate", false);
                                var signingCertificate = datosFirmaDocBean.pkcs7.SigningCertificate;

                                var signigCertificate2 = new X509Certificate2();
                                log.SetMensajeLog("Convertimos el certificado de X509Certificate a X509Certificate2", false);
                                // The BouncyCastle certificate is re-imported from its encoded
                                // bytes so the .NET chain builder and the TSL lookup can use it.
                                signigCertificate2.Import(signingCertificate.GetEncoded());
                                //Recuperamos el nombre que firmo el doc en el certificado Firmante
                                log.SetMensajeLog("Recuperamos el nombre que firmo el doc en el certificado Firmante", false);
                                CertificadoBean certificadoFirmante = serviceParceX509ToCertBean.ParseX509Certificate2ToCertificadoBean(signigCertificate2);
                                // An empty or missing CN is shown as 'Desconocido.'.
                                if (string.IsNullOrEmpty(certificadoFirmante.CN))
                                {
                                    datosFirmaDocBean.singName = "Desconocido.";
                                }
                                else
                                {
                                    datosFirmaDocBean.singName = certificadoFirmante.CN;
                                }

                                log.SetMensajeLog("Recuperamos el TSL", false);
                                string estadoCertFirmanteTsl = "";
                                datosFirmaDocBean.signingCertificateFoundedInTsl = tsldoc.IsCertificateInTSL(signigCertificate2, out estadoCertFirmanteTsl);
                                log.SetMensajeLog("El cert del firmante fue encontrado en la TSL?: " + estadoCertFirmanteTsl, !datosFirmaDocBean.signingCertificateFoundedInTsl);
                                log.SetMensajeLog("Recuperamos el Certificado TSL", false);
                                // When the certificate is found, the validity bounds of the TSL
                                // service certificate are formatted as PDF-style date text. When
                                // it is not found, a placeholder struct with 'TSL no encontrado.'
                                // names is stored instead, so the report still has an object to
                                // read.
                                if (datosFirmaDocBean.signingCertificateFoundedInTsl)
                                {
                                    var tslStruct = new TslStruct();
                                    tslStruct = tsldoc.getTslStructCertificateInTSL(signigCertificate2);
                                    tslStruct.notAfter = serviceTime.getTimeSignedPdfUTCDate(tslStruct.ServiceCert.NotAfter);
                                    tslStruct.notBefore = serviceTime.getTimeSignedPdfUTCDate(tslStruct.ServiceCert.NotBefore);
                                    datosFirmaDocBean.certificadoTSL = tslStruct;
                                }
                                else
                                {
                                    var tslStruct = new TslStruct();
                                    tslStruct.TSPName = "TSL no encontrado.";
                                    tslStruct.ServiceName = "TSL no encontrado.";
                                    datosFirmaDocBean.certificadoTSL = tslStruct;
                                }
                                //Recuperamos la cadena de certificación del certificado firmante
                                log.SetMensajeLog("Obtenemos la cadena de certificación del certificado firmante", false);
                                // The chain is built with the default policy, and its elements are
                                // used whatever Build returns, starting with the signer's own
                                // certificate.
                                var chainCertificates = X509Chain.Create();
                                chainCertificates.Build(signigCertificate2);
                                foreach (X509ChainElement element in chainCertificates.ChainElements)
                                {
                                    var certificate = element.Certificate;
                                    //Agregamos los chain certificates del certificado firmante
                                    log.SetMensajeLog("Agreamos el chain cert del cert firmate", false);
                                    datosFirmaDocBean.chainCertificates.Add(certificate);
                                    //Verificamos que el certificado no este revocado.
                                    log.SetMensajeLog("Obtenemos si el certificado actual esta en la CRL.", false);
                                    string estadoCertCrl;
                                    // Every chain certificate, the signer's included, is looked up
                                    // in a CRL, and the result is stored both as a flag and as
                                    // text.
                                    var isRevocated = utilCrl.IsCertificateInCrl(certificate, out estadoCertCrl);
                                    //Recuperamos los datos del certificado actual
                                    var certInChainbean = serviceParceX509ToCertBean.ParseX509Certificate2ToCertificadoBean(certificate);
                                    certInChainbean.x509Certificate2 = certificate;

                                    string estadoCrlString;
                                    if (isRevocated)
                                    {
                                        estadoCrlString = "Estado actual: El certificado está revocado. ";
                                    }
                                    else
                                    {
                                        estadoCrlString = "Estado actual: El certificado no está revocado. ";
                                    }
                                    certInChainbean.isRevocated = isRevocated;
                                    certInChainbean.isRevocatedString = estadoCrlString;
                                    datosFirmaDocBean.certificadoListaDelCertFirmante.Add(certInChainbean);
                                }
                            }
                            // The bean is added even when there is no signing certificate, so each
                            // signature field gets one entry.
                            listDatosFirmaDoc.Add(datosFirmaDocBean);
                        }
                        reader.Close();
                        // Sorting newest first by singDateTime means the report's countdown
                        // numbering gives the latest signature the highest number.
                        listDatosFirmaDoc = listDatosFirmaDoc.OrderByDescending(x => x.singDateTime).ToList();
                        log.SetMensajeLog("Se completó la recuperación de las claves públicas del documento", false);
                    }
                    else
                    {
                        log.SetMensajeLog("Error en el archivo PDF", true);
                    }
                }
                else
                {
                    log.SetMensajeLog("El archivo no tiene una extension PDF", true);
                }
            }
            catch (Exception ex)
            {
                // An exception partway through leaves listDatosFirmaDoc holding only the entries
                // added so far, in their unsorted order.
                log.SetMensajeLog("Error al llenar la lista de firmas en el doc pdf. " + ex.Message, true);
            }
        }
    }
}
