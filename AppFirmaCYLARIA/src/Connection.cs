/*
 * Manages the XML configuration file kept in the user's folder and seeds it from the embedded
 * CONFIG_FIRMAONPE resource. connectionXml first calls SetupfileConfiguracionXml, which writes the
 * resource to disk when the file is missing (or deletes and rewrites it on request) and records
 * its path in pathFileXml. connectionXml then loads that path into an XmlDocument.
 * InsertarConfiguracionXml separately rewrites the file from the resource when it is missing or
 * when ServiceUtils reports a different version, and it does not set pathFileXml.
 */
using LogUtil;
using System;
using System.Linq;
using System.Windows;
using System.Xml;

namespace AppFirmaCYLARIA
{
    class Connection
    {
        /// <summary>
        /// The logger is named after the declaring class, which reflection finds from inside the
        /// field initializer.
        /// </summary>
        public LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
        public String pathFileXml { get; set; }
        public String fileXml = "CONFIG_FIRMAONPE.xml";

        public XmlDocument connectionXml()
        {
            XmlDocument xml = new XmlDocument();
            try
            {
                //ruta del archivo de configuración y crear si no existe
                SetupfileConfiguracionXml();

                // If setup failed before assigning pathFileXml, the path is still null,
                // File.Exists returns false, and this branch reports the file as not found.
                if (System.IO.File.Exists(pathFileXml))
                {
                    xml.Load(pathFileXml);
                }
                else
                {
                    throw new Exception("Error no se encontro la base de datos XML.");
                }

            }
            catch (Exception ex)
            {
                log.SetMensajeLog("Error con la coneccion xml." + ex.Message, true);
                // Callers receive a plain Exception that carries only the message.
                throw new Exception(ex.Message);
            }
            return xml;
        }

        public void SetupfileConfiguracionXml(bool deleteConfig = false)
        {
            try
            {
                ServiceUtils serviceUtil = new ServiceUtils();
                // The path is built by plain concatenation, so userFolderPath has to end with a
                // separator for the file to sit inside that folder.
                string file = serviceUtil.userFolderPath + fileXml;
                string configurarXmlFirmaCylaria = Properties.Resources.CONFIG_FIRMAONPE;

                // With deleteConfig true, the existing file is replaced by a fresh copy of the
                // resource.
                if (deleteConfig && System.IO.File.Exists(file))
                {
                    System.IO.File.Delete(file);
                }

                if (!System.IO.File.Exists(file))
                {
                    System.IO.File.WriteAllText(file, configurarXmlFirmaCylaria);
                }
                pathFileXml = file;

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, which leaves pathFileXml unchanged.
                log.SetMensajeLog("Error al instalar la base de datos XML.: " + ex.Message, true);
            }
        }

        public void InsertarConfiguracionXml()
        {
            try
            {
                log.SetMensajeLog("Inserta ConfiguracionXml", false);
                ServiceUtils serviceUtil = new ServiceUtils();
                string file = serviceUtil.userFolderPath + fileXml;

                string configurarXmlFirmaCylaria = Properties.Resources.CONFIG_FIRMAONPE;
               
                if (!System.IO.File.Exists(file))
                {
                    System.IO.File.WriteAllText(file, configurarXmlFirmaCylaria);
                }
                else if (!serviceUtil.esIgualVersion)
                {

                    // The version differs, so the file is deleted and written again from the
                    // resource, which discards any local edits.
                    if (System.IO.File.Exists(file))
                    {
                        System.IO.File.Delete(file);    
                    }

                    if (!System.IO.File.Exists(file))
                    {
                        System.IO.File.WriteAllText(file, configurarXmlFirmaCylaria);
                    }
                }

            }
            catch (Exception err)
            {
                log.SetMensajeLog(string.Concat("Error al insertar la base de datos XML.: ", err.Message), true);
            }
        }


    }
}
