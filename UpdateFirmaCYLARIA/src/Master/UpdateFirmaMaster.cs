using Ionic.Zip;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using UpdateFirmaCYLARIA.Model;

namespace UpdateFirmaCYLARIA.Master
{
    /// <summary>
    /// Contiene el conjunto de reglas necesarias que se llamaran de la ventana create/modify AplicationFirma para actualizar el Software de firma.
    /// </summary>
    class UpdateFirmaMaster
    {
        #region atributos
        /// <summary>
        /// bean que contiene informacion de configuración parámetros de actualización en una unica variable
        /// </summary>
        public UpdateFirmaBean updateFirmaBean;

        /// <summary>
        /// bean que contiene los valores de windows del CURRENT_USER Y LOCAL_MACHINE
        /// </summary>
        public RegWindowsBean regWinBean;

        /// <summary>
        /// información de las versiones del servidor
        /// </summary>
        public VersionFirmaBean versionFirmaBean;

        /// <summary>
        /// colección de log para llenar el log de la ventana
        /// </summary>
        public List<LogBean> logList;

        /// <summary>
        /// estado de reporte del proceso de actualización para que se ejecute de manera silenciosa.
        /// </summary>
        public bool actualizacionModoSilencioso = false; 

        /// <summary>
        /// Must be assigned before any method that reports progress runs, since enviarMensaje
        /// invokes it without a null check.
        /// </summary>
        public PassMensaje passMensaje;
        #endregion

        #region metodos
        /// <summary>
        /// Crea una instancia de la master de actualización
        /// </summary>
        public UpdateFirmaMaster()
        {
            regWinBean = new RegWindowsBean();
            updateFirmaBean = new UpdateFirmaBean();
            versionFirmaBean = new VersionFirmaBean();
            logList = new List<LogBean>();
            string ruta_configuracion_local_user = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // The configuration folder is built from the user profile, so every Windows user gets
            // a separate copy.
            updateFirmaBean.RUTA_CARPETA_CONFIGURACION = ruta_configuracion_local_user+@"\.firmaCYLARIA";
        }

        /// <summary>
        /// Metodo que delega hacia el delegado passMensaje la capacidad de mostrar un mensaje en la IU de manera sincronizada, ademas da formato al mensaje.
        /// </summary>
        /// <param name="mensaje"> El mensaje que se mostrara en el iu de ventana</param>
        /// <param name="esError">Indica si el mensaje es de error</param>
        private void enviarMensaje(String mensaje, bool esError = false)
        {
            // The timestamp is appended after the text, so "OK" becomes "OK 14:05:09 03-02-2021.".
            String timeStamp = DateTime.Now.ToString(" HH:mm:ss dd-MM-yyyy.");
            mensaje += timeStamp;
            LogBean logBean = new LogBean();
            logBean.mensaje = mensaje;
            logBean.esError = esError;
            passMensaje(logBean);
        }


        /// <summary>
        /// verifica que exista o pueda crearse las carpetas mas importantes para el programa de actualización, almacena información en variables de la clase master de actualización.
        /// 
        /// Mis suposiciones son que el directorio del usuario ya existe por el perfil del windows para logearse
        /// </summary>
        /// <returns>true </returns>
        public bool crearOcorregirArchivosDeConfiguracion()
        {
            bool dioResultados = false;

            this.enviarMensaje("Corrigiendo archivos y registros de configuración del usuario.");
            //si no existe el registro de windows
            if (!this.existeRegistroConfiguracionWindows())
            {
                //se escribe los registros de windows de la configuración
                if (this.escribirRegistroConfiguracion())
                {
                    //si no existen las carpetas de configuracion y regitro se crean las que falten
                    if (!this.existeCarpetaConfiguracionYActualizacion())
                    {
                        if (this.crearCarpetaConfiguracionYActualizacion())
                        {
                            dioResultados = true;
                        }
                        else
                        {
                            dioResultados = false;
                        }

                    }
                    else
                    {
                        dioResultados = true;
                    }
                }
                else
                {
                    dioResultados = false;
                }
            }
            else
            {
                //si no existen las carpetas de configuracion y regitro se crean las que falten
                if (!this.existeCarpetaConfiguracionYActualizacion())
                {
                    if (this.crearCarpetaConfiguracionYActualizacion())
                    {
                        dioResultados = true;
                    }
                    else
                    {
                        dioResultados = false;
                    }
                }
                else
                {
                    dioResultados = true;
                }
            }

            if (dioResultados)
            {
                enviarMensaje("Archivos y registros de configuración del usuario OK.");
            }
            else
            {
                enviarMensaje("Error en la configuración del usuario.", true);
            }

            return dioResultados;
        }

