/*
 * Runs a WPF updater that downloads a version description, decides whether the signing software
 * needs a new build or a new configuration, and applies it. With a command-line argument the
 * window is hidden and the first argument is used as the version XML address; without one the user
 * starts the process with a button. Control moves from the precondition checks to
 * descargarArchivo, and each download's completion callback starts the next step: version XML
 * first, then the ZIP and/or configuration download. updateFirmaMaster holds the shared paths, the
 * silent-mode flag and the log list, and descargasPendientes keeps silent mode alive until every
 * started download has been handled.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using UpdateFirmaCYLARIA.Master;
using UpdateFirmaCYLARIA.Model;
using Ionic.Zip;

namespace UpdateFirmaCYLARIA
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Holds the bean with the URLs and paths used here, the silent-mode flag read by Mensaje
        /// and salirSiModoSilencioso, and the log list that getLogList and the closing handler read
        /// back.
        /// </summary>
        private UpdateFirmaMaster updateFirmaMaster;
        //descargas iniciadas cuyo fin aun no se atendio, el modo silencioso no se cierra mientras haya alguna.
        private int descargasPendientes = 0;

        public MainWindow()
        {
            updateFirmaMaster = new UpdateFirmaMaster();
            // Hooks the master's message callback so its LogBean entries land in the same logList
            // that Mensaje fills.
            updateFirmaMaster.passMensaje = RecibeMensajeUpdateFirmaMaster;
            InitializeComponent();
            // Must follow InitializeComponent: the start-up path calls Mensaje, which writes to
            // txtResultado and the icon controls, and may hide the window.
            iniciarSoftwareActualizacion();
            verVersionSoftware();
        }

        private void verVersionSoftware()
        {
            // The label shows the FileVersion resource of the running executable file, read from
            // its location on disk.
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            string version =fileVersionInfo.FileVersion;
            labelVersion.Content = "Ver. Update Firma." + version;

        }

        private void RecibeMensajeUpdateFirmaMaster(Object sender)
        {
            // The callback receives an untyped object; anything other than a LogBean throws an
            // InvalidCastException at this cast.
            LogBean mensaje = (LogBean)sender;
            updateFirmaMaster.logList.Add(mensaje);
        }

        private void iniciarSoftwareActualizacion()
        {
            // Any exception during start-up is logged as an error and, in silent mode, ends the
            // process because no download has been started yet.
            try
            {
                /*SI TIENE PARAMETROS SE EJECUTA SIN VENTANAS SOLO LA ACTUALIZACION*/
                if (tieneParametros())
                {
                    // Any command-line argument switches to silent mode; the window is hidden
                    // before work starts so no UI appears.
                    Mensaje("Ejecucion en modo silencioso.");
                    ocultarVentanaPrincipal();
                    updateFirmaMaster.actualizacionModoSilencioso = true;
                    iniciarActualizacionModoSilencioso();
                }
                else
                {
                    Mensaje("Ejecucion en modo normal.");
                    updateFirmaMaster.actualizacionModoSilencioso = false;
                    // In normal mode nothing is started here; the work begins in btnInicio_click.
                    iniciarControlesVentana();
                }
            }
            catch (Exception ex)
            {
                Mensaje("Error en el actualizador:" + ex.Message, true);
                salirSiModoSilencioso();
            }
        }

        private void iniciarControlesVentana()
        {
         
            // Clears the progress labels and hides both icons so a new run starts with no result
            // shown; called at start-up and on each press of the start button.
            labelDownloaded.Content = "";
            labelPerc.Content = "";
            iconCheck.Visibility = Visibility.Hidden;
            iconError.Visibility = Visibility.Hidden;
        }

        private void mostrarIconoOk()
        {
            // After either helper runs, exactly one of the two icons is visible; Mensaje picks
            // between them for each message it shows.
            iconCheck.Visibility = Visibility.Visible;
            iconError.Visibility = Visibility.Hidden;
        }

        private void mostrarIconoError()
        {
            iconError.Visibility = Visibility.Visible;
            iconCheck.Visibility = Visibility.Hidden;
        }



        /*
         * METODO QUE # INICIALIZA LAS VARIABLES CRITICAS PARA PRECEDER CON LA ACTUALIZACION
         * 
         */
        private void iniciarActualizacionModoSilencioso()
        {
            // Index 1 is safe because silent mode is entered only when tieneParametros found more
            // than one argument; index 0 is the program path.
            if (!updateFirmaMaster.optenerRutaDeActualizacion(Environment.GetCommandLineArgs()[1]))
            {
                Mensaje("Error al optener la ruta de actualización del argumento", true);
                salirSiModoSilencioso();
                return;
            }

            if (!updateFirmaMaster.softwareFirmaEstaInstalado())
            {
                Mensaje("No esta instalado el software de Firma", true);
                salirSiModoSilencioso();
                return;
            }
             
            // The three checks run in this order and each returns early, so configuration files
            // are touched only when the route is known and the signing software exists; with no
            // download pending yet, a failure exits silent mode at once.
            if (!updateFirmaMaster.crearOcorregirArchivosDeConfiguracion())
            {
                Mensaje("No se pudo escribir en los registros de windows", true);
                salirSiModoSilencioso();
                return;
            }
            // Only the version XML download starts here; the rest of the update continues in
            // descargaCompletaVersionXml once it finishes.
            descargarXMLInformacionVersionAplicativo();
        }

        private async void altertaFancy(string m)
        {
            await DialogManager.ShowMessageAsync(this, "Alerta", m);
        }

        private async void btnInicio_click(object sender, RoutedEventArgs e)
        {
            try
            {
                iniciarControlesVentana();

                // Mirrors the silent-mode checks, but this overload takes no argument and a
                // failure never exits, so the window stays open for another try.
                if (updateFirmaMaster.optenerRutaDeActualizacion())
                {
                    if (updateFirmaMaster.softwareFirmaEstaInstalado())
                    {
                        if (updateFirmaMaster.crearOcorregirArchivosDeConfiguracion())
                        {
                            descargarXMLInformacionVersionAplicativo();
                        }
                        else
                        {
                            Mensaje("No se pudo escribir en los registros de windows", true);
                        }
                    }
                    else
                    {
                        
                        string m = "El software de Firma no esta instalado en el sistema operativo";
                        
                        // The dialog is awaited before logging, so the error text and icon appear
                        // only after the user closes the alert.
                        await DialogManager.ShowMessageAsync(this, "Alerta", m);
                        Mensaje(m, true);
                    }
          
                }
                else
                {
                    Mensaje("Error al optener la ruta de actualización, configure esa ruta en el sistema de FirmaCYLARIA en el apartado de configuración", true);
                }
            }
            catch (Exception ex)
            {
                Mensaje("Error" +ex.Message, true);
            }

        }

        private async void AlertaPersonalizada(string titulo, string contenido)
        {
            
            String currentSO = updateFirmaMaster.getNameCurrentSO();
            if (currentSO == "Windows XP")
            {
                MessageBox.Show(contenido);
                return;
            }
           await DialogManager.ShowMessageAsync(this, titulo, contenido);
        }
        /*
         * METODO QUE # DESCARGA EL XML QUE CONTIENE LA INFORMACION DE LA VERSION DE LA APLICACIÓN
         * 
         */
        private void descargarXMLInformacionVersionAplicativo()
        {
            string publicPath= "";
            // In silent mode the command-line argument is the download address, taking the place
            // of the bean's URL; in normal mode URL_SERVIDOR_VERSION_XML is used.
            if (updateFirmaMaster.actualizacionModoSilencioso)
                publicPath = Environment.GetCommandLineArgs()[1];
            else
                publicPath = updateFirmaMaster.updateFirmaBean.URL_SERVIDOR_VERSION_XML;

            // An empty or null address never reaches the network; the error is logged and silent
            // mode exits.
            if (!string.IsNullOrEmpty(publicPath))
            {
                String destinationPath = updateFirmaMaster.updateFirmaBean.PATH_FILE_XML_VERSION;
                // The bar is reset before each download because every download reports into the
                // same progress bar.
                this.progressBar.Value = 0;
                Mensaje("Inicio de descarga del archivo versión.");
                descargarArchivo(publicPath, destinationPath, descargaCompletaVersionXml);
            }
            else
            {
                Mensaje("Error con la Url de descarga", true);
                salirSiModoSilencioso();
            }
        }

        /*
         * METODO QUE # DESCARGA LOS ARCHIVOS DE LA SERVIDOR FIRMA-CYLARIA-MASTER
         * 
         */
        private void descargarArchivo(string url, string dest, AsyncCompletedEventHandler funComplete, int timeOut = 5000, int numIntentos = 1)
        {
            // A synchronous request with the given timeout (milliseconds, default 5000) first
            // checks that the URL answers; only if GetResponse succeeds is the real download
            // started asynchronously to dest.
            WebResponse myWebResponse = null;
            WebRequest myWebRequest = null;
            Exception myException = null;
            try
            {
                using (WebClient cliente = new WebClient())
                {
                    myWebRequest = WebRequest.Create(url);
                    myWebRequest.Timeout = timeOut;
                    // Throws on timeout or an HTTP error, which skips the download and goes to the
                    // catch block without touching descargasPendientes.
                    myWebResponse = myWebRequest.GetResponse();
                    using (myWebResponse)
                    {
                        cliente.DownloadProgressChanged += new DownloadProgressChangedEventHandler(progressChanged);
                        // Handlers run in subscription order, so funComplete handles the result
                        // first and descargaAtendida runs after it; while funComplete runs, this
                        // download still counts as pending.
                        cliente.DownloadFileCompleted += funComplete;
                        cliente.DownloadFileCompleted += descargaAtendida;
                        cliente.DownloadFileAsync(new Uri(url), dest);
                        // Incremented only after DownloadFileAsync returns without throwing, so a
                        // failed start never leaves a pending count that would block the
                        // silent-mode exit.
                        descargasPendientes++;
                    }
                }

            }
            catch (Exception ex)
            {
                myException = ex;
                Mensaje("Error al descargar el archivo:" + url + " "+ex.Message, true);
                salirSiModoSilencioso();
            }
            finally
            {
                // numIntentos counts total attempts: with 3, a failure logs the error and calls
                // again with 2, then with 1, after which no further call is made; the default of 1
                // means a single attempt.
                if (myException != null)
                {
                    if (numIntentos == 1)
                    {
                        Mensaje(myException.Message, true);
                    }
                    else
                    {
                        Mensaje(myException.Message, true);
                        descargarArchivo(url, dest, funComplete, timeOut, --numIntentos);
                    }
                }
            }
        }
        /*
         * METODO QUE # CALLBACK CUANDO TERMINA LA DESCARGA DEL ARCHIVO XML
         * 
         */
        private async void descargaCompletaVersionXml(object sender, AsyncCompletedEventArgs e)
        {
            // Decision chain: version XML valid, update available, signing software closed (asking
            // the user only in normal mode), then inicioActualizacion; the downloaded file is
            // judged by descargoCorrectamenteXMLInformacionVersion rather than by e.Error.
            try
            {
                if (updateFirmaMaster.descargoCorrectamenteXMLInformacionVersion())
                {
                    Mensaje("Descarga de la info de versión en el servidor OK.");
                    if (updateFirmaMaster.existeActualizacion())
                    {
                        Mensaje("Existe actualización.");
                        if (updateFirmaMaster.elSistemaDeFirmaEstaAbierto())
                        {  /*SI ESTA EN MODO SILENCIOSO SIMPLEMENTE CERRAR EL SOFTWARE*/
                            Mensaje("Software de firma abierto.");
                            // In silent mode the running signing software is closed without asking
                            // and no await is reached, so follow-up downloads are started before
                            // descargaAtendida decrements the counter.
                            if (updateFirmaMaster.actualizacionModoSilencioso)
                            {
                                if (updateFirmaMaster.cerrarSistemaFirma())
                                {
                                    Mensaje("Inicio del proceso de actualización modo silecioso.");
                                    inicioActualizacion();
                                }
                                else
                                {
                                    Mensaje("No se pudo cerrar el Software de Firma CYLARIA.", true);
                                    salirSiModoSilencioso();
                                }
                            }
                            else
                            {
                             
                                /*SI NO ES ACTUALIZACION EN MODO SILECIOSO PREGUNTAR AL USUARIO SI CERRAR*/
                                MetroDialogSettings mySettings = new MetroDialogSettings
                                {
                                    AffirmativeButtonText = "Si",
                                    NegativeButtonText = "No",
                                    FirstAuxiliaryButtonText = "Cancelar"
                                };

                                // The three buttons map to Affirmative (Si), Negative (No) and
                                // FirstAuxiliary (Cancelar); only Affirmative goes on to close the
                                // software and update.
                                var result = await this.ShowMessageAsync("Confirmación", "El sistema de FirmaCYLARIA esta abierto ¿Desea cerrarlo para continuar con la actualización?", MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, mySettings);
                                
                                // Cancelar and No both only log an error; the window stays open so
                                // the user can start again.
                                if (result == MessageDialogResult.FirstAuxiliary)
                                {
                                    Mensaje("cancelo actualización",true);
                                }
                                if (result == MessageDialogResult.Affirmative)
                                {
                                  if (updateFirmaMaster.cerrarSistemaFirma())
                                    {
                                        Mensaje("Inicio del proceso de actualización.");
                                        inicioActualizacion();
                                    }
                                    else
                                    {
                                        Mensaje("Actualización cancelada.",true);
                                    }
                                }


                                if (result == MessageDialogResult.Negative)
                                {
                                    Mensaje("Actualización cancelada.", true);
                                }
                            }
                        }
                        else
                        {
                            // When the signing software is not running, the update starts directly
                            // in either mode.
                            Mensaje("Inicio del proceso de actualización.");
                            inicioActualizacion();
                        }
                    }
                    else
                    {
                        Mensaje("Cuenta con la última versión, no existe una actualización disponible.");
                        // Here the counter still includes the version XML download, so the process
                        // ends only when descargaAtendida runs right after this handler.
                        salirSiModoSilencioso();
                    }
                }
                else
                {
                    Mensaje("No se descargo correctamente el archivo de versión del aplicativo", true);
                    salirSiModoSilencioso();
                }
            }
            catch (Exception ex)
            {
                Mensaje(ex.Message, true);
                salirSiModoSilencioso();
            }

        }

        /// <summary>
        /// Ends the process only in silent mode and only when no started download is still waiting
        /// for its completion handlers; in normal mode it does nothing.
        /// </summary>
        private void salirSiModoSilencioso() {
            if (updateFirmaMaster.actualizacionModoSilencioso && descargasPendientes == 0) {
                salirSistema();
            }
        }

        /// <summary>
        /// Because it runs after the download's own handler, the decrement comes after any
        /// follow-up download has been counted, so the count reaches zero only when the whole chain
        /// is done.
        /// </summary>
        private void descargaAtendida(object sender, AsyncCompletedEventArgs e)
        {
            descargasPendientes--;
            salirSiModoSilencioso();
        }

        private void inicioActualizacion() {
            // Either, both or neither download may start; when both start they run at the same
            // time and share the progress bar and labels.
            bool debeDescargarFirmaCylariaZip = updateFirmaMaster.updateFirmaBean.SEMAFORO_ACTUALIZAR_APLICACION;
            bool debeDescargarConfiguracionXml = updateFirmaMaster.updateFirmaBean.SEMAFORO_ACTUALIZAR_CONFIGURACION;
            
            try
            {
                if (debeDescargarFirmaCylariaZip)
                {
                    Mensaje("Existe actualización en el software de firma.");
                    actualizarFirmaCYLARIA();
                }

                if (debeDescargarConfiguracionXml)
                {
                    Mensaje("Existe actualización en el archivo de configuración.");
                    actualizarConfiguracion();
                }

                if (!debeDescargarFirmaCylariaZip && !debeDescargarConfiguracionXml)
                {
                    Mensaje("Cuenta con la última versión,no hay actualizaciones disponibles.");
                }
                // If a download was started above, the pending count is non-zero and this call
                // does nothing; the exit then comes from descargaAtendida.
                salirSiModoSilencioso();
                return;
            }
            catch (Exception ex)
            {
                Mensaje(ex.Message, true);
                salirSiModoSilencioso();
                return;
            }
        }

        private void actualizarFirmaCYLARIA()
        {
            // Downloads the update package to PATH_FILE_ZIP_UPDATE; extraction and the registry
            // update happen in descargaCompletaFirmaCylariaZip.
            string publicPath = updateFirmaMaster.updateFirmaBean.URL_SERVIDOR_FIRMA_CYLARIA_ZIP;
            String destinationPath = updateFirmaMaster.updateFirmaBean.PATH_FILE_ZIP_UPDATE;
            this.progressBar.Value = 0;
            Mensaje("Inicio de descarga, para los archivos de actualización.");
            descargarArchivo(publicPath, destinationPath, descargaCompletaFirmaCylariaZip);
        }

        private void descargaCompletaFirmaCylariaZip(Object sender, AsyncCompletedEventArgs e)
        {

            string mensaje;
            // A failed download (e.Error set) is only logged; the ZIP is not opened.
            if (e.Error != null)
            {
                mensaje = "No se descargo el archivo de actualización: " + e.Error.Message;
                Mensaje(mensaje, true);
            }
            else if (descomprimirArchivosFirmaCYLARIA())
            {
                Mensaje("La extracción de archivos se aplico correctamente.");
                // The registry record for the software update is written only after every file was
                // extracted.
                if (updateFirmaMaster.actualizarRegistroCUFirmaCYLARIA())
                {
                    mensaje = "La actualización del software de FirmaCYLARIA fue correcta.";
                    Mensaje(mensaje);
                }
                else
                {
                    mensaje = "No se pudo grabar en el registro de windows la información de la actualización.";
                    Mensaje(mensaje, true);
                }
            }
            else
            {
                mensaje = "No se descomprimir los archivos de actualización.";
                Mensaje(mensaje, true);
            }
        }

        private bool descomprimirArchivosFirmaCYLARIA()
        {

            // Returns true only when all entries were validated and extracted; any exception,
            // including an invalid entry path, yields false.
            bool resultado = false;
            try
            {
                string pathZipFile = updateFirmaMaster.updateFirmaBean.PATH_FILE_ZIP_UPDATE;
                string carpetaDeInstalacionFirma = updateFirmaMaster.updateFirmaBean.RUTA_CARPETA_INSTALACION;

                using (ZipFile zip = ZipFile.Read(pathZipFile))
                {
                    // The first pass checks every entry before anything is written, so a package
                    // with one path escaping the install folder extracts no files at all.
                    foreach (ZipEntry e in zip)
                    {
                        if (!rutaDentroDeCarpeta(carpetaDeInstalacionFirma, e.FileName))
                        {
                            throw new InvalidDataException("Ruta de archivo no valida en el paquete de actualización: " + e.FileName);
                        }
                    }
                    foreach (ZipEntry e in zip)
                    {
                        // Existing files in the install folder are overwritten without prompting.
                        e.Extract(carpetaDeInstalacionFirma, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
                resultado = true;
            }
            catch (Exception EX)
            {
                Mensaje(EX.Message);
                resultado = false;
                // Called from the ZIP completion handler, so this download is still counted and
                // silent mode does not exit here.
                salirSiModoSilencioso();
            }
            return resultado;
        }

        private static bool rutaDentroDeCarpeta(string carpetaBase, string nombreEntrada)
        {
            // Both paths are made absolute and the target must start with the base plus a
            // separator. With base C:\App, entry bin/a.dll resolves to C:\App\bin\a.dll and
            // passes, ..\x.dll resolves to C:\x.dll and fails, and the trailing separator keeps
            // C:\AppOld\x.dll from matching. An empty base means the current directory.
            string baseCompleta = Path.GetFullPath(string.IsNullOrEmpty(carpetaBase) ? "." : carpetaBase)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // A rooted entry name makes Path.Combine return that name alone, so it is checked as
            // it stands; the comparison ignores case.
            string destino = Path.GetFullPath(Path.Combine(baseCompleta, nombreEntrada));
            return destino.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase);
        }

        private void actualizarConfiguracion()
        {
            string publicPath = updateFirmaMaster.updateFirmaBean.URL_SERVIDOR_CONFIG_XML;
            // The new configuration goes to a separate path so the current file is untouched until
            // descargaCompletaConfiguracionXml decides how to apply it.
            String destinationPath = updateFirmaMaster.updateFirmaBean.PATH_FILE_XML_CONFIGURACION_DESCARGADA;
            this.progressBar.Value = 0;
            Mensaje("Inicio descarga del archivo de configuración.");
            descargarArchivo(publicPath, destinationPath, descargaCompletaConfiguracionXml);
        }

        private void descargaCompletaConfiguracionXml(Object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                Mensaje("Descarga del archivo de configuración finalizada.");
                // Checked first: on a download error the file at the download path is not used,
                // even if one exists there.
                if (e.Error != null)
                {
                    Mensaje("No se descargo el archivo de configuración: " + e.Error.Message, true);
                }
                else if (File.Exists(updateFirmaMaster.updateFirmaBean.PATH_FILE_XML_CONFIGURACION_DESCARGADA))
                {
                    Mensaje("Determino si el archivo es configuracion es muy antiguo.");
                    // seReemplazaArchivoConfiguracion chooses between replacing the whole file and
                    // updating only specific nodes; in both branches the registry record is
                    // refreshed only on success.
                    if (updateFirmaMaster.seReemplazaArchivoConfiguracion())
                    {
                        Mensaje("Inicio de reemplazo el archivo de configuración.");
                        if (updateFirmaMaster.reemplazarArchivoCofiguracion())
                        {
                            Mensaje("La actualización del archivo de configuración fue correcta.");
                            updateFirmaMaster.actualizarRegistroCUConfiguracionCYLARIA();
                        }
                        else
                        {
                            Mensaje("Error no se pudo actualizar el archivo de configuración.", true);
                        }
                    }
                    else
                    {
                        Mensaje("Inicio de proceso de actualizacion de los nodos especificos.");
                        if (updateFirmaMaster.reemplazarNodosEspecificosArchConf())
                        {
                            Mensaje("La actualización de nodos del archivo de configuración fue correcta.");
                            updateFirmaMaster.actualizarRegistroCUConfiguracionCYLARIA();
                        }
                        else
                        {
                            Mensaje("Error no se pudo actualizar los nodos el archivo de configuración.", true);
                        }

                    }
                }
                else {
                    Mensaje("No se encuentra la descarga del archivo de configuración.", true);

                }
            }
            catch (Exception ex)
            {
                Mensaje("Error dentro de la descarga del archivo de configuración, " + ex.Message, true);
            }

        }

        private void cliente_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double recibido = double.Parse(e.BytesReceived.ToString());
            double total = double.Parse(e.TotalBytesToReceive.ToString());
            double porcentaje = recibido / total * 100;
            progressBar.Value = int.Parse(Math.Truncate(porcentaje).ToString());
        }

        private void progressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Shared by every download, so with two downloads running the bar and labels show
            // whichever reported last. Sizes use 1024 × 1024 bytes per MB: 5,242,880 bytes shows
            // as 5.00.
            progressBar.Value = e.ProgressPercentage;
            labelPerc.Content = e.ProgressPercentage.ToString() + "%";
            labelDownloaded.Content = String.Format("{0} MB's / {1} MB's",
                (e.BytesReceived / 1024d / 1024d).ToString("0.00"),
                (e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00"));
        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            salirSistema();
        }

        public static int CompareVersions(string strA, string strB)
        {
            // Commas become dots so both separators parse: "1,2,3" against "1.2.10" compares 1.2.3
            // with 1.2.10 and returns a negative number, and equal versions return 0. A
            // single-part or non-numeric string makes the Version constructor throw.
            Version versionA = new Version(strA.Replace(",", "."));
            Version versionB = new Version(strB.Replace(",", "."));
            return versionA.CompareTo(versionB);
        }

        /// <summary>
        /// Registra el mensaje en el log y lo muestra en la ventana
        /// </summary>
        private void Mensaje(string mensaje, bool esError = false, bool mostrarAlerta = false, int NIVEL_CRITICO_ALERTA = 0){

            // The timestamp is appended to the text itself, so the window, the log list and
            // log.txt all carry it: a space, hours:minutes:seconds, day-month-year and a final
            // dot.
            String str_hora = DateTime.Now.ToString(" HH:mm:ss dd-MM-yyyy.");
            mensaje += str_hora;

            LogBean logBean = new LogBean();
            logBean.esError = esError;
            logBean.mensaje = mensaje;

            // mostrarAlerta shows a blocking MessageBox only in normal mode; silent mode never
            // pops a dialog from here.
            if (!updateFirmaMaster.actualizacionModoSilencioso)
            {
                if (mostrarAlerta)
                {
                    MessageBox.Show(mensaje);
                }
            }

            // Level 0, the default, logs and updates the text and icon; level 1 logs and shuts
            // down without touching the UI; any other level is neither logged nor shown.
            if (NIVEL_CRITICO_ALERTA == 0)
            {
                updateFirmaMaster.logList.Add(logBean);
                txtResultado.Text = mensaje;
                if (esError)
                {
                    mostrarIconoError();
                }
                else
                {
                    mostrarIconoOk();
                }
            }

            if (NIVEL_CRITICO_ALERTA == 1)
            {
                updateFirmaMaster.logList.Add(logBean);
                salirSistema();
            }
        }

        private void ocultarVentanaPrincipal() {
            Visibility = Visibility.Hidden;
        }

        private bool tieneParametros() {
            // GetCommandLineArgs puts the program path at index 0, so a length above 1 means at
            // least one user argument.
            if (Environment.GetCommandLineArgs().Length > 1) {
                return true; 
            }
            return false;
        }

        private void salirSistema()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Muestra el log en el panel lateral.
        /// </summary>
        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            // The log panel is the window's first flyout; if that item is not a Flyout the click
            // does nothing.
            var flyout = this.Flyouts.Items[0] as Flyout;
            if (flyout == null)
            {
                return;
            }
            // The list is rebuilt from the log on every click, opening or closing, and the last
            // entry is selected so the newest message is highlighted.
            flyout.IsOpen = !flyout.IsOpen;
            lista.Items.Clear();
            foreach (string x in getLogList())
            {
                lista.Items.Add(x);
            }

            if (lista.Items.Count > 0) { 
               lista.SelectedIndex = lista.Items.Count-1;
            }
        }

        private void mainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Any failure while writing the log is swallowed so that closing the window is never
            // blocked by it.
            try
            {
            string path = updateFirmaMaster.updateFirmaBean.RUTA_CARPETA_ACTUALIZACION + "\\" + "log.txt";
            // StreamWriter without an append flag overwrites, so log.txt holds only the current
            // run's messages.
            StreamWriter writer = new StreamWriter(path);
                using (writer)
                {
                    string strDate = DateTime.Now.ToString("HH:mm:ss dd-MM-yyyy");
                    String underLine = "==================================";
                    writer.WriteLine(underLine + "LOG CREATED AT " + strDate + underLine);
                    foreach (string x in getLogList())
                    {
                        writer.WriteLine(x);
                    }
                }
            }
            catch { 
            
            }
        
        
        }

        /// <summary>
        /// Consigue los logs de la aplicación.
        /// </summary>
        private List<string> getLogList()
        {
      
            // Entries are numbered from 1 and indexes below 10 are padded to two digits: the 3rd
            // entry becomes "[03][OK]." followed by its text and a 12th error becomes
            // "[12][ERROR]."; from 100 on the index simply has three digits.
            List<string>lista = new List<string>();
            int i = 0;
            foreach (LogBean logs in updateFirmaMaster.logList)
            {   
                i++;
                String SIdx = i.ToString();
                String TIPO = (logs.esError)?"[ERROR]":"[OK]";
                if (i <= 9)
                {
                    SIdx = "[0" + SIdx + "]"+ TIPO+".";
                }
                else {
                    SIdx = "[" + SIdx + "]" + TIPO + ".";
                }
                SIdx += logs.mensaje;
                lista.Add(SIdx);
            }
            return lista;
        }
    }

}
