using System;
using System.Windows;
using AppFirmaCYLARIA.View;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Lógica de interacción para WpfConfigurar.xaml. Reúne las pantallas de configuración: listas
    /// TSL y CRL, posición guardada de la firma de cada perfil y contraseña del administrador.
    /// </summary>
    public partial class WpfConfigurar : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Al cerrarse la ventana se envían los perfiles de FIRMA_USUARIO leídos de nuevo del XML,
        /// para que la ventana principal recargue la configuración.
        /// </summary>
        public delegate void EnviarInfoUdpFirmaXml(object sender);
        public EnviarInfoUdpFirmaXml enviarInfoUdpFirmaXml;

        public LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

        public WpfConfigurar()
        {
            InitializeComponent();
            ServiceXml serviceXml = new ServiceXml();
            cbxFirma.ItemsSource = serviceXml.readFirmaXml();
            cbxFirma.SelectedIndex = 0;
        }

        private void btnPosicionFirma_Click(object sender, RoutedEventArgs e)
        {
            WpfSeleccionarPosicionFirma posicionFirma = new WpfSeleccionarPosicionFirma((FirmaBean)cbxFirma.SelectedItem);
            posicionFirma.Owner = this;
            posicionFirma.retornarInfo = recibiendoPosicionFirma;
            posicionFirma.ShowDialog();
        }

        private void recibiendoPosicionFirma(Object sender)
        {
            FirmaBean firmaBean = (FirmaBean)sender;
            log.SetMensajeLog("Posición de la firma " + firmaBean.Id + " guardada: " + firmaBean.posicionNumeroFirmaDocumento, false);
        }

        private void btnCambiarClave_Click(object sender, RoutedEventArgs e)
        {
            ClaveCambiar claveCambiar = new ClaveCambiar();
            claveCambiar.Owner = this;
            claveCambiar.ShowDialog();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ServiceXml serviceXml = new ServiceXml();
            enviarInfoUdpFirmaXml(serviceXml.readFirmaXml());
        }
    }
}
