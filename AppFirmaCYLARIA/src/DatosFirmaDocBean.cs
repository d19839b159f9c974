/*
 * Wraps one PDF signature, read through iTextSharp's PdfPKCS7, with check results that callers
 * fill in: time-stamp status, OCSP status, trust-list and CRL lookups, and certificate lists. Most
 * getters read pkcs7 on each call and return a labelled string, or a fallback when it is null, so
 * set pkcs7 before binding or reading them. The two pairs of icon getters are opposites, so
 * exactly one of each pair returns "Visible".
 */
using System;
using System.Collections.Generic;
using iTextSharp.text.pdf;

namespace AppFirmaCYLARIA
{
    public class DatosFirmaDocBean {
        public int idFirmaDocBean { set; get; }
        public PdfPKCS7 pkcs7 { set; get; }
        public String horaFirmaString { set; get; }
        
        /// <summary>
        /// With no pkcs7 this returns new DateTime(), which equals DateTime.MinValue, not null.
        /// </summary>
        public DateTime singDateTime { 
            get {
                if (pkcs7 != null)
                    return pkcs7.SignDate;
                else return new DateTime();
            }        
        }
        /// <summary>
        /// Both branches keep the "Algoritmo:" label, so a missing pkcs7 shows the label with no
        /// value.
        /// </summary>
        public String digestAlgorithm { get {
            if (pkcs7 != null)
                return "Algoritmo: " +pkcs7.GetDigestAlgorithm(); 
            else return "Algoritmo:";
        } }
        public String singName { set; get; }

        /// <summary>
        /// String concatenation treats a null Cargo as empty, so this gives "Cargo: " rather than
        /// failing.
        /// </summary>
        public String cargo { get {
            if (pkcs7 != null)
                return "Cargo: " + pkcs7.Cargo;
            else return "Cargo:";
        } }

        /// <summary>
        /// Returns Collapsed when either pkcs7 or its Cargo is null. An empty but non-null Cargo
        /// still gives Visible.
        /// </summary>
        public String estadoCargo { get { 
            if(pkcs7 == null || pkcs7.Cargo == null)
                return "Collapsed";
            else
                return "Visible";
        } }

        public String location { get {
            if (pkcs7 != null)
                return "Lugar: " + pkcs7.Location; 
            else return "Lugar:";
        } }

        public String Estadolocation { get {
            if (pkcs7 == null || pkcs7.Location == null)
                return "Collapsed";
            else
                return "Visible";
        } }

        public String reason { get {
            if (pkcs7 != null)
                return "Razón: " + pkcs7.Reason;
            else return "Razón:";
        } }

        public String estadoHoraFirma { set; get; }
        public String estadoOcsp { set; get; }
        /// <summary>
        /// Calls pkcs7.Verify() every time it is read, so ModificationDetection and both icon
        /// getters below each re-run the verification. Returns false when pkcs7 is null.
        /// </summary>
        public Boolean verifyIntegrity { get { if (pkcs7 != null) return pkcs7.Verify(); else return false; } } 
        /// <summary>
        /// The wording is inverted: a signature that verifies reports "No" modification, and a
        /// failing or absent one reports "Sí".
        /// </summary>
        public String ModificationDetection { get { if (verifyIntegrity) return "No"; else return "Sí"; } }
        public Boolean signingCertificateFoundedInTsl { set; get; }
        public Boolean certFoundedInCrl { set; get; }
        public Boolean certTimeStampFoundedInTsl { set; get; }
        public List<System.Security.Cryptography.X509Certificates.X509Certificate2> chainCertificates { set; get; }
        public System.Security.Cryptography.X509Certificates.X509Certificate2 certTimeStampToken { set; get; }
        

        /// <summary>
        /// Works as a pair with estadoIconError. When verifyIntegrity is true this gives Visible
        /// and that one gives Collapsed, and the reverse otherwise.
        /// </summary>
        public String estadoIconCheck { get {
            if (!verifyIntegrity)
                return "Collapsed";
            else return "Visible";
        } }

        public String estadoIconError
        {
            get {
                if (verifyIntegrity)
                    return "Collapsed";
                else return "Visible";
            }
        }

        /// <summary>
        /// Uses the same opposite pairing, driven by signingCertificateFoundedInTsl, which callers
        /// set. Because that flag starts false, the error icon shows until it is set.
        /// </summary>
        public String estadoIconCheckTSL
        {
            get
            {
                if (!signingCertificateFoundedInTsl)
                    return "Collapsed";
                else return "Visible";
            }
        }

        public String estadoIconErrorTSL
        {
            get
            {
                if (signingCertificateFoundedInTsl)
                    return "Collapsed";
                else return "Visible";
            }
        }

        public List<CertificadoBean> certificadoListaDelCertFirmante { set; get; }
        public TslUtil.TslStruct certificadoTSL { set; get; }
        public CertificadoBean certificadoTiempo { set; get; }                

        /// <summary>
        /// Starts both lists empty and certificadoTSL as a new TslStruct, so callers can add to
        /// them without null checks. pkcs7 and certificadoTiempo stay null.
        /// </summary>
        public DatosFirmaDocBean() {
            chainCertificates = new List<System.Security.Cryptography.X509Certificates.X509Certificate2>();
            certificadoTSL = new TslUtil.TslStruct();
            this.certificadoListaDelCertFirmante = new List<CertificadoBean>();
        }
    }
}
