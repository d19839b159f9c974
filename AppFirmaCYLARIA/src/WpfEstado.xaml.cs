/*
 * Shows a status window with one check each for the internet connection, the TSL data and the
 * configuration data. The TSL and configuration results arrive as error flags in the constructor
 * and are inverted into the est* properties, which pintaChecks turns into ok or error icons right
 * away. The internet check runs on a BackgroundWorker that calls the WinINet
 * InternetGetConnectedState function while a progress ring spins. Its completion handler sets the
 * internet icons later, so pintaChecks does not wait for it.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Interaction logic for WpfEstado.xaml
    /// </summary>
    public partial class WpfEstado : MetroWindow
    {
        /// <summary>
        /// Native WinINet call that returns true when the system reports a connection; the flags it
        /// writes to connectionDescription are ignored by this window.
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);
        public bool estInternet { get; set; }
        public bool estTsl { get; set; }
        public bool estConf { get; set; }

        public WpfEstado(bool pErrorTsl, bool pErrorDataConfigurar)
        {
            // Inverted so that true means the check passed, which is what pintaChecks expects.
            this.estTsl = !pErrorTsl;
            this.estConf = !pErrorDataConfigurar;

            InitializeComponent();
            iniciaVerificacion();
        }

        void iniciaVerificacion()
        {
            try
            {
                verificaInternet();
                pintaChecks();
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while starting the worker or painting the icons land
                // here; failures inside the worker become an "error" result instead.
                MessageBox.Show(ex.Message);
            }
        }

        void verificaInternet()
        {
            //setea
            var worker = new BackgroundWorker();
            this.progressRing.Visibility = System.Windows.Visibility.Visible;
            this.okInternet.Visibility = System.Windows.Visibility.Hidden;
            this.errorInternet.Visibility = System.Windows.Visibility.Hidden;

            // Runs on a thread-pool thread, so it only stores the result and leaves every control
            // update to RunWorkerCompleted, which runs back on the UI thread.
            worker.DoWork += (object sender, DoWorkEventArgs args) =>
            {
                try
                {
                    int desc = 0;
                    estInternet = InternetGetConnectedState(out desc, 0);
                    args.Result = "ok";
                }
                catch
                {
                    // Any exception from the native call shows the error icon, the same as a
                    // reported disconnection.
                    args.Result = "error";
                }
            };
            worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
            {
                this.progressRing.Visibility = System.Windows.Visibility.Hidden;
                //CONECTADO
                if (args.Result.ToString() == "ok")
                {
                    // Collapsed rather than Hidden, so the unused icon takes no layout space once
                    // the result is known.
                    this.okInternet.Visibility = estInternet ? Visibility.Visible : Visibility.Collapsed;
                    this.errorInternet.Visibility = !estInternet ? Visibility.Visible : Visibility.Collapsed;
                    return;
                }
                //NO CONECTADO
                this.okInternet.Visibility = System.Windows.Visibility.Collapsed;
                this.errorInternet.Visibility = System.Windows.Visibility.Visible;
            };

            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        void pintaChecks()
        {
            this.okTsl.Visibility = estTsl ? Visibility.Visible : Visibility.Collapsed;
            this.errorTsl.Visibility = !estTsl ? Visibility.Visible : Visibility.Collapsed;

            this.okConf.Visibility = estConf ? Visibility.Visible : Visibility.Collapsed;
            this.errorConf.Visibility = !estConf ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btn_salir(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        
    }
}
