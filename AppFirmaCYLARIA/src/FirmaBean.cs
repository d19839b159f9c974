/*
 * Holds the settings of one signature profile, such as image, reason, position, visibility and
 * contact data. Every field is a string except firmaTodasLasPaginas, which is a bool.
 */
using Newtonsoft.Json;

using AppFirmaCYLARIA.Model;

namespace AppFirmaCYLARIA
{
    public class FirmaBean
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string NameMenuItem { get; set; }
        public string IdRazon { get; set; }
        public string Razon { get; set; }
        public string ImagenEnString { get; set; }
        public string TipoFirma { get; set; }
        public string PosFirma { get; set; }
        public string ByDefault { get; set; }
        public string FirmaVisible { get; set; }
        public string posicionNumeroFirmaDocumento { get; set; }
        public string PosFirmaDefX { get; set; }
        public string PosFirmaDefY { get; set; }
        public bool firmaTodasLasPaginas { get; set; }
        public string Area { get; set; }
        public string Telefono { get; set; }
        public string Anexo { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// New instances start with ByDefault set to "1" and posicionNumeroFirmaDocumento set to
        /// the configuration's no-value constant. Newtonsoft.Json calls this constructor, so an
        /// object read from JSON that lacks those keys still has them set.
        /// </summary>
        public FirmaBean()
        {
            ByDefault = "1";
            posicionNumeroFirmaDocumento = ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE;
        }

    }
}
