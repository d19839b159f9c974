/*
 * Notice window about pages of different characteristics that shows the conditions text and title.
 * Si or Cancelar stores the matching ConfirmRpta4 answer in confirmRpta4 before closing. Alt+F4
 * records cancelar too, while closing any other way sets no answer in this code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Lógica de interacción para MensajePaginasDiferentes.xaml
    /// </summary>
    public partial class MensajePaginasDiferentes : MahApps.Metro.Controls.MetroWindow
    {
         public MensajePaginasDiferentes(string condicion, string titulo = "PÁGINAS DE DIFERENTES CARACTERÍSTICAS")
        {
            InitializeComponent();
            txtCondicionPD.Text = condicion;
            Title = titulo;            
        }
         private ConfirmRpta4 CurrentConfirm;
         public ConfirmRpta4 confirmRpta4
         {
             get { return CurrentConfirm; }
             set { CurrentConfirm = value; }
         }
        private void btnSiPD_Click(object sender, RoutedEventArgs e)
        {
            confirmRpta4 = ConfirmRpta4.si;
            Close();
        }

        private void btnCancelarPD_Click(object sender, RoutedEventArgs e)
        {
            confirmRpta4 = ConfirmRpta4.cancelar;
            Close();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 arrives as Key.System with F4 in SystemKey. The key is left unhandled, so the
            // window closes normally after cancelar is stored.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                confirmRpta4 = ConfirmRpta4.cancelar;
            }
        }
    }
}
