/*
 * Reads page sizes and rotations from a PDF that is opened once in the constructor, and finds the
 * pages whose layout differs from a chosen reference page. Page numbers are 1-based, as PdfReader
 * expects.
 */
using iTextSharp.text.pdf;
using LogUtil;
using System.Collections;

namespace AppFirmaCYLARIA
{
    class ServicePdf
    {
        private PdfReader objReader;

        public ServicePdf(string filePdf)
        {
            objReader = new PdfReader(filePdf);
        }

        public ArrayList obtenerPaginasDiferentes(int paginaReferencia)
        {
            DimensionPaginaPdf paginaRef = obtenerDimensionesPagina(paginaReferencia);
            ArrayList listaPaginasDimension = new ArrayList();
            // The loop index is 0-based, so page i + 1 is read. For 3 pages with reference 1,
            // pages 2 and 3 are compared, and only those that differ in rotation, height or width
            // are added, without their page numbers.
            for (int i = 0; i < objReader.NumberOfPages; i++)
            {
                if (paginaReferencia != (i + 1))
                {
                    DimensionPaginaPdf pagina = this.obtenerDimensionesPagina(i + 1);
                    if (!isPaginaIgual(paginaRef, pagina))
                    {
                        listaPaginasDimension.Add(pagina);
                    }
                }
            }
            return listaPaginasDimension;
        }

        public DimensionPaginaPdf obtenerDimensionesPagina(int pagina)
        {
            // The int casts below drop fractions, so heights of 595.3 and 595.9 points both become
            // 595 and compare equal.
            DimensionPaginaPdf objDimension = new DimensionPaginaPdf();
            //obtiene el tamaño del alto y ancho de la página pasada por parámetro
            iTextSharp.text.Rectangle modelTamaño = objReader.GetPageSize(pagina);
            //obtiene la rotación de la página pasada por parámetro
            objDimension.altoPagina = (int)modelTamaño.Height;
            objDimension.anchoPagina = (int)modelTamaño.Width;
            objDimension.rotacionPagina = objReader.GetPageRotation(pagina);
            return objDimension;
        }

        public bool isPaginaIgual(DimensionPaginaPdf paginaReferencia, DimensionPaginaPdf PaginaAComparar)
        {
            if (paginaReferencia.rotacionPagina != PaginaAComparar.rotacionPagina) { return false; }
            if (paginaReferencia.altoPagina != PaginaAComparar.altoPagina) { return false; }
            if (paginaReferencia.anchoPagina != PaginaAComparar.anchoPagina) { return false; }
            return true;
        }

        public int obtenerNumeroPaginas()
        {
            return objReader.NumberOfPages;
        }

    }
}
