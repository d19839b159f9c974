using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Visor de PDF de Windows Forms (se aloja en un WindowsFormsHost). Muestra las páginas una
    /// debajo de otra, dibujadas con MuPDFLib, al tamaño en puntos que le pasa quien lo crea,
    /// multiplicado por el zoom. Cada página se dibuja la primera vez que se ve.
    /// </summary>
    public class UserControlPdfViewer : UserControl
    {
        private const int MARGEN = 10;
        private const int DPI_IMPRESION = 150;
        private const float ZOOM_PASO = 1.25f;
        private const float ZOOM_MINIMO = 0.1f;
        private const float ZOOM_MAXIMO = 5f;

        private enum Ajuste { Ninguno, Ancho, Alto }

        private MuPDFLib.MuPDF documento;
        private string rutaPdf;
        private FlowLayoutPanel panelPaginas = new FlowLayoutPanel();
        private List<PictureBox> listaPaginas = new List<PictureBox>();
        private ArrayList listaAlto = new ArrayList();
        private ArrayList listaAncho = new ArrayList();
        private int altoPdf;
        private int anchoPdf;
        private float zoom = 1;
        // Al abrir, las páginas se ajustan al ancho del visor (MainWindow empieza con fitPage = true).
        private Ajuste ajuste = Ajuste.Ancho;

        public UserControlPdfViewer(string path)
        {
            rutaPdf = path;
            documento = new MuPDFLib.MuPDF(path, "");
            AutoScroll = true;
            BackColor = Color.Gray;
            panelPaginas.FlowDirection = FlowDirection.TopDown;
            panelPaginas.WrapContents = false;
            panelPaginas.AutoSize = true;
            panelPaginas.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(panelPaginas);
        }

        /// <summary>Tamaño en puntos de la página de referencia para ajustar al alto o al ancho.</summary>
        public void PdfDimension(int height, int width)
        {
            altoPdf = height;
            anchoPdf = width;
        }

        /// <summary>Tamaño en puntos de cada página (enteros en caja); crea una imagen por página.</summary>
        public void ListaPdfDimension(ArrayList heights, ArrayList widths)
        {
            listaAlto = heights;
            listaAncho = widths;
            for (int i = 0; i < listaAlto.Count; i++)
            {
                PictureBox pagina = new PictureBox();
                pagina.Tag = i + 1;
                pagina.BackColor = Color.White;
                pagina.Margin = new Padding(MARGEN);
                pagina.SizeMode = PictureBoxSizeMode.StretchImage;
                pagina.Paint += dibujarPagina;
                // La rueda del ratón desplaza el visor cuando tiene el foco.
                pagina.MouseDown += (sender, e) => Focus();
                listaPaginas.Add(pagina);
                panelPaginas.Controls.Add(pagina);
            }
            aplicarZoom();
        }

        private void dibujarPagina(object sender, PaintEventArgs e)
        {
            PictureBox pagina = (PictureBox)sender;
            if (pagina.Image == null && documento != null)
            {
                int dpi = Math.Max(1, (int)(72 * zoom));
                documento.Page = (int)pagina.Tag;
                pagina.Image = documento.GetBitmap(0, 0, dpi, dpi, 0, MuPDFLib.RenderType.RGB, false, false, 0);
            }
        }

        private void aplicarZoom()
        {
            if (ajuste == Ajuste.Ancho && anchoPdf > 0)
            {
                zoom = (float)(Width - SystemInformation.VerticalScrollBarWidth - 2 * MARGEN) / anchoPdf;
            }
            else if (ajuste == Ajuste.Alto && altoPdf > 0)
            {
                zoom = (float)(Height - 2 * MARGEN) / altoPdf;
            }
            zoom = Math.Max(ZOOM_MINIMO, Math.Min(ZOOM_MAXIMO, zoom));

            panelPaginas.SuspendLayout();
            for (int i = 0; i < listaPaginas.Count; i++)
            {
                // La imagen se vuelve a dibujar al nuevo tamaño cuando la página se vea.
                if (listaPaginas[i].Image != null)
                {
                    listaPaginas[i].Image.Dispose();
                    listaPaginas[i].Image = null;
                }
                listaPaginas[i].Size = new Size((int)((int)listaAncho[i] * zoom), (int)((int)listaAlto[i] * zoom));
            }
            panelPaginas.ResumeLayout();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (ajuste != Ajuste.Ninguno)
            {
                aplicarZoom();
            }
        }

        public void zoomIn()
        {
            ajuste = Ajuste.Ninguno;
            zoom = zoom * ZOOM_PASO;
            aplicarZoom();
        }

        public void zoomOut()
        {
            ajuste = Ajuste.Ninguno;
            zoom = zoom / ZOOM_PASO;
            aplicarZoom();
        }

        public void zoomModeFitHeight()
        {
            ajuste = Ajuste.Alto;
            aplicarZoom();
        }

        public void zoomModeFitWidth()
        {
            ajuste = Ajuste.Ancho;
            aplicarZoom();
        }

        /// <summary>Imprime todas las páginas, cada una ajustada a los márgenes del papel.</summary>
        public void imprimirPDF()
        {
            PrintDocument impresion = new PrintDocument();
            impresion.DocumentName = System.IO.Path.GetFileName(rutaPdf);
            int paginaImpresa = 0;
            impresion.PrintPage += (sender, e) =>
            {
                documento.Page = paginaImpresa + 1;
                using (Bitmap imagen = documento.GetBitmap(0, 0, DPI_IMPRESION, DPI_IMPRESION, 0, MuPDFLib.RenderType.RGB, false, false, 0))
                {
                    Rectangle area = e.MarginBounds;
                    float escala = Math.Min((float)area.Width / imagen.Width, (float)area.Height / imagen.Height);
                    e.Graphics.DrawImage(imagen, area.X, area.Y, imagen.Width * escala, imagen.Height * escala);
                }
                paginaImpresa++;
                e.HasMorePages = paginaImpresa < documento.PageCount;
            };

            PrintDialog dialogoImpresion = new PrintDialog();
            dialogoImpresion.Document = impresion;
            // Sin el diálogo extendido, PrintDialog no se muestra en Windows de 64 bits.
            dialogoImpresion.UseEXDialog = true;
            if (dialogoImpresion.ShowDialog() == DialogResult.OK)
            {
                impresion.Print();
            }
        }

        /// <summary>Libera el documento y las imágenes; se puede llamar antes o después de Dispose.</summary>
        public void cerrarPDF()
        {
            foreach (PictureBox pagina in listaPaginas)
            {
                if (pagina.Image != null)
                {
                    pagina.Image.Dispose();
                    pagina.Image = null;
                }
            }
            if (documento != null)
            {
                documento.Dispose();
                documento = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                cerrarPDF();
            }
            base.Dispose(disposing);
        }
    }
}