        /// <summary>
        /// Comprueba la existencia de las carpetas de configuración y actualización
        /// </summary>
        /// <returns></returns>
        private bool existeCarpetaConfiguracionYActualizacion()
        {
            bool dioResultados = false;

            //si existen carpetas de configuración y actualizacion
            if (Directory.Exists(this.updateFirmaBean.RUTA_CARPETA_CONFIGURACION) && Directory.Exists(this.updateFirmaBean.RUTA_CARPETA_ACTUALIZACION))
            {
                dioResultados = true;
                enviarMensaje("Existe carpeta de configuración y actualización");
            }
            else
            {
                dioResultados = false;
                enviarMensaje("No existe carpeta de configuración o actualización");
            }

            return dioResultados;
        }

        /// <summary>
        /// Lee las rutas existentes del registro de windows LOCAL_MACHINE y verifica si existen los registros de Windows de configuración
        /// </summary>
        /// <returns>si existen los valores confiruracion de windows</returns>
        private bool existeRegistroConfiguracionWindows()
        {
            Boolean resultado = false;

            try
            {
                // This call also fills RUTA_CARPETA_INSTALACION, and it must succeed before the
                // machine key values are read.
                if (softwareFirmaEstaInstalado()) 
                {
                    // Both hives are opened in the 32-bit view, so on 64-bit Windows the keys live
                    // under the WOW6432Node redirection.
                    RegistryKey local_key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    local_key = local_key.OpenSubKey(regWinBean.REG_RUTA_WINDOW_KEY);

                    if (local_key != null)
                    {
                        regWinBean.REG_LM_EXE_FIRMA_CYLARIA_VALUE = (String)local_key.GetValue(regWinBean.REG_LM_EXE_FIRMA_CYLARIA_NAME);
                        regWinBean.REG_LM_INSTALL_PATH_VALUE = (String)local_key.GetValue(regWinBean.REG_LM_INSTALL_PATH_NAME);
                        regWinBean.REG_LM_VERSION_FIRMA_VALUE = (String)local_key.GetValue(regWinBean.REG_LM_VERSION_FIRMA_NAME);
                        regWinBean.REG_LM_VERSION_CONFIG_VALUE = (String)local_key.GetValue(regWinBean.REG_LM_VERSION_CONFIG_NAME);


                        //verificando que no hayan datos vacios con nombre igual a los definidos en programa.
                        if (regWinBean.REG_LM_EXE_FIRMA_CYLARIA_VALUE != null && regWinBean.REG_LM_INSTALL_PATH_VALUE != null && regWinBean.REG_LM_VERSION_FIRMA_VALUE != null && regWinBean.REG_LM_VERSION_CONFIG_VALUE != null)
                        {
                            RegistryKey current_user_key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                            // Only an existing user key counts. When it is missing this returns
                            // false, and escribirRegistroConfiguracion then creates it.
                            if (current_user_key.OpenSubKey(regWinBean.REG_RUTA_WINDOW_KEY, true) != null)
                            {
                                current_user_key = current_user_key.CreateSubKey(regWinBean.REG_RUTA_WINDOW_KEY);    

                                //verificando que no tenga registros nulos
                                Object version_firma_cu = current_user_key.GetValue(regWinBean.REG_CU_VERSION_FIRMA_NAME);
                                Object version_conf_cu = current_user_key.GetValue(regWinBean.REG_CU_VERSION_CONFIGURACION_NAME);
                                // Missing per-user versions are seeded from the machine install,
                                // so a new user starts at the installed versions rather than
                                // failing the comparison later.
                                if (version_firma_cu == null)
                                {
                                    current_user_key.SetValue(regWinBean.REG_CU_VERSION_FIRMA_NAME, regWinBean.REG_LM_VERSION_FIRMA_VALUE);
                                }

                                if (version_conf_cu == null)
                                {
                                    current_user_key.SetValue(regWinBean.REG_CU_VERSION_CONFIGURACION_NAME, regWinBean.REG_LM_VERSION_CONFIG_VALUE);
                                }

                                regWinBean.REG_CU_VERSION_FIRMA_VALUE = (String)current_user_key.GetValue(regWinBean.REG_CU_VERSION_FIRMA_NAME);
                                regWinBean.REG_CU_VERSION_CONFIGURACION_VALUE = (String)current_user_key.GetValue(regWinBean.REG_CU_VERSION_CONFIGURACION_NAME);

                                current_user_key.Close();
                                resultado = true;
                            }
                            else
                            {
                                resultado = false;
                            }

                        }
                        else
                        {
                            resultado = false;
                        }

                    }
                    else
                    {
                        resultado = false;
                    }

                    local_key.Close();
                }
                else
                {
                    enviarMensaje("El Software de firma no esta instalado.",true);
                    resultado = false;
                }
            }
            catch (Exception ex)
            {
                // An exception leaves resultado false, so a registry read error is treated like a
                // missing key and the write path is tried.
                enviarMensaje("Error al leer el registro de windows:"+ex.Message,true);
            }

            if (resultado) enviarMensaje("Ya existe el registro de config de windows CURRENT_USER");
            else enviarMensaje("No existe el registro de config de windows CURRENT_USER");

            return resultado;
        }

