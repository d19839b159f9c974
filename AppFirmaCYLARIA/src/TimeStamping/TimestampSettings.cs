using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AppFirmaCYLARIA.TimeStamping
{
    /// <summary>
    /// Datos para pedir un sello de tiempo a la TSA: algoritmo del resumen, URL, credenciales,
    /// tiempo de espera en milisegundos, política, nonce y certificado de autenticación.
    /// </summary>
    public class TimestampSettings
    {
        public CertUtil.HashAlgorithm HashAlgorithm { get; set; }
        public Uri ServerUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int ServerTimeout { get; set; }
        public Oid PolicyOid { get; set; }
        public bool UseNonce { get; set; }
        public X509Certificate AuthenticationCertificate { get; set; }
    }
}
