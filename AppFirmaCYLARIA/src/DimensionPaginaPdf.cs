/*
 * Holds a PDF page's width, height and rotation as integers.
 */
namespace AppFirmaCYLARIA
{
    class DimensionPaginaPdf
    {
        public int anchoPagina { set; get; }
        public int altoPagina { set; get; }
        public int rotacionPagina { set; get; }       
    }
}