        /// <summary>
        /// Escribe en el registro de windows un nueva key con todos los valores de el registro local machine.
        /// </summary>
        /// <returns></returns>
        private bool escribirRegistroConfiguracion() 
        {
            bool dioResultado = false;

            try
            {
                if (softwareFirmaEstaInstalado()) 
                {
                    //primero se obtienen los valores locales de la maquina
                    RegistryKey local_key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    local_key = local_key.OpenSubKey(regWinBean.REG_RUTA_WINDOW_KEY);

                    if (local_key != null)
                    {
                        regWinBean.REG_LM_EXE_FIRMA_CYLARIA_VALUE = (String)local_key.GetValue(regWinBean.REG_LM_EXE_FIRMA_CYLARIA_NAME);
                        regWinBean.REG_LM_INSTALL_PATH_VALUE = (String)local_key.GetValue(regWinBean.REG_LM_INSTALL_PATH_NAME);
                        regWinBean.REG_LM_VERSION_FIRMA_VALUE = (String)local_key.GetValue(regWinBean.REG_LM_VERSION_FIRMA_NAME);
                        regWinBean.REG_LM_VERSION_CONFIG_VALUE = (String)local_key.GetValue(regWinBean.REG_LM_VERSION_CONFIG_NAME);


                        //verificando que no hayan datos vacios con nombre igual a los definidos en programa.
                        if (regWinBean.REG_LM_EXE_FIRMA_CYLARIA_VALUE != null && regWinBean.REG_LM_INSTALL_PATH_VALUE != null && regWinBean.REG_LM_VERSION_FIRMA_VALUE != null && regWinBean.REG_LM_VERSION_CONFIG_VALUE != null)
                        {

                            RegistryKey current_user_key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

                            //si no existga el key entonces se crea
                            if (current_user_key.OpenSubKey(regWinBean.REG_RUTA_WINDOW_KEY) == null)
                            {
                                current_user_key = current_user_key.CreateSubKey(regWinBean.REG_RUTA_WINDOW_KEY);
                                current_user_key.SetValue(regWinBean.REG_CU_VERSION_FIRMA_NAME, regWinBean.REG_LM_VERSION_FIRMA_VALUE);
                                current_user_key.SetValue(regWinBean.REG_CU_VERSION_CONFIGURACION_NAME, regWinBean.REG_LM_VERSION_CONFIG_VALUE);
                                current_user_key.Close();

                                //guardando en la variable local del updateMaster
                                regWinBean.REG_CU_VERSION_FIRMA_VALUE = regWinBean.REG_LM_VERSION_FIRMA_VALUE;
                                regWinBean.REG_CU_VERSION_CONFIGURACION_VALUE = regWinBean.REG_LM_VERSION_CONFIG_VALUE;

                                // A key that already existed could not be read in
                                // existeRegistroConfiguracionWindows, so only a key created here
                                // gives the CU values and true.
                                dioResultado = true;
                                this.enviarMensaje("Lectura y escritura del CURRENT_USER y LOCAL_MACHINE satisfactoria.");
                            }
                        }
                        else 
                        {
                           //no hay instalacion en la maquina
                            dioResultado = false;
                        }
                    }
                    else 
                    {
                        //no se encuentra los registros de instalacion
                        dioResultado = false;
                        this.enviarMensaje("No se encuentra el registro de instalacion del LOCAL_MACHINE");
                    }

                }
                else 
                {
                    this.enviarMensaje("Error al crear registro CURRENT_USER, Software FirmaCYLARIA no instalado", true);
                    dioResultado = false;
                }
            }
            catch (Exception er)
            {
                this.enviarMensaje("Error al crear registros CURRENT_USER windows."+er.Message, true);
            }

            
            return dioResultado;
        }

        /// <summary>
        /// Se intenta crear la carpeta de configuración y actualización, si ya existe entonces se intenta crear por si alguna carpeta ha sido borrada.
        /// </summary>
        /// <returns>true si se creo correctamente sino false</returns>
        private bool crearCarpetaConfiguracionYActualizacion() 
        {
            bool resultado = false;

            try
            {
                // When the configuration folder is missing, the update folder inside it is created
                // too. Directory.CreateDirectory does nothing if the folder already exists.
                if (!Directory.Exists(this.updateFirmaBean.RUTA_CARPETA_CONFIGURACION))
                {
                    Directory.CreateDirectory(this.updateFirmaBean.RUTA_CARPETA_CONFIGURACION);

                    //si la carpeta de configuración no existe es responsabilidad de esta función el crear la carpeta de actualizacion que esta dentro.
                    Directory.CreateDirectory(this.updateFirmaBean.RUTA_CARPETA_ACTUALIZACION);
                    resultado = true;
                }
                else
                {
                    if (!Directory.Exists(this.updateFirmaBean.RUTA_CARPETA_ACTUALIZACION))
                    {
                        Directory.CreateDirectory(this.updateFirmaBean.RUTA_CARPETA_ACTUALIZACION);
                    }
                    resultado = true;
                }
                // Reported after either branch, including the case where nothing needed creating.
                enviarMensaje("Se creo la carpeta de configuración y actualización.");
            }
            catch (Exception er) 
            {
                enviarMensaje("Error al crear carpeta de configuración:"+er.Message,true);
                resultado = false;
            }

            return resultado;
        }

