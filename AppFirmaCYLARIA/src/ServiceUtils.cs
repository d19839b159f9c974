/*
 * Builds and seeds a per-user working folder under the profile, with cache, images, temp and logs
 * subfolders. The constructor first reads the install folder from the registry, then creates the
 * folders. It then compares the first line of version.txt in the install and user folders. A
 * missing or different user copy sets esIgualVersion to false, which triggers a rewrite of the
 * config XML from the embedded resource and an overwrite of the logos. The remaining helpers read
 * and write cache and image files and report errors in a message box instead of throwing.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Collections;

using System.Windows;


namespace AppFirmaCYLARIA
{
    public class ServiceUtils
    {
        private string userFolderRoot
        {
            get
            {
                // A trailing backslash is appended so the properties below can join names by plain
                // concatenation.
                return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\";
            }
        }
        private string userFolderName = ".firmaCYLARIA";
        public string userFolderPath
        {
            get
            {
                // For example, with a profile at C:\Users\x, this is C:\Users\x\ followed by
                // userFolderName and a backslash; the subfolder properties append to it.
                return userFolderRoot + userFolderName + @"\";
            }
        }
        public string userFolderPathCache
        {
            get
            {
                return userFolderPath + @"cache\";
            }
        }
        public string userFolderPathImage
        {
            get
            {
                return userFolderPath + @"images\";
            }
        }
        public string userFolderPathTemp
        {
            get
            {
                return userFolderPath + @"temp\";
            }
        }
        public string userFolderPathLogs
        {
            get
            {
                return userFolderPath + @"logs\";
            }
        }
        private string userTempRoot
        {
            get
            {
                return System.IO.Path.GetTempPath();
            }
        }
        public string tempFileName
        {
            get
            {
                // Each read gives a new random name inside the temp subfolder; no file is created.
                return userFolderPathTemp + System.IO.Path.GetRandomFileName();
            }
        }

        public string installFolderFirmaCylaria { get; set; }
        public String nameLogo = "imagenFirma.jpg";
        /// <summary>
        /// Each nameLogoN in the install folder is copied to logoN in the images folder, in
        /// matching pairs from 1 to 6.
        /// </summary>
        public String nameLogo1 = "imagenFirma1.jpg";
        public String nameLogo2 = "imagenFirma2.jpg";
        public String nameLogo3 = "imagenFirma3.jpg";
        public String nameLogo4 = "imagenFirma4.jpg";
        public String nameLogo5 = "imagenFirma5.jpg";
        public String nameLogo6 = "imagenFirma6.jpg";
        public string logo1 = "1.jpg";
        public string logo2 = "2.jpg";
        public string logo3 = "3.jpg";
        public string logo4 = "4.jpg";
        public string logo5 = "5.jpg";
        public string logo6 = "6.jpg";
        public String archivoVersion = "version.txt";
        public String firmaNumeralFechaInvertido = "firma_numeral_invertido.txt";

        /// <summary>
        /// Starts true; the constructor sets it false when the user's version.txt is missing or
        /// differs from the install copy, and callers read it after construction.
        /// </summary>
        public Boolean esIgualVersion = true;

        public string fileXml = "CONFIG_FIRMAONPE.xml";

        /// <summary>
        /// GetCurrentMethod in a field initializer runs inside the constructor, so DeclaringType
        /// names this class for the log.
        /// </summary>
        public LogUtil.Log log = new LogUtil.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
        public ServiceUtils()
        {

            // Must run first: every install-side path below is combined with
            // installFolderFirmaCylaria.
            getInstallFolderFirmaCylaria();
            // Folders are created before any file is copied into them; CreateDirectory also
            // creates missing parents.
            if (!System.IO.Directory.Exists(userFolderPath))
            {
                System.IO.Directory.CreateDirectory(userFolderPath);
            }
            if (!System.IO.Directory.Exists(userFolderPathImage))
            {
                System.IO.Directory.CreateDirectory(userFolderPathImage);
            }
            if (!System.IO.Directory.Exists(userFolderPathTemp))
            {
                System.IO.Directory.CreateDirectory(userFolderPathTemp);
            }
            if (!System.IO.Directory.Exists(userFolderPathCache))
            {
                System.IO.Directory.CreateDirectory(userFolderPathCache);
            }
            if (!System.IO.Directory.Exists(userFolderPathLogs))
            {
                System.IO.Directory.CreateDirectory(userFolderPathLogs);
            }

            Boolean esIgualFechaVersion;
            String archivoVersionFileAppFirmaCylaria = System.IO.Path.Combine(installFolderFirmaCylaria, archivoVersion);
            String archivVersionFilePath = System.IO.Path.Combine(userFolderPath, archivoVersion);
            // If the install folder has no version.txt, esVersionIgual or File.Copy throws here
            // and construction fails, because nothing in this part is caught.
            if (System.IO.File.Exists(archivVersionFilePath))
            {

                esIgualFechaVersion = esVersionIgual();
                if (!esIgualFechaVersion)
                {
                    esIgualVersion = false;
                    System.IO.File.Copy(archivoVersionFileAppFirmaCylaria, archivVersionFilePath, true);
                }

            }
            else
            {
                esIgualVersion = false;
                // On first run the user copy is created, and esIgualVersion false forces the
                // config and logo refresh below.
                System.IO.File.Copy(archivoVersionFileAppFirmaCylaria, archivVersionFilePath, true);
            }


            String archivoFirmaNumeralFechaInvertidoAppFirmaCylaria = System.IO.Path.Combine(installFolderFirmaCylaria, firmaNumeralFechaInvertido);
            String archivFirmaNumeralFechaInvertidoPath = System.IO.Path.Combine(userFolderPath, firmaNumeralFechaInvertido);
            // This list is copied only when missing and is not refreshed on a version change,
            // unlike the config and the logos.
            if (!System.IO.File.Exists(archivFirmaNumeralFechaInvertidoPath))
            {
                System.IO.File.Copy(archivoFirmaNumeralFechaInvertidoAppFirmaCylaria, archivFirmaNumeralFechaInvertidoPath, true);


            }


            // copiar si no existe el archico de configuracion

            string archivoConfig = userFolderPath + fileXml;

            // The default config comes from the embedded resource, not from a file in the install
            // folder.
            string configurarXmlFirmaCylaria = Properties.Resources.CONFIG_FIRMAONPE;
            if (!System.IO.File.Exists(archivoConfig))
            {

                System.IO.File.WriteAllText(archivoConfig, configurarXmlFirmaCylaria);

            }
            else
            {
                // On a version change the user's config is deleted and rewritten, which discards
                // any edits made to it.
                if (!esIgualVersion)
                {
                    if (System.IO.File.Exists(archivoConfig))
                    {
                        System.IO.File.Delete(archivoConfig);
                    }
                    if (!System.IO.File.Exists(archivoConfig))
                    {
                        System.IO.File.WriteAllText(archivoConfig, configurarXmlFirmaCylaria);
                    }

                }
            }

            //copiar los logos si no existen o si cambio la version.

            if (System.IO.Directory.Exists(installFolderFirmaCylaria))
            {
                String logoFilePath1 = System.IO.Path.Combine(installFolderFirmaCylaria, nameLogo1);
                String logoFilePath2 = System.IO.Path.Combine(installFolderFirmaCylaria, nameLogo2);
                String logoFilePath3 = System.IO.Path.Combine(installFolderFirmaCylaria, nameLogo3);
                String logoFilePath4 = System.IO.Path.Combine(installFolderFirmaCylaria, nameLogo4);
                String logoFilePath5 = System.IO.Path.Combine(installFolderFirmaCylaria, nameLogo5);
                String logoFilePath6 = System.IO.Path.Combine(installFolderFirmaCylaria, nameLogo6);

                try
                {
                    if (System.IO.Directory.Exists(userFolderPathImage))
                    {
                        String logoFileCopiarPath = System.IO.Path.Combine(userFolderPathImage, logo1);
                        String logoFileCopiarPath2 = System.IO.Path.Combine(userFolderPathImage, logo2);
                        String logoFileCopiarPath3 = System.IO.Path.Combine(userFolderPathImage, logo3);
                        String logoFileCopiarPath4 = System.IO.Path.Combine(userFolderPathImage, logo4);
                        String logoFileCopiarPath5 = System.IO.Path.Combine(userFolderPathImage, logo5);
                        String logoFileCopiarPath6 = System.IO.Path.Combine(userFolderPathImage, logo6);


                        if (!System.IO.File.Exists(logoFileCopiarPath) || !esIgualVersion)
                        {
                            if (System.IO.File.Exists(logoFilePath1))
                            {
                                System.IO.File.Copy(logoFilePath1, logoFileCopiarPath, true);
                            }
                        }

                        if (!System.IO.File.Exists(logoFileCopiarPath2) || !esIgualVersion)
                        {

                            if (System.IO.File.Exists(logoFilePath2))
                            {
                                System.IO.File.Copy(logoFilePath2, logoFileCopiarPath2, true);
                            }
                        }

                        if (!System.IO.File.Exists(logoFileCopiarPath3) || !esIgualVersion)
                        {
                            if (System.IO.File.Exists(logoFilePath3))
                            {
                                System.IO.File.Copy(logoFilePath3, logoFileCopiarPath3, true);
                            }
                        }

                        if (!System.IO.File.Exists(logoFileCopiarPath4) || !esIgualVersion)
                        {
                            if (System.IO.File.Exists(logoFilePath4))
                            {
                                System.IO.File.Copy(logoFilePath4, logoFileCopiarPath4, true);
                            }
                        }

                        if (!System.IO.File.Exists(logoFileCopiarPath5) || !esIgualVersion)
                        {
                            if (System.IO.File.Exists(logoFilePath5))
                            {
                                System.IO.File.Copy(logoFilePath5, logoFileCopiarPath5, true);
                            }
                        }

                        if (!System.IO.File.Exists(logoFileCopiarPath6) || !esIgualVersion)
                        {
                            if (System.IO.File.Exists(logoFilePath6))
                            {
                                System.IO.File.Copy(logoFilePath6, logoFileCopiarPath6, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.SetMensajeLog("Error al copiar las imagenes.: " + ex.Message, true);
                }
            }

        }

        private void getInstallFolderFirmaCylaria()
        {
            // The 32-bit registry view is read, so on 64-bit Windows the key is looked up in the
            // WOW6432Node area.
            RegistryKey localMachine = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
            RegistryKey registryKey = localMachine.OpenSubKey(@"SOFTWARE\FirmaCYLARIA");
            if (registryKey != null)
            {
                // The base directory is the fallback both when the key is absent and when it lacks
                // installPath; a value that is not a string makes the cast throw.
                installFolderFirmaCylaria = (string)registryKey.GetValue("installPath", AppDomain.CurrentDomain.BaseDirectory);

            }
            else
                installFolderFirmaCylaria = AppDomain.CurrentDomain.BaseDirectory;
        }


        /**
            *  Graba un archivo en la carpeta cache del usuario.
            */
        public void grabarArchivoCache(String nombreArchivo, byte[] arrayBytes)
        {
            // Any existing file is deleted, then the bytes are written. Errors are shown to the
            // user and swallowed, so the caller cannot tell whether the write succeeded.
            try
            {
                String archivoCache = userFolderPathCache + nombreArchivo;
                if (File.Exists(archivoCache))
                {
                    File.Delete(archivoCache);
                }
                File.WriteAllBytes(archivoCache, arrayBytes);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /**
         * carga un archivo desde la carpeta cache del usuario.
         */
        public byte[] abrirArchivoChache(String nombreArchivo)
        {
            // Returns null both when the file does not exist and when reading failed, the latter
            // after a message box.
            byte[] arrayBytes = null;

            try
            {
                String archivoCache = userFolderPathCache + nombreArchivo;

                if (File.Exists(archivoCache))
                {
                    arrayBytes = File.ReadAllBytes(archivoCache);
                }

            }
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show(ex.Message);
                arrayBytes = null;
            }

            return arrayBytes;
        }

        /// <summary>
        /// urlImage is a file path passed to File.Copy. The existing target is deleted first
        /// because File.Copy without overwrite throws when the destination exists.
        /// </summary>
        public void grabarImageCache(string urlImage, string nameImage)
        {
            try
            {
                String srcImage = userFolderPathImage + nameImage;
                if (File.Exists(srcImage))
                {
                    File.Delete(srcImage);
                }
                File.Copy(urlImage, srcImage);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing if the image is absent; errors are shown, not thrown.
        /// </summary>
        public void eliminarImageCache(string nombreImage)
        {
            try
            {
                String srcImage = userFolderPathImage + nombreImage;
                if (File.Exists(srcImage))
                {
                    File.Delete(srcImage);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Compares only the first line of each version.txt with an exact, case-sensitive match;
        /// two empty files both give null and count as equal. It throws if either file is missing.
        /// </summary>
        public Boolean esVersionIgual()
        {
            Boolean esIgual = false;
            //VERSION DEL NUEVO EJECUTABLE

            String lineaVersionEjecutable = "";
            String archivoVersionFileAppFirmaCylaria = System.IO.Path.Combine(installFolderFirmaCylaria, archivoVersion);
            StreamReader filePlantillaEjecutable = new StreamReader(archivoVersionFileAppFirmaCylaria);
            lineaVersionEjecutable = filePlantillaEjecutable.ReadLine();

            //////// VERSION DEL QUE ESTA EN LA CARPETA DEL USUARIO
            String archivVersionFilePath = System.IO.Path.Combine(userFolderPath, archivoVersion);

            String lineaVersionProPath = "";
            StreamReader filePlantillaProPath = new StreamReader(archivVersionFilePath);
            lineaVersionProPath = filePlantillaProPath.ReadLine();

            if (System.String.Equals(lineaVersionEjecutable, lineaVersionProPath))
            {
                esIgual = true;
            }

            filePlantillaProPath.Close();
            filePlantillaEjecutable.Close();

            return esIgual;
        }

        /// <summary>
        /// Returns every line of the user copy, including blank ones, as strings; it throws if the
        /// file is missing, which the constructor normally prevents by copying it.
        /// </summary>
        public ArrayList listaDocumentosFirmaNumeralFechaInvertido()
        {
            ArrayList listaDocumentosFirmaNumeralFechaInvertido = new ArrayList();
            String archivoFirmaNumeralFechaInvertido = System.IO.Path.Combine(userFolderPath, firmaNumeralFechaInvertido);
            StreamReader archivoFirmaNumeralFechaInvertidoStreamReader = new StreamReader(archivoFirmaNumeralFechaInvertido);

            String lineaDirmaNumeralFechaInvertido;
            while ((lineaDirmaNumeralFechaInvertido = archivoFirmaNumeralFechaInvertidoStreamReader.ReadLine()) != null)
            {
                listaDocumentosFirmaNumeralFechaInvertido.Add(lineaDirmaNumeralFechaInvertido);
            }
            archivoFirmaNumeralFechaInvertidoStreamReader.Close();
            return listaDocumentosFirmaNumeralFechaInvertido;
        }
    }
}
