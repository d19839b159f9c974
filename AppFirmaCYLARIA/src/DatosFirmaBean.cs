/*
 * Carries the settings for placing one signature on a PDF: field name, style, visibility, document
 * number and date, place, role, reason, image, position, page, source and output paths, top
 * margin, an all-pages flag, contact fields and a validation result. Only the constructor has
 * logic, and it sets defaults that callers may overwrite.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using iTextSharp.text.pdf;
using TslUtil;
using iTextSharp.text;


namespace AppFirmaCYLARIA
{
    class DatosFirmaBean
    {
        public String IdFirma { set; get; }
        public String NombreCampoFirma { set; get; }
        public TipoFirmaEstilo Tipo { set; get; }
        public Boolean Visible { set; get; }
        public string NumeroDoc { set; get; }
        public string FechaDoc { set; get; }
        public string Lugar { set; get; }
        public string Cargo { set; get; }
        public string Motivo { set; get; }
        public System.Drawing.Image ImagenFirma { set; get; }
        public string IdTipoFirma { set; get; }
        public string IdPosicionFirma { set; get; }        
        public PosicionBean PosicionXY { set; get; }
        public int PageFirma { set; get; }
        public string pdfOrigen { set; get; }
        public string pdfFirma { set; get; }
        public int margenSuperior { set; get; }
        public Boolean firmaTodasLasPaginas { set; get; }
        public string Area { set; get; }
        public string Telefono { set; get; }
        public string Anexo { set; get; }
        public string Url { set; get; }
        public Boolean estadoValidacion { set; get; }
        public string mensajeValidacion { set; get; }
        public int TipoDocumento { set; get; }
        
        /// <summary>
        /// Sets style GraphicAndDescription, no image or field name, page 1 and document type 0.
        /// Visible stays false, margenSuperior stays 0 and the other strings stay null.
        /// </summary>
        public DatosFirmaBean()
        {
            Tipo = TipoFirmaEstilo.GraphicAndDescription;
            ImagenFirma = null;
            NombreCampoFirma = null;
            PageFirma = 1;
            TipoDocumento = 0;
        }
    }
}