        /// <summary>
        /// verifica si el software de firma esta instalado en la maquina con los valores de registro de windows
        /// </summary>
        /// <returns></returns>
        public bool softwareFirmaEstaInstalado() 
        {
            bool resultado = false;

            try
            {
                //se crea una clave para conexion a parametros de windows
                RegistryKey local_key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                local_key = local_key.OpenSubKey(regWinBean.REG_RUTA_WINDOW_KEY);

                if (local_key != null) 
                {
                    updateFirmaBean.RUTA_CARPETA_INSTALACION = (String)local_key.GetValue(regWinBean.REG_LM_INSTALL_PATH_NAME);
                    String file_firmaonpe_exe = updateFirmaBean.PATH_FILE_FIRMA_EXE;

                    //si el archivo ejecutable de firma en la ruta de la maquina local existe y si la ruta no es null.
                    if (File.Exists(file_firmaonpe_exe) && updateFirmaBean.RUTA_CARPETA_INSTALACION != null)
                    {
                        resultado = true;
                        enviarMensaje("Software de FirmaCYLARIA instalado.");
                    }
                    else 
                    {
                        //el programa encontro la clave del registro pero no el Firma.exe al buscarlo por la ruta regKey local.
                        resultado = false;
                        enviarMensaje("Software de FirmaCYLARIA no está instalado.",true);
                    }

                }
                else 
                {
                    resultado = false;
                    enviarMensaje("Software de FirmaCYLARIA no esta instalado.", true);
                }

            }
            catch(Exception er)
            {
                enviarMensaje("Error al detectar el software de Firma"+er.Message,true);
                resultado = false;
            }

            return resultado;
        }

        /// <summary>
        /// Descarga el .xml del servidor.
        /// </summary> 
        /// <returns></returns>
        public bool descargoCorrectamenteXMLInformacionVersion() 
        {
            bool dioResultados = false;
            String ruta_archivo_xml_version = updateFirmaBean.PATH_FILE_XML_VERSION;

            //si existe el archivo xml de version
            if (File.Exists(ruta_archivo_xml_version))
            {
                XmlDocument archivo_xml = new XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities
                // referenced by the file.
                archivo_xml.XmlResolver = null;
                enviarMensaje("Iniciando recuperación de versiones del ejecutable y configuración de internet.");
                archivo_xml.Load(ruta_archivo_xml_version);

                //se carga en variables las versiones del archivo del xml de actualización
                String versionEjecutable = archivo_xml.SelectSingleNode("/firmaCylaria/versionEjecutable").InnerText;
                String versionConfiguracion = archivo_xml.SelectSingleNode("/firmaCylaria/versionConfiguracion/version").InnerText;
                versionFirmaBean.versionEjecutable = versionEjecutable;
                versionFirmaBean.versionConfiguracion = versionConfiguracion;

                if (versionFirmaBean.versionEjecutable != "" && versionFirmaBean.versionConfiguracion != "")
                {
                    dioResultados = true;
                    enviarMensaje("Recuperación de versiones del ejecutable y configuración de internet OK.");
                }
                else
                {
                    dioResultados = false;
                }
            }

            return dioResultados;
        }

