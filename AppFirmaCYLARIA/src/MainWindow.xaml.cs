/*
 * Hosts the desktop window that opens PDF files, signs them and shows the result in an embedded
 * viewer. Startup runs in a fixed order: configuration is inserted, then launch parameters are
 * parsed, then the XML configuration is loaded and the signature menus are built. Last, a
 * BackgroundWorker builds ServiceFirma and its TSL state off the UI thread. Signing requests from
 * the dynamic menus (Firmar_click) and the toolbar buttons (ejecuteFirma) are routed to one of
 * three modes by shared state: openCarpetaPdf selects folder signing, serviceParametro.firmaMasiva
 * selects a JSON-described batch, and otherwise the single file in filePathPdf is signed. A
 * window-message hook (WndProc) lets a second process hand over new parameters, which go through
 * the same routing as the startup parameters.
 */
using System;
using System.Windows;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Security.Cryptography.X509Certificates;



using System.Windows.Forms.Integration;
using AppFirmaCYLARIA.Model;
using TslUtil;
using System.Windows.Media;
using AppFirmaCYLARIA.View;
using System.Diagnostics;
using CertUtil;
using AppFirmaCYLARIA.ViewModel;
using System.Windows.Forms.VisualStyles;
using System.Windows.Input;
using System.Windows.Threading;
using iTextSharp.text.pdf;
using System.Collections;
using System.Windows.Controls;
using AppFirmaCYLARIA.Properties;
using Image = System.Windows.Controls.Image;
using Microsoft.Win32;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows.Interop;
using System.Windows.Shapes;
using LogUtil;
using System.Collections.Generic;
using System.Linq;
using MahApps.Metro.Controls;
using Message = AppFirmaCYLARIA.Model.Message;
using MenuItem = System.Windows.Controls.MenuItem;
using UserControl = System.Windows.Controls.UserControl;
using UrlUtil;

namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Windows Forms viewer control placed inside WinFormHostVisorPDF. abrirArchivoPDF disposes
        /// and replaces it on every successful open, and cerrarPDF disposes it and sets it to null.
        /// The print and zoom handlers call it whenever filePathPdf names an existing file, so the
        /// two must be kept in step.
        /// </summary>
        public UserControlPdfViewer pdfViewer;

        /// <summary>
        /// Full path of the single PDF currently displayed. abrirArchivoPDF sets it, cerrarPDF
        /// resets it to null, and the single-document signing, advanced placement, print, save-as,
        /// verification and zoom paths all read it.
        /// </summary>
        public string filePathPdf { get; set; }
        /// <summary>
        /// Path of the first file of the open folder. Firmar_click sets it just before the advanced
        /// placement dialog opens in folder mode, and recibeInfoPdf_m copies it into
        /// firmaParam.rutaPdf together with the chosen position.
        /// </summary>
        public string filePathPdf_m { get; set; }

        /// <summary>
        /// The logger is named after the declaring type, obtained through reflection. In every call
        /// in this window the second argument of SetMensajeLog is true on error paths and false on
        /// informational ones.
        /// </summary>
        public LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
        /// <summary>
        /// Runs the construction of ServiceFirma away from the UI thread. btnClick_estado refuses
        /// to open the status window while IsBusy is true, because the error flags are only final
        /// once RunWorkerCompleted has run.
        /// </summary>
        public BackgroundWorker bw = new BackgroundWorker();
        // Los manejadores de bw se suscriben una sola vez; cada carga solo vuelve a lanzarlo.
        private bool bwSuscrito = false;
        /// <summary>
        /// Rebuilt on each worker run. It stays null until a run succeeds, and it keeps its
        /// previous instance when a later run throws. Both signing entry points check it and its
        /// tsldoc.activo flag before doing anything.
        /// </summary>
        private ServiceFirma serviceFirma;
        /// <summary>
        /// Only recibeInfoPdf_m assigns this field. Every other method that works with a FirmaBean
        /// declares a local or parameter of the same name, which hides this field inside that
        /// method.
        /// </summary>
        private FirmaBean firmaBean = new FirmaBean();
        /// <summary>
        /// Signature types taken from the configuration. refrescarDataMenuItemXMLDB iterates this
        /// list, so cargarXmlDB assigns it before rebuilding the menus.
        /// </summary>
        private List<FirmaBean> listaFirmaBean = new List<FirmaBean>();

        private ServiceMMF serviceMMF = new ServiceMMF();
        private ServiceApp serviceApp = new ServiceApp();
        /// <summary>
        /// Holds the parameter string this process was started with. Its firmaMasiva flag is the
        /// shared switch between batch mode and the other modes. Folder opening,
        /// MenuItem_CerrarPDF, setFirmaMasiva and WndProc all reset or set it.
        /// </summary>
        private ServiceParametro serviceParametro = new ServiceParametro(true);
        /// <summary>
        /// Created anew on every call to MenuItem_AbrirCarpetaPDF. Folder signing reads
        /// listaFilePdfBean from it, so it exists whenever openCarpetaPdf is true.
        /// </summary>
        private ServiceFirmaCarpeta serviceFirmaCarpeta;
        /// <summary>
        /// Created only when batch parameters are parsed, either in ejecucionSistema or in WndProc.
        /// The batch branches of the signing handlers rely on that having happened.
        /// </summary>
        private ServiceFirmaMasiva serviceFirmaMasiva;
        /// <summary>
        /// Placement dialog used for the advanced signature and advanced approval types. It is
        /// stored in a field because each of the four launcher methods creates, shows and closes it
        /// in turn.
        /// </summary>
        private WpfFirmaAvanzada firmaAvanzada;
        private WpfConfigurar configurar;
        private WpfTsl wpfTsl;
        /// <summary>
        /// True after a folder has been opened through MenuItem_AbrirCarpetaPDF. Both signing entry
        /// points test it first, so folder mode takes priority over batch mode. cerrarCarpetaPDF
        /// and WndProc clear it.
        /// </summary>
        public bool openCarpetaPdf = false;

        /// <summary>
        /// Signing parameters for the current single document. Opening by dialog, drop, launch
        /// parameter or window message replaces it. ejecutarFirma and recibeInfoPdf complete it
        /// with the file path and position just before signing. An instance with a null inTipo
        /// makes the validation steps pass without checking.
        /// </summary>
        private EjecutaParam firmaParam = new EjecutaParam();
        /// <summary>
        /// One entry per batch document, appended by setFirmaParamMasivo in the same order as
        /// listaPDocBeanMasivo. WndProc clears it before refilling it, whereas ejecucionSistema
        /// appends to it as it stands.
        /// </summary>
        private List<EjecutaParam> listaEjecutaParam = new List<EjecutaParam>();
        /// <summary>
        /// DoWork copies this value into dataConfigurar.firmarConTSA. For that reason it has to be
        /// set before cargarServiceFirma starts the worker, which is why ejecucionSistema runs
        /// before cargarServiceFirma at startup.
        /// </summary>
        private bool firmarConTSA = false;
        /// <summary>
        /// Counts successful opens in abrirArchivoPDF. It is only ever incremented.
        /// </summary>
        private int contadorDocAbiertos = 0;
        /// <summary>
        /// DocumentoBE for each batch document, in JSON order. The double-click handler indexes it
        /// by the list view selection. After a successful batch signing, each Ruta_pdf is rewritten
        /// to the name of its signed file.
        /// </summary>
        public List<DocumentoBE> listaPDocBeanMasivo = new List<DocumentoBE>();

        /// <summary>
        /// Folder chosen by the user. After a successful folder signing it is pointed at the
        /// destination folder, so a later signing run in the same session starts from that folder.
        /// </summary>
        private string rutaCarpetaPdf { get; set; }
        /// <summary>
        /// Destination folder, formed as the source folder path with "[F]" appended. For example,
        /// C:\Docs gives C:\Docs[F]. newDirectoryFirma sets it, and the cleanup after a cancelled
        /// or failed folder signing reads it.
        /// </summary>
        private string newCarpetaFirma = "";

        /// <summary>
        /// Toggle for onClickAjustar. When true, the next click fits the page height and sets it
        /// false. Each open or close resets it to true.
        /// </summary>
        private bool fitPage = true;
        /// <summary>
        /// True only when the configuration loaded and contained a non-null signature list. The
        /// toolbar buttons refuse to sign when it is false.
        /// </summary>
        public bool cargoMenuBaseDatosXml { get; set; }
        /// <summary>
        /// Set by the worker's completion handler and passed to WpfEstado when the status button is
        /// clicked.
        /// </summary>
        public bool errorTsl { get; set; }
        public bool errorDataConfigurar { get; set; }

        /// <summary>
        /// Configuration ids looked up as strings through dataConfigurar.getFirmaBean. For example,
        /// idFirmaTitular gives "1" for the signature button and idVistoBueno gives "3" for the
        /// approval button.
        /// </summary>
        public int idFirmaAvanzada { get { return 4; } }
        public int idVistoBueno { get { return 3; } }
        public int idVistoBuenoAvanzado { get { return 5; } }
        public int idFirmaTitular { get { return 1; } }

        /// <summary>
        /// Result of ServiceXml.getDatosToDataConfigurar. It is null when that service returns
        /// null. iniciaElSistema reads two of its flags straight after loading, and DoWork reads it
        /// on every worker run.
        /// </summary>
        public DataConfigurar dataConfigurar { get; set; }
        public List<FilePdfBean> listFilePdfBean { get; set; }
        /// <summary>
        /// Tag of the menu entry last chosen in Firmar_click. The value "0" means no entry has been
        /// chosen yet, and recibeInfoPdf_m refuses to sign the folder while it still holds that
        /// value.
        /// </summary>
        private string tipoFirmaID = "0";// Titular

        /// <summary>
        /// Builds the window and runs the whole startup sequence while the splash screen is shown.
        /// InitializeComponent must come before iniciaElSistema, because startup writes to named
        /// controls such as lvListaPdf and the zoom buttons. An exception from either step is
        /// logged and shown in a message box, but the constructor still completes.
        /// </summary>
        public MainWindow()
        {
            try
            {
                log.SetMensajeLog("Inicio de MainWindow",false);
                App.splashScreen.AddMessage("Cargando...");
                // Blocks the UI thread for 375 ms after the first splash message, before any
                // control exists.
                System.Threading.Thread.Sleep(375);
                log.SetMensajeLog("Inicio de InitializeComponent", false);
                InitializeComponent();
                log.SetMensajeLog("Fin InitializeComponent", false);
                log.SetMensajeLog("Se envia iniciaElSistema", false);
                iniciaElSistema();
                App.splashScreen.AddMessage("Iniciando sistema.");
                App.splashScreen.LoadComplete();
                log.SetMensajeLog("Fin de MainWindow", false);
                
            }
            catch (Exception ex)
            {
                log.SetMensajeLog(ex.Message, true);
                MessageBox.Show("Error al ejecutar la aplicación, comuníquese con soporte.\n" + ex.Message);
            }
        }

        /// <summary>
        /// The order of these calls matters. The configuration XML is inserted before cargarXmlDB
        /// reads it. ejecucionSistema sets firmarConTSA before cargarServiceFirma starts the
        /// worker. The lines after cargarServiceFirma dereference dataConfigurar, so a null
        /// configuration makes them throw into the constructor's catch block. ejecucionSistema may
        /// already open a PDF before the configuration and the menus are loaded.
        /// </summary>
        private void iniciaElSistema()
        {
            Connection con = new Connection();
            con.InsertarConfiguracionXml();
            log.SetMensajeLog("Inicio del sistema.",false);
            ejecucionSistema();
            cargarXmlDB();            
            cargarServiceFirma();
            log.SetMensajeLog("Fin inicio del sistema.", false);
            // The PDF list is hidden first, and verificaFirmaMasiva shows it again only when the
            // launch parameters selected batch mode.
            lvListaPdf.Visibility = Visibility.Hidden;
            // Both configuration flags are strings. estadoFirmaMasiva and
            // estadoFirmaTodasLasPaginas compare them with "true", ignoring case.
            estadoFirmaMasiva(dataConfigurar.EstadoFirmaMasiva.Estado);
            estadoFirmaTodasLasPaginas(dataConfigurar.estadoFirmaTodasLasPaginas);
            // Zoom controls start hidden. abrirArchivoPDF shows them on a successful open, and
            // MainWindow_ContentRendered sets them again from the launch parameters.
            mostrarOcultarOpcionesPDF(false);
            verificaFirmaMasiva();

        }

        private void verificaFirmaMasiva()
        {
            if (serviceParametro.firmaMasiva)
            {
                lvListaPdf.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A value of true makes the three zoom buttons and their labels visible. A value of false
        /// uses Hidden rather than Collapsed, so the toolbar keeps its layout space while no PDF is
        /// open.
        /// </summary>
        private void mostrarOcultarOpcionesPDF(bool orden)
        {
            if (orden)
            {
                btnZoomAdd.Visibility = Visibility.Visible;
                btnZoomMinus.Visibility = Visibility.Visible;
                btnPageAjust.Visibility = Visibility.Visible;

                lblAcercar.Visibility = Visibility.Visible;
                lblAlejar.Visibility = Visibility.Visible;
                lblAjustar.Visibility = Visibility.Visible;
            }
            else
            {
                btnZoomAdd.Visibility = Visibility.Hidden;
                btnZoomMinus.Visibility = Visibility.Hidden;
                btnPageAjust.Visibility = Visibility.Hidden;

                lblAcercar.Visibility = Visibility.Hidden;
                lblAlejar.Visibility = Visibility.Hidden;
                lblAjustar.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Only a case-insensitive "true", such as "TRUE" or "True", shows the open-folder menu
        /// entry. Any other string collapses it. A null string makes ToLower throw, and the
        /// exception goes to the caller.
        /// </summary>
        private void estadoFirmaMasiva(string estado)
        {
            if (estado.ToLower() == "true")
            {
                AbrirCaperta.Visibility = Visibility.Visible;
            }
            else
            {
                AbrirCaperta.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Same rule as estadoFirmaMasiva. A case-insensitive "true" shows the all-pages checkbox
        /// and its label. Anything else collapses both, and the checkbox state is then only what it
        /// was initialised with.
        /// </summary>
        private void estadoFirmaTodasLasPaginas(string estado)
        {
            if (estado.ToLower() == "true")
            {
                cbTodasPaginas.Visibility = Visibility.Visible;
                lblTodasPaginas.Visibility = Visibility.Visible;
            }
            else
            {
                cbTodasPaginas.Visibility = Visibility.Collapsed;
                lblTodasPaginas.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Loads the configuration, rebuilds the signature menus and records whether that worked in
        /// cargoMenuBaseDatosXml. No exception leaves this method. A null configuration is turned
        /// into an exception on purpose so that it reaches the same catch block. A failure while
        /// building the menus, including a null signature list, also ends there with the flag
        /// false.
        /// </summary>
        private void cargarXmlDB()
        {
            try
            {
                log.SetMensajeLog("inicio cargarXmlDB", false);
                ServiceXml serviceXml = new ServiceXml();
                dataConfigurar = new DataConfigurar();
                dataConfigurar = serviceXml.getDatosToDataConfigurar();

                if (dataConfigurar != null)
                {
                    // Must be assigned before refrescarDataMenuItemXMLDB runs, because that method
                    // iterates this field rather than dataConfigurar. A null list makes that loop
                    // throw, and this method's catch block then sets the flag to false.
                    listaFirmaBean = dataConfigurar.ListFirmaBean;

                    refrescarDataMenuItemXMLDB();
                    if (dataConfigurar.ListFirmaBean != null)
                    {
                        cargoMenuBaseDatosXml = true;
                    }
                    else
                    {
                        cargoMenuBaseDatosXml = false;
                    }
                }
                else
                {
                    cargoMenuBaseDatosXml = false;
                    throw new Exception("Error con la DB configurar.xml");

                }

                log.SetMensajeLog("Fin cargarXmlDB", false);
            }
            catch (Exception ex)
            {
                cargoMenuBaseDatosXml = false;        
                log.SetMensajeLog("Error en xml: " + ex.Message, true);
                log.SetMensajeLog("Error al cargar la base de datos XML.", true);
            }

        }

        /// <summary>
        /// Shows the progress ring, attaches the worker handlers once and starts the worker unless
        /// it is already running. A call made while the worker is busy starts no new run. In that
        /// case the ring stays visible until the current run completes, and a changed firmarConTSA
        /// only takes effect on a later call.
        /// </summary>
        private void cargarServiceFirma()
        {

            try
            {             
                verIconosCarga(true, false, false);

                if (!bwSuscrito)
                {
                    bwSuscrito = true;
                    // Runs on a thread-pool thread. It builds a new ServiceFirma from the current
                    // configuration and the TSA flag. Exceptions never leave the handler: they
                    // become a MessageThreadBean with esError set and the exception text as
                    // mensaje, which RunWorkerCompleted then reads.
                    bw.DoWork += (object sender, DoWorkEventArgs args) =>
                    {
                        MessageThreadBean objMessageThreadBean = new MessageThreadBean();
               
                        try
                        {
                            // A null dataConfigurar makes this assignment throw. The run then ends
                            // through the catch block with an error result instead of a new
                            // service.
                            dataConfigurar.firmarConTSA = firmarConTSA;
                            serviceFirma = new ServiceFirma(dataConfigurar);
                            objMessageThreadBean.esError = false;
                            args.Result = objMessageThreadBean;
                        }
                        catch (Exception ex)
                        {
                            log.SetMensajeLog("Error Work service firma. " + ex.Message, true);
                            objMessageThreadBean.esError = true;
                            objMessageThreadBean.mensaje = ex.Message;
                            args.Result = objMessageThreadBean;
                        }
                    };

                    // Because the worker was created on the UI thread, this handler runs there and
                    // can update controls. It chooses between the warning and OK icons and sets
                    // errorTsl and errorDataConfigurar, which the status window shows.
                    bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
                    {
                        MessageThreadBean objMessageThreadBean = (MessageThreadBean)args.Result;

                        if (objMessageThreadBean.esError)
                        {
                            verIconosCarga(false, false, true);
                            log.SetMensajeLog(objMessageThreadBean.mensaje, true);
                            // On failure, the flags show which part of the configuration is
                            // missing. A null signature list sets errorDataConfigurar, a null TSL
                            // list sets errorTsl, and a null configuration sets both.
                            if (dataConfigurar != null)
                            {
                                if (dataConfigurar.ListFirmaBean == null)
                                {
                                    errorDataConfigurar = true;
                                }
                                else
                                {
                                    errorDataConfigurar = false;
                                }
                                if (dataConfigurar.ListTsl == null)
                                {
                                    errorTsl = true;
                                }
                                else
                                {
                                    errorTsl = false;
                                }

                            
                            }
                            else
                            {
                                errorDataConfigurar = true;
                                errorTsl = true;
                            }
                            // When the failure text equals the TSA error constant, a modal error
                            // is shown and the process is ended with Process.Kill. Kill stops the
                            // process immediately, so no window Close or Closing handlers run
                            // after the dialog.
                            if(objMessageThreadBean.mensaje.Equals(ConstantesBean.APLICATION_ERROR_TSA))
                            {
                            
                                WpfMensaje objWpfMensaje = new WpfMensaje("El documento que desea firmar necesita que la aplicación de FirmaCYLARIA tenga configurado el sello de tiempo, comuníquese con soporte.", "Error Servidor de Tiempo", TipoAlerta.Error);
                                objWpfMensaje.ShowDialog();
                                log.SetMensajeLog("El software de FirmaCYLARIA necesita tener configurardo el TSA, se envia la señal de finalizar: GetCurrentProcess().Kill()", false);
                                Process.GetCurrentProcess().Kill();
                            }
                        
                        }
                        else
                        {
                            // On success, errorTsl is true when no service exists or when its TSL
                            // document is not active. The warning icon is shown in that case and
                            // the OK icon otherwise.
                            log.SetMensajeLog("Terminó el hilo de serviceFirma", false);
                            errorTsl = false;
                            if (serviceFirma != null)
                            {
                                if (serviceFirma.tsldoc.activo)
                                {
                              
                                    errorTsl = false;
                                }
                                else
                                {
                                    errorTsl = true;
                                }
                            }
                            else
                            {
                                errorTsl = true;
                            }
                      
                            if (errorTsl)
                            {
                                verIconosCarga(false, false, true);
                                log.SetMensajeLog("No se encontró el TSL", true);
                            }
                            else
                            {
                                verIconosCarga(false, true, false);
                                log.SetMensajeLog("TSL OK", false);
                            }

                        }
                    
                    };
                }

                log.SetMensajeLog("Inicia hilo de serviceFirma", false);
                // RunWorkerAsync throws when the worker is already busy, so it is only called when
                // IsBusy is false.
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // Failures while attaching handlers or starting the worker appear only as a bare
                // message box with the exception text.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The progress ring uses Hidden, so it keeps its space, while the two result buttons use
        /// Collapsed. The calls in this window pass exactly one true argument: (true,false,false)
        /// while loading, (false,true,false) for success and (false,false,true) for the warning
        /// icon.
        /// </summary>
        private void verIconosCarga(bool verProgressRing = false, bool verBtnOk = false, bool verBtnWarning = false)
        {

            progressRing.Visibility = verProgressRing?Visibility.Visible:Visibility.Hidden;
            btnOk.Visibility = verBtnOk ? Visibility.Visible : Visibility.Collapsed;
            btnWarning.Visibility = verBtnWarning ? Visibility.Visible : Visibility.Collapsed;


        }

        /// <summary>
        /// Brings the window to the front as soon as it has loaded.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {

            verEnPrimerPlano();

        }

        /// <summary>
        /// Raises the window above others by setting Topmost to true and immediately back to false,
        /// so it comes forward without staying pinned. Setting WindowState to Normal then restores
        /// it if it was minimised. WndProc calls it again when another process hands over a
        /// document.
        /// </summary>
        private void verEnPrimerPlano()
        {
            this.Topmost = true;
            this.Focus();
            this.Activate();
            this.Topmost = false;
            this.WindowState = System.Windows.WindowState.Normal;
        }       

        /// <summary>
        /// Handles the launch parameters. When serviceApp.ejecutoSoftFirmaPrimeraVez returns true,
        /// the shared MMF is created, temporary files are cleaned and the parameters go to one of
        /// three routes: a JSON batch, a plain existing file path, or a document parameter string.
        /// When it returns false, other instances and then this process are ended. Any exception is
        /// shown and the window is closed.
        /// </summary>
        private void ejecucionSistema()
        {

            MensajeBean mensaje = new MensajeBean();
            try
            {
                if (serviceApp.ejecutoSoftFirmaPrimeraVez())
                {
                    log.SetMensajeLog("El aplicativo de FirmaCYLARIA se ejecuta por primera vez.", false);
                    serviceMMF.crearNuevoMMF();
                    log.SetMensajeLog("Se creó nuevo archivo en MMF.", false);
                    serviceApp.limpiarTempFiles();
                    log.SetMensajeLog("Se creó limpio los archivos temporales.", false);
                    log.SetMensajeLog("serviceParametro.cadenaParametros: " + serviceParametro.cadenaParametros, false);
                    if (serviceParametro.tieneParametros())
                    {
                       log.SetMensajeLog("la app tiene parámetros.", false);
                        // Reset before parametrosCorrectos, because the test that follows reads
                        // this flag and must only see a value set by that validation.
                        serviceParametro.firmaMasiva = false;
                        if (serviceParametro.parametrosCorrectos())
                        {
                            log.SetMensajeLog("Los parámetros son los correctos.", false);
                            if (serviceParametro.firmaMasiva)
                            {
                                log.SetMensajeLog("Firma masiva.", false);
                                serviceFirmaMasiva = new ServiceFirmaMasiva();
                                string rutaJsonMasivo = "";
                                // Builds the path of the batch JSON file from the documents
                                // folder, a TEMP subfolder and the file name. For example, D:\Lote
                                // and lote.json give D:\Lote\TEMP\lote.json.
                                rutaJsonMasivo = serviceParametro.rutaDocumentosFirmaMasiva + "\\";
                                String nombreArchivoMasivoConExtension = serviceParametro.nombreArchivoJsonMasivo;

                                string rutaJsonFirmaMasiva = rutaJsonMasivo + "TEMP\\" + nombreArchivoMasivoConExtension;
                                log.SetMensajeLog("Ruta de JsonFirmaMasiva : " + rutaJsonFirmaMasiva, false);

                                String jsonMasivo = "";
                                // When the file does not exist, the empty string is passed on to
                                // deserealizeJsonMessage.
                                if (File.Exists(rutaJsonFirmaMasiva))
                                {
                                    jsonMasivo = File.ReadAllText(rutaJsonFirmaMasiva);
                                }

                                Message message = ProcessResponse.deserealizeJsonMessage(jsonMasivo);
                                List<EjecutarFirma> listEjecutarFirma = message.messageFM;
                                int cantidadListaFM = 0;

                                // Both arrays are sized to the number of JSON entries and filled
                                // in order by cantidadListaFM, so index i refers to the same
                                // document in each array and in both lists.
                                String[] paramsMasivo = new String[listEjecutarFirma.Count];
                                String[] arregloParamsMasivo = new String[listEjecutarFirma.Count];
                                listaPDocBeanMasivo.Clear();

                                foreach (EjecutarFirma item in listEjecutarFirma)
                                {

                                    string[] vs = { "%7C" };
                                    string barraB = "\\";
                                    // "%7C" is the URL-encoded form of "|". Both it and a literal
                                    // "|" stand for a folder separator in rutaDoc. For example,
                                    // "sub%7Cdoc.pdf" becomes "sub\doc.pdf", which is then joined
                                    // to give D:\Lote\sub\doc.pdf.
                                    string barraBCodigoHexadecimal = item.rutaDoc.Replace(vs[0], barraB).Replace("|", barraB);


                                    string rutaCompletaArchivoRelativo = rutaJsonMasivo + barraBCodigoHexadecimal;
                                    log.SetMensajeLog("Ruta completa del documento " + cantidadListaFM + " :" + rutaCompletaArchivoRelativo, false);

                                    // Builds the same "type@path" form that
                                    // parseStringParamToDocumentoBE reads from a single-document
                                    // parameter. For example, type 2 gives
                                    // "2@D:\Lote\sub\doc.pdf".
                                    paramsMasivo[cantidadListaFM] = item.tipoFirma + "@" + rutaCompletaArchivoRelativo;
                                    arregloParamsMasivo[cantidadListaFM] = rutaCompletaArchivoRelativo;
                                    DocumentoBE objDocumento = new DocumentoBE();
                                    objDocumento = serviceParametro.parseStringParamToDocumentoBE(paramsMasivo[cantidadListaFM]);
                                    // The document list and, through setFirmaParamMasivo,
                                    // listaEjecutaParam both grow by one entry per document, which
                                    // keeps them aligned by index.
                                    listaPDocBeanMasivo.Add(objDocumento);
                                    setFirmaParamMasivo(objDocumento);
                                    cantidadListaFM++;
                                }
                                // Batch signing always runs without the time-stamp server,
                                // whatever the individual entries contain.
                                firmarConTSA = false;
                                mensaje = serviceFirmaMasiva.abrirListaPDF(arregloParamsMasivo, this);
                            }
                            else
                            {
                                log.SetMensajeLog("Firma básica.", false);
                                string param = serviceParametro.cadenaParametros;
                                log.SetMensajeLog("Verificamos si estamos enviando un archivo para abrir: " + param, false);
                                // A parameter that is itself an existing file path is opened for a
                                // basic signature, with inTipo "0" and no parameter validation.
                                if (File.Exists(param))
                                {
                                    log.SetMensajeLog("El archivo existe. Intentamos abrirlo.", false);
                                    firmaParam = new EjecutaParam { rutaPdf = param, inTipo = "0" };
                                    abrirArchivoPDF(param);
                                }
                                else
                                {
                                    DocumentoBE objDocumento = new DocumentoBE();
                                    objDocumento = serviceParametro.parseStringParamToDocumentoBE(param);
                                    
                                    // Maps the time-stamp parameter to firmarConTSA. Only "1"
                                    // turns it on; null, "0" and any other value leave it off. The
                                    // value is set here, before iniciaElSistema starts the worker
                                    // that reads it.
                                    if(objDocumento.firmarConSelloTiempo==null)
                                    {
                                        firmarConTSA = false;
                                    }
                                    else if (objDocumento.firmarConSelloTiempo.Equals("1"))
                                    {
                                        firmarConTSA = true;
                                    }
                                    else if (objDocumento.firmarConSelloTiempo.Equals("0"))
                                    {
                                        firmarConTSA = false;
                                    }
                                    else
                                    {
                                        firmarConTSA = false;
                                    }
                                    // The result code decides the outcome. "OK" stores the
                                    // parameters and opens the document. "Error en Fecha" shows
                                    // the text and ends other instances and then this process. Any
                                    // other code only shows an alert, and the window stays open
                                    // with no document.
                                    mensaje = serviceParametro.validaParametrosDoc(objDocumento);
                                    if (mensaje.Codigo == "OK")
                                    {
                                        setFirmaParam(objDocumento);
                                        log.SetMensajeLog("mandamos a abrir el pdf", false);
                                        abrirArchivoPDF(objDocumento.Ruta_pdf);
                                    }
                                    else if (mensaje.Codigo.Equals("Error en Fecha"))
                                    {
                                        log.SetMensajeLog(mensaje.Descripcion, true);
                                        System.Windows.MessageBox.Show(mensaje.Descripcion, "AVISO");
                                        serviceApp.terminarOtrosFirmaCylaria();
                                        log.SetMensajeLog("Terminando otros procesos FirmaCYLARIA.", true);
                                        serviceApp.matarEsteProceso();
                                        log.SetMensajeLog("Terminando este proceso FirmaCYLARIA.", true);
                                    }
                                    else
                                    {
                                        log.SetMensajeLog(mensaje.Descripcion, true);
                                        serviceApp.verMensaje(mensaje.Descripcion, this, mensaje.Codigo, TipoAlerta.Error);
                                    }
                                }
                            }
                        }
                        else
                        {
                            log.SetMensajeLog("Se inicia el sistema con parámetros incorrectos", true);
                            log.SetMensajeLog("app ejecutada con parámetros incorrectos.", true);
                        }
                    }
                    else
                    {
                        log.SetMensajeLog("Se ejecuta la aplicación sin parámetros", false);
                        log.SetMensajeLog("app ejecutada sin parámetros.", false);
                    }
                }
                else
                {
                    log.SetMensajeLog("La aplicación principal ya esta ejecutada", true);
                    log.SetMensajeLog("Lo mas probable es que ocurrio un problema con la aplicación, necesitamos reiniciar todo.", true);
                    serviceApp.terminarOtrosFirmaCylaria();
                    log.SetMensajeLog("Terminando otros procesos FirmaCYLARIA.", true);
                    
                    log.SetMensajeLog("Log con errores", true);
                    serviceApp.matarEsteProceso();
                    log.SetMensajeLog("Terminando este proceso FirmaCYLARIA.", true);
                }
            }
            catch (Exception ex)
            {
                log.SetMensajeLog("ERROR en la ejecución del sistema: " + ex.Message, false);
                log.SetMensajeLog("Log con errores", true);
                MessageBox.Show("ERROR en la ejecución del sistema: " + ex.Message);
                // salirSistema closes the window. During startup this happens inside the
                // constructor.
                salirSistema();
            }
        }

        /// <summary>
        /// Copies the batch document fields into a new EjecutaParam and appends it to
        /// listaEjecutaParam. The firmaParam field ends up pointing at the last batch entry, and
        /// the batch validation in both signing entry points reads that entry. When copying throws,
        /// firmaParam is replaced by an empty instance and nothing is appended for that document.
        /// </summary>
        private void setFirmaParamMasivo(DocumentoBE pDocBean)
        {
            try
            {
                firmaParam = new EjecutaParam();
                firmaParam.rutaPdf = pDocBean.Ruta_pdf;
                firmaParam.inTipo = pDocBean.Tipo;
                firmaParam.numeroDoc = pDocBean.Numero;
                firmaParam.deLugar = pDocBean.Lugar;
                firmaParam.cargo = pDocBean.Cargo;
                firmaParam.fechaDoc = pDocBean.Fecha;
                firmaParam.inNumerar = pDocBean.inNumerar;
                firmaParam.margenSuperior = pDocBean.margenSuperior;
                firmaParam.Area = pDocBean.Area;
                firmaParam.Anexo = pDocBean.Anexo;
                firmaParam.Telefono = pDocBean.Telefono;
                firmaParam.Url = pDocBean.Url;
                listaEjecutaParam.Add(firmaParam);
            }
            catch (Exception ex)
            {
                firmaParam = new EjecutaParam();
                log.SetMensajeLog(ex.Message, true);
            }
        }
        
        
        /// <summary>
        /// Copies the validated document parameters into a new firmaParam for single-document
        /// signing, including TipoDocumento. On failure, firmaParam is left empty. Its inTipo is
        /// then null, which the signing handlers treat as nothing to validate.
        /// </summary>
        private void setFirmaParam(DocumentoBE pDocBean)
        {
            try
            { 
                firmaParam = new EjecutaParam();
                firmaParam.rutaPdf = pDocBean.Ruta_pdf;
                firmaParam.inTipo = pDocBean.Tipo;
                firmaParam.numeroDoc = pDocBean.Numero;
                firmaParam.deLugar = pDocBean.Lugar;
                firmaParam.cargo = pDocBean.Cargo;
                firmaParam.fechaDoc = pDocBean.Fecha;
                firmaParam.inNumerar = pDocBean.inNumerar;
                firmaParam.margenSuperior = pDocBean.margenSuperior;
                firmaParam.Area = pDocBean.Area;
                firmaParam.Anexo = pDocBean.Anexo;
                firmaParam.Telefono = pDocBean.Telefono;
                firmaParam.Url = pDocBean.Url;
                firmaParam.TipoDocumento = pDocBean.TipoDocumento;
            }
            catch (Exception ex)
            {
                firmaParam = new EjecutaParam();
                log.SetMensajeLog(ex.Message,true);
            }
        }

        /// <summary>
        /// Click handler attached to every menu entry built by refrescarDataMenuItemXMLDB. The
        /// entry's Tag is the configuration Id, which selects the FirmaBean and is recorded in
        /// tipoFirmaID. The handler then routes the request: folder mode first, then batch mode,
        /// then the single open file. The all-pages checkbox adds page-size and header
        /// confirmations before any signing starts.
        /// </summary>
        private void Firmar_click(object sender, RoutedEventArgs e)
        {
            // Signing is blocked until the worker has built ServiceFirma with an active TSL
            // document.
            var seEstaPreparadaLaTSL = serviceFirma != null && serviceFirma.tsldoc.activo;
            if (!seEstaPreparadaLaTSL)
            {
                serviceApp.verMensaje("TSL: No se encuentra cargado TSL", this, "Alerta", TipoAlerta.Alerta);
                return;
            }
            

            try
            {
                log.SetMensajeLog("Inicio proceso de Firma Digital.", false);                
                var menuItem = (MenuItem)sender;
                var menuID = menuItem.Tag;
                string ID = menuID.ToString();
                FirmaBean firmaBean = new FirmaBean();
                // When getFirmaBean returns null for this Tag, the next line throws. The outer
                // catch then shows the generic click error.
                firmaBean = dataConfigurar.getFirmaBean(ID);
                firmaBean.firmaTodasLasPaginas = cbTodasPaginas.IsChecked.Value;
                tipoFirmaID = ID;

                if (openCarpetaPdf)
                {
                    //FIRMA DE CARPETA
                    log.SetMensajeLog("Carpeta con archivos Pdf abierta, se procede a firmar.", false);
                    // Folder signing. When all pages are requested, a missing file or a cancelled
                    // page-size confirmation aborts the request. Advanced types first open the
                    // placement dialog on the first file of the folder, and the other types sign
                    // the folder directly. Every variant first needs newDirectoryFirma to produce
                    // an empty destination folder.
                    List<FilePdfBean> listaFilePDF = serviceFirmaCarpeta.listaFilePdfBean;

                    bool estadoDocumentos = false;

                    if (cbTodasPaginas.IsChecked == true)
                    {
                        estadoDocumentos = validaPaginasDiferentes(listaFilePDF);
                    }

                    if (estadoDocumentos)
                    {
                        return;
                    }
                    else
                    {
                        if (firmaBean.TipoFirma == "FIRMA_AVA")
                        {
                            bool crearNewDirectoey = newDirectoryFirma(rutaCarpetaPdf);
                            if (crearNewDirectoey)
                            {
                                log.SetMensajeLog("Se inicia ejecución de Firma Masiva Avanzada.", false);
                                List<FilePdfBean> listaFilePDF_2 = serviceFirmaCarpeta.listaFilePdfBean;
                                // The first file of the folder is used for placing the signature,
                                // and the chosen position is then applied to every file through
                                // recibeInfoPdf_m. An empty list makes this index throw into the
                                // outer catch.
                                string rutaPDF = listaFilePDF_2[0].rutaFilePdf;
                                this.filePathPdf_m = rutaPDF;
                                ejecutarFirmaAvanzada_m(firmaBean);
                            }
                            

                        }
                        else if (firmaBean.TipoFirma == "VB_AVA")
                        {
                            bool crearNewDirectoey = newDirectoryFirma(rutaCarpetaPdf);
                            if (crearNewDirectoey)
                            {
                                log.SetMensajeLog("Se inicia ejecución de Visto Masiva Avanzado.", false);
                                List<FilePdfBean> listaFilePDF_2 = serviceFirmaCarpeta.listaFilePdfBean;
                                string rutaPDF = listaFilePDF_2[0].rutaFilePdf;
                                this.filePathPdf_m = rutaPDF;
                                ejecutarVistoBuenoAvanzado_m(firmaBean);
                            }                            
                        }
                        else
                        {
                            //se crea la nueva carpeta destino
                            bool crearNewDirectoey = newDirectoryFirma(rutaCarpetaPdf);

                            if (crearNewDirectoey)
                            {
                                log.SetMensajeLog("Inicio de ejecución de Firma Carpeta de Titular,Encargo y/o V°B°.", false);
                                ejecutarFirmaCarpeta(firmaBean);
                            }
                            
                        }
                    }
                }
                else
                {
                    // Batch signing. The chosen type is validated against firmaParam, which holds
                    // the last batch entry, and validation is skipped when inTipo is null. With
                    // all pages requested, the numbered-header warning and then the page-size
                    // check can each abort the request before ejecutarFirmaMasiva runs.
                    if (serviceParametro.firmaMasiva)
                    {
                        log.SetMensajeLog("Se procede a inicial la firma masiva.", false);
                        DatosFirmaBean objDatos = new DatosFirmaBean();
                        ValidarDatos objValidarDatos = new ValidarDatos();

                        log.SetMensajeLog("firmaParam.inTipo: " + firmaParam.inTipo, false);
                        if (firmaParam.inTipo == null)
                        {
                            objDatos.estadoValidacion = true;
                        }
                        else
                        {
                            objDatos = objValidarDatos.validaBeanXml2(firmaBean, firmaParam, false);
                        }
                        
                        if (!objDatos.estadoValidacion)
                        {
                            serviceApp.verMensaje(objDatos.mensajeValidacion, this, "Información", TipoAlerta.Alerta);
                            return;
                        }

                        List<FilePdfBean> listaFilePDF = serviceFirmaMasiva.listaFilePdfBean;

                        if (listaFilePDF.Count != 0)
                        {


                            bool rptaFirmaNumeralTP = false;
                            if (cbTodasPaginas.IsChecked == true)
                            {
                                rptaFirmaNumeralTP = mensajeFirmaNumeralTP(firmaBean, listaEjecutaParam);
                            }

                            if (rptaFirmaNumeralTP)
                            {
                                return;
                            }
                        }

                        // With an empty list, validaPaginasDiferentes finds nothing and returns
                        // false. ejecutarFirmaMasiva then reports that there are no PDFs to sign.
                        bool estadoDocumentos = false;

                        if (cbTodasPaginas.IsChecked == true)
                        {
                            estadoDocumentos = validaPaginasDiferentes(listaFilePDF);
                        }

                        if (estadoDocumentos)
                        {
                            return;
                        }
                        else
                        {
                            ejecutarFirmaMasiva(firmaBean);
                        }                       
                    }
                    else
                    {
                        // Single-document signing. The order is: validate against firmaParam,
                        // require the displayed file to exist, optionally check page sizes, then
                        // branch on TipoFirma. Advanced types open the placement dialog, and the
                        // other types may show the numbered-header warning before ejecutarFirma
                        // runs.
                        DatosFirmaBean objDatos = new DatosFirmaBean();
                        ValidarDatos objValidarDatos = new ValidarDatos();

                        log.SetMensajeLog("firmaParam.inTipo: " + firmaParam.inTipo, false);
                        if (firmaParam.inTipo == null)
                        {
                            objDatos.estadoValidacion = true;
                        }
                        else
                        {
                            objDatos = objValidarDatos.validaBeanXml2(firmaBean, firmaParam, false);
                        }



                        if (!objDatos.estadoValidacion)
                        {
                            serviceApp.verMensaje(objDatos.mensajeValidacion, this, "Información", TipoAlerta.Alerta);
                            return;
                        }                        

                        if (File.Exists(filePathPdf))
                        {
                            log.SetMensajeLog("Existe el archivo PDF: " + filePathPdf, false);

                            if (cbTodasPaginas.IsChecked == true)
                            {
                                bool estadoDocumentos = validaPaginasDiferentes(filePathPdf);
                                if (estadoDocumentos)
                                {
                                    return;
                                }
                            }

                            if (firmaBean.TipoFirma == "FIRMA_AVA")
                            {
                                log.SetMensajeLog("Se inicia ejecución de Firma Avanzada.", false);
                                // Advanced placement is refused when the document parameters carry
                                // inTipo "1", "2" or "4". Documents opened by dialog or drop have
                                // inTipo "0" and are allowed, as are null and any other value.
                                if (firmaParam.inTipo == "1" || firmaParam.inTipo == "2" || firmaParam.inTipo == "4")
                                {
                                    serviceApp.verMensaje("Opción no válida para Firmar Documento.", this, "Error", TipoAlerta.Error);
                                }
                                else
                                {
                                    ejecutarFirmaAvanzada(ID);
                                }
                            }
                            else if (firmaBean.TipoFirma == "VB_AVA")
                            {
                                log.SetMensajeLog("Se inicia ejecución de V°B° Avanzado.", false);
                                if (firmaParam.inTipo == "1" || firmaParam.inTipo == "2" || firmaParam.inTipo == "4")
                                {
                                    serviceApp.verMensaje("Opción no válida para Firmar Documento.", this, "Error", TipoAlerta.Error);
                                }
                                else
                                {
                                    ejecutarVistoBuenoAvanzado(ID);
                                }
                            }
                            else
                            {
                                bool rptaFirmaNumeralTP = false;
                                if (cbTodasPaginas.IsChecked == true)
                                {
                                    rptaFirmaNumeralTP = mensajeFirmaNumeralTP(firmaBean, firmaParam);
                                }

                                if (rptaFirmaNumeralTP)
                                {
                                    return;
                                }

                                log.SetMensajeLog("Inicio de ejecución de Firma del Titular,Encargo y/o V°B°.", false);
                                ejecutarFirma(firmaBean);
                            }
                        }
                        else
                        {
                            serviceApp.verMensaje("No existe documento pdf.", this, "Información", TipoAlerta.Alerta);
                        }
                    }                    
                }
               
            }
            catch(Exception ex)
            {
                var mensajeError_AP = "Error al hacer click en Firmar. ";
                serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
            }
        }


        /// <summary>
        /// Signs the displayed file with the parameters in firmaParam. On FirmaOk, the result's
        /// Descripcion holds the path of the signed file, which is then opened in place of the
        /// original. A cancel shows an alert, and any other result type shows the description as an
        /// error.
        /// </summary>
        private void ejecutarFirma(FirmaBean firmaBean)
        {
            try
            {

                if (string.IsNullOrEmpty(filePathPdf))
                {
                    serviceApp.verMensaje("Debe abrir un documento PDF.", this, "Alerta", TipoAlerta.Alerta);
                    return;

                }
                if (!File.Exists(filePathPdf))
                {
                    serviceApp.verMensaje("No existe el documento PDF.", this, "Alerta", TipoAlerta.Alerta);
                    return;
                }

                // Overwrites the path that came with the parameters, so the file that gets signed
                // is always the one currently displayed.
                firmaParam.rutaPdf = filePathPdf;

                MensajeBean mensaje = serviceFirma.firmarPdf(firmaBean, firmaParam, this);
               
                if (mensaje.Tipo == TipoMensaje.FirmaOk)
                {
                    abrirArchivoPDF(mensaje.Descripcion);
                }
                else if (mensaje.Tipo == TipoMensaje.FirmaCancelar)
                {
                    log.SetMensajeLog(mensaje.Descripcion, false);
                    serviceApp.verMensaje(mensaje.Descripcion, this, "Alerta", TipoAlerta.Alerta);
                }
                else
                {
                    serviceApp.verMensaje(mensaje.Descripcion, this, "Error", TipoAlerta.Error);
                }
            }
            catch (Exception ex)
            {
                string mensajeError = "Error al ejecutar la firma. ";
                log.SetMensajeLog(mensajeError + ex.Message, true);
                serviceApp.verMensaje(mensajeError, this, "Error", TipoAlerta.Error);

            }
        }

        /// <summary>
        /// Passes the configuration to the batch service and signs every listed file, using
        /// listaEjecutaParam for the per-document data. On success, each DocumentoBE path is
        /// rewritten to the signed file name, so a later double-click in the list opens the signed
        /// copy. A cancel is only logged.
        /// </summary>
        private void ejecutarFirmaMasiva(FirmaBean firmaBean)
        {
            
            try
            {
                serviceFirmaMasiva.cargarDataConfigurar(dataConfigurar);
                List<FilePdfBean> listaFilePDF = serviceFirmaMasiva.listaFilePdfBean;

                if (listaFilePDF.Count != 0)
                {
                    MensajeBean mensaje = serviceFirmaMasiva.firmarListaPdf(listaFilePDF, firmaBean, listaEjecutaParam, dataConfigurar, this);
                    if (mensaje.Tipo == TipoMensaje.FirmaOk)
                    {
                        serviceApp.verMensaje("Documentos firmados correctamente.", this, "Confirmación", TipoAlerta.Exito);
                        log.SetMensajeLog("Documentos firmados correctamente!", false);
                        List<DocumentoBE> listaDBE = this.listaPDocBeanMasivo;
                        List<DocumentoBE> lsDocumentoBE = new List<DocumentoBE>();
                        foreach (DocumentoBE item in listaDBE)
                        {
                            string rutaOriginal = item.Ruta_pdf;
                            var rutaFirmada = "";
                            // Chooses the suffix by document type. "1" with a number gives "[NF]",
                            // "2" gives "[VF]", "3" gives "[AF]", "4" gives "[RF]", and anything
                            // else, including "1" without a number, gives "[F]". For example,
                            // C:\a\doc.pdf of type "2" becomes C:\a\doc[VF].pdf. Replace is
                            // case-sensitive and changes every ".pdf" in the path.
                            if (item.Tipo.Equals("1") && item.Numero != null)
                            {
                                log.SetMensajeLog("Cambia .pdf por [NF].pdf", false);
                                rutaFirmada = rutaOriginal.Replace(".pdf", "[NF].pdf");
                            }
                            else if (item.Tipo.Equals("2"))
                            {
                                log.SetMensajeLog("Cambia .pdf por [VF].pdf", false);
                                rutaFirmada = rutaOriginal.Replace(".pdf", "[VF].pdf");
                            }
                            else if (item.Tipo.Equals("3"))
                            {
                                log.SetMensajeLog("Cambia .pdf por [AF].pdf", false);
                                rutaFirmada = rutaOriginal.Replace(".pdf", "[AF].pdf");
                            }
                            else if (item.Tipo.Equals("4"))
                            {
                                log.SetMensajeLog("Cambia .pdf por [RF].pdf", false);
                                rutaFirmada = rutaOriginal.Replace(".pdf", "[RF].pdf");
                            }
                            else
                            {
                                log.SetMensajeLog("Cambia .pdf por [F].pdf", false);
                                rutaFirmada = rutaOriginal.Replace(".pdf", "[F].pdf");
                            }

                            item.Ruta_pdf = rutaFirmada;
                            lsDocumentoBE.Add(item);

                        }
                        // The old list is emptied and then replaced by the new list, which holds
                        // the same DocumentoBE objects with their updated paths.
                        listaPDocBeanMasivo.Clear();
                        listaPDocBeanMasivo = lsDocumentoBE;
                    }
                    else if (mensaje.Tipo == TipoMensaje.FirmaCancelar)
                    {
                        log.SetMensajeLog(mensaje.Descripcion, false);
                    }
                    else
                    {
                        serviceApp.verMensaje(mensaje.Descripcion, this, "Error", TipoAlerta.Error);
                    }
                }
                else
                {
                    serviceApp.verMensaje("No existen Pdfs para firmar", this, "Error", TipoAlerta.Error);
                    log.SetMensajeLog("No existen Pdfs para firmar", false);
                }

            }
            catch (Exception ex)
            {

                var mensajeError_AP = "Error al ejecutar Firma Masiva. ";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
                serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);
            }

        }
        /// <summary>
        /// Returns true only when an empty destination folder has just been created next to the
        /// source folder. If the destination already exists, the user must confirm, and the folder
        /// is then deleted with all of its content and created again. A missing source folder shows
        /// an alert, and any exception returns false after logging.
        /// </summary>
        public bool newDirectoryFirma(string rutaCarpPdf)
        {
            bool estado = false;
            try
            {
                if (Directory.Exists(rutaCarpPdf))
                {
                    //creamos la nueva carpeta destino
                    newCarpetaFirma = rutaCarpPdf + "[F]";
                    //verificamos si no existe carpeta destino
                    log.SetMensajeLog("Se verifica si no existe carpeta Destino", false);
                    if (!Directory.Exists(newCarpetaFirma))
                    {
                        log.SetMensajeLog("No existe carpeta destino, se procede a crear", false);
                        Directory.CreateDirectory(newCarpetaFirma);
                        estado = true;
                    }
                    else
                    {
                        log.SetMensajeLog("Ya existe carpeta: Error", false);
                        WpfMensajeConfirm objWpfMensajeConfirm = new WpfMensajeConfirm("Ya existe carpeta destino: '" + newCarpetaFirma + "' ¿Seguro que desea eliminar y proceder con la firma?", "Confirmación");
                        objWpfMensajeConfirm.Owner = this;
                        objWpfMensajeConfirm.ShowDialog();

                        if (objWpfMensajeConfirm.confirmRpta == ConfirmRpta.si)
                        {
                            log.SetMensajeLog("Se confirmó la eliminación y creacion de la carpeta destino", false);
                            log.SetMensajeLog("Delete carpeta destino existente", false);                           
                            // The recursive delete removes every file in the previous destination
                            // folder, including signed PDFs from an earlier run.
                            Directory.Delete(newCarpetaFirma,true);
                            log.SetMensajeLog("Se verifica si no existe carpeta Destino", false);
                            if (!Directory.Exists(newCarpetaFirma))
                            {
                                log.SetMensajeLog("No existe carpeta destino, se procede a crear: " + newCarpetaFirma, false);
                                Directory.CreateDirectory(newCarpetaFirma);
                                estado = true;
                            }

                        }
                        else
                        {
                            log.SetMensajeLog("Se canceló la acción.", false);
                            estado = false;
                        }
                    }
                }
                else
                {
                    serviceApp.verMensaje("Carpeta: '" + rutaCarpPdf + "' no existe.", this, "Alerta", TipoAlerta.Alerta);
                }
             
            }
            catch(Exception ex)
            {
                estado = false;
                string mensajeError = "Error en newDirectoryFirma. ";
                log.SetMensajeLog(mensajeError + ex.Message, true);                
            }

            return estado;
        }

        /// <summary>
        /// Signs every file of the open folder with firmaBean and firmaParam through
        /// serviceFirmaCarpeta. FirmaOk reports the count, the origin and the destination, and
        /// FirmaCancelar2 does the same silently; both switch rutaCarpetaPdf to the destination
        /// folder. FirmaCancelar and other results delete the destination folder when no PDF ended
        /// up in it.
        /// </summary>
        private void ejecutarFirmaCarpeta(FirmaBean firmaBean)
        {
            try
            {
                if (string.IsNullOrEmpty(rutaCarpetaPdf))
                {
                    log.SetMensajeLog("Debe abrir una Carpeta PDF.", false);
                    serviceApp.verMensaje("Debe abrir un Carpeta PDF.", this, "Alerta", TipoAlerta.Alerta);
                    return;
                }
                if (!Directory.Exists(rutaCarpetaPdf))
                {
                    log.SetMensajeLog("No existe carpeta: '" + rutaCarpetaPdf + "'", false);
                    // This exception goes to the method's own catch block, which shows the generic
                    // folder-signing error rather than this text.
                    throw new Exception("No existe carpeta: '" + rutaCarpetaPdf + "'");


                }
                List<FilePdfBean> listaFilePDF = serviceFirmaCarpeta.listaFilePdfBean;

                if (listaFilePDF.Count != 0)
                {
                    MensajeBean mensaje = serviceFirmaCarpeta.firmarCarpetaPdf(listaFilePDF, firmaBean, firmaParam, this);
                    
                    if (mensaje.Tipo == TipoMensaje.FirmaOk)
                    {
                        string rutaOrigen = serviceFirmaCarpeta.getRutaOrigen(firmaParam.rutaPdf);
                        String rutaDestino = rutaOrigen + "[F]";
                        log.SetMensajeLog(mensaje.Descripcion, false);                        
                        log.SetMensajeLog("asignando p' reemplazar a una nueva ruta", false);
                        // From here on, the open folder is the signed copy. For example, after
                        // signing C:\Docs, rutaCarpetaPdf becomes C:\Docs[F], and a second run
                        // would target C:\Docs[F][F].
                        this.rutaCarpetaPdf = newCarpetaFirma;
                        serviceApp.verMensaje("Documentos firmados correctamente: '" + listaFilePDF.Count + "'" + "\r\nOrigen: '" + rutaOrigen + "'\r\nDestino: '" + rutaDestino + "'", this, "Confirmación", TipoAlerta.Exito);
                        log.SetMensajeLog("Documentos firmados correctamente!", false);
                    }
                    else if (mensaje.Tipo == TipoMensaje.FirmaCancelar2)
                    {
                        string rutaOrigen = serviceFirmaCarpeta.getRutaOrigen(firmaParam.rutaPdf);
                        String rutaDestino = rutaOrigen + "[F]";
                        log.SetMensajeLog(mensaje.Descripcion, false);
                        log.SetMensajeLog("asignando p' reemplazar a una nueva ruta", false);
                        this.rutaCarpetaPdf = newCarpetaFirma;
                    }
                    else if (mensaje.Tipo == TipoMensaje.FirmaCancelar)
                    {
                        log.SetMensajeLog(mensaje.Descripcion, false);
                        log.SetMensajeLog("eliminar la nueva carpeta creada si esta vacia.", false);
                                                
                        if (Directory.Exists(newCarpetaFirma))
                        {
                            this.deleteNewDirectoryVacio(newCarpetaFirma);
                        }
                    }
                    else
                    {
                        serviceApp.verMensaje(mensaje.Descripcion, this, "Error", TipoAlerta.Error);
                        log.SetMensajeLog("eliminar la nueva carpeta creada si esta vacia.", false);
                        if (Directory.Exists(newCarpetaFirma))
                        {
                            this.deleteNewDirectoryVacio(newCarpetaFirma);

                        }
                    }
                }
                else
                {
                    log.SetMensajeLog("Lista Bean, vacio: " + listaFilePDF.Count, false);
                }
            }
            catch (Exception ex)
            {

                string mensajeError_AP = "Error al ejecutar Firma de Carpeta. ";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
                serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);

            }
        }

        /// <summary>
        /// Removes the destination folder only when it holds no *.pdf file at its top level. When
        /// it is removed, any other files and subfolders in it are removed as well. The parameter
        /// hides the field of the same name.
        /// </summary>
        private void deleteNewDirectoryVacio(string newCarpetaFirma)
        {
            try
            {
                string[] filePaths = Directory.GetFiles(newCarpetaFirma, "*.pdf");
                if(filePaths.Length == 0)
                {
                    Directory.Delete(newCarpetaFirma,true);
                }

            }
            catch(Exception ex)
            {
                string mensajeError_AP = "Error al eliminar Carpeta Existente vacia. ";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
                serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);
            }            
        }

        /// <summary>
        /// Opens the placement dialog modally on the displayed file, together with the signature
        /// Id. The dialog reports the chosen position through enviarInfoPdf, which points to
        /// recibeInfoPdf. The approval variant differs only in the two numbers passed to the
        /// dialog. A full garbage collection runs before the dialog is created and after it closes.
        /// </summary>
        private void ejecutarFirmaAvanzada(string ID)
        {


            try
            {
                if (!string.IsNullOrEmpty(filePathPdf))
                {
                    GC.Collect();
                    firmaAvanzada = new WpfFirmaAvanzada(filePathPdf, 155, 35,ID);
                    firmaAvanzada.Owner = this;
                    firmaAvanzada.enviarInfoPdf = recibeInfoPdf;
                    firmaAvanzada.ShowDialog();
                    firmaAvanzada.Close();
                    GC.Collect();
                }

            }
            catch (Exception ex)
            {
                serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
                log.SetMensajeLog(ex.Message,false);
            }
        }


        /// <summary>
        /// Folder variant of the placement dialog. It uses the first file of the folder and the
        /// FirmaBean's Id, and its callback recibeInfoPdf_m applies the chosen position to the
        /// whole folder.
        /// </summary>
        private void ejecutarFirmaAvanzada_m(FirmaBean firmaBean)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePathPdf_m))
                {
                    GC.Collect();
                    firmaAvanzada = new WpfFirmaAvanzada(filePathPdf_m, 155, 35, firmaBean.Id);
                    firmaAvanzada.Owner = this;
                    firmaAvanzada.enviarInfoPdf = recibeInfoPdf_m;
                    firmaAvanzada.ShowDialog();
                    firmaAvanzada.Close();
                    GC.Collect();
                }

            }
            catch (Exception ex)
            {
                serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
                log.SetMensajeLog(ex.Message, false);
            }
        }

        /// <summary>
        /// Folder variant for the advanced approval type. It passes the same two numbers as
        /// ejecutarVistoBuenoAvanzado and uses the same folder callback.
        /// </summary>
        private void ejecutarVistoBuenoAvanzado_m(FirmaBean firmaBean)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePathPdf_m))
                {
                    GC.Collect();
                    firmaAvanzada = new WpfFirmaAvanzada(filePathPdf_m, 85, 75, firmaBean.Id);
                    firmaAvanzada.Owner = this;
                    firmaAvanzada.enviarInfoPdf = recibeInfoPdf_m;
                    firmaAvanzada.ShowDialog();
                    firmaAvanzada.Close();
                    GC.Collect();
                }

            }
            catch (Exception ex)
            {
                serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
                log.SetMensajeLog(ex.Message, false);
            }
        }

            /// <summary>
            /// Single-file variant for the advanced approval type. It passes the numbers 85 and 75
            /// to the dialog where the signature variant passes 155 and 35.
            /// </summary>
            private void ejecutarVistoBuenoAvanzado(string ID)
        {


            try
            {
                if (!string.IsNullOrEmpty(filePathPdf))
                {
                    GC.Collect();
                    firmaAvanzada = new WpfFirmaAvanzada(filePathPdf, 85, 75,ID);
                    firmaAvanzada.Owner = this;
                    firmaAvanzada.enviarInfoPdf = recibeInfoPdf;
                    firmaAvanzada.ShowDialog();
                    firmaAvanzada.Close();
                    GC.Collect();
                }

            }
            catch (Exception ex)
            {
                serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
                log.SetMensajeLog(ex.Message, false);
            }
        }

        /// <summary>
        /// Callback from the placement dialog for a single file. The sender must be a
        /// PdfFirmaAvanzadaBean; any other type throws into the catch block. The final x, y and
        /// page go into firmaParam, and the FirmaBean is looked up again by the tipoID the dialog
        /// carries. The file is then signed and, on success, the signed copy is opened.
        /// </summary>
        private void recibeInfoPdf(object sender)
        {
            try
            {
                PdfFirmaAvanzadaBean objPdfFirmaAvanzada = new PdfFirmaAvanzadaBean();
                objPdfFirmaAvanzada = (PdfFirmaAvanzadaBean)sender;
                int pfx = objPdfFirmaAvanzada.xFinal;
                int pfy = objPdfFirmaAvanzada.yFinal;
                int npag = objPdfFirmaAvanzada.numPagina;

                firmaParam.pfx = pfx;
                firmaParam.pfy = pfy;
                firmaParam.npag = npag;
                firmaParam.rutaPdf = filePathPdf;
                MensajeBean mensaje = new MensajeBean();

                log.SetMensajeLog("Inicio de firma al PDF", false);
                FirmaBean firmaBean = dataConfigurar.getFirmaBean(objPdfFirmaAvanzada.tipoID);
                mensaje = serviceFirma.firmarPdf(firmaBean, firmaParam, this);
                log.SetMensajeLog("Termino el proceso de firma al PDF", false);
                if (mensaje.Tipo == TipoMensaje.FirmaOk)
                {
                    log.SetMensajeLog("Mensaje tipo de firma: " + mensaje.Tipo, false);
                    log.SetMensajeLog("Se envia para abrir el pdf firmado", false);
                    abrirArchivoPDF(mensaje.Descripcion);
                }
                else if (mensaje.Tipo == TipoMensaje.FirmaCancelar)
                {
                    log.SetMensajeLog(mensaje.Descripcion, false);
                }
                else
                {
                    log.SetMensajeLog("Error:" + mensaje.Descripcion, true);
                    serviceApp.verMensaje(mensaje.Descripcion, this, "Error", TipoAlerta.Error);
                }



            }
            catch (Exception ex)
            {
                serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
                log.SetMensajeLog(ex.Message,false);
            }

        }

        /// <summary>
        /// Callback from the placement dialog in folder mode. The chosen coordinates and page are
        /// stored in firmaParam, and the whole folder is then signed with the FirmaBean found from
        /// tipoFirmaID. Every file therefore receives the position picked on the first file.
        /// </summary>
        private void recibeInfoPdf_m(object sender)
        {
            try
            {
                PdfFirmaAvanzadaBean objPdfFirmaAvanzada = new PdfFirmaAvanzadaBean();
                objPdfFirmaAvanzada = (PdfFirmaAvanzadaBean)sender;
                int pfx = objPdfFirmaAvanzada.xFinal;
                int pfy = objPdfFirmaAvanzada.yFinal;
                int npag = objPdfFirmaAvanzada.numPagina;

                firmaParam.pfx = pfx;
                firmaParam.pfy = pfy;
                firmaParam.npag = npag;
                firmaParam.rutaPdf = filePathPdf_m;
                MensajeBean mensaje = new MensajeBean();

                log.SetMensajeLog("Inicio de firma masivo a los PDFs", false);
                // tipoFirmaID is only set by Firmar_click. Its initial value "0" means no menu
                // choice has been made, and in that case nothing is signed.
                if (!tipoFirmaID.Equals("0"))
                {
                    this.firmaBean = dataConfigurar.getFirmaBean(tipoFirmaID);
                    this.ejecutarFirmaCarpeta(firmaBean);
                }
                else
                {
                    log.SetMensajeLog("ID de tipo de firma: " + tipoFirmaID +" incorrecto ", false);
                }
                
                log.SetMensajeLog("Termino el proceso de firma masivo a los PDFs", false);


            }
            catch (Exception ex)
            {
                serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
                log.SetMensajeLog(ex.Message, false);
            }

        }

        /// <summary>
        /// Lets the user pick a PDF. Folder mode is closed first. The file must pass both the
        /// extension check and the content check before it is opened. firmaParam is then reset to a
        /// basic signature with inTipo "0" and no document number, which drops any parameters from
        /// the launch or from another process. Any exception in these steps is reported with the
        /// same privileges message.
        /// </summary>
        private void MenuItem_AbrirDlgPDF(object sender, RoutedEventArgs e)
        {
            log.SetMensajeLog("se lanza el dialogo de abrir PDF", false);
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Archivo PDF (*.pdf)|*.pdf";

            if ((bool)openFileDialog.ShowDialog())
            {
                cerrarCarpetaPDF();
                string file = openFileDialog.FileName;
                log.SetMensajeLog("Se abre el archivo:" + file, false);
                try
                {
                    if (serviceApp.tieneExtencionPDF(file))
                    {
                        log.SetMensajeLog("Se comprueba que tiene extensión .PDF", false);
                        if (serviceApp.esUnArchivoPDF(file))
                        {
                            log.SetMensajeLog("Se comprueba que es un archivo PDF", false);
                            filePathPdf = openFileDialog.FileName;

                            abrirArchivoPDF(filePathPdf);
                            firmaParam = new EjecutaParam();
                            firmaParam.rutaPdf = filePathPdf;
                            log.SetMensajeLog("0=Firma Basica, 1=Firma desde SGD", false);
                            firmaParam.inTipo = "0";
                            firmaParam.numeroDoc = null;


                        }
                        else
                        {
                            log.SetMensajeLog("No es un tipo de archivo admitido o esta dañado.", true);
                            serviceApp.verMensaje("No es un tipo de archivo admitido o esta dañado.", this, "Error", TipoAlerta.Error);
                        }
                    }
                    else
                    {                        
                        log.SetMensajeLog("El archivo no tiene el formato .pdf", false);
                        serviceApp.verMensaje("El archivo no tiene el formato .pdf", this, "Error", TipoAlerta.Error);
                    }
                }
                catch (Exception ex)
                {
                    string mensajeError = "No tiene privilegios. ";
                    log.SetMensajeLog(mensajeError + ex.Message, false);
                    serviceApp.verMensaje(mensajeError + ex.Message, this, "Error", TipoAlerta.Error);
                }

            }
        }

        /// <summary>
        /// Public because other components receive this window and open files through it. A missing
        /// file is only logged. Extension and content failures show an alert only when showAlert is
        /// true. On success, the previous viewer is disposed, folder mode ends, iTextSharp reads
        /// the page sizes, and the new viewer is hosted and sized. Any exception also closes the
        /// current PDF.
        /// </summary>
        public void abrirArchivoPDF(string pName_pdf, bool showAlert=false)
        {
            try
            {
                if (!File.Exists(pName_pdf))
                {
                    log.SetMensajeLog("Error el archivo no existe", true);
                    log.SetMensajeLog("Error al intentar abrir pdf; el archivo: " + pName_pdf + " no existe.", true);                    
                    return;
                }
                if (serviceApp.tieneExtencionPDF(pName_pdf))
                {
                    log.SetMensajeLog("El archivo tiene extensión .pdf", false);
                    if (serviceApp.esUnArchivoPDF(pName_pdf))
                    {
                        log.SetMensajeLog("El archivo es un pdf autentico.", false);
                        // FileInfo.FullName turns a relative path into an absolute one resolved
                        // against the current directory, so filePathPdf always holds a full path.
                        FileInfo file = new FileInfo(pName_pdf);
                        if (pdfViewer != null)
                        {
                            log.SetMensajeLog("Liberamos memoria pdf", false);
                            pdfViewer.Dispose();
                            log.SetMensajeLog("Termino la funcion dispose", false);
                            pdfViewer.cerrarPDF();
                            log.SetMensajeLog("Termino la funcion cerrarPDF", false);
                            pdfViewer = null;
                            log.SetMensajeLog("Finalizo la liberación de memoria pdf", false);
                        }
                        // Ending folder mode here also collapses lvListaPdf, whichever mode it was
                        // shown for.
                        cerrarCarpetaPDF();
                        filePathPdf = file.FullName;
                        pdfViewer = new UserControlPdfViewer(filePathPdf);

                        PdfReader pdfReader = new PdfReader(filePathPdf);
                        int numeroPaginas = pdfReader.NumberOfPages;
                        // iTextSharp numbers pages from 1. GetPageSizeWithRotation swaps width and
                        // height for pages rotated by 90 or 270 degrees. For example, an A4 page
                        // of 595.28 x 841.89 points rotated 90 degrees is reported as 841.89 x
                        // 595.28.
                        iTextSharp.text.Rectangle rectangle = pdfReader.GetPageSizeWithRotation(1);

                        string pdfWidth = rectangle.Width.ToString();
                        string pdfHeight = rectangle.Height.ToString();
                        // Each size goes to text and back under the same culture, then
                        // Convert.ToInt32 rounds to the nearest integer, with halves going to the
                        // even integer. For example, 841.89 becomes 842 and 612.5 becomes 612.
                        int width = Convert.ToInt32(Convert.ToDouble(pdfWidth));
                        int height = Convert.ToInt32(Convert.ToDouble(pdfHeight));

                        // The argument order is height first, then width. The same order applies
                        // to the page lists passed to ListaPdfDimension.
                        pdfViewer.PdfDimension(height, width);

                        ArrayList listaPdfWidth = new ArrayList();
                        ArrayList listaPdfHeight = new ArrayList();

                        

                        // The loop index starts at 0 while page numbers start at 1. Entry i of
                        // both lists therefore describes page i+1.
                        for (int ipdfPage = 0; ipdfPage < numeroPaginas; ipdfPage++)
                        {
                            iTextSharp.text.Rectangle pdfPageSize = pdfReader.GetPageSizeWithRotation(ipdfPage + 1);

                            string paginasWidth = pdfPageSize.Width.ToString();
                            string paginasHeight = pdfPageSize.Height.ToString();

                            int intWidth = Convert.ToInt32(Convert.ToDouble(paginasWidth));
                            int intHeight = Convert.ToInt32(Convert.ToDouble(paginasHeight));

                            listaPdfWidth.Add(intWidth);
                            listaPdfHeight.Add(intHeight);
                        }
                        // The reader is closed before the viewer is hosted. It is only needed for
                        // the page sizes.
                        pdfReader.Close();

                        pdfViewer.ListaPdfDimension(listaPdfHeight, listaPdfWidth);

                        WinFormHostVisorPDF.Child = pdfViewer;
                        WinFormHostVisorPDF.Visibility = Visibility.Visible;
                        StatusBarItemPDF.Content = filePathPdf;
                        log.SetMensajeLog("Abrir pdf.", false);
                        log.SetMensajeLog("Se mostró el pdf de manera normal.", false);

                        contadorDocAbiertos = contadorDocAbiertos + 1;
                        mostrarOcultarOpcionesPDF(true);
                        fitPage = true;
                    }
                    else
                    {
                        log.SetMensajeLog(pName_pdf + " no es una archivo pdf", true);
                        log.SetMensajeLog("No es un archivo PDF.", true);
                        if (showAlert)
                        {
                            serviceApp.verMensaje("No es un archivo PDF.", this, "Alerta", TipoAlerta.Alerta);
                        }
                    }
                }
                else
                {
                    log.SetMensajeLog("El archivo no tiene la extensión PDF.", true);
                    log.SetMensajeLog("Se intento abrir un archivo pdf con la extensión incorrecta.", true);
                    if (showAlert)
                    {
                        serviceApp.verMensaje("El archivo no tiene la extensión PDF.", this, "Alerta", TipoAlerta.Alerta);
                    }
                }
            }
            catch (Exception ex)
            {
                string mensajeError_AP = "Error al abrir archivo PDF. ";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
                serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);
                cerrarPDF();
            }
        }

        private void MenuItem_ImprimirPDF(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing goes through the hosted viewer. Exceptions are logged without any
                // message to the user.
                if (filePathPdf != null && File.Exists(filePathPdf))
                {
                    pdfViewer.imprimirPDF();
                }
                else
                {
                    serviceApp.verMensaje("No existe documento pdf.", this, "Información", TipoAlerta.Alerta);
                }
            }
            catch (Exception ex)
            {
                string mensajeError_AP = "Error al hacer click en imprimir Pdf. ";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
            }
        }

        private void MenuItem_Salir(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the configuration window only after a password check. An empty entry returns at
        /// once. The stored admin key is compared with the MD5 hash of the text entered, calculated
        /// by ServiceMD5. A match opens WpfConfigurar, whose callback reloads the configuration. An
        /// exception during the comparison runs SetupfileConfiguracionXml(true) on a new
        /// Connection.
        /// </summary>
        private void MenuItem_Configurar(object sender, RoutedEventArgs e)
        {
            ServiceXml serviceXml = new ServiceXml();            
            ClaveIngresar dialog_clave = new ClaveIngresar();
            dialog_clave.Owner = this;
            dialog_clave.ShowDialog();
            string txt_clave = dialog_clave.clave;
            log.SetMensajeLog("Ingreso de la contraseña de configuración.", false);
            if (txt_clave.Equals(""))
            {
                log.SetMensajeLog("La contraseña no puede ser vacia.", true);
                return;
            }
            try
            {

                if (serviceXml.getFirmaAdminClave().Equals(ServiceMD5.CalculateMD5Hash(txt_clave)))
                {
                    log.SetMensajeLog("clave correcta", false);
                    try
                    {
                        configurar = new WpfConfigurar();
                        configurar.Owner = this;
                        configurar.enviarInfoUdpFirmaXml = recibiendoInfoUdpFirmaXml;
                        configurar.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        string mensajeError_AP = "Error al abrir ventana configuración. ";
                        log.SetMensajeLog(mensajeError_AP + ex.Message, true);
                        serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);

                    }

                }
                else
                {
                    log.SetMensajeLog("Ventana 'ingresar a configuracio'n ha sido cerrada.", true);

                }
            }
            catch (Exception)
            {
                Connection con = new Connection();
                con.SetupfileConfiguracionXml(true);
            }
        }

        private void MenuItem_AcercaDe(object sender, RoutedEventArgs e)
        {
            WpfAcerca objWpfAcerca = new WpfAcerca();
            objWpfAcerca.Owner = this;
            objWpfAcerca.ShowDialog();

        }

        /// <summary>
        /// Hook added in MetroWindow_SourceInitialized. It only acts on the message id exposed by
        /// serviceMMF, and only while the window is enabled. The parameter string is read from
        /// serviceMMF and routed like a launch parameter: JSON batch, existing file path or
        /// document parameters. Folder mode and batch mode are cleared before routing.
        /// </summary>
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            MensajeBean mensaje = new MensajeBean();
            if (msg == this.serviceMMF.RF_TESTMESSAGE)
            {
                log.SetMensajeLog("MainWindow esta habilitado: " + this.IsEnabled, false);
                if (this.IsEnabled)
                {
                    // This local ServiceParametro hides the field. From here on, the code writes
                    // this.serviceParametro wherever the window's own parameter state is meant.
                    ServiceParametro serviceParametro = new ServiceParametro(false);
                    string param = serviceMMF.leoCandenaMMF();
                    serviceParametro.cadenaParametros = param;

                    log.SetMensajeLog("Recibo parámetros de otro proceso firmaCYLARIA: " + param, false);

                    this.serviceParametro.firmaMasiva = false;
                    openCarpetaPdf = false;
                    if (serviceParametro.parametrosCorrectos())
                    {
                        log.SetMensajeLog("Parámetros correctos.", false);

                        log.SetMensajeLog("Verificamos si estamos enviando un archivo para abrir en WndProc: " + param, false);
                        log.SetMensajeLog("Los parámetros son los correctos.", false);

                        // Same batch setup as at startup, with two differences: listaEjecutaParam
                        // is cleared first, so entries from an earlier batch do not remain, and
                        // the displayed PDF is closed once the list has been handed to
                        // abrirListaPDF.
                        if (serviceParametro.firmaMasiva)
                        {
                            this.serviceParametro.firmaMasiva = true;
                            log.SetMensajeLog("Firma masiva.", false);
                            serviceFirmaMasiva = new ServiceFirmaMasiva();
                            string rutaJsonMasivo = "";
                            rutaJsonMasivo = serviceParametro.rutaDocumentosFirmaMasiva + "\\";
                            String nombreArchivoMasivoConExtension = serviceParametro.nombreArchivoJsonMasivo;

                            string rutaJsonFirmaMasiva = rutaJsonMasivo + "TEMP\\" + nombreArchivoMasivoConExtension;
                            log.SetMensajeLog("Ruta de JsonFirmaMasiva : " + rutaJsonFirmaMasiva, false);

                            String jsonMasivo = "";
                            if (File.Exists(rutaJsonFirmaMasiva))
                            {
                                jsonMasivo = File.ReadAllText(rutaJsonFirmaMasiva);
                            }

                            Message message = ProcessResponse.deserealizeJsonMessage(jsonMasivo);
                            List<EjecutarFirma> listEjecutarFirma = message.messageFM;
                            int cantidadListaFM = 0;

                            String[] paramsMasivo = new String[listEjecutarFirma.Count];
                            String[] arregloParamsMasivo = new String[listEjecutarFirma.Count];
                            listaPDocBeanMasivo.Clear();
                            listaEjecutaParam.Clear();

                            foreach (EjecutarFirma item in listEjecutarFirma)
                            {
                                string barraB = "\\";
                                string[] vs = { "%7C" };
                                string barraBCodigoHexadecimal = item.rutaDoc.Replace(vs[0], barraB).Replace("|", barraB);


                                string rutaCompletaArchivoRelativo = rutaJsonMasivo + barraBCodigoHexadecimal;
                                log.SetMensajeLog("Ruta completa del documento " + cantidadListaFM + " :" + rutaCompletaArchivoRelativo, false);

                                paramsMasivo[cantidadListaFM] = item.tipoFirma + "@" + rutaCompletaArchivoRelativo;
                                arregloParamsMasivo[cantidadListaFM] = rutaCompletaArchivoRelativo;
                                DocumentoBE objDocumento = new DocumentoBE();
                                objDocumento = serviceParametro.parseStringParamToDocumentoBE(paramsMasivo[cantidadListaFM]);
                                listaPDocBeanMasivo.Add(objDocumento);
                                setFirmaParamMasivo(objDocumento);
                                cantidadListaFM++;
                            }
                            firmarConTSA = false;
                            mensaje = serviceFirmaMasiva.abrirListaPDF(arregloParamsMasivo, this);
                            cerrarPDF();

                        }
                        else if (File.Exists(param))
                        {
                            log.SetMensajeLog("El archivo existe. Intentamos abrirlo.", false);
                            firmaParam = new EjecutaParam { rutaPdf = param, inTipo = "0" };
                            abrirArchivoPDF(param);
                        }
                        else
                        {

                            log.SetMensajeLog("Evaluamos el parametro.", false);
                            DocumentoBE objDocumento = new DocumentoBE();
                            objDocumento = serviceParametro.parseStringParamToDocumentoBE(param);
                            log.SetMensajeLog("Terminamos de evaluar el parametro.", false);

                            log.SetMensajeLog("Esta enviando el parametro de sello de tiempo = " + objDocumento.firmarConSelloTiempo, false);

                            // A missing or empty time-stamp parameter is normalised to "0", so the
                            // Equals tests below never run on null.
                            if (objDocumento.firmarConSelloTiempo == null || objDocumento.firmarConSelloTiempo.Equals(""))
                            {
                                log.SetMensajeLog("Parametro de sello de tiempo nulo, vacio", false);
                                objDocumento.firmarConSelloTiempo = "0";
                            }

                            if (objDocumento.firmarConSelloTiempo.Equals("1"))
                            {
                                firmarConTSA = true;
                            }
                            else if (objDocumento.firmarConSelloTiempo.Equals("0"))
                            {
                                firmarConTSA = false;
                            }
                            else
                            {
                                firmarConTSA = false;
                            }

                            log.SetMensajeLog("Recibo si necesito el servidor de tiempo = " + firmarConTSA, false);
                            log.SetMensajeLog("Enviamos a reiniciar la carga del service firma cargarServiceFirma()", false);
                            // Restarts the worker so that a changed firmarConTSA rebuilds
                            // ServiceFirma. The new service is created asynchronously, so the
                            // previous instance is used until DoWork replaces it. If the worker is
                            // still busy, no rebuild starts.
                            cargarServiceFirma();

                            // Validation uses the window's own service, while the parsing above
                            // used the local instance.
                            mensaje = this.serviceParametro.validaParametrosDoc(objDocumento);
                            if (mensaje.Codigo == "OK")
                            {
                                setFirmaParam(objDocumento);
                                log.SetMensajeLog("Se envia orden para abrir el doc pdf: " + objDocumento.Ruta_pdf, false);
                                abrirArchivoPDF(objDocumento.Ruta_pdf);

                                verEnPrimerPlano();
                            }
                            else
                            {
                                log.SetMensajeLog(mensaje.Descripcion, true);
                                serviceApp.verMensaje(mensaje.Descripcion, this, mensaje.Codigo, TipoAlerta.Error);
                            }
                        }
                        
                    }
                    else
                    {
                        log.SetMensajeLog("La app recibio parámetros erroneos, no surte ningún cambio.", true);
                        log.SetMensajeLog("Se recibió un mensaje de otra instancia con parámetros incorrectos.", true);
                    }
                }
                else
                {
                    log.SetMensajeLog("FirmaCYLARIA está ejecutando operación de Firma Masiva.", true);
                }
            }

            // handled is never set and zero is returned for every message, so default processing
            // continues for this message and all others.
            return IntPtr.Zero;
        }

        private void salirSistema()
        {

            log.SetMensajeLog("Saliendo del sistema.", false);
            this.Close();
        }

        /// <summary>
        /// The window handle exists only from this event onward, so the hook is attached here. It
        /// then stays attached for the lifetime of the window.
        /// </summary>
        private void MetroWindow_SourceInitialized(object sender, System.EventArgs e)
        {
            var source = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(source).AddHook(new HwndSourceHook(WndProc));

        }

        /// <summary>
        /// Toolbar shortcut for the configuration entry with id 1, signed through ejecuteFirma.
        /// Signing is refused while the configuration menus have not loaded.
        /// </summary>
        private void btnFirmas_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cargoMenuBaseDatosXml)
                {
                    FirmaBean firmaBean = new FirmaBean();
                    firmaBean = dataConfigurar.getFirmaBean(idFirmaTitular.ToString());
                    firmaBean.firmaTodasLasPaginas = cbTodasPaginas.IsChecked.Value;
                    log.SetMensajeLog("firmaBean.TipoFirma: "+firmaBean.TipoFirma, false);
                    ejecuteFirma(firmaBean);
                }
                else
                {
                    var mensajeError_AP = "Ocurrio un error con el menu del sistema. Comuniquese con soporte técnico.";
                    serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);
                }
            }
            catch (Exception ex)
            {
                var mensajeError_AP = "Error al hacer click en Firmar. ";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
                serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);
            }
        }

        /// <summary>
        /// Toolbar shortcut for the configuration entry with id 3. It follows the same path as
        /// btnFirmas_Click and uses its own error text.
        /// </summary>
        private void btnVistoBueno_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cargoMenuBaseDatosXml)
                {
                    FirmaBean firmaBean = new FirmaBean();
                    firmaBean = dataConfigurar.getFirmaBean(idVistoBueno.ToString());
                    firmaBean.firmaTodasLasPaginas = cbTodasPaginas.IsChecked.Value;
                    log.SetMensajeLog("firmaBean.TipoFirma: " + firmaBean.TipoFirma, false);
                    ejecuteFirma(firmaBean);
                }
                else
                {
                    var mensajeError_AP = "Ocurrio un error con el menu del sistema. Comuniquese con soporte técnico.";
                    serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);
                }

            }
            catch (Exception ex)
            {

                var mensajeError_AP = "Error al hacer click en V°B°. ";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
                serviceApp.verMensaje(mensajeError_AP, this, "Error", TipoAlerta.Error);
            }
        }


        /// <summary>
        /// Routes a request like Firmar_click does, with three differences: it has no advanced
        /// placement branch, it does not record tipoFirmaID, and it does not check the file itself
        /// before handing over, because ejecutarFirma checks the path. In single-file mode, the
        /// numbered-header warning comes before the page-size check.
        /// </summary>
        private void ejecuteFirma(FirmaBean fBean)
        {
            var seEstaPreparadaLaTSL = serviceFirma != null && serviceFirma.tsldoc.activo;
            if (!seEstaPreparadaLaTSL)
            {
                serviceApp.verMensaje("TSL: No se encuentra cargado TSL", this, "Alerta", TipoAlerta.Alerta);
                return;
            }

            if (openCarpetaPdf)
            {
                log.SetMensajeLog("Carpeta PDF abierta, openCarpetaPdf:" + openCarpetaPdf, false);

                List<FilePdfBean> listaFilePDF = serviceFirmaCarpeta.listaFilePdfBean;
                bool estadoDocumentos = false;

                if (cbTodasPaginas.IsChecked == true)
                {
                    estadoDocumentos = validaPaginasDiferentes(listaFilePDF);
                }

                if (estadoDocumentos)
                {
                    return;
                }
                else
                {
                    //se crea la nueva carpeta destino
                    bool crearNewDirectoey = newDirectoryFirma(rutaCarpetaPdf);
                    if (crearNewDirectoey)
                    {
                        log.SetMensajeLog("Procediendo a ejecutarFirmaCarpeta.", false);
                        ejecutarFirmaCarpeta(fBean);
                    }
                }
            }
            else
            {
                if (serviceParametro.firmaMasiva)
                {
                    DatosFirmaBean objDatos = new DatosFirmaBean();
                    ValidarDatos objValidarDatos = new ValidarDatos();

                    log.SetMensajeLog("firmaParam.inTipo: " + firmaParam.inTipo, false);
                    log.SetMensajeLog("firmaBean.TipoFirma: " + fBean.TipoFirma, false);
                    if (firmaParam.inTipo == null)
                    {
                        objDatos.estadoValidacion = true;
                    }
                    else
                    {
                        objDatos = objValidarDatos.validaBeanXml2(fBean, firmaParam, false);
                    }

                    if (!objDatos.estadoValidacion)
                    {
                        serviceApp.verMensaje(objDatos.mensajeValidacion, this, "Información", TipoAlerta.Alerta);
                        return;
                    }
                    log.SetMensajeLog("Se procede a inicial la firma masiva.", false);
                    List<FilePdfBean> listaFilePDF = serviceFirmaMasiva.listaFilePdfBean;

                    if (listaFilePDF.Count != 0)
                    {
                        bool rptaFirmaNumeralTP = false;
                        if (cbTodasPaginas.IsChecked == true)
                        {
                            rptaFirmaNumeralTP = mensajeFirmaNumeralTP(fBean, listaEjecutaParam);
                        }

                        if (rptaFirmaNumeralTP)
                        {
                            return;
                        }
                    }

                    bool estadoDocumentos = false;

                    if (cbTodasPaginas.IsChecked == true)
                    {
                        estadoDocumentos = validaPaginasDiferentes(listaFilePDF);
                    }

                    if (estadoDocumentos)
                    {
                        return;
                    }
                    else
                    {
                        ejecutarFirmaMasiva(fBean);
                    }

                }
                else
                {
                    log.SetMensajeLog("Procediendo a ejecutarFirma.", false);
                    DatosFirmaBean objDatos = new DatosFirmaBean();
                    ValidarDatos objValidarDatos = new ValidarDatos();

                    log.SetMensajeLog("firmaParam.inTipo: " + firmaParam.inTipo, false);
                    log.SetMensajeLog("firmaBean.TipoFirma: " + fBean.TipoFirma, false);
                    if (firmaParam.inTipo == null)
                    {
                        objDatos.estadoValidacion = true;
                    }
                    else
                    {
                        objDatos = objValidarDatos.validaBeanXml2(fBean, firmaParam, false);
                    }



                    if (!objDatos.estadoValidacion)
                    {
                        serviceApp.verMensaje(objDatos.mensajeValidacion, this, "Información", TipoAlerta.Alerta);
                        return;
                    }

                    bool rptaFirmaNumeralTP = false;
                    if (cbTodasPaginas.IsChecked == true)
                    {
                        rptaFirmaNumeralTP = mensajeFirmaNumeralTP(fBean, firmaParam);
                    }

                    if (rptaFirmaNumeralTP)
                    {
                        return;
                    }

                    if (cbTodasPaginas.IsChecked == true)
                    {
                        bool estadoDocumentos = validaPaginasDiferentes(filePathPdf);
                        if (estadoDocumentos)
                        {
                            return;
                        }
                    }

                    ejecutarFirma(fBean);
                }
            }
        }


        /// <summary>
        /// Rebuilds both signature submenus from listaFirmaBean. Existing entries are cleared
        /// through the named fields, and new entries are added through positions 1 and 2 of
        /// menu.Items. Every entry's Tag holds its configuration Id, and clicking it runs
        /// Firmar_click. Any failure is logged and rethrown with its message.
        /// </summary>
        public void refrescarDataMenuItemXMLDB()
        {
            try
            {
                MenuItemFirmas.Items.Clear();
                MenuItemVistoBueno.Items.Clear();

                foreach (FirmaBean item in listaFirmaBean)
                {

                    MenuItem mitem = new MenuItem();
                    MenuItem mFirmas = (MenuItem)menu.Items[1];
                    MenuItem mVistoBueno = (MenuItem)menu.Items[2];

                    var bc = new BrushConverter();
                    // Colours are ARGB hex strings: white text on a dark grey background and
                    // border.
                    mitem.Foreground = (Brush)bc.ConvertFrom("#FFFFFFFF");
                    mitem.Background = (Brush)bc.ConvertFrom("#FF2D2D30");
                    mitem.BorderBrush = (Brush)bc.ConvertFrom("#FF2D2D30");

                    mitem.Tag = item.Id;
                    mitem.Header = item.NameMenuItem;
                    mitem.Click += new RoutedEventHandler(Firmar_click);

                    // FIRMA_NUM, FIRMA_BASICO, FIRMA_AVA and FIRMA_REC go under the signatures
                    // menu, and VB_FIRMA and VB_AVA go under the approvals menu. An entry of any
                    // other type is created but added to neither menu.
                    if (item.TipoFirma == "FIRMA_NUM"
                        || item.TipoFirma == "FIRMA_BASICO"
                        || item.TipoFirma == "FIRMA_AVA"
                       || item.TipoFirma == "FIRMA_REC")
                    {
                        mFirmas.Items.Add(mitem);
                    }

                    if (item.TipoFirma == "VB_FIRMA"
                        || item.TipoFirma == "VB_AVA")
                    {
                        mVistoBueno.Items.Add(mitem);
                    }
                }


            }
            catch (Exception ex)
            {
                var mensajeError = "Error al refrescarDataMenuItemXmlDB. ";
                log.SetMensajeLog(mensajeError + ex.Message, true);
                throw new Exception(mensajeError + ex.Message);
            }


        }

        /// <summary>
        /// Callback from the configuration window. The list it receives is cast, but the reload
        /// then reads the configuration again through cargarXmlDB and restarts the worker. The cast
        /// is outside the try block, so an argument of another type throws to the caller.
        /// </summary>
        private void recibiendoInfoUdpFirmaXml(Object sender)
        {
            List<FirmaBean> objLista = new List<FirmaBean>();
            objLista = (List<FirmaBean>)sender;
            try
            {
                cargarXmlDB();
                cargarServiceFirma();
            }
            catch (Exception ex)
            {
                log.SetMensajeLog("Error.recibiendoInfoUdpFirmaXml, posiblemente la base de datos xml esta corrupta." + ex.Message, true);
            }
        }

        /// <summary>
        /// Ends folder mode, closes the displayed PDF and leaves batch mode. Signing then falls
        /// back to the single-document path until something new is opened.
        /// </summary>
        private void MenuItem_CerrarPDF(object sender, RoutedEventArgs e)
        {
            try
            {
                cerrarCarpetaPDF();
                cerrarPDF();
                serviceParametro.firmaMasiva = false;
            }
            catch (Exception ex)
            {
                log.SetMensajeLog(ex.Message, true);
            }

        }

        /// <summary>
        /// Clears the folder path and the open flag, and writes the SelectedPath of a newly
        /// created, unshown folder dialog to the status bar. The PDF list is collapsed in every
        /// case, including when it was showing batch documents.
        /// </summary>
        public void cerrarCarpetaPDF()
        {
            if (openCarpetaPdf)
            {
                if (rutaCarpetaPdf != null)
                {
                    rutaCarpetaPdf = null;                                                
                    System.Windows.Forms.FolderBrowserDialog dialogoCarpeta = new System.Windows.Forms.FolderBrowserDialog();
                    StatusBarItemPDF.Content = dialogoCarpeta.SelectedPath;

                }
                openCarpetaPdf = false;
            }
            lvListaPdf.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Does nothing when no file path is set. Otherwise it releases the viewer, hides the host,
        /// clears the status bar, hides the zoom controls and resets the fit toggle.
        /// </summary>
        private void cerrarPDF()
        {
            if (filePathPdf != null)
            {
                filePathPdf = null;
                if (pdfViewer != null)
                {
                    pdfViewer.cerrarPDF();
                    pdfViewer.Dispose();
                    pdfViewer = null;
                }
                WinFormHostVisorPDF.Visibility = Visibility.Collapsed;
                StatusBarItemPDF.Content = ("");
                mostrarOcultarOpcionesPDF(false);
                fitPage = true;
            }

        }

        /// <summary>
        /// Shows the TSL entries held by the current ServiceFirma. A null service throws, and the
        /// exception is only logged.
        /// </summary>
        private void MenuItem_ListaTSL(object sender, RoutedEventArgs e)
        {
            try
            {
                TslXml tsldoc = serviceFirma.tsldoc;
                wpfTsl = new WpfTsl(tsldoc);
                wpfTsl.Owner = this;
                wpfTsl.ShowDialog();
            }
            catch (Exception ex)
            {
                log.SetMensajeLog("Error al cargar la lista de TSL. " + ex.Message, true);
            }


        }

        /// <summary>
        /// Opens the verification window for the displayed file with the TSL path from
        /// ServiceFirma. File.Exists returns false for a null path, so having no document gives the
        /// information alert. The catch block chooses its message by checking the same conditions
        /// again: no service, no TSL path, or any other failure.
        /// </summary>
        private void MenuItem_VerificarFirmas(object sender, RoutedEventArgs e)
        {            
            try
            {
                if (File.Exists(filePathPdf))
                {
                    log.SetMensajeLog("Inicio de verificación de firmas.", false);
                    if(serviceFirma == null)
                    {
                        log.SetMensajeLog("Service firma null", true);
                        throw new Exception("service firma null");
                    }
                    if (serviceFirma.rutaTSL==null)
                    {
                        log.SetMensajeLog("error ruta tsl null", true);
                        throw new Exception("error ruta tsl null");
                    }

                    var rutaTsl = serviceFirma.rutaTSL;//obtenemos rutaTSL

                    if(!string.IsNullOrEmpty(rutaTsl))
                    {
                        WpfVerificarFirma ventanaVerificarFirmas = new WpfVerificarFirma(filePathPdf, rutaTsl);
                        ventanaVerificarFirmas.Owner = this;
                        ventanaVerificarFirmas.ShowDialog();
                        log.SetMensajeLog("Fin de verificación de firmas", false);
                    }
                    else
                    {
                        log.SetMensajeLog("No se encuentra la ruta tsl", true);
                        throw new Exception("No se encuentra la ruta tsl.");
                    }
                }
                else
                {
                    serviceApp.verMensaje("No existe documento pdf.", this, "Información", TipoAlerta.Alerta);
                }
            }
            catch(Exception ex)
            {
                log.SetMensajeLog(ex.Message, true);
                if(serviceFirma ==null)
                {
                    serviceApp.verMensaje("Error comuníquese con soporte técnico.", this, "Error", TipoAlerta.Error);
                }
                else if(serviceFirma.rutaTSL == null)
                {
                    serviceApp.verMensaje("No se encuentra la ruta TSL", this, "Error", TipoAlerta.Error);
                }
                else
                {
                    serviceApp.verMensaje("Error para verificación de firmas.", this, "Error", TipoAlerta.Error);
                }
            }
            
        }

        /// <summary>
        /// Copies the displayed file to a path chosen by the user. An existing target is
        /// overwritten. A target without the PDF extension is ignored without any message. Copying
        /// a file onto itself makes File.Copy throw, and the exception text is shown.
        /// </summary>
        private void MenuItem_GuardarComo(object sender, RoutedEventArgs e)
        {
            if (filePathPdf != null)
            {  
                if (File.Exists(filePathPdf))
                {
                    Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                    sfd.Filter = "Archivo PDF|*.pdf";
                    sfd.Title = "Guardar PDF";
                    var rpta = sfd.ShowDialog(this);
                    try
                    {
                        if (rpta == true && sfd.FileName != "")
                        {
                            string text = sfd.FileName;
                            if (serviceApp.tieneExtencionPDF(text))
                            {
                                if (File.Exists(text))
                                {
                                    File.Copy(filePathPdf, text, true);
                                }
                                else
                                {
                                    File.Copy(filePathPdf, text);
                                }
                                
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
                        log.SetMensajeLog(ex.Message, false);
                    }
                }
                else
                {
                    serviceApp.verMensaje("No existe documento pdf.", this, "Información", TipoAlerta.Alerta);
                }
            }
        }

        /// <summary>
        /// Accepts only a drop of exactly one item. firmaParam is reset to a basic signature before
        /// the open is attempted, and the file is opened with alerts enabled. Data that is not a
        /// file list gives a null array, and the exception that follows is shown as an alert.
        /// </summary>
        private void WindowFirma_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                var data = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];

                if (data.Length == 1)
                {
                    string dataFileTxt = data[0].ToString();
                    firmaParam = new EjecutaParam { rutaPdf = dataFileTxt, inTipo = "0" };
                    abrirArchivoPDF(dataFileTxt,true);                   

                }

            }
            catch (Exception ex)
            {
                serviceApp.verMensaje(ex.Message, this, "Alerta", TipoAlerta.Alerta);
                log.SetMensajeLog(ex.Message, false);
            }


        }

        /// <summary>
        /// Shows WpfEstado with the TSL and configuration error flags. While the worker is running,
        /// those flags are not final yet, so only an alert is shown.
        /// </summary>
        private void btnClick_estado(object sender, RoutedEventArgs e)
        {
           
            try
            {
                if (bw.IsBusy)
                {
                    serviceApp.verMensaje("La verificación esta en ejecución.", this, "Alerta", TipoAlerta.Alerta);
                }
                else
                {
                    WpfEstado ventanEstado = new WpfEstado(errorTsl, errorDataConfigurar);
                    ventanEstado.Owner = this;
                    ventanEstado.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
                log.SetMensajeLog(ex.Message, true);
            }

        }

        /// <summary>
        /// Starts the clock and then sets the zoom controls from the launch parameters: visible
        /// only when parameters exist and pass parametrosCorrectos. Any exception hides them.
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            
            verInfoCYLARIA();

            try
            {
                if (serviceParametro.tieneParametros())
                {
                    if (serviceParametro.parametrosCorrectos())
                    {
                        mostrarOcultarOpcionesPDF(true);
                    }
                    else
                    {
                        mostrarOcultarOpcionesPDF(false);
                    }
                }
                else
                {
                    mostrarOcultarOpcionesPDF(false);
                }  
            }
            catch
            {
                mostrarOcultarOpcionesPDF(false);
            }
        }

        /// <summary>
        /// Shows the logo converted to a WPF image, with the source bitmap disposed afterwards.
        /// Time and date go to two labels. The DispatcherTimer constructor that takes a callback
        /// starts the timer at once, and it refreshes both labels every second. The month
        /// abbreviation follows the current culture.
        /// </summary>
        private void verInfoCYLARIA()
        {
            System.Drawing.Bitmap imgFirmaCYLARIA = Properties.Resources.Cylaria5;
            ConvertirImagen objConvertirImagen = new ConvertirImagen();
            imaCylaria.Source = objConvertirImagen.BipmapToBitmapImage(imgFirmaCYLARIA);
            imgFirmaCYLARIA.Dispose();
            // DateTime.Now already returns local time, so ToLocalTime leaves the value unchanged.
            txtHora.Text = DateTime.Now.ToLocalTime().ToString("HH:mm");
            txtFecha.Text = DateTime.Now.ToLocalTime().ToString("dd MMM, yyyy");

            DispatcherTimer timer;

            timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, delegate
            {
                txtHora.Text = DateTime.Now.ToLocalTime().ToString("HH:mm");
                txtFecha.Text = DateTime.Now.ToLocalTime().ToString("dd MMM, yyyy");
            }, this.Dispatcher);
        }

        private bool cumpleRequisitosSistema()
        {
            bool existe = false;
            try
            {
                existe = serviceApp.verificaSiAdobeReaderEstaInstalado();


            }
            catch (Exception ex)
            {
                log.SetMensajeLog(ex.Message, false);
                serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
            }
            return existe;
        }

        private void verAlertaAcrobat()
        {

            try
            {
                string mensaje = "Adobe Acrobat Reader no está instalado.";
                serviceApp.verMensaje(mensaje, this, "Error", TipoAlerta.Error);
            }
            catch (Exception ex)
            {
                log.SetMensajeLog(ex.Message, false);
                serviceApp.verMensaje(ex.Message, this, "Error", TipoAlerta.Error);
            }

        }

        /// <summary>
        /// Opens the hovered top-level submenu by matching the control's Name. Menu items with
        /// other names are ignored.
        /// </summary>
        private void MenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            string result = menu.Name;

            switch (result)
            {
                case "MenuItemArchivo":
                    MenuItemArchivo.IsSubmenuOpen = true;
                    break;
                case "MenuItemFirmas":
                    MenuItemFirmas.IsSubmenuOpen = true;
                    break;
                case "MenuItemVistoBueno":
                    MenuItemVistoBueno.IsSubmenuOpen = true;
                    break;
            }

        }

        /// <summary>
        /// Closes the submenu on mouse leave and also makes that item unfocusable.
        /// </summary>
        private void MenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            string result = menu.Name;

            switch (result)
            {
                case "MenuItemArchivo":

                    MenuItemArchivo.IsSubmenuOpen = false;
                    MenuItemArchivo.Focusable = false;
                    break;
                case "MenuItemFirmas":

                    MenuItemFirmas.IsSubmenuOpen = false;
                    MenuItemFirmas.Focusable = false;
                    break;
                case "MenuItemVistoBueno":
                    MenuItemVistoBueno.IsSubmenuOpen = false;
                    MenuItemVistoBueno.Focusable = false;
                    break;
            }
        }

        /// <summary>
        /// Opens a whole folder for signing. The service is recreated before the dialog appears. On
        /// OK, the displayed PDF is closed, firmaParam becomes a basic signature, batch mode is
        /// left, and openCarpetaPdf is set before abrirCarpetaPDF runs. The batch document list is
        /// emptied. File or folder errors close folder mode again, and success shows the path and
        /// the list.
        /// </summary>
        public void MenuItem_AbrirCarpetaPDF(object sender, RoutedEventArgs e)
        {
            serviceFirmaCarpeta = new ServiceFirmaCarpeta(this.dataConfigurar);
            try
            {
                log.SetMensajeLog("Se lanza el diálogo de abrir Carpeta PDF", false);

                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.Description = "Seleccione una carpeta solo con archivos de formato PDF para proceder a firmar digitalmente.";
                dlg.ShowNewFolderButton = true;

                MensajeBean mensaje = new MensajeBean();
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    cerrarPDF();

                    rutaCarpetaPdf = dlg.SelectedPath;
                    firmaParam = new EjecutaParam { inTipo = "0" };
                    serviceParametro.firmaMasiva = false;
                    openCarpetaPdf = true;
                    mensaje = serviceFirmaCarpeta.abrirCarpetaPDF(this.rutaCarpetaPdf, this);
                    listaPDocBeanMasivo.Clear();
                    if (mensaje.Tipo == TipoMensaje.FileError || mensaje.Tipo == TipoMensaje.CarpetaError)
                    {
                        cerrarCarpetaPDF();
                        serviceApp.verMensaje(mensaje.Descripcion, this.Owner, "Error", TipoAlerta.Error);
                    }
                    else if (mensaje.Tipo == TipoMensaje.CarpetaOk)
                    {
                        StatusBarItemPDF.Content = rutaCarpetaPdf;
                        lvListaPdf.Visibility = Visibility.Visible;
                    }

                }
            }
            catch (Exception ex)
            {
                string mensajeError = "Error al abrir carpeta Pdf. ";
                log.SetMensajeLog(mensajeError + ex.Message, true);
                serviceApp.verMensaje(mensajeError, this, "Error", TipoAlerta.Error);
            }

        }

        /// <summary>
        /// Opens a folder through serviceFirmaCarpeta. It needs that service to have been created
        /// by MenuItem_AbrirCarpetaPDF.
        /// </summary>
        public void firmaMasivaParametro(string rutaCarpetaPdf)
        {
            MensajeBean mensaje = new MensajeBean();
            mensaje = serviceFirmaCarpeta.abrirCarpetaPDF(rutaCarpetaPdf, this);

        }

        private void onClickAcercar(object sender, RoutedEventArgs e)
        {
            try
            {
                // Zoom requires a displayed, existing file. Exceptions are logged without any
                // message to the user. The same rule applies to onClickAlejar and onClickAjustar.
                if (filePathPdf != null && File.Exists(filePathPdf))
                {
                    pdfViewer.zoomIn();
                }
                else
                {
                    serviceApp.verMensaje("No existe documento pdf.", this, "Información", TipoAlerta.Alerta);
                }
            }
            catch (Exception ex)
            {
                string mensajeError_AP = "Error al acercar el documento";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
            }
        }

        private void onClickAlejar(object sender, RoutedEventArgs e)
        {
            try
            {
                if (filePathPdf != null && File.Exists(filePathPdf))
                {
                    pdfViewer.zoomOut();
                }
                else
                {
                    serviceApp.verMensaje("No existe documento pdf.", this, "Información", TipoAlerta.Alerta);
                }
            }
            catch (Exception ex)
            {
                string mensajeError_AP = "Error al alejar el documento";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
            }
        }

        /// <summary>
        /// Alternates between fitting the height and fitting the width. fitPage is true after every
        /// open, so the first click after opening fits the height.
        /// </summary>
        private void onClickAjustar(object sender, RoutedEventArgs e)
        {
            try
            {
                if (filePathPdf != null && File.Exists(filePathPdf))
                {
                    if (fitPage)
                    {
                        fitPage = false;
                        pdfViewer.zoomModeFitHeight();
                    }
                    else
                    {
                        fitPage = true;
                        pdfViewer.zoomModeFitWidth();
                    }
                }
                else
                {
                    serviceApp.verMensaje("No existe documento pdf.", this, "Información", TipoAlerta.Alerta);
                }
            }
            catch (Exception ex)
            {
                string mensajeError_AP = "Error al ajustar el documento";
                log.SetMensajeLog(mensajeError_AP + ex.Message, true);
            }
        }

        //lista listaPDocBeanMasivo para abrir archivos
        private void lvListaPdf_MouseDoubleClick(object sender, EventArgs e)
        {

            // Needs a non-empty batch list and a selected row. The loop picks the entry whose
            // position equals the selected index; for example, index 2 gives the third document.
            // If the index is past the end of the list, the path stays empty when it reaches the
            // viewer.
            if (listaPDocBeanMasivo.Count != 0 && lvListaPdf.SelectedIndex >= 0)
            {
                VisorPdf objVisorPdf = new VisorPdf();
                int vSelectedIndex = lvListaPdf.SelectedIndex;
                string vValue = string.Concat(lvListaPdf.SelectedValue);

                string rutaArchivo = "";
                int escuenta = 0;
                foreach (DocumentoBE item in listaPDocBeanMasivo)
                {
                    if (escuenta == vSelectedIndex)
                    {
                        rutaArchivo = item.Ruta_pdf;
                    }
                    escuenta = escuenta + 1;
                }

                objVisorPdf.verPdf(rutaArchivo);
                objVisorPdf.ShowDialog();
            }


        }

        /// <summary>
        /// Returns true when signing must be aborted. Checking stops at the first missing file,
        /// which shows an alert and aborts, or at the first file whose obtenerPaginasDiferentes(1)
        /// result is non-empty. That result is stored on the bean, and the user is then asked to
        /// confirm. Only a cancel aborts. An empty list returns false.
        /// </summary>
        private bool validaPaginasDiferentes(List<FilePdfBean> listaFilePDF)
        {
            bool estadoPaginas = true;
            bool estadoDocumentos = false;
           
            for(int iFile = 0; iFile < listaFilePDF.Count; iFile++)
            {
                if (File.Exists(listaFilePDF[iFile].rutaFilePdf))
                {
                    int numeroPagina = 1;
                    ServicePdf objServicePdf = new ServicePdf(listaFilePDF[iFile].rutaFilePdf);
                    ArrayList listaIndicePdfWidth = objServicePdf.obtenerPaginasDiferentes(numeroPagina);
                    listaFilePDF[iFile].paginasDiferentes = listaIndicePdfWidth;
                    if (listaIndicePdfWidth.Count > 0)
                    {
                        estadoPaginas = false;
                        break;
                    }
                }
                else
                {
                    estadoDocumentos = true;
                    serviceApp.verMensaje("No existe alguno de los documentos PDFs seleccionados.", this, "Información", TipoAlerta.Alerta);

                    return estadoDocumentos;
                }                               
            }

            if (estadoPaginas == false)
            {
                string mensajeError = "Existen páginas de diferente tamaño o características en alguno de los documentos. Posiblemente requiera configuración adicional en otros visores de PDF para ver la representación de la firma en algunas páginas. ¿Desea continuar con la firma en todas las páginas?";
                MensajePaginasDiferentes objWpfMensajeConfirm = new MensajePaginasDiferentes(mensajeError, "Confirmación de la Firma Digital en todas las páginas");
                objWpfMensajeConfirm.ShowDialog();

                if (objWpfMensajeConfirm.confirmRpta4 == ConfirmRpta4.cancelar)
                {
                    estadoDocumentos = true;
                    return estadoDocumentos;
                }          
            }

            return estadoDocumentos;
        }

        /// <summary>
        /// Single-file version of the same check. A missing file alerts and aborts. Pages that
        /// differ lead to a confirmation, and only a cancel returns true.
        /// </summary>
        private bool validaPaginasDiferentes(string filePDF)
        {
            bool estadoPaginas = true;
            bool estadoDocumentos = false;
            if (File.Exists(filePDF))
            {
                int numeroPagina = 1;
                ServicePdf objServicePdf = new ServicePdf(filePDF);
                ArrayList listaIndicePdfWidth = objServicePdf.obtenerPaginasDiferentes(numeroPagina);
                if (listaIndicePdfWidth.Count > 0)
                {
                    estadoPaginas = false;
                }
            }
            else
            {
                estadoDocumentos = true;
                serviceApp.verMensaje("No existe el documento PDF seleccionado.", this, "Información", TipoAlerta.Alerta);
                return estadoDocumentos;
            }

            if (estadoPaginas == false)
            {
                string mensajeError = "Existen páginas de diferente tamaño o características en el documento. Posiblemente requiera configuración adicional en otros visores de PDF para ver la representación de la firma en algunas páginas. ¿Desea continuar con la firma en todas las páginas?";
                MensajePaginasDiferentes objWpfMensajeConfirm = new MensajePaginasDiferentes(mensajeError, "Confirmación de la Firma Digital en todas las páginas");
                objWpfMensajeConfirm.ShowDialog();

                if (objWpfMensajeConfirm.confirmRpta4 == ConfirmRpta4.cancelar)
                {
                    estadoDocumentos = true;
                    return estadoDocumentos;
                }
            }

            return estadoDocumentos;
        }

        /// <summary>
        /// Warns that the visible signature will overwrite page headers from page 2 onward. The
        /// warning appears only when all four conditions hold: more than one page, type FIRMA_NUM,
        /// a document number, and inNumerar other than "N". For example, a 3-page file with number
        /// "123" and inNumerar "S" asks. A cancel returns true, which aborts the signing. The
        /// parameter hides the firmaParam field.
        /// </summary>
        private bool mensajeFirmaNumeralTP(FirmaBean firmaBean, EjecutaParam firmaParam)
        {
            bool estado = false;
            ServicePdf servicePdf = new ServicePdf(firmaParam.rutaPdf);

            if(servicePdf.obtenerNumeroPaginas() > 1 && firmaBean.TipoFirma == "FIRMA_NUM" && firmaParam.numeroDoc != null && firmaParam.inNumerar != "N")
            {
                string mensajeError = "La representación visual de la firma sobrescribirá las cabeceras de la página 2 en adelante,  se recomienda verificar el espacio libre de dichas cabeceras. ¿Desea continuar con la firma en todas las páginas?";
                MensajeFirmaNumTodasLasPaginas objWpfMensajeConfirm = new MensajeFirmaNumTodasLasPaginas(mensajeError, "Confirmación de la Firma Digital en todas las páginas");
                objWpfMensajeConfirm.ShowDialog();

                if (objWpfMensajeConfirm.confirmRpta3 == ConfirmRpta3.cancelar)
                {
                    estado = true;
                    return estado;
                }
            }

            return estado;
        }

        /// <summary>
        /// Batch version of the header warning. It applies only to FIRMA_NUM, stops at the first
        /// entry that has more than one page, a number and inNumerar other than "N", and then asks
        /// once for the whole batch. A cancel returns true.
        /// </summary>
        private bool mensajeFirmaNumeralTP(FirmaBean firmaBean, List<EjecutaParam> listaEjecutaParam)
        {
            bool estado = false;
            bool tieneNumeral = false;

            if(firmaBean.TipoFirma == "FIRMA_NUM")
            { 
                for (int ieParam = 0; ieParam < listaEjecutaParam.Count; ieParam++)
                {
                    ServicePdf servicePdf = new ServicePdf(listaEjecutaParam[ieParam].rutaPdf);

                    if (servicePdf.obtenerNumeroPaginas() > 1 && listaEjecutaParam[ieParam].numeroDoc != null && listaEjecutaParam[ieParam].inNumerar != "N")
                    {
                        tieneNumeral = true;
                        break;
                    }
                }

                if (tieneNumeral)
                {
                    string mensajeError = "La representación visual de la firma sobrescribirá las cabeceras de la página 2 en adelante,  se recomienda verificar el espacio libre de dichas cabeceras. ¿Desea continuar con la firma en todas las páginas?";
                    MensajeFirmaNumTodasLasPaginas objWpfMensajeConfirm = new MensajeFirmaNumTodasLasPaginas(mensajeError, "Confirmación de la Firma Digital en todas las páginas");
                    objWpfMensajeConfirm.ShowDialog();

                    if (objWpfMensajeConfirm.confirmRpta3 == ConfirmRpta3.cancelar)
                    {
                        estado = true;
                        return estado;
                    }
                }
            }

            return estado;
        }

        /// <summary>
        /// Lets other components switch batch mode on or off. The next signing request reads the
        /// new value.
        /// </summary>
        public void setFirmaMasiva(bool estado)
        {
            serviceParametro.firmaMasiva = estado;
        }
    }
}
