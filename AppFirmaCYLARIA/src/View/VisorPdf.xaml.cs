/*
 * Window that shows a PDF in a hosted UserControlPdfViewer. verPdf reads every page's size with
 * iTextSharp, then passes the viewer the size of the widest page along with per-page height and
 * width lists. Finally it puts the viewer into WinFormVisorPDF and makes it visible; the reader is
 * closed before the sizes are handed over.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Windows.Forms;

namespace AppFirmaCYLARIA.View
{
    /// <summary>
    /// Lógica de interacción para VisorPdf.xaml
    /// </summary>
    public partial class VisorPdf : Window
    { 
        public UserControlPdfViewer pdfViewer;

        public VisorPdf()
        {
            InitializeComponent();            
        }

        public void verPdf(string filePathPdf) {

            pdfViewer = new UserControlPdfViewer(filePathPdf);

            PdfReader pdfRd = new PdfReader(filePathPdf);
            int numberOfPages = pdfRd.NumberOfPages;
            int maxWidthPages = 0;
            int widthPages = 0;
            int maxWidthOfPage = 0;
            ArrayList lstWidthPage = new ArrayList();
            ArrayList lstHeightPage = new ArrayList();
            // PdfReader pages are 1-based, hence i + 1. The widest page is chosen on widths
            // truncated to int with a strict >, so the first of equal widths wins: widths 612.4
            // and 612.9 both give 612, and page 1 is kept.
            for (int i = 0; i < numberOfPages; i++)
            {
                Rectangle pdfPageSize = pdfRd.GetPageSizeWithRotation(i + 1);
                widthPages = (int)pdfPageSize.Width;
                if (widthPages > maxWidthPages)
                {
                    maxWidthPages = widthPages;
                    maxWidthOfPage = i + 1;
                }
                string tmpSizeWidth = pdfPageSize.Width.ToString();
                string tmpSizeHeight = pdfPageSize.Height.ToString();

                // The stored sizes are rounded rather than truncated, so 595.6 becomes 596. The
                // text round trip uses the current culture in both directions.
                int sizePosWidth = System.Convert.ToInt32(System.Convert.ToDouble(tmpSizeWidth));
                int sizePosHeight = System.Convert.ToInt32(System.Convert.ToDouble(tmpSizeHeight));

                lstWidthPage.Add(sizePosWidth);
                lstHeightPage.Add(sizePosHeight);
            }

            // The widest page's size is reread with its rotation, as in the comparison.
            Rectangle pdfPageSize2 = pdfRd.GetPageSizeWithRotation(maxWidthOfPage);
            pdfRd.Close();
            string tmpSizeWidth2 = pdfPageSize2.Width.ToString();
            string tmpSizeHeight2 = pdfPageSize2.Height.ToString();

            int sizePosWidth2 = System.Convert.ToInt32(System.Convert.ToDouble(tmpSizeWidth2));
            int sizePosHeight2 = System.Convert.ToInt32(System.Convert.ToDouble(tmpSizeHeight2));

            // Height is passed before width in both calls.
            pdfViewer.PdfDimension(sizePosHeight2, sizePosWidth2);
            pdfViewer.ListaPdfDimension(lstHeightPage, lstWidthPage);

            WinFormVisorPDF.Child = pdfViewer;
            WinFormVisorPDF.Visibility = Visibility.Visible;
        }
    }
}