        /// <summary>
        /// verifica si existe una actualización, es decir que las versiones del .xml toadas del internet son superiores a las locales
        /// </summary>
        /// <returns></returns>
        public bool existeActualizacion()
        {
            Boolean dioResultado = false;

            String version_ejecutable_windows = regWinBean.REG_CU_VERSION_FIRMA_VALUE;
            String version_ejecutable_internet = versionFirmaBean.versionEjecutable;

            String version_configuracion_windows = regWinBean.REG_CU_VERSION_CONFIGURACION_VALUE;
            String version_configuracion_internet = versionFirmaBean.versionConfiguracion;

            // Versions compare numerically part by part, so "1.10.0" is greater than "1.9.0" even
            // though a string comparison would order them the other way.
            if (relacionVersionAconB(version_ejecutable_windows, version_ejecutable_internet) == "<")
            {
                updateFirmaBean.SEMAFORO_ACTUALIZAR_APLICACION = true;
            }

            if (relacionVersionAconB(version_ejecutable_windows, version_ejecutable_internet) == ">")
            {
                updateFirmaBean.SEMAFORO_ACTUALIZAR_APLICACION = false;
                this.enviarMensaje("Increiblemente tienes una versión del sistema de firma mayor a la versión de nuestro servidor.xD");
            }

            if (relacionVersionAconB(version_ejecutable_windows, version_ejecutable_internet) == "=")
            {
                updateFirmaBean.SEMAFORO_ACTUALIZAR_APLICACION = false;
            }




            // The configuration flag is independent of the executable flag, so either alone
            // triggers an update.
            if (relacionVersionAconB(version_configuracion_windows, version_configuracion_internet) == "<")
            {
                updateFirmaBean.SEMAFORO_ACTUALIZAR_CONFIGURACION = true;
            }

            if (relacionVersionAconB(version_configuracion_windows, version_configuracion_internet) == ">")
            {
                updateFirmaBean.SEMAFORO_ACTUALIZAR_CONFIGURACION = false;
                this.enviarMensaje("Increiblemente tienes una versión de configuracion mayor a la versión de nuestro servidor.");
            }

            if (relacionVersionAconB(version_configuracion_windows, version_configuracion_internet) == "=")
            {
                updateFirmaBean.SEMAFORO_ACTUALIZAR_CONFIGURACION = false;
            }



            //si existe una sola actualización entonces el sistema de actualización se debe accionar
            if (updateFirmaBean.SEMAFORO_ACTUALIZAR_APLICACION || updateFirmaBean.SEMAFORO_ACTUALIZAR_CONFIGURACION)
            {
                dioResultado = true;
            }
            else
            {
                dioResultado = false;
            }

            return dioResultado;
        }

        /// <summary>
        /// verifica que el ejecutable firma no esta iniciado 
        /// </summary>
        /// <returns>true-esta iniciado false-no esta iniciado</returns>
        public bool elSistemaDeFirmaEstaAbierto()
        {
            bool esta_abierto = false;

            try
            {
                // GetProcessesByName expects the name without ".exe". Any number of running
                // instances counts as open.
                Process[] procesos = Process.GetProcessesByName(updateFirmaBean.FILE_NAME_PROCESS_FIRMA);

                if (procesos.Length < 1)
                {
                    esta_abierto = false;
                }
                else
                {
                    esta_abierto = true;
                }
            }
            catch (Exception er)
            {
                enviarMensaje(er.Message, true);
                esta_abierto = false;
            }

            return esta_abierto;
        }

        /// <summary>
        /// Mata a los procesos del firma que estan corriendo en este momento, forzando su cierre.
        /// </summary>
        /// <returns></returns>
        public bool cerrarSistemaFirma() 
        {
            bool resultado = false;

            // Kill is asynchronous, so a process may still be exiting when this returns true. The
            // first failure stops the loop and leaves the remaining instances running.
            try
            {
                Process[] procesos = Process.GetProcessesByName(updateFirmaBean.FILE_NAME_PROCESS_FIRMA);

                foreach (Process p in procesos)
                {
                    p.Kill();
                }
                resultado = true;        
            }
            catch (Exception er)
            {
                enviarMensaje("Error al intentar cerrar FirmaCYLARIA"+er.Message, true);
                resultado = false;
            }

            return resultado;
        }

        /// <summary>
        /// Psuedofunción algoritmo de comparación de cadena con el formato de version 1.2.1 por ejemplo.
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        private string relacionVersionAconB(String A, String B) 
        {
            string resultado = "";

            Version v1 = new Version(A);
            Version v2 = new Version(B);

            if (v1 == v2) { resultado = "="; }
            if (v1 > v2) { resultado = ">"; }
            if (v1 < v2) { resultado = "<"; }

            return resultado;
        }
        #endregion

        #region metodos para guardar en registro de usuario windows CURRENT_USER
        /// <summary>
        /// Se actualiza la versión del ejecutable en el registro de usuario VERSION_FIRMA
        /// </summary>
        /// <returns>devuelve verdadero si se actualizo el registro correctamente</returns>
        internal bool actualizarRegistroCUFirmaCYLARIA()
        {
            bool resultado = false;

            // The returned key is not closed; SetValue persists the value regardless.
            RegistryKey current_user_key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            current_user_key = current_user_key.OpenSubKey(regWinBean.REG_RUTA_WINDOW_KEY, true);

            if (current_user_key != null)
            {
                // The value name is written literally instead of via REG_CU_VERSION_FIRMA_NAME, so
                // the two must stay the same string for later reads to see it.
                current_user_key.SetValue("versionFirma", versionFirmaBean.versionEjecutable);
                resultado = true;
            }

            return resultado;
        }

        /// <summary>
        /// Se actualiza la versión de configuración en el registro de windows VERSION_CONFIGURACION
        /// </summary>
        /// <returns></returns>
        internal bool actualizarRegistroCUConfiguracionCYLARIA()
        {
            bool resultado = false;

            RegistryKey current_user_key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            current_user_key = current_user_key.OpenSubKey(regWinBean.REG_RUTA_WINDOW_KEY, true);

            if (current_user_key != null)
            {
                // The literal value name must match REG_CU_VERSION_CONFIGURACION_NAME, which
                // existeRegistroConfiguracionWindows reads.
                current_user_key.SetValue("versionConfiguracion", versionFirmaBean.versionConfiguracion);
                resultado = true;
            }

            return resultado;
        }
        #endregion

