/*
 * Shows a message window with a title, a text and one icon chosen by TipoAlerta. The constructor
 * stores its arguments before InitializeComponent and applies them afterwards, because the text
 * and icon controls exist only once the XAML is loaded. The title defaults to "Alerta" and the
 * type to Normal.
 */
using iTextSharp.text.pdf;
using MahApps.Metro.Controls;
using System.Windows;

namespace AppFirmaCYLARIA
{
    public partial class WpfMensaje : MetroWindow
    {
        public string mensaje { get; set; }
        public string titulo { get; set; }
        public TipoAlerta tipoAlerta { get; set; }

        public WpfMensaje(string pMensaje, string pTitulo = "Alerta", TipoAlerta pTipoAlerta = TipoAlerta.Normal)
        {
            this.mensaje = pMensaje;
            this.titulo = pTitulo;
            this.tipoAlerta = pTipoAlerta;

            InitializeComponent();
            asignarValores();
        }

        void asignarValores()
        {
            this.Title = titulo;
            this.txtMensaje.Text = mensaje;
            verIcono(tipoAlerta);
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Collapses all four icons first so exactly one ends up visible; a value not listed in the
        /// switch, such as an undefined enum number, falls back to the normal icon.
        /// </summary>
        private void verIcono(TipoAlerta t)
        {
            icoError.Visibility = System.Windows.Visibility.Collapsed;
            icoWarning.Visibility = System.Windows.Visibility.Collapsed;
            icoSuccess.Visibility = System.Windows.Visibility.Collapsed;
            icoNormal.Visibility = System.Windows.Visibility.Collapsed;
            switch (t)
            {
                case TipoAlerta.Exito:
                    this.icoSuccess.Visibility = System.Windows.Visibility.Visible;
                    break;
                case TipoAlerta.Normal:
                    this.icoNormal.Visibility = System.Windows.Visibility.Visible;
                    break;
                case TipoAlerta.Alerta:
                    this.icoWarning.Visibility = System.Windows.Visibility.Visible;
                    break;
                case TipoAlerta.Error:
                    this.icoError.Visibility = System.Windows.Visibility.Visible;
                    break;
                default:
                    this.icoNormal.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

    }
}
