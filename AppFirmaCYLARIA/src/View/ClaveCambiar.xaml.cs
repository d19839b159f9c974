/*
 * Handles a MahApps Metro dialog where the user types a new password twice. On Accept, the first
 * entry must be non-empty, equal to the confirmation, at least 8 characters long, and contain an
 * uppercase letter, a lowercase letter and a digit, checked in that order; the first rule that
 * fails is shown in red on lblMensaje. A password that passes is handed to
 * ServiceXml.actualizarFirmaAdminClave and a blue success message is shown. The Accept button
 * stays disabled until the confirmation box has text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;


namespace AppFirmaCYLARIA.View
{
    /// <summary>
    /// Lógica de interacción para ClaveCambiar.xaml
    /// </summary>
    public partial class ClaveCambiar : MahApps.Metro.Controls.MetroWindow
    {
        public bool estaEnError { get; set; }

        public ClaveCambiar()
        {
            InitializeComponent();
            btnAceptar.IsEnabled = false;
            this.txtClaveUno.Focus();
            this.lblMensaje.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
            estaEnError = true;
        }

        /// <summary>
        /// The order of the rules decides the message: "abc" typed twice reports the length rule,
        /// "abcdefg1" the missing uppercase letter, and "Abcdefgh" the missing digit.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string claveUno = txtClaveUno.Password.ToString();
            string claveDos = txtClaveDos.Password.ToString();
            // Checked before the match test, so an empty first box with a filled confirmation
            // reports emptiness rather than a mismatch.
            if (claveUno.Equals(""))
            {
                lblMensaje.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                lblMensaje.Content = "La nueva contraseña no puede estar vacia.";
                lblMensaje.Visibility = Visibility.Visible;
                return;
            }
            if (claveUno.Equals(claveDos))
            {
                /*validaciones passwordd*/
                if (claveUno.Length < 8)
                {
                    lblMensaje.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    lblMensaje.Content = "La contraseña debe tener un mínimo 8 digitos.";
                    lblMensaje.Visibility = Visibility.Visible;
                    return;
                }
                // char.IsUpper, IsLower and IsDigit use Unicode categories, so letters such as Ñ
                // or ñ satisfy these rules too.
                if (!claveUno.Any(char.IsUpper))
                {
                    lblMensaje.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    lblMensaje.Content = "La contraseña debe tener al menos una mayúscula.";
                    lblMensaje.Visibility = Visibility.Visible;
                    return;
                }

                if (!claveUno.Any(char.IsLower))
                {
                    lblMensaje.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    lblMensaje.Content = "La contraseña debe tener al menos una minúscula.";
                    lblMensaje.Visibility = Visibility.Visible;
                    return;
                }

                if (!claveUno.Any(char.IsDigit))
                {
                    lblMensaje.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    lblMensaje.Content = "La contraseña debe tener almenos un numero.";
                    lblMensaje.Visibility = Visibility.Visible;
                    return;
                }

                establecerClaveYCerrarDialogo(claveUno);
            }
            else
            {
                lblMensaje.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                lblMensaje.Content = "La nueva contraseña y la confirmación de contraseña son diferentes.";
                lblMensaje.Visibility = Visibility.Visible;
            }
        }

        private void txtClaveUno_KeyUp(object sender, KeyEventArgs e)
        {

        }

        private void txtClaveDos_KeyUp(object sender, KeyEventArgs e)
        {

            // Only the confirmation box drives the button; clearing the first box leaves it
            // enabled.
            if (txtClaveDos.Password.Length == 0)
            {
                btnAceptar.IsEnabled = false;
            }
            else
            {
                btnAceptar.IsEnabled = true;
            }
        }

        /// <summary>
        /// The password is passed exactly as typed. The dialog stays open after saving, and only
        /// the message text and color change.
        /// </summary>
        private void establecerClaveYCerrarDialogo(string clave)
        {
            ServiceXml serviceXml = new ServiceXml();
            serviceXml.actualizarFirmaAdminClave(clave);
            lblMensaje.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
            lblMensaje.Content = "La contraseña fue cambiada correctamente.";
            lblMensaje.Visibility = Visibility.Visible;
        }
    }
}