        /// <summary>
        /// obtiene el nombre del sistema operativo en el que se esta ejecutando este programa
        /// </summary>
        /// <returns></returns>
        public String getNameCurrentSO()
        {
            OperatingSystem os = System.Environment.OSVersion;
            String nombreSO = "";

            // Returns "" for platforms and versions not listed, for example Windows 10 (NT 10.x)
            // or NT 6.3.
            switch (os.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        switch (os.Version.Minor)
                        {
                            case 0:
                                {
                                    nombreSO = "Windows 95";
                                    break;
                                }
                            case 10:
                                {
                                    // Revision is an int, so its string can never equal "2222A"
                                    // and this branch always yields "Windows 98".
                                    if (os.Version.Revision.ToString() == "2222A")
                                        nombreSO = "Windows 98 Segunda edición";
                                    else
                                        nombreSO = "Windows 98";
                                    break;
                                }
                            case 90:
                                {
                                    nombreSO = "Windows Me";
                                    break;
                                }
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        switch (os.Version.Major)
                        {
                            case 3:
                                {
                                    nombreSO = "Windows NT 3.51";
                                    break;
                                }
                            case 4:
                                {
                                    nombreSO = "Windows NT 4.0";
                                    break;
                                }
                            case 5:
                                {
                                    if (os.Version.Minor == 0)
                                        nombreSO = "Windows 2000";
                                    else
                                        nombreSO = "Windows XP";
                                    break;
                                }
                            case 6:
                                {
                                    if (os.Version.Minor == 0)
                                        nombreSO = "Windows Vista";
                                    else if (os.Version.Minor == 1)
                                        nombreSO = "Windows 7";
                                    else if (os.Version.Minor == 2)
                                        nombreSO = "Windows 8";
                                    break;
                                }
                        }
                        break;
                    }
            }

            return nombreSO;
        }

        /// <summary>
        /// Optiene la ruta de la configuración pasada de este firma config en el registro de windows del usuario.
        /// </summary>
        /// <param name="url_version_xml">URL de version.xml del modo silencioso; sin ella se toma SERVER_UPDATE de la configuración del usuario.</param>
        /// <returns></returns>
        internal bool optenerRutaDeActualizacion(String url_version_xml = null)
        {
            bool resultado = false;

            try
            {
                string path_current_config = updateFirmaBean.PATH_FILE_XML_CONFIGURACION_USER_WINDOW;

                // Without url_version_xml, a missing user configuration file returns false without
                // a message.
                if (url_version_xml != null || File.Exists(path_current_config))
                {
                    XmlDocument archivo_xml = new XmlDocument();
                    archivo_xml.XmlResolver = null;
                    enviarMensaje("Opteniendo la URL de descarga de configuración.");
                    if (url_version_xml == null) archivo_xml.Load(path_current_config);

                    String url_obtenida = url_version_xml ?? archivo_xml.SelectSingleNode("/CONFIG_FIRMAONPE/SERVER_UPDATE").InnerText;
                    if (!String.IsNullOrEmpty(url_obtenida))
                    {
                        String final_file_name = updateFirmaBean.FILE_NAME_XML_VERSION;
                        // The URL must end in "/" followed by the version file name and use only
                        // letters, digits, '.', ':' and '/'. The file name is not regex-escaped,
                        // so a '.' in it matches any character.
                        Regex regex_url = new Regex("^[a-zA-Z0-9.:/]+/" + final_file_name + "$");

                        if (regex_url.IsMatch(url_obtenida))
                        {
                            // Replace removes every occurrence of the file name, not just the
                            // trailing one; the base URL keeps its trailing '/'.
                            string url_final = url_obtenida.Replace(final_file_name, String.Empty);
                            updateFirmaBean.URL_SERVIDOR_PRINCIPAL = url_final;
                            resultado = true;
                        }
                        else
                        {
                            resultado = false;
                            enviarMensaje("La url no tiene el formato correto.",true);
                        }
                    }
                    else
                    {
                        resultado = false;
                        enviarMensaje("No esta definida la URL de descarga de configuración.", true);
                    }
                }
            }
            catch (Exception er)
            {
                resultado = false;
                enviarMensaje(er.Message, true);
            }

            return resultado;
        }
        
