/*
 * Confirmation window for mass digital signing that shows the given conditions text and title, and
 * whose buttons each store one ConfirmRpta2 answer in confirmRpta2 and then close the window. The
 * Si answer is accepted only when the acceptance checkbox is ticked, and Alt+F4 records cancelar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Lógica de interacción para MensajeConfirmFirmaMasiva.xaml
    /// </summary>
    public partial class MensajeConfirmFirmaMasiva : MahApps.Metro.Controls.MetroWindow
    {
        public MensajeConfirmFirmaMasiva(string condicion,string titulo="")
        {
            InitializeComponent();
            txtCondicion.Text = condicion;
            Title = titulo;              
        }        
        private ConfirmRpta2 CurrentConfirm;
        public ConfirmRpta2 confirmRpta2
        {
            get { return CurrentConfirm; }
            set { CurrentConfirm = value; }
        }
        private void btnSi_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so .Value assumes the checkbox is never left in the
            // indeterminate (null) state. If the box is unticked, a warning is shown and the
            // window stays open with no answer stored.
            bool acepta = chAceptar.IsChecked.Value;
            if (!acepta) {
                System.Windows.MessageBox.Show("Debe 'Aceptar las condiciones de la firma digital masiva'", "Mensaje", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            confirmRpta2 = ConfirmRpta2.si;
            Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            confirmRpta2 = ConfirmRpta2.no;
            Close();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            confirmRpta2 = ConfirmRpta2.cancelar;
            Close();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey. The event
            // is not marked handled, so the window still closes after cancelar is recorded.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {                
                confirmRpta2 = ConfirmRpta2.cancelar;
            }
        }
    }
}
