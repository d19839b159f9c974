/*
 * Confirmation window for placing the numeral signature on every page that shows the given
 * conditions text under a title. Its two buttons store si or cancelar in confirmRpta3 and close
 * the window. Alt+F4 also records cancelar, while closing any other way sets no answer in this
 * code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Lógica de interacción para MensajeFirmaNumTodasLasPaginas.xaml
    /// </summary>
    public partial class MensajeFirmaNumTodasLasPaginas : MahApps.Metro.Controls.MetroWindow
    {
        public MensajeFirmaNumTodasLasPaginas(string condicion,string titulo="FIRMA NUMERAL EN TODAS LAS PÁGINAS")
        {
            InitializeComponent();
            txtCondicionTP.Text = condicion;
            Title = titulo;        
        }
        private ConfirmRpta3 CurrentConfirm;
        public ConfirmRpta3 confirmRpta3
        {
            get { return CurrentConfirm; }
            set { CurrentConfirm = value; }
        }
        private void btnSiTP_Click(object sender, RoutedEventArgs e)
        {
            confirmRpta3 = ConfirmRpta3.si;
            Close();
        }

        private void btnCancelarTP_Click(object sender, RoutedEventArgs e)
        {
            confirmRpta3 = ConfirmRpta3.cancelar;
            Close();
        }

        private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 arrives as Key.System with F4 in SystemKey. The key is left unhandled, so the
            // window closes normally once cancelar is set.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                confirmRpta3 = ConfirmRpta3.cancelar;               
            }
        }
    }
}
