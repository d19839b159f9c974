/*
 * Holds final x and y integers, a page number and a type id.
 */
namespace AppFirmaCYLARIA
{
    public class PdfFirmaAvanzadaBean
    {
        public int xFinal { get; set; }
        public int yFinal { get; set; }
        public int numPagina { get; set; }
        public string tipoID { get; set; }
    }
}
