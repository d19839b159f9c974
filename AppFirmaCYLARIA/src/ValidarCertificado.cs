using System.Security.Cryptography.X509Certificates;

namespace AppFirmaCYLARIA
{
    public static class ValidarCertificado
    {
        /// <summary>
        /// Un certificado sirve para firmar documentos cuando tiene su llave privada y su uso de
        /// llave admite firma digital o no repudio.
        /// </summary>
        public static bool paraFirmaDigital(X509Certificate2 certificado)
        {
            if (!certificado.HasPrivateKey)
                return false;
            foreach (X509Extension extension in certificado.Extensions)
            {
                X509KeyUsageExtension usoLlave = extension as X509KeyUsageExtension;
                if (usoLlave != null)
                    return (usoLlave.KeyUsages & (X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation)) != 0;
            }
            return false;
        }
    }
}
