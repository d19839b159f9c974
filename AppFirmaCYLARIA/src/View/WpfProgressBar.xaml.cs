/*
 * Shows a progress window whose bar runs from 0 to a total fixed at construction. Callers push
 * each step through enviarProgreso, which updates the file label, the "i de total" text and the
 * bar, then calls Refresh. Refresh keeps the bar redrawing even while the caller holds the UI
 * thread in a long loop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LogUtil;
using System.Reflection;
using MahApps.Metro.Controls;

namespace AppFirmaCYLARIA.View
{
    /// <summary>
    /// Lógica de interacción para WpfProgressBar.xaml
    /// </summary>
    public partial class WpfProgressBar : MetroWindow
    {
        public Log log = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
        int progresoTotal;

        public WpfProgressBar(int progresoTotal, string titulo)
        {
            log.SetMensajeLog("Inicializando barra progreso..", false);
            InitializeComponent();

            this.progresoTotal = progresoTotal;
            progressBar.Maximum = progresoTotal; // total de archivos
            progressBar.Minimum = 0;   // iniciar desde cero
            this.Title = titulo;
            progressBar.Value = 0;
        }

        public void enviarProgreso(int i, string file)
        {
            lblFileRuta.Content = file;
            // For example, i = 3 with a total of 10 gives the text "3 de 10 Files".
            lblPorcentaje.Content = i.ToString() + " de " + progresoTotal + " Files";
            progressBar.Value = i;
            progressBar.Refresh();
        }
    }

    public static class ExtensionMethods
    {
        static Action EmptyDelegate = delegate () { };

        public static void Refresh(this UIElement uiElement)
        {
            // Invoking an empty delegate synchronously at Input priority makes the dispatcher
            // first run queued work of higher priority, including rendering, so the new value is
            // painted before control returns to the caller.
            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Input, EmptyDelegate);
        }
    }
}
