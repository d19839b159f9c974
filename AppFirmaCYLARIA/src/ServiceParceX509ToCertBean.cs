using CertUtil;
using System.Security.Cryptography.X509Certificates;

namespace AppFirmaCYLARIA
{
    public class ServiceParceX509ToCertBean
    {
        public ServiceTime serviceTime { get; set; }

        public ServiceParceX509ToCertBean()
        {
            serviceTime = new ServiceTime();
        }

        /// <summary>
        /// Dada un X590Certificate2 se carga los datos del certificado a la clase
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public CertificadoBean ParseX509Certificate2ToCertificadoBean(X509Certificate2 cert)
        {
            CertificadoBean certBean = new CertificadoBean();
            //------ Subject del certificado
            string sujeto = cert.Subject.ToString();
            string[] elementosSujeto = sujeto.Split(',');
            string nombreSujeto = null;
            // The first component that contains "CN=" anywhere is used, not only one that starts
            // with it. If none matches, the simple name and then a fixed text are used instead.
            nombreSujeto = buscaYReemplaza(elementosSujeto, "CN=", "");
            if (string.IsNullOrEmpty(nombreSujeto))
            {
                nombreSujeto = cert.GetNameInfo(X509NameType.SimpleName, false);
                if (string.IsNullOrEmpty(nombreSujeto))
                {
                    nombreSujeto = "CN no encontrado.";
                }
            }
            //------ Emisor
            string emisor = cert.IssuerName.Name;
            string[] arrayEmisor = emisor.Split(',');
            // The issuer CN is null when the issuer name has no "CN=" component, because no
            // fallback is applied here.
            certBean.issuer = buscaYReemplaza(arrayEmisor, "CN=", "");
            //------ Asigno valores Sujeto, Emisor y fecha

            certBean.CN = nombreSujeto;
            certBean.notBefore = serviceTime.getTimeSignedPdfUTCDate(cert.NotBefore);
            certBean.notAfter = serviceTime.getTimeSignedPdfUTCDate(cert.NotAfter);
            return certBean;
        }

        /// <summary>
        /// Buscamos dentro de un arreglo una palabra y la reemplazamos, devolvemos un String.
        /// </summary>
        /// <param name="arrayOrigen"></param>
        /// <param name="cadenaABuscar"></param>
        /// <param name="cadenaAreemplazar"></param>
        /// <returns></returns>
        public string buscaYReemplaza(string[] arrayOrigen, string cadenaABuscar, string cadenaAreemplazar)
        {
            string newString = null;
            for (int n = 0; n < arrayOrigen.Length; n++)
            {
                // Matching is a substring test and only the first match is kept; the result is
                // null when nothing matches.
                if (arrayOrigen[n].Contains(cadenaABuscar))
                {
                    newString = arrayOrigen[n].Replace(cadenaABuscar, cadenaAreemplazar).Trim();
                    break;
                }

            }
            return newString;
        }
    }
}
