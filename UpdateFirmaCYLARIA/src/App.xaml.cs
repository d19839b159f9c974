using System.Windows;

namespace UpdateFirmaCYLARIA
{
    /// <summary>
    /// Arranca el actualizador con MainWindow (StartupUri); en modo silencioso la ventana se oculta en su constructor.
    /// </summary>
    public partial class App : Application
    {
    }
}
