/*
 * Carries one document's signing request: document URL and path, signature type and three contact
 * strings. The only constructor sets all of them, and they stay writable afterwards.
 */
using Newtonsoft.Json;
using System;

namespace AppFirmaCYLARIA.Model
{
    class EjecutarFirma
    {
        public String urlDoc { set; get; }
        public String rutaDoc { set; get; }
        public String tipoFirma { set; get; }
        public String deMesaPartes { set; get; }
        public String fonoInstitucion { set; get; }
        public String anexo { set; get; }
        public String pagWeb { set; get; }

        public EjecutarFirma(String urlDoc, String rutaDoc, String tipoFirma, String deMesaPartes, String fonoInstitucion,
        String anexo, String pagWeb)
        {
            this.urlDoc = urlDoc;
            this.rutaDoc = rutaDoc;
            this.tipoFirma = tipoFirma;
            this.deMesaPartes = deMesaPartes;
            this.fonoInstitucion = fonoInstitucion;
            this.anexo = anexo;
            this.pagWeb = pagWeb;
        }
        /// <summary>
        /// Serialises with Newtonsoft.Json using the property names as written here, for example
        /// {"urlDoc":...}. Unset values appear as null.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
