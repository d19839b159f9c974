using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Arranque: la pantalla de inicio corre en un hilo con su propio Dispatcher (LoadComplete lo
    /// cierra) mientras MainWindow (StartupUri) carga el sistema.
    /// </summary>
    public partial class App : Application
    {
        public static ISplashScreen splashScreen;

        protected override void OnStartup(StartupEventArgs e)
        {
            ManualResetEvent splashCreado = new ManualResetEvent(false);
            Thread hiloSplash = new Thread(() =>
            {
                WpfSplashScreen splash = new WpfSplashScreen();
                splashScreen = splash;
                splash.Show();
                splashCreado.Set();
                Dispatcher.Run();
            });
            hiloSplash.SetApartmentState(ApartmentState.STA);
            hiloSplash.IsBackground = true;
            hiloSplash.Start();
            splashCreado.WaitOne();
            base.OnStartup(e);
        }
    }
}
