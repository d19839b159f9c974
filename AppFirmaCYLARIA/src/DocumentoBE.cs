/*
 * Holds one document's signing data as strings: number, dates, place, role, reason, image bytes,
 * PDF path, contact fields and an integer top margin. The constructor sets defaults for some of
 * them.
 */
using System;

namespace AppFirmaCYLARIA
{
    public class DocumentoBE
    {
        public String inNumerar { get; set; }
        public String Secuencia { get; set; }
        public String Tipo { get; set; }
        public String Numero { get; set; }
        public String Fecha { get; set; }
        public String Fecha_corta { get; set; }
        public String Lugar { get; set; }
        public String Cargo { get; set; }
        public String Motivo { get; set; }
        public byte[] Ruta_Imagen { get; set; }
        public String Ruta_pdf { set; get; }
        public String firmarConSelloTiempo { set; get; }
        public int margenSuperior { set; get; }
        public String Area { set; get; }
        public String Telefono { set; get; }
        public String Anexo { set; get; }
        public String Url { set; get; }
        public String TipoDocumento { set; get; }
        /// <summary>
        /// Defaults are inNumerar "A", Secuencia "NA", firmarConSelloTiempo "0" and TipoDocumento
        /// empty rather than null. The other strings stay null and margenSuperior stays 0.
        /// </summary>
        public DocumentoBE() {
            inNumerar = "A";
            Secuencia = "NA";
            firmarConSelloTiempo = "0";
            TipoDocumento = "";
        }
    }
}
