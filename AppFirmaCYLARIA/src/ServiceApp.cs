using iTextSharp.text.pdf;
using LogUtil;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using AppFirmaCYLARIA.Properties;

namespace AppFirmaCYLARIA
{
    public class ServiceApp
    {
        public Log log = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

        public string NOMBRE_PROCESO
        {
            get
            {
                string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                #if DEBUG
                processName = Resources.NOMBRE_PROCESO;
                #endif

                return processName;
            }
        }

        public bool ejecutoSoftFirmaPrimeraVez()
        {
            Process[] localByName = Process.GetProcessesByName(NOMBRE_PROCESO);
            if (localByName.Length == 1) { return true; }            
            return false;

        }

        public bool estaInstaladoAcrobatDC = false;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool IsWindowVisible(IntPtr hwnd);

        public virtual bool IsFileinUse(FileInfo file)
        {
            FileStream fs = null;
            try
            {
                fs = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException ex)
            {
                return true;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return false;
        }

        public int getNumeroProcesosFirmaCylaria()
        {
            int nroProcess = 0;
            try
            {
                Process[] localByName = Process.GetProcessesByName(NOMBRE_PROCESO);
                nroProcess = localByName.Length;
            }
            catch (Exception ee)
            {
                log.SetMensajeLog("Error al obtener el número de processo en firma CYLARIA.",true);
                log.SetMensajeLog(ee.Message,true);
            }
            return nroProcess;
        }

        public void terminarOtrosFirmaCylaria()
        {
            try
            {
                int currentProcIdThi = System.Diagnostics.Process.GetCurrentProcess().Id;
                Process[] localByName = Process.GetProcessesByName(NOMBRE_PROCESO);
                foreach (Process p in localByName)
                {
                    if (currentProcIdThi != p.Id) {
                        p.Kill();
                    }
                }
            }
            catch (Exception ee)
            {
                log.SetMensajeLog("Error al terminar los demás procesos de firma cylaria.", true);
                log.SetMensajeLog(ee.Message, true);
            }
        }

        public void limpiarTempFiles()
        {
            try
            {
                ServiceUtils service = new ServiceUtils();
                string path = service.userFolderPathTemp;
                foreach (string file in System.IO.Directory.GetFiles(path))
                {
                    try
                    {
                        File.Delete(file); //will produce an exception if deletion fails
                    }
                    catch
                    {
                        log.SetMensajeLog("Can't Delete File", false);
                    }
                }
            }
            catch (Exception ex)
            {
                log.SetMensajeLog("No se pudo eliminar un temporal. No hacer nada . esperar para la proxima vez."+ex.Message,true);
            }
        }

        public void matarEsteProceso()
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        public bool tieneExtencionPDF(string fileName)
        {
            bool IsOk = false;
            string patternPdf = @"^(.*)(\.(p|P)(d|D)(f|F))$";
            System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(patternPdf);
            bool matchPdf = rg.IsMatch(fileName);
            if (matchPdf == true)
            {
                IsOk = true;
            }
            else
            {
                IsOk = false;
            }
            return IsOk;
        }

        public bool esUnArchivoPDF(String file)
        {
            bool IsOk = false;
            try
            {
                PdfReader readerTest = new PdfReader(file);
                readerTest.Close();
                IsOk = true;
            }
            catch
            {
                IsOk = false;
            }
            return IsOk;
        }

        public int getCurrentProcessID()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;            
        }

        public bool laVentanaEstaVisible()
        {
            bool IsOk = false;
            try
            {
                int currentProcIdThi = System.Diagnostics.Process.GetCurrentProcess().Id;

                Process[] localByName = Process.GetProcessesByName(NOMBRE_PROCESO);
                
                log.SetMensajeLog("Solo evaluamos al proceso que es diferente al actual id= "+currentProcIdThi.ToString(), false);

                foreach (Process p in localByName)
                {
                    log.SetMensajeLog("Evaluamos proceso id=" + p.Id.ToString(), false);
                    if (currentProcIdThi != p.Id)
                    {
                        IntPtr pFoundWindow = p.MainWindowHandle;
                        bool pIsVisivle = IsWindowVisible(pFoundWindow);
                        log.SetMensajeLog("Es visible el Proceso id= " + p.Id.ToString() + " Resultado: "+ pIsVisivle.ToString(), false);

                        if (pIsVisivle)
                        {
                            IsOk = true;
                        }
                        else {
                            IsOk = false;
                        }                    
                    }                    
                }
                log.SetMensajeLog("Resultado de visibilidad de los procesos", false);
            }
            catch (Exception ee)
            {
                log.SetMensajeLog("Error inesperado en laVentanaEstaVisible. " + ee.Message, true);
                throw new Exception("Error inesperado al ejecutar la aplicación. "+ee.Message);
            }
            return IsOk;
        }

        /// <summary>
        /// Función que verifica si Acrobat Reader está instalado
        /// comparando con las keys del registro en HKEY_LOCAL_MACHINE
        /// </summary>
        /// <returns>Verdadero si sí está Instalado, false en otro caso</returns>
        internal bool verificaSiAdobeReaderEstaInstalado()
        {
            bool isInstalled = false;
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey adobe = localMachine.OpenSubKey("Software").OpenSubKey("Adobe");
                if (adobe == null)
                {
                    RegistryKey policie = localMachine.OpenSubKey("Software").OpenSubKey("Policies");
                    if (policie == null)
                    {
                        return isInstalled;
                    }
                    adobe = policie.OpenSubKey("Adobe");                    
                }
                if (adobe != null)
                {
                    RegistryKey reader = adobe.OpenSubKey("Acrobat Reader");
                    if (reader != null)
                    {
                        string[] subkeys = reader.GetSubKeyNames();
                        foreach (string acrobatReaderVersion in subkeys)
                        {
                            log.SetMensajeLog("Las siguientes versiones de Acrobar Reader están instaladas: " + acrobatReaderVersion, false);
                            isInstalled = true;

                        if (acrobatReaderVersion.Contains("DC"))
                        {
                            estaInstaladoAcrobatDC = true;
                        }
                    }
                    }
                }
            }
            catch (Exception e)
            {
                log.SetMensajeLog("Error al verificaSiAdobeReaderEstaInstalado. " + e.Message, true);
                isInstalled = false;
            }
            return isInstalled;
        }

        public void verMensaje(string mensaje, Window owner = null, string Titulo = "Alerta",TipoAlerta tipoAlerta = TipoAlerta.Normal)
        {
            try
            {
                if (tipoAlerta == TipoAlerta.Error)
                {
                    log.SetMensajeLog(mensaje, true);
                }
                else {
                    log.SetMensajeLog(mensaje, false);
                }                

                WpfMensaje window = new WpfMensaje(mensaje,Titulo,tipoAlerta);
                if (owner != null)
                {
                    window.Owner = owner;
                    window.Topmost = true;
                }               
                window.ShowDialog();
                
            }
            catch (Exception ex)
            {
                log.SetMensajeLog(ex.Message,false);
                System.Windows.MessageBox.Show(ex.Message);                
            }
        }

        
    }
}
