/*
 * Decides whether this launch shows the splash window or ends itself. When
 * ejecutoSoftFirmaPrimeraVez returns true, it builds the XAML and loads the splash image.
 * Otherwise the launch is forwarded only when getNumeroProcesosFirmaCylaria returns exactly two
 * and the other window is visible: a valid parameter string goes through serviceMMF before this
 * process is killed. Every other outcome, and any exception, ends processes. AddMessage and
 * LoadComplete implement ISplashScreen, so other code can post status text and stop this window's
 * dispatcher.
 */
using LogUtil;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Interaction logic for WpfSplashScreen.xaml
    /// </summary>
    public partial class WpfSplashScreen : Window, ISplashScreen
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these services and log already
        /// exist when inicializadorLog starts the log system.
        /// </summary>
        private ServiceMMF serviceMMF         = new ServiceMMF();
        private ServiceApp serviceApp         = new ServiceApp();
        private ServiceParametro serviceParametro = new ServiceParametro(true);
        /// <summary>
        /// GetCurrentMethod runs while this class is being constructed, so DeclaringType is
        /// WpfSplashScreen and the log is named with that full type name.
        /// </summary>
        public Log log = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

        public WpfSplashScreen()
        {
            // Logging must start first because every branch of inicioFirmaCYLARIA writes to log;
            // if it fails, inicializadorLog kills the process and the next call never runs.
            inicializadorLog();
            inicioFirmaCYLARIA();
        }

        private void inicializadorLog(){
            try {
                ServiceUtils serviceUtil = new ServiceUtils();
                ServiceLog.IniciaLog(serviceUtil.userFolderPathLogs, false);
            }
            catch (Exception ex) {
                // A failure here cannot be logged, so it is shown to the user before the process
                // is killed.
                System.Windows.MessageBox.Show("Error en el sistema. Comuníquese con soporte técnico.\n" + ex.Message);
                salirApp();
            }
        }

        private void inicioFirmaCYLARIA()
        {
            try
            {
                if (serviceApp.ejecutoSoftFirmaPrimeraVez())
                {
                    log.SetMensajeLog("Ejecución de Software de firma por primera vez. Ejecución Normal.", false);
                    log.SetMensajeLog("Creamos InitializeComponent del splash", false);
                    // Only this branch builds the XAML; the image and UpdateMessageTextBox
                    // elements used by verImagen and AddMessage exist only after this call.
                    this.InitializeComponent();
                    verImagen();
                    log.SetMensajeLog("Inicio del sistema de FirmaCYLARIA Splash Window.", false);
                }
                else
                {
                    log.SetMensajeLog("Se detectó que ya está ejecutado firma CYLARIA.", false);
                    // Any other count, for example one or three, falls to the final else, where
                    // the other instances are ended.
                    if (serviceApp.getNumeroProcesosFirmaCylaria() == 2) //Si el número de procesos es exactamente dos.
                    {
                        log.SetMensajeLog("Existen dos procesos FirmaCYLARIA ejecutándose.", false);
                        log.SetMensajeLog("Verificamos si el primer proceso esta visible", false);
                        bool ventanaVisible = serviceApp.laVentanaEstaVisible();
                        if (ventanaVisible) //Verificamos si la aplicación está visible.
                        {
                            log.SetMensajeLog("El primer proceso esta visible!", false);
                            // Presence and then validity are checked before anything is written,
                            // so a launch without parameters or with malformed ones only exits.
                            if (serviceParametro.tieneParametros())
                            {
                                log.SetMensajeLog("Tiene parámetros.", false);
                                if (serviceParametro.parametrosCorrectos())
                                {
                                    log.SetMensajeLog("Parámetros Correctos.", false);
                                    string parametros = serviceParametro.cadenaParametros;
                                    log.SetMensajeLog("Grabamos en MMF", false);
                                    // Order matters: the string is written, the running instance
                                    // is then signalled to read it, and only after that is this
                                    // process killed.
                                    serviceMMF.grabarCadenaMMF(parametros); //Grabamos en el MMF.
                                    serviceMMF.enviarCadenaMMFParaAplicacionPrincipal();
                                    salirApp();
                                }
                                else {
                                    log.SetMensajeLog("Parámetros incorrectos, se cerrará la aplicación", true);
                                    salirApp();
                                }
                            }
                            else {
                                log.SetMensajeLog("La Aplicación se levantó sin parámetros, salir de app.", true);
                                salirApp();
                            }
                        }
                        else
                        {//Hay dos procesos ejecutándose pero la primera ventana no esta visible.
                            log.SetMensajeLog("La primera aplicación esta oculta posiblemente existe un error.", true);
                            log.SetMensajeLog("Error con la primera aplicación", true);
                            System.Windows.MessageBox.Show("Ocurrió un problema con la aplicación. Es posible que la aplicación este oculta o haya sido ejecutada por otro usuario.", "AVISO");
                            serviceApp.terminarOtrosFirmaCylaria();
                            log.SetMensajeLog("Terminando otros procesos FirmaCYLARIA.", true);
                            serviceApp.matarEsteProceso();
                            log.SetMensajeLog("Terminando este proceso FirmaCYLARIA.", true);
                        }
                    }
                    else
                    {  //el método getNumeroProcesosFirmaCylaria() retornó un número distinto a 2. Error.
                        log.SetMensajeLog("El número de procesos que soporta el sistema son exactamente dos como maximo 2.", true);
                       
                        log.SetMensajeLog("Terminando todos los procesos firma CYLARIA.", true);
                        serviceApp.terminarOtrosFirmaCylaria();
                        log.SetMensajeLog("Terminando otros procesos FirmaCYLARIA.", true);

                        salirApp();
                        log.SetMensajeLog("Saliendo del sistema.", false);    
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception above, including from InitializeComponent or verImagen, shows a
                // notice and ends the other instances and then this one.
                log.SetMensajeLog("Error en splash. " + ex.Message, true);
                log.SetMensajeLog("Error inicio splash de la firma", true);
                System.Windows.MessageBox.Show("Ocurrió un problema con la aplicación, favor de volver a intentar abrir la aplicación.", "AVISO");

                log.SetMensajeLog("Terminando otros procesos FirmaCYLARIA.", true);
                serviceApp.terminarOtrosFirmaCylaria();
                log.SetMensajeLog("Terminando este proceso FirmaCYLARIA.", true);
                serviceApp.matarEsteProceso();
            }
        }
        /// <summary>
        /// Ends this process at once with Process.Kill, so no closing or shutdown handlers run; the
        /// log lines come first because nothing after Kill executes. If Kill throws, the error is
        /// logged and Kill is tried once more outside any handler.
        /// </summary>
        private void salirApp() {
            try
            {
                if (log != null)
                {
                    log.SetMensajeLog("se forzará a cerrar esta aplicación sin levantar el window splash.", false);
                    log.SetMensajeLog("Salir del splash windows", false);
                }
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex) {
                if (log != null)
                {
                    log.SetMensajeLog("Error al intentar matar el proceso de firma. " + ex.Message, true);
                }
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
        /// <summary>
        /// Loads the splash bitmap from the project resources, converts it with BipmapToBitmapImage
        /// into the image element's source, and disposes the System.Drawing bitmap once that call
        /// returns. InitializeComponent must have run first.
        /// </summary>
        public void verImagen() {
            System.Drawing.Bitmap Imagen = AppFirmaCYLARIA.Properties.Resources.splashFirmaONPEv1Final;
            ConvertirImagen conv = new ConvertirImagen();
            image.Source = conv.BipmapToBitmapImage(Imagen);
            Imagen.Dispose();
        }
        
        /// <summary>
        /// Dispatcher.Invoke runs the update synchronously on the thread that owns this window, so
        /// a caller on another thread waits until the text is set.
        /// </summary>
        public void AddMessage(string message)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                UpdateMessageTextBox.Text = message;
            }));
        }

        /// <summary>
        /// InvokeShutdown stops the dispatcher of the thread that owns this window, ending its
        /// message loop.
        /// </summary>
        public void LoadComplete()
        {
            Dispatcher.InvokeShutdown();
        }
    }
}
