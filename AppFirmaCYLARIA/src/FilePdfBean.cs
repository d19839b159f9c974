/*
 * Holds one PDF file's path, name, dates, size, preview image and signature count for display, and
 * derives from that count the strings a view can bind as Visibility values.
 */
namespace AppFirmaCYLARIA
{
    public class FilePdfBean
    {
        public System.Windows.Media.Imaging.BitmapImage ImagePdf { get; set; }
        public WpfVerificarFirma verificaFirma { get; set; }
        public int totalFirmas { get; set; }
        public string rutaFilePdf { get; set; }
        public string nameFilePdf { get; set; }
        public string fechaModificacionPdf { get; set; }
        public string tamañoPdf { get; set; }
        public string fechaCreacionPdf { get; set; }
        /// <summary>
        /// A count of 1 or more means signed. With 0 the check string is Collapsed and the error
        /// string is Visible; with 2 it is the reverse.
        /// </summary>
        public bool verifyFirma { get { if (totalFirmas >= 1) { return true; } else { return false; }; } }
        public string estadoFirmadoCheck { get { if (verifyFirma == false) return "Collapsed"; else return "Visible"; } }
        public string estadoFirmadoError { get { if (verifyFirma == false) return "Visible"; else return "Collapsed"; } }

        public System.Collections.ArrayList paginasDiferentes { get; set; }

    }
}
