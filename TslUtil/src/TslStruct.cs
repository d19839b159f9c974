/*
 * Holds one trust service entry read from a trust list: the provider's name, postal and electronic
 * addresses, the service name, its certificate with thumbprint and subject name, and validity
 * dates kept as strings. Instances are plain mutable property bags. TslXml.cargaXml fills them
 * field by field and copies provider-level values into every service entry of that provider.
 */
using System.Security.Cryptography.X509Certificates;

namespace TslUtil
{
    public class TslStruct
    {
        private string _TSPName;
        private string _ServiceName;
        private X509Certificate2 _ServiceCert;
        private string _Thumbprint;
        private string _SubjectName;
        private string _notBefore;
        private string _notAfter;
        private string _streetAddress;
        private string _locality;
        private string _stateOrProvince;
        private string _postalCode;
        private string _countryName;
        private string _electronicAdress1;
        private string _electronicAdress2;

        public string TSPName
        {
            get { return _TSPName; }
            set { _TSPName = value; }
        }
        public string ServiceName
        {
            get { return _ServiceName; }
            set { _ServiceName = value; }
        }
        public X509Certificate2 ServiceCert
        {
            get { return _ServiceCert; }
            set { _ServiceCert = value; }
        }
        /// <summary>
        /// Compared by string equality with X509Certificate2.Thumbprint of other certificates, so
        /// it holds that property's form. It is empty when the certificate could not be read, and
        /// then it matches no real thumbprint.
        /// </summary>
        public string Thumbprint
        {
            get { return _Thumbprint; }
            set { _Thumbprint = value; }
        }
        public string SubjectName
        {
            get { return _SubjectName; }
            set { _SubjectName = value; }
        }
        /// <summary>
        /// Filled from the certificate's NotBefore through ToString, so its format follows the
        /// current culture. It is null when no certificate was read.
        /// </summary>
        public string notBefore
        {
            get { return _notBefore; }
            set { _notBefore = value; }
        }
        public string notAfter
        {
            get { return _notAfter; }
            set { _notAfter = value; }
        }
        /// <summary>
        /// Composed on each read from the two date strings. When no certificate was read, both are
        /// null and concatenate as empty text, leaving only the fixed words.
        /// </summary>
        public string validez
        {
            get 
            {
                return "Válido del "+notBefore+" al "+notAfter; 
            }
        }
        public string streetAddress
        {
            get { return _streetAddress; }
            set { _streetAddress = value; }
        }
        public string locality
        {
            get { return _locality; }
            set { _locality = value; }
        }
        public string stateOrProvince
        {
            get { return _stateOrProvince; }
            set { _stateOrProvince = value; }
        }
        public string postalCode
        {
            get { return _postalCode; }
            set { _postalCode = value; }
        }
        public string countryName
        {
            get { return _countryName; }
            set { _countryName = value; }
        }
        public string electronicAdress1
        {
            get { return _electronicAdress1; }
            set { _electronicAdress1 = value; }
        }
        public string electronicAdress2
        {
            get { return _electronicAdress2; }
            set { _electronicAdress2 = value; }
        }
        /// <summary>
        /// Starts with an empty X509Certificate2 rather than null. The loader may later set
        /// ServiceCert to null when the certificate element cannot be decoded.
        /// </summary>
        public TslStruct()
        {
            ServiceCert = new X509Certificate2();
        }
    }
}
