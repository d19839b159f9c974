/*
 * Lets the user choose where a signature goes on a preview image, as a 0–100 percentage of the
 * rectangle's vertical travel. The constructor loads the preview, reads control sizes and shows
 * the position stored in the FirmaBean, or a default when it holds the no-value constant. Mouse
 * moves drag a rectangle to the cursor's Y. A mouse-button handler turns that Y into a percentage,
 * and the slider sets the percentage directly. Both paths redraw the selection rectangle through
 * mostrarPosicionActual. Saving validates the percentage, persists it through ServiceXml and hands
 * the bean to retornarInfo, while resetting persists the no-value constant instead.
 */
using AppFirmaCYLARIA;
using AppFirmaCYLARIA.Model;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AppFirmaCYLARIA.View
{
    public partial class WpfSeleccionarPosicionFirma : MetroWindow
    {
        /// <summary>
        /// Shared bean that both save and reset modify in place before persisting it.
        /// </summary>
        private FirmaBean firmaBean;
        /// <summary>
        /// Called with the updated bean only after a successful save, and it is invoked without a
        /// null check, so it must be assigned before the user can save.
        /// </summary>
        public RetornarInfo retornarInfo;
        /// <summary>
        /// -1 means nothing chosen yet, and save then does nothing; otherwise it holds a percentage
        /// from the slider or from the last click.
        /// </summary>
        public int nuevaPosicion { get; set; }
     
        private int wFirma { get; set; }
        private int hFirma { get; set; }
        private double wDoc { get; set; }
        private double hDoc { get; set; }
        /// <summary>
        /// Left margin that puts the rectangle flush with the preview's right edge; a 600-wide
        /// preview and a 150-wide rectangle give 450.
        /// </summary>
        private int maxMovHorizontal
        {
            get
            {
                return (int)this.wDoc - this.wFirma;
            }
        }
        /// <summary>
        /// Largest top offset that keeps the rectangle inside the preview, used as the 100% mark;
        /// an 800-high preview and a 100-high rectangle give 700.
        /// </summary>
        private int maxMovVertical
        {
            get
            {
                return (int)this.hDoc - this.hFirma;
            }
        }

        /// <summary>
        /// Last position accepted by MouseMoveHandler; yFinal is what the click handler converts.
        /// </summary>
        public int xFinal { get; set; }
        public int yFinal { get; set; }

        public WpfSeleccionarPosicionFirma(FirmaBean firmaBean)
        {
            this.InitializeComponent();
            this.nuevaPosicion = -1;
            this.firmaBean = firmaBean;
            this.verImagen();
            // Must follow InitializeComponent and verImagen, because it reads the declared Width
            // and Height of named controls and then places the rectangle.
            this.iniciaValores();
        }

        private void iniciaValores()
        {
            this.wFirma = (int)this.rectFirma.Width;
            this.hFirma = (int)this.rectFirma.Height;
            this.wDoc = this.imgPreview.Width;
            this.hDoc = this.imgPreview.Height;
            this.recuperarPosicionActualDeLafirmaNumerica();
        }

        private void recuperarPosicionActualDeLafirmaNumerica()
        {
            if (this.firmaBean.posicionNumeroFirmaDocumento.Equals(ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE))
            {
                mostrarPosicionActual(AppFirmaCYLARIA.Model.ConstantesBean.POSICION_DEFECTO_FIRMA_DOCUMENTO);
            }
            else
            {
                // Int32.Parse throws FormatException if the stored text is not an integer, and the
                // exception escapes the constructor.
                mostrarPosicionActual(Int32.Parse(this.firmaBean.posicionNumeroFirmaDocumento));
            }
        }

        private void mostrarPosicionActual(int v)
        {
            this.lblPosicionActual.Content = ConstantesBean.TXT_POSICION_FIRMA + v;
            // If this changes the slider, Slider_ValueChanged stores v in nuevaPosicion and calls
            // back here once; the second pass sets the same value, so no further event fires.
            this.slider.Value = v;

            int auxMoverY = this.formulaDeConversionPosY(v);

            this.rectFirmaSel.Visibility = Visibility.Visible;
            // Only the top margin carries the position; the left margin always keeps the rectangle
            // at the right edge.
            this.rectFirmaSel.Margin = new Thickness(this.maxMovHorizontal, auxMoverY, this.rectFirmaSel.Margin.Right, this.rectFirmaSel.Margin.Bottom);
        }

        public void verImagen()
        {
            var bm = AppFirmaCYLARIA.Properties.Resources.encabezadoImagen;
            ConvertirImagen ci = new ConvertirImagen();
            this.imgPreview.Source = ci.BipmapToBitmapImage(bm);
            bm.Dispose();
        }


        private void onLoadWindow(object sender, RoutedEventArgs e)
        {

        }

        private void onClosingWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void onWindowRendered(object sender, EventArgs e)
        {

        }



        private void MouseMoveHandler(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = Cursors.Pen;

            System.Windows.Point p = e.GetPosition(this.imgPreview);

            try
            {
                int auxPY = (int)p.Y;
                // A Y beyond the travel limit is ignored, leaving the rectangle and yFinal where
                // they were; with a limit of 700, Y = 720 changes nothing.
                if (auxPY <= this.maxMovVertical)
                {
                    this.rectFirma.Margin = new Thickness(this.maxMovHorizontal, auxPY, this.rectFirma.Margin.Right, this.rectFirma.Margin.Bottom);
                    this.xFinal = this.maxMovHorizontal;
                    this.yFinal = auxPY;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void setNuevaPosicion(int auxY)
        {
            //varibales a usar
            double maximoNumeroMovimientoPosible = this.maxMovVertical;
            double posicionObtenidaConLaImagen = auxY;

            // Truncates toward zero; with Y = 350 and a limit of 700 the result is 50.
            double valorPorc = (100 * posicionObtenidaConLaImagen) / maximoNumeroMovimientoPosible;
            this.nuevaPosicion = (int)valorPorc;
        }

        private int formulaDeConversionPosY(int v)
        {
            int valor = 0;
            //varibales a usar
            double maximoNumeroMovimientoPosible = this.maxMovVertical;
            double porcentajeNumero = (double)v;

            //calculo de acuerdo a operación matematica.
            double valorRes = (porcentajeNumero * maximoNumeroMovimientoPosible) / 100;
            valor = (int)valorRes;
            double resto = valorRes - valor;
            if (resto > 0)
            {
                valor++;
            }

            return valor;
        }

        private void pdfImage_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = null;
        }

        private void onClickSalir(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void onClickRestablecerPosicion(object sender, RoutedEventArgs e)
        {
            ServiceXml service = new ServiceXml();
            // Persisting the no-value constant makes the next opening show the default position;
            // retornarInfo is not called on this path.
            firmaBean.posicionNumeroFirmaDocumento = ConstantesBean.XML_CONFIG_POSICION_FIRMA_DOCUMENTO_NO_VALUE;
            service.updateFirmaXml(this.firmaBean);

            Window wMensaje = new WpfMensaje("Datos restablecidos correctamente.", "Resultado", TipoAlerta.Exito);
            wMensaje.Owner = this;
            wMensaje.ShowDialog();
            this.Close();
        }

        private void btnGuardarConfiguración(object sender, RoutedEventArgs e)
        {
            if (this.nuevaPosicion == -1)
            {
                return;
            }

            if (firmaBean == null)
            {
                return;
            }

            // The value is already an int, so this check only enforces the 0–100 range.
            if (!validarNuevaPosicion(nuevaPosicion.ToString()))
            {
                return;
            }

            try
            {
                ServiceXml service = new ServiceXml();
                firmaBean.posicionNumeroFirmaDocumento = this.nuevaPosicion.ToString();
                service.updateFirmaXml(this.firmaBean);
                // Runs after the XML update, so an exception from either lands in the catch. The
                // bean has already been changed in memory by then.
                retornarInfo(this.firmaBean);
                Window wMensaje = new WpfMensaje("Datos guardados correctamente.", "Resultado", TipoAlerta.Exito);
                wMensaje.Owner = this;
                wMensaje.ShowDialog();
                this.Close();
            }
            catch (Exception ee)
            {
                Window wMensaje = new WpfMensaje("Error al guardar los datos.", "Error", TipoAlerta.Error);
                wMensaje.Owner = this;
                wMensaje.ShowDialog();
                this.Close();
            }
        }

        private bool validarNuevaPosicion(String n)
        {
            bool valor = false;
            try
            {
                int auxInt = Int32.Parse(n);
                if (auxInt >= 0 && auxInt <= 100)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return valor;
        }

        private void onClickPreview(object sender, MouseButtonEventArgs e)
        {
            // Uses the last position tracked by mouse moves; before any move yFinal is 0, which
            // gives 0%.
            setNuevaPosicion(this.yFinal);
            mostrarPosicionActual(this.nuevaPosicion);
        }


        public delegate void RetornarInfo(Object sender);
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The handler returns while lblResultado is still null, as when the slider raises the
            // event during InitializeComponent before every named control is assigned.
            if (this.lblResultado == null)
            {
                return;
            }
            this.nuevaPosicion = (int)this.slider.Value;
            mostrarPosicionActual((int)this.slider.Value);
        }
    }
}
