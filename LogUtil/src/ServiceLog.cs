using System;
using System.IO;

namespace LogUtil
{
    /// <summary>
    /// Archivo de log de la aplicación: una línea por mensaje con fecha, marca de error, clase y
    /// mensaje. Mientras no se inicia, los mensajes no se escriben.
    /// </summary>
    public static class ServiceLog
    {
        private static readonly object bloqueo = new object();
        private static string rutaArchivoLog;

        /// <param name="rutaCarpetaLogs">Carpeta donde se escribe el log del día.</param>
        public static void IniciaLog(string rutaCarpetaLogs, bool borrarLogAnterior)
        {
            Directory.CreateDirectory(rutaCarpetaLogs);
            string ruta = Path.Combine(rutaCarpetaLogs, "log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            lock (bloqueo)
            {
                rutaArchivoLog = ruta;
            }
        }

        internal static void Escribir(string className, string mensaje, bool esError)
        {
            lock (bloqueo)
            {
                if (rutaArchivoLog == null)
                    return;
                File.AppendAllText(rutaArchivoLog, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    + (esError ? " [ERROR] " : " [INFO]  ") + className + " - " + mensaje + Environment.NewLine);
            }
        }
    }
}
