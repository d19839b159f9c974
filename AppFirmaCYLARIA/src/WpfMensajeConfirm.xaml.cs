/*
 * Asks a yes, no or cancel question and stores the chosen button in confirmRpta, which the caller
 * reads after the window closes. Alt+F4 stores cancelar, and closing in any other way without a
 * button leaves confirmRpta at its default value.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Interaction logic for WpfMensajeConfirm.xaml
    /// </summary>
    public partial class WpfMensajeConfirm : MetroWindow
    {
        public ConfirmRpta confirmRpta { get; set; }
        public WpfMensajeConfirm(string pregunta, string titulo = "")
        {
            InitializeComponent();
            this.txtPregunta.Text = pregunta;
            this.Title = titulo;
        }

        private void btnSi_Click(object sender, RoutedEventArgs e)
        {
            confirmRpta = ConfirmRpta.si;
            this.Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            confirmRpta = ConfirmRpta.no;
            this.Close();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            confirmRpta = ConfirmRpta.cancelar;
            this.Close();
        }

        /// <summary>
        /// Alt+F4 arrives as a system key, so e.SystemKey is checked instead of e.Key; the window
        /// still closes through its normal Alt+F4 handling.
        /// </summary>
        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                confirmRpta = ConfirmRpta.cancelar;
            }
        }
    }
}
