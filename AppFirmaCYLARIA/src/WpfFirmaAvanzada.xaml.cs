/*
 * Lets the user pick where a signature goes on a PDF page. The constructor copies the PDF to a
 * temporary path, renders the chosen page with MuPDF into a temporary image shown in pdfImage, and
 * sizes the canvas and window to that image. A rectangle the size of the signature follows the
 * mouse and is kept inside the page. A left click hands its top-left position and the page number
 * to the enviarInfoPdf delegate in a PdfFirmaAvanzadaBean and then closes the window. The
 * navigation buttons and the page box change currentPdfPage and re-render through verPdfImage,
 * which falls back to the last shown page if rendering fails.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using MahApps.Metro.Controls;
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AppFirmaCYLARIA
{
    public partial class WpfFirmaAvanzada : MetroWindow
    {
        private int wFirma { get; set; }
        private int hFirma { get; set; }

        private double wDoc  { get; set; }
        private double hDoc { get; set; }

        /// <summary>
        /// Largest left offset that keeps the signature rectangle inside the page image; for
        /// example, a 600-wide page and a 150-wide signature give 450.
        /// </summary>
        private int maxMovHorizontal
        {
            get
            {
                return (int)wDoc - wFirma;
            }
        }

        /// <summary>
        /// Largest top offset for the rectangle, computed like maxMovHorizontal from the page and
        /// signature heights.
        /// </summary>
        private int maxMovVertical
        {
            get
            {
                return (int)hDoc - hFirma;
            }
        }

        private ConvertirImagen convertirImagen = new ConvertirImagen();
        private ServiceUtils serviceUtils = new ServiceUtils();

        private string filePdf { get; set; }
        private int numPdfPages { get; set; }
        private int currentPdfPage { get; set; }
        // The page whose image is shown; 0 until one is rendered.
        private int paginaMostrada { get; set; }

        /// <summary>
        /// crearTempFiles reads each temp path once into imagenFirma and pdfFirma, and the rest of
        /// the class uses those fields.
        /// </summary>
        private string auxImgPath
        {
            get
            {
                return serviceUtils.tempFileName;
            }
        }

        private string auxPdfPath
        {
            get
            {
                return serviceUtils.tempFileName;
            }
        }

        //RUTAS TEMPORALES EN MODO DE FIRMA PREDEFINIDA
        private string imagenFirma { get; set; }
        private string pdfFirma { get; set; }

        //VARIABLES DE MOVIMIENTO DE FIRMA
        public int xFinal { get; set; }
        public int yFinal { get; set; }

        /// <summary>
        /// Receives the filled PdfFirmaAvanzadaBean on click; the owner must assign it before the
        /// user clicks, because it is invoked without a null check.
        /// </summary>
        public delegate void EnviarInfoPdf(object sender);
        public EnviarInfoPdf enviarInfoPdf;

        public LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
        private PdfFirmaAvanzadaBean pdfFirmaAvanzadaBean = new PdfFirmaAvanzadaBean();

        /// <summary>
        /// Opens in free placement mode, where only rectFirma is sized and the view starts at page
        /// 1. Rendering happens inside the constructor, so if the first page cannot be rendered the
        /// window closes and the exception reaches whoever creates it.
        /// </summary>
        public WpfFirmaAvanzada(string rutaPdf, int pWFirma, int pHFirma, String tipoID)
        {
            log.SetMensajeLog("Inicio de firma avanzada.", false);
            InitializeComponent();

            //VARIABLES DE MOVIMIENTO DE PDF
            this.filePdf = rutaPdf;
            this.currentPdfPage = 1;

            //Definiendo el tipoID elegido para firmar
            this.pdfFirmaAvanzadaBean.tipoID = tipoID;

            log.SetMensajeLog("Configurar área de la firma", false);
            configuraAreaFirma(pWFirma, pHFirma);
            comienza();
        }

        /// <summary>
        /// Same as the first constructor, but it also places rectFirmaPredefinida at the default
        /// position taken from firmaBean.
        /// </summary>
        public WpfFirmaAvanzada(string rutaPdf, int pWFirma, int pHFirma, String tipoID, FirmaBean firmaBean)
        {
            log.SetMensajeLog("Inicio de posicionador de firma.", false);
            InitializeComponent();

            //VARIABLES DE MOVIMIENTO DE PDF
            this.filePdf = rutaPdf;
            this.currentPdfPage = 1;

            //Definiendo el tipoID elegido para firmar
            this.pdfFirmaAvanzadaBean.tipoID = tipoID;

            log.SetMensajeLog("Configurar área de la firma", false);

            //recuperando posicionDef var
            int x, y;
            try
            {
                // A missing or non-numeric position falls back to the top-left corner (0,0)
                // instead of failing the window.
                x = int.Parse(firmaBean.PosFirmaDefX);
                y = int.Parse(firmaBean.PosFirmaDefY);
            }
            catch (Exception)
            {
                x = 0; y = 0;
            }

            configuraAreaFirma(pWFirma, pHFirma,x,y);
            comienza();
        }

        public void mostrarMensaje(string mensaje)
        {
            MessageBox.Show(mensaje);
        }

        private void configuraAreaFirma(int pWFirma, int pHFirma)
        {
            this.wFirma = pWFirma;
            this.hFirma = pHFirma;

            this.rectFirma.Width = wFirma;
            this.rectFirma.Height = hFirma;
        }

        private void configuraAreaFirma(int pWFirma, int pHFirma, int pXFirmaDef, int pYFirmaDef)
        {
            this.wFirma = pWFirma;
            this.hFirma = pHFirma;

            this.rectFirma.Width = wFirma;
            this.rectFirma.Height = hFirma;

            this.rectFirmaPredefinida.Width = wFirma;
            this.rectFirmaPredefinida.Height = hFirma;
            // Only the left and top margins change; the right and bottom margins from the XAML are
            // kept.
            this.rectFirmaPredefinida.Margin = new Thickness(pXFirmaDef, pYFirmaDef, this.rectFirmaPredefinida.Margin.Right, this.rectFirmaPredefinida.Margin.Bottom);
        }

        private void comienza()
        {
            log.SetMensajeLog("Crear archivos temporales", false);
            // Must run before verPdfImage, because rendering reads the copy at pdfFirma and writes
            // the image to imagenFirma.
            crearTempFiles();
            this.xFinal = 0;
            this.yFinal = 0;
            log.SetMensajeLog("Incio de creación de imagen del pdf", false);
            verPdfImage(currentPdfPage);
            log.SetMensajeLog("Exito creación de imagen.", false);
            log.SetMensajeLog("Se ajusto la ventana", false);
            // Runs after rendering because it sizes the window from wDoc and hDoc, which only
            // crearPdfImagen sets.
            ajustarVentana();
            log.SetMensajeLog("Fin de inicio de firma avanzada", false);
        }

        private void crearTempFiles()
        {
            try
            {
                this.imagenFirma = auxImgPath;
                this.pdfFirma = auxPdfPath;
                // The PDF is rendered from this copy, not from filePdf, and true overwrites any
                // file already at that path. Failures are logged and shown but not rethrown, so
                // comienza goes on to rendering.
                File.Copy(filePdf, pdfFirma, true);
            }
            catch (Exception ex)
            {
                log.SetMensajeLog("Error al crear archivos temporales:" + ex.Message, true);
                MessageBox.Show(ex.Message);
            }
        }

        private void verPdfImage(int page)
        {
            if (!crearPdfImagen(page, 300, ""))
            {
                // Without the new image the shown page stays current. On opening there is none,
                // so the window closes and the caller shows the error.
                if (paginaMostrada == 0)
                {
                    this.Close();
                    throw new Exception("No se pudo crear la imagen del pdf.");
                }
                currentPdfPage = paginaMostrada;
                this.txtNumPage.Text = currentPdfPage.ToString();
                return;
            }
            // Recorded only after a successful render, so a later failure can return to this page.
            paginaMostrada = page;

            using (Bitmap bmp = new Bitmap(imagenFirma))
            {
                configuraAreaCaptura();
                mostrarImagenEnPantalla(bmp);
                bmp.Dispose();
            }
        }

        private void mostrarImagenEnPantalla(Bitmap bmp)
        {
            //LIMPIANDO MEMORIA
            pdfImage.Source = null;
            // Source is cleared before the new image is assigned, and GC.Collect then reclaims the
            // large bitmaps between page changes.
            pdfImage.Source = convertirImagen.BipmapToBitmapImage(bmp);
            bmp.Dispose();
            GC.Collect();
        }

        //CONFIGURA EL TAMAÑO DEL CANVAS CON LAS DIMENSIONES DE LA IMAGEN
        private void configuraAreaCaptura()
        {
            this.miCanvas.Height = hDoc;
            this.miCanvas.Width = wDoc;

            this.pdfImage.Height = hDoc;
            this.pdfImage.Width = wDoc;
        }

        /// <summary>
        /// Renders one page of the temporary PDF to imagenFirma and records the page size in wDoc
        /// and hDoc. It also refreshes the total and current page labels. Any failure, including a
        /// path that contains one of the rejected letters, is logged and shown in a message box,
        /// and the method returns false instead of throwing.
        /// </summary>
        private bool crearPdfImagen(int pageNumber,int pDpi = 72, string pPassword = "")
        {
            try{
                int page = pageNumber;
                int dpi = pDpi;
                MuPDFLib.RenderType renderType = MuPDFLib.RenderType.RGB;
                bool textAA = false;

                string strPdfFile = this.pdfFirma;
                string strPassword = pPassword;


                //valida si nombre posee ñ o vocales con tilde
                log.SetMensajeLog("Verifiando si nombre es pdf es correcto si carácteres extraños:"+strPdfFile, false);
                // The path is checked before MuPDF opens it; a match throws and ends in the catch
                // below.
                if (esCadenaErronea(strPdfFile))
                {
                    log.SetMensajeLog("Error nombre de ruta o archivo:" + strPdfFile,true);
                    throw new Exception("La ruta:" + strPdfFile + " posee caráteres invalidos, no se puede ejecutar este módulo.");
                }

                //cargando el pdf
                log.SetMensajeLog("Inicio de llamada Mu PDF", false);
                MuPDFLib.MuPDF pdf = new MuPDFLib.MuPDF(strPdfFile, strPassword);
                log.SetMensajeLog("Fin de llamada a la libreria Mu PDF", false);
                pdf.Page = page; //PAGINA A MOSTRAR

                numPdfPages = pdf.PageCount;
                this.txtTotalPages.Text = numPdfPages.ToString();
                this.txtNumPage.Text = currentPdfPage.ToString();

                Bitmap bitmap = pdf.GetBitmap((float)0, 0, dpi, dpi, 0, renderType, textAA, false, 0);
                // Read after GetBitmap, these become the size of the shown image and the canvas,
                // and the limits for the signature rectangle.
                hDoc = pdf.Height;
                wDoc = pdf.Width;

                // The rendered bitmap is redrawn with bicubic interpolation into a 24-bit RGB
                // image of exactly wDoc by hDoc pixels, and that image is what gets saved.
                Bitmap newImage = new Bitmap((int)wDoc, (int)hDoc, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                //aumenta la resolución de la imagen base
                using (Graphics gr = Graphics.FromImage(newImage))
                {
                    gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gr.DrawImage(bitmap, 0, 0, (int)wDoc, (int)hDoc);
                    newImage.Save(imagenFirma);
                    newImage.Dispose();
                }

                bitmap.Dispose();
                pdf.Dispose();
                return true;
            }catch(Exception ex){
                log.SetMensajeLog("Error en la creacion de imagen del pdf:"+ex.Message,true);
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true as soon as any character of c is ñ, Ñ or an accented vowel; for example, a
        /// path containing "Año" stops at the ñ. An empty string returns false.
        /// </summary>
        private bool esCadenaErronea(string c)
        {
            bool rpta = false;
            string letrasErroneas = "ñÑáéíóúÁÉÍÓÚ";
            for(int i = 0; i < c.Length;i++)
            {
                bool salir = false;
                for (int j = 0; j < letrasErroneas.Length; j++)
                {
                    if (c[i] == letrasErroneas[j])
                    {
                        rpta = true;
                        salir = true;
                        break;
                    }
                }
                if (salir)
                    break;
            }
            return rpta;
        }

        /// <summary>
        /// Moves the signature rectangle so its top-left corner follows the pointer, clamping each
        /// axis to maxMovHorizontal and maxMovVertical so the rectangle stays on the page. For
        /// example, with limits 450 and 700, a pointer at (500, 100) puts the rectangle at (450,
        /// 100), and (500, 800) puts it at (450, 700). The clamped point is also stored in xFinal
        /// and yFinal for the click.
        /// </summary>
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Pen;
            System.Windows.Point p = e.GetPosition(this.pdfImage);

            try
            {
                int X = (int)p.X;
                int Y = (int)p.Y;

                // When both coordinates reach their limits, the third branch applies, also when
                // one is exactly at its limit and the other beyond.
                if (X >= maxMovHorizontal && Y < maxMovVertical)
                {//INTERSEC MITAD INFERIOR
                    this.rectFirma.Margin = new Thickness(maxMovHorizontal, Y, this.rectFirma.Margin.Right, this.rectFirma.Margin.Bottom);
                    this.xFinal = maxMovHorizontal;
                    this.yFinal = Y;
                }
                else if (Y >= maxMovVertical && X < maxMovHorizontal)
                {//INTERSEC MITAD DERECHA
                    this.rectFirma.Margin = new Thickness(X, maxMovVertical, this.rectFirma.Margin.Right, this.rectFirma.Margin.Bottom);
                    this.xFinal = X;
                    this.yFinal = maxMovVertical;
                }
                else if (X >= maxMovHorizontal && Y >= maxMovVertical)
                {//INTERSEC DERECHA INFERIOR
                    this.rectFirma.Margin = new Thickness(maxMovHorizontal, maxMovVertical, this.rectFirma.Margin.Right, this.rectFirma.Margin.Bottom);
                    this.xFinal = maxMovHorizontal;
                    this.yFinal = maxMovVertical;
                }
                else
                {
                    this.rectFirma.Margin = new Thickness(X, Y, this.rectFirma.Margin.Right, this.rectFirma.Margin.Bottom);
                    this.xFinal = X;
                    this.yFinal = Y;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void pdfImage_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = null;
        }

        /// <summary>
        /// The bean gets the last clamped position from the mouse move, not the raw click point,
        /// together with the current page.
        /// </summary>
        private void pdfImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            log.SetMensajeLog("Capturando la posicion del mouse", false);

            pdfFirmaAvanzadaBean.xFinal = xFinal;
            pdfFirmaAvanzadaBean.yFinal = yFinal;
            pdfFirmaAvanzadaBean.numPagina = currentPdfPage;

            log.SetMensajeLog("x:"+xFinal.ToString()+" y:"+yFinal.ToString()+" NumPag:"+currentPdfPage.ToString(), false);
            log.SetMensajeLog("Fin de captura de la posición del mouse sobre el documento.", false);

            // The window is hidden before the callback, so it is out of view while the owner
            // handles the position, and it is closed afterwards.
            this.Hide();
            enviarInfoPdf(pdfFirmaAvanzadaBean);
            this.Close();
        }

        private void mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GC.Collect();
        }

        /// <summary>
        /// Fits the window to the page plus 50 in width and 100 in height, capped at the primary
        /// screen size minus the same margins. For example, an 800 by 1100 page on a 1920 by 1080
        /// screen gives an 850 by 980 window.
        /// </summary>
        private void ajustarVentana()
        {
            var padding = 50;
            var paddingH = 100;
            var screenW = System.Windows.SystemParameters.PrimaryScreenWidth;
            var screenH = System.Windows.SystemParameters.PrimaryScreenHeight;

            if (wDoc >= screenW)
            {
                this.mainWindow.Width = screenW - padding;
            }
            else if (wDoc + padding >= screenW)
            {
                this.mainWindow.Width = screenW - padding;
            }
            else
            {
                this.mainWindow.Width = wDoc + padding;
            }

            if (hDoc >= screenH)
            {
                this.mainWindow.Height = screenH - paddingH;
            }
            else if (hDoc + paddingH >= screenH)
            {
                this.mainWindow.Height = screenH - paddingH;
            }
            else
            {
                this.mainWindow.Height = hDoc + paddingH;
            }
        }

        /// <summary>
        /// Needs more than one page and does nothing when page 1 is already shown.
        /// </summary>
        private void btnPrimeraPagina(object sender, RoutedEventArgs e)
        {
            if (numPdfPages > 1 && currentPdfPage != 1)
            {
                currentPdfPage = 1;
                verPdfImage(currentPdfPage);
            }

        }

        /// <summary>
        /// Going back from page 1 wraps to the last page.
        /// </summary>
        private void btnPaginaAnterior(object sender, RoutedEventArgs e)
        {
            if (numPdfPages > 1 && currentPdfPage >= 1)
            {
                if (currentPdfPage == 1)
                { //vuelve al inicio
                    currentPdfPage = numPdfPages;
                }
                else
                {
                    currentPdfPage--;
                }

                verPdfImage(currentPdfPage);
            }
        }

        /// <summary>
        /// Going forward from the last page wraps to page 1.
        /// </summary>
        private void btnPaginaSiguiente(object sender, RoutedEventArgs e)
        {
            if (currentPdfPage >= 1 && numPdfPages > 1 && currentPdfPage <= numPdfPages)
            {
                if (currentPdfPage == numPdfPages)
                {
                    currentPdfPage = 1;
                }
                else
                {
                    currentPdfPage++;
                }
                verPdfImage(currentPdfPage);
            }
        }

        private void btnUltimaPagina(object sender, RoutedEventArgs e)
        {
            if (numPdfPages > 1 && currentPdfPage != numPdfPages)
            {
                currentPdfPage = numPdfPages;
                verPdfImage(currentPdfPage);
            }
        }

        /// <summary>
        /// Jumps to the page typed in txtNumPage. Text that is not a number, or that equals the
        /// current page or lies outside 1 to numPdfPages, just puts the current page number back in
        /// the box. With a one-page PDF a numeric entry is left as typed.
        /// </summary>
        private void btnIrPagina(object sender, RoutedEventArgs e)
        {

            bool esNum = esNumero(txtNumPage.Text);
            if (esNum)
            {
                if (numPdfPages > 1 && currentPdfPage <= numPdfPages && currentPdfPage >= 1)
                {
                    int temp;
                    temp = int.Parse(txtNumPage.Text);
                    if (currentPdfPage != temp)
                    {
                        if (temp >= 1 && temp <= numPdfPages)
                        {
                            currentPdfPage = temp;
                            verPdfImage(currentPdfPage);
                        }
                        else
                        {
                            txtNumPage.Text = currentPdfPage.ToString();
                        }
                    }
                    else
                    {
                        txtNumPage.Text = currentPdfPage.ToString();
                    }
                }
            }
            else
            {
                txtNumPage.Text = currentPdfPage.ToString();
            }
        }

        /// <summary>
        /// Any int parse failure returns false. Zero also returns false, because dividing it by
        /// itself throws, so page 0 is rejected like non-numeric text.
        /// </summary>
        private bool esNumero(string n)
        {
            bool si = false;
            try
            {
                int rpta = int.Parse(n);
                rpta = rpta / rpta;
                si = true;
            }
            catch
            {
                si = false;
            }
            return si;
        }

        /// <summary>
        /// Escape closes the window without calling enviarInfoPdf, so the owner receives no
        /// position.
        /// </summary>
        private void mainWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void txtNumPage_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtNumPage.SelectAll();
        }

    }
}
