/*
 * Handles a password prompt that closes itself only when the MD5 hash of the typed password equals
 * the stored admin hash from ServiceXml. A wrong password shows an error and is logged. Pressing
 * Enter in the box and clicking Accept both run the same check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppFirmaCYLARIA.View
{
    /// <summary>
    /// Lógica de interacción para ClaveIngresar.xaml
    /// </summary>
    public partial class ClaveIngresar : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Holds the last password typed, set on every check whether or not it matched.
        /// </summary>
        public string clave { get; set; }
        public LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
     
        public ClaveIngresar()
        {
            clave = "";
            InitializeComponent();           
            this.txtClave.Focus();
            btnAceptar.IsEnabled = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            establecerClaveYCerrarDialgo();
        }

        /// <summary>
        /// Each key clears the previous error. Enter runs the check only when the box is not empty.
        /// </summary>
        private void txtClave_KeyUp(object sender, KeyEventArgs e)
        {
            lblMensajeErrorClave.Content = "";
            lblMensajeErrorClave.Visibility = Visibility.Collapsed;
            if (txtClave.Password.Length == 0 )
            {
                btnAceptar.IsEnabled = false;
            }
            else
            {
                if (e.Key == Key.Enter)
                {
                    establecerClaveYCerrarDialgo();
                }
                btnAceptar.IsEnabled = true;
            }
        }

        private void establecerClaveYCerrarDialgo()
        {
            ServiceXml serviceXml = new ServiceXml();
            clave = txtClave.Password.ToString();
            try
            {
                // Any exception from reading or comparing the stored hash goes to the catch. The
                // catch rebuilds the default configuration file and leaves the dialog open with no
                // message.
                if (serviceXml.getFirmaAdminClave().Equals(ServiceMD5.CalculateMD5Hash(clave)))
                {
                    this.Close();
                }
                else
                {
                    lblMensajeErrorClave.Content = "La contraseña es incorrecta.";
                    lblMensajeErrorClave.Visibility = Visibility.Visible;
                    log.SetMensajeLog("Contraseña de ventana 'ingresar a configuracion' es incorrecta", true);
                }

            }
            catch (Exception ex)
            {
                //Invocar creacion del archivo de configuracion por defecto
                Connection fileNew = new Connection();
                fileNew.SetupfileConfiguracionXml(true);
            }


        }
    }
}
