/*
 * Holds the updater's server base URL, install folder and configuration folder, and derives every
 * download URL and local file path from them by string concatenation. Derived properties are
 * recomputed on each read, so changing a base value changes every path built on it; set the bases
 * before reading any derived path. The two flags start false and no code here changes them.
 */
using System;

namespace UpdateFirmaCYLARIA.Model
{
    public class UpdateFirmaBean
    {
        private String urlServidorPrincipal;
        private String rutaCarpetaInstalacion;
        private String rutaCarpetaConfiguracion;

        //SEMAFORO
        public Boolean SEMAFORO_ACTUALIZAR_APLICACION = false;
        public Boolean SEMAFORO_ACTUALIZAR_CONFIGURACION = false;

        //NOMBRES DE ARCHIVOS Y CARPETA
        public String FILE_NAME_XML_VERSION = "version.xml";
        public String FILE_NAME_XML_CONFIGURACION = "CONFIG_FIRMAONPE.xml";
        public String FILE_NAME_FIRMA_EXE = "AppFirmaCYLARIA.exe";
        public String FILE_NAME_PROCESS_FIRMA = "AppFirmaCYLARIA";
        public String FILE_NAME_UPDATE_FIRMA_EXE = "UpdateFirmaCYLARIA.exe";
        public String FILE_NAME_ZIP_UPDATE = "FirmaCYLARIA.zip";

        //PROPIEDADES
        public String URL_SERVIDOR_VERSION_XML
        {
            get { return URL_SERVIDOR_PRINCIPAL + FILE_NAME_XML_VERSION; }
        }

        public String URL_SERVIDOR_FIRMA_CYLARIA_ZIP
        {
            get { return URL_SERVIDOR_PRINCIPAL + FILE_NAME_ZIP_UPDATE; }
        }

        public String URL_SERVIDOR_CONFIG_XML
        {
            get { return URL_SERVIDOR_PRINCIPAL + FILE_NAME_XML_CONFIGURACION; }
        }

        public String URL_SERVIDOR_PRINCIPAL
        {
            get { return urlServidorPrincipal; }
            set { urlServidorPrincipal = value; }
        }

        public String RUTA_CARPETA_INSTALACION
        {
            get { return rutaCarpetaInstalacion; }
            set { rutaCarpetaInstalacion = value; }
        }

        public String RUTA_CARPETA_CONFIGURACION
        {
            get { return rutaCarpetaConfiguracion; }
            set { rutaCarpetaConfiguracion = value; }
        }


        public String RUTA_CARPETA_ACTUALIZACION
        {
            get { return RUTA_CARPETA_CONFIGURACION + "\\update"; }
        }

        public String PATH_FILE_XML_VERSION
        {
            get { return RUTA_CARPETA_ACTUALIZACION + "\\" + FILE_NAME_XML_VERSION; }
        }

        public String PATH_FILE_XML_CONFIGURACION_DESCARGADA
        {
            get { return RUTA_CARPETA_ACTUALIZACION + "\\" + FILE_NAME_XML_CONFIGURACION; }
        }

        /// <summary>
        /// Uses the same file name as the downloaded copy, but directly in the configuration folder
        /// rather than in its update subfolder.
        /// </summary>
        public String PATH_FILE_XML_CONFIGURACION_USER_WINDOW
        {
            get { return RUTA_CARPETA_CONFIGURACION + "\\" + FILE_NAME_XML_CONFIGURACION; }
        }

        public String PATH_FILE_ZIP_UPDATE
        {
            get { return RUTA_CARPETA_ACTUALIZACION + "\\" + FILE_NAME_ZIP_UPDATE; }
        }

        public String PATH_FILE_FIRMA_EXE
        {
            get { return RUTA_CARPETA_INSTALACION + "\\" + FILE_NAME_FIRMA_EXE; }
        }

        public String PATH_FILE_UPDATE_FIRMA_EXE
        {
            get { return RUTA_CARPETA_INSTALACION + "\\" + FILE_NAME_UPDATE_FIRMA_EXE; }
        }
    }
}
