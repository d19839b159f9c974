/*
 * Models a signature verification report as a tree. The report holds the document name, the check
 * date and one CertInfoReport per signature. Each CertInfoReport holds integrity and signature
 * details, a list of ChainCertReport entries, trust-list details and time-stamp certificate
 * details. Callers fill in every value, and only the constructors build the nested objects.
 */
using System.Collections.Generic;

namespace AppFirmaCYLARIA
{
    public class ReporteVerificacionBean
    {
        public string documento { get; set; }
        public string fechaVerificacion { get; set; }
        public List<CertInfoReport> listCertInfoReport { get; set; }
        /// <summary>
        /// Counts the list on each read, so it always matches the entries present. numeroFirmas is
        /// a separate string that callers set, and nothing keeps the two in step.
        /// </summary>
        public int nFirmas { get { return listCertInfoReport.Count; } }
        public string numeroFirmas { get; set; }

        public ReporteVerificacionBean() {
            listCertInfoReport = new List<CertInfoReport>();
        }
    }

    public class CertInfoReport {

        public string integridad { get; set; }
        public bool esIntegro { get; set; }
        public string algoritmo { get; set; }
        public string fechaFirmaDoc { get; set; }
        public string estadoHoraFirma { get; set; }
        public string firmadoPor { get; set; }
        public string lugar { get; set; }
        public string razon { get; set; }
        public string cargo { get; set; }

        public List<ChainCertReport> listChainCertReport { get; set; }
        public TslInfoReport tslInfoReport { get; set; }
        public TimeStapCertInfoReport timeStapCertInfoReport { get; set; }
        

        /// <summary>
        /// Creates the list and both nested report objects up front, so callers can fill their
        /// properties without null checks.
        /// </summary>
        public CertInfoReport() {
            listChainCertReport = new List<ChainCertReport>();
            tslInfoReport = new TslInfoReport();
            timeStapCertInfoReport = new TimeStapCertInfoReport();
        }
    }

    public class ChainCertReport {
        public string subjectName { get; set; }
        public string emisor { get; set; }
        public string numeroSerie { get; set; }
        public string vigencia { get; set; }
        public string estado { get; set; }
    }

    public class TslInfoReport {
        public string nombre { get; set; }
        public string direccionPostal { get; set; }
        public string direccionElectronica1 {get;set;}
        public string direccionElectronica2 { get; set; }
    }

    public class TimeStapCertInfoReport {
        public string CN { get; set; }
        public string validez { get; set; }
        public string subjectName { get; set; }
        public string emisor {get;set;}        
    }
}
