/*
 * Holds parameters for one signing run: signature id, PDF path, type, document data, the integers
 * pfx, pfy and npag, a top margin and contact strings.
 */
using System;

namespace AppFirmaCYLARIA
{
    class EjecutaParam
    {
        public String idFirma { set; get; }
        public String rutaPdf { set; get; }
        public String inTipo { set; get; }
        public String numeroDoc { set; get; }
        public String fechaDoc { set; get; }
        public String deLugar { set; get; }
        public String cargo { set; get; }
        public String inNumerar { set; get; }
        public int pfx { set; get; }
        public int pfy { set; get; }
        public int npag { set; get; }
        public int margenSuperior { set; get; }
        public String Area { set; get; }
        public String Telefono { set; get; }
        public String Anexo { set; get; }
        public String Url { set; get; }
        public String TipoDocumento { set; get; }
        /// <summary>
        /// Only TipoDocumento gets a default, the empty string. All other strings start null and
        /// the integers start at 0.
        /// </summary>
        public EjecutaParam() {
            TipoDocumento = "";
        }
    }
}