        /// <summary>
        /// Se evalua si se necesita reemplazar el archivo de configuración o reemplazar algunos archivos fijos.
        /// </summary>
        /// <returns></returns>        
        public bool seReemplazaArchivoConfiguracion()
        {
            bool dioResultado = false;

            try
            {
                String version_configuracion_usuario = regWinBean.REG_CU_VERSION_CONFIGURACION_VALUE;
                String version_configuracion_servidor = versionFirmaBean.versionConfiguracion;

                Version configuracion_usuario = new Version(version_configuracion_usuario);
                Version configuracion_servidor = new Version(version_configuracion_servidor);
                String mensaje_versiones = "La versión del servidor es: " + configuracion_servidor.ToString() + " vs la versión del usuario: " + configuracion_usuario.ToString()+".";

                if (configuracion_servidor > configuracion_usuario)
                {
                    int ultimo_digito = 2;
                    //la configuración del usuario en su maquina.
                    string[] configuracion_local_usuario = configuracion_usuario.ToString().Split('.');
                    //la configuración del archivo de configuración que esta en el servidor.
                    string[] configuracion_servidor_version = configuracion_servidor.ToString().Split('.');

                    // Reaching this point means the server is newer overall; major, minor and
                    // revision are compared in that order, each only when the earlier parts are
                    // equal, so a negative difference (which throws) is not expected.
                    int resultado_major = int.Parse(configuracion_servidor_version[0]) - int.Parse(configuracion_local_usuario[0]);
                    if (resultado_major == 0)
                    {
                        //No hay mucha diferencia y no amerita cambiar ninguno de los dos.
                        dioResultado = false;
                    }
                    else
                    {
                        if (resultado_major > 0)
                        {
                            //la diferencia de configuración es major 1.x.x en comparación a la que esta en el servidor, en consecuencia se reemplaza los archivos de configuración forzosamente.
                            enviarMensaje("El archivo de configuración es antiguo se se necesita reemplazarlo "+mensaje_versiones);
                            return true;
                        }
                        else 
                        {
                            if (resultado_major < 0)
                            {
                                throw new Exception("Error no se puede tener una versión mayor a la del servidor: "+mensaje_versiones);
                            }
                        }
                    }

                    int resultado_minor = int.Parse(configuracion_servidor_version[1]) - int.Parse(configuracion_local_usuario[1]);
                    if (resultado_minor == 0)
                    {
                        //No hay mucha diferencia y no amerita cambiar ninguno de los dos.
                        dioResultado = false;
                    }
                    else
                    {
                        if (resultado_minor > 0)
                        {
                            //la diferencia de configuración es major x.1.x en comparación a la que esta en el servidor, en consecuencia se reemplaza los archivos de configuración forzosamente.
                            enviarMensaje("se necesita reemplazar el archivo de configuración. "+mensaje_versiones);
                            return true;
                        }
                        else
                        {
                            if (resultado_minor < 0)
                            {
                                throw new Exception("Error no se puede tener una versión mayor a la del servidor: " + mensaje_versiones);
                            }
                        }
                    }


                    int resultado_revision = int.Parse(configuracion_servidor_version[2]) - int.Parse(configuracion_local_usuario[2]);

                    if (resultado_revision >= ultimo_digito)
                    {
                        //la diferencia de configuración es mayor or igual a 2.1.X en comparación a la que esta en el servidor, en consecuencia se reemplaza los archivos de configuración forzosamente.
                        enviarMensaje("El archivo de configuración es antiguo se se necesita reemplazarlo. "+mensaje_versiones);
                        dioResultado = true;
                    }
                    else
                    {
                        if (resultado_revision >= 0)
                        {
                            //la diferencia de configuración es pequeña, en consecuencia solo se actualizan los nodos especificos.
                            enviarMensaje("El archivo de configuración no es antiguo actualizaremos los nodos especificos. "+mensaje_versiones);
                            dioResultado = false;
                        }
                        else
                        {
                            if (resultado_revision < 0)
                            {
                                throw new Exception("Error no se puede tener una versión mayor a la del servidor: " + mensaje_versiones);
                            }
                        }
                    }

                }
                else
                {
                    // The caller is expected to call this only after existeActualizacion reported
                    // a configuration update, so equal or newer local versions are treated as
                    // errors and rethrown.
                    if (configuracion_servidor == configuracion_usuario)
                    {
                        String mensaje_version_iguales = "La versión del archivo de configuración del usuario es igual a la versión del servidor, no deberia hacer seguido hasta este punto. "+mensaje_versiones;
                        enviarMensaje(mensaje_version_iguales, true);
                        throw new Exception(mensaje_version_iguales);
                    }
                    if (configuracion_usuario > configuracion_servidor)
                    {
                        String mensaje_usuario_futura = "Increiblemente tienes una versión de configuración del usuario mayor que la que tenemos en el servidor. Es eso posible? "+mensaje_versiones;
                        enviarMensaje(mensaje_usuario_futura, true);
                        throw new Exception(mensaje_usuario_futura);
                    }
                    dioResultado = false;
                }

            }
            catch (Exception er)
            {
                enviarMensaje(er.Message, true);
                // The rethrow sends the error to the caller after logging it, unlike the other
                // methods here, which return false.
                throw;
            }

            return dioResultado;

        }
        
