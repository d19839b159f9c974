/*
 * Groups the registry key path and value names used for the application's settings with six string
 * properties that hold the data stored under those names. The path and names are public, mutable
 * fields with defaults, and the six values stay null until assigned. Nothing here touches the
 * registry itself, so callers pair each *_NAME field with its matching *_VALUE property.
 */
using System;
using Microsoft.Win32;
using System.Windows;

namespace UpdateFirmaCYLARIA.Model
{
    public class RegWindowsBean
    {
        private String regLmExeFirmaCylariaValue;
        private String regLmInstallPathValue;
        private String regLmVersionFirmaValue;
        private String regLmVersionConfigValue;
        private String regCuVersionFirmaValue;
        private String regCuVersionConfiguracionValue;

        /// <summary>
        /// Each value property passes straight through to its backing field with no validation or
        /// trimming.
        /// </summary>
        public String REG_LM_EXE_FIRMA_CYLARIA_VALUE
        {
            get { return regLmExeFirmaCylariaValue; }
            set { regLmExeFirmaCylariaValue = value; }
        }

        public String REG_LM_INSTALL_PATH_VALUE
        {
            get { return regLmInstallPathValue; }
            set { regLmInstallPathValue = value; }
        }

        public String REG_LM_VERSION_FIRMA_VALUE
        {
            get { return regLmVersionFirmaValue; }
            set { regLmVersionFirmaValue = value; }
        }

        public String REG_LM_VERSION_CONFIG_VALUE
        {
            get { return regLmVersionConfigValue; }
            set { regLmVersionConfigValue = value; }
        }

        public String REG_CU_VERSION_FIRMA_VALUE
        {
            get { return regCuVersionFirmaValue; }
            set { regCuVersionFirmaValue = value; }
        }

        public String REG_CU_VERSION_CONFIGURACION_VALUE
        {
            get { return regCuVersionConfiguracionValue; }
            set { regCuVersionConfiguracionValue = value; }
        }

        //Ruta en el directorio del registro para Windows
        public String REG_RUTA_WINDOW_KEY = @"SOFTWARE\FirmaCYLARIA";

        //Nombres de los registros para Windows
        public String REG_LM_EXE_FIRMA_CYLARIA_NAME = "exeFirmaCylaria";
        public String REG_LM_INSTALL_PATH_NAME = "installPath";
        public String REG_LM_VERSION_FIRMA_NAME = "versionFirma";
        public String REG_LM_VERSION_CONFIG_NAME = "versionConfiguracion";
        /// <summary>
        /// Holds the same string as REG_LM_VERSION_FIRMA_NAME, and the CONFIGURACION name below
        /// repeats REG_LM_VERSION_CONFIG_NAME; they are separate fields, so reassigning one leaves
        /// the other unchanged.
        /// </summary>
        public String REG_CU_VERSION_FIRMA_NAME = "versionFirma";
        public String REG_CU_VERSION_CONFIGURACION_NAME = "versionConfiguracion";
    }
}
