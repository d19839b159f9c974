/*
 * Holds display data for one certificate: ID, common name, validity dates as text, issuer, the
 * X509Certificate2 itself and a revocation flag. Getters build a validity sentence and two
 * opposite icon visibility strings from these values.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AppFirmaCYLARIA
{
    public class CertificadoBean
    {
        public int ID { get; set; }
        public String CN { get; set; }
        public String notBefore { set; get; }
        public String notAfter { set; get; }
        public String validez { get { return "Válido del "+notBefore + " al " + notAfter; } }

        public String issuer { get; set; }

        public X509Certificate2 x509Certificate2 { get; set; }

        public Boolean isRevocated { get; set; }
        public String isRevocatedString { get; set; }
        /// <summary>
        /// This is the opposite of isRevocatedIconError, so exactly one of the two returns
        /// "Visible".
        /// </summary>
        public String isRevocatedIconCheck { get {
            if (isRevocated) return "Collapsed";
            else return "Visible";
        } }

        public String isRevocatedIconError
        {
            get
            {
                if (!isRevocated) return "Collapsed";
                else return "Visible";
            }
        }
    }
}