        /// <summary>
        /// Reemplaza el archivo de descargado con el de usuario con la configuración de ese usuario.
        /// </summary>
        /// <returns></returns>
        public bool reemplazarArchivoCofiguracion()
        {
            bool dioResultado = false;

            try
            {
                String path_archivo_xml_nuevo = updateFirmaBean.PATH_FILE_XML_CONFIGURACION_DESCARGADA;
                String path_archivo_xml_viejo = updateFirmaBean.PATH_FILE_XML_CONFIGURACION_USER_WINDOW;

                // Both files must exist, so a user with no configuration yet is not given one by
                // this path.
                if (File.Exists(path_archivo_xml_nuevo) && File.Exists(path_archivo_xml_viejo))
                {
                    // Delete followed by Copy leaves no configuration file if the copy fails after
                    // the delete.
                    File.Delete(path_archivo_xml_viejo);
                    File.Copy(path_archivo_xml_nuevo, path_archivo_xml_viejo);

                    enviarMensaje("El reemplazo del archivo de configuración es correcto");
                    dioResultado = true;
                }
                else
                {
                    enviarMensaje("Error no se encuentran los archivos necesarios para la actulización de configuración en la maquina",true);
                    dioResultado = false;
                }
            }
            catch (Exception er) 
            {
                enviarMensaje("Error al reemplazar al archivo "+er.Message, true);
                dioResultado = false;
            }

            return dioResultado;
        }

        /// <summary>
        /// Reemplaza algunos archivos fijos que no cambian, se parsea el archivo de configuración que tambien es la fuente de los nombres de los nodos y en el servidor aparece los nodos a cambiar.
        /// </summary>
        /// <returns></returns>
        internal bool reemplazarNodosEspecificosArchConf()
        {
            bool dioResultado = false;

            try
            {
                String path_archivo_xml_nuevo = updateFirmaBean.PATH_FILE_XML_CONFIGURACION_DESCARGADA;
                String path_archivo_xml_viejo = updateFirmaBean.PATH_FILE_XML_CONFIGURACION_USER_WINDOW;
                String path_archivo_xml_fijos = updateFirmaBean.PATH_FILE_XML_VERSION;

                if (File.Exists(path_archivo_xml_nuevo) && File.Exists(path_archivo_xml_viejo) && File.Exists(path_archivo_xml_fijos))
                {
                    List<String> lista_nodos = new List<String>();

                    XmlDocument configurcion_local_usuario = new XmlDocument();
                    XmlDocument configuracion_servidor = new XmlDocument();
                    XmlDocument configuracion_fijos = new XmlDocument();
                    configurcion_local_usuario.XmlResolver = null;
                    configuracion_servidor.XmlResolver = null;
                    configuracion_fijos.XmlResolver = null;

                    enviarMensaje("Iniciando la lectura de los archivos .xml necesarios para la actulización");

                    configurcion_local_usuario.Load(path_archivo_xml_viejo);
                    configuracion_servidor.Load(path_archivo_xml_nuevo);
                    configuracion_fijos.Load(path_archivo_xml_fijos);

                    //Se seleccionan los tags que diferiran en valores al de la configuración local del usuario.
                    XmlNodeList lista_tags_padres = configuracion_fijos.GetElementsByTagName("tagsModificados");
                    // The version file must contain a tagsModificados element; otherwise indexing
                    // [0] yields null and the cast throws, which is caught below.
                    XmlNodeList lsita_tags_nodos_mod = ((XmlElement)lista_tags_padres[0]).GetElementsByTagName("tag");

                    foreach (XmlElement elemt_tag in lsita_tags_nodos_mod)
                    {
                        lista_nodos.Add(elemt_tag.InnerText);
                    }

                    //se cambian los tags seleccionados de la conf. local con los de conf servidor.
                    foreach (String tag_nodo in lista_nodos)
                    {
                        // Each tag name is used as an XPath step; a tag missing from either file is
                        // skipped and the others are still replaced.
                        if (configurcion_local_usuario.SelectSingleNode(".//" + tag_nodo) != null && configuracion_servidor.SelectSingleNode(".//" + tag_nodo) != null)
                        {
                            configurcion_local_usuario.SelectSingleNode(".//" + tag_nodo).InnerXml = configuracion_servidor.SelectSingleNode(".//" + tag_nodo).InnerXml;
                        }
                    }

                    //se guarda los cambios en el archivo de config local.
                    configurcion_local_usuario.Save(path_archivo_xml_viejo);

                    dioResultado = true;
                }
                else
                {
                    enviarMensaje("Error no se encuentran los archivos necesarios para la actulización de configuración en la maquina", true);
                    dioResultado = false;
                }
            }
            catch (Exception er)
            {
                enviarMensaje("Error al reemplazar los nodos específicos en el archivo de configuración. "+er.Message, true);
                dioResultado = false;
            }

            return dioResultado;
        }

        /// <summary>
        /// The argument passed is always a LogBean built by enviarMensaje.
        /// </summary>
        public delegate void PassMensaje(object sender);
    }
}
