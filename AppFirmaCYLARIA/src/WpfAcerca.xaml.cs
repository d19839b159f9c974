/*
 * About window that shows the splash image from the application resources and closes on its button
 * or on Escape.
 */
using System.Windows.Input;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Lógica de interacción para WpfAcerca.xaml
    /// </summary>
    public partial class WpfAcerca : System.Windows.Window
    {
        public WpfAcerca()
        {
            InitializeComponent();
            verImagen();
        }

        public void verImagen() {
            // The WinForms Bitmap is converted to a WPF image source before it is disposed, since
            // disposing it first would leave nothing to convert.
            System.Drawing.Bitmap imagen = AppFirmaCYLARIA.Properties.Resources.splashFirmaONPEv1Final;
            ConvertirImagen conImagen = new ConvertirImagen();            
            image.Source = conImagen.BipmapToBitmapImage(imagen);
            imagen.Dispose();
        }

        private void btnCerrar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                Close();
            }
        }
        
    }
}
