/*
 * Checks that after ServiceLog.IniciaLog points at a fresh folder, an error message is written to
 * the first file there. The line must start with date and time and end with "[ERROR]", the class
 * name and the message.
 */
using System.IO;
using System.Text.RegularExpressions;
using LogUtil;
using Xunit;

namespace Security.Tests
{
    public class LogUtilTests
    {
        [Fact]
        public void SetMensajeLog_WritesADatedLineWithClassAndErrorMarkToTheLogFolder()
        {
            string folder = Pki.TempFolder();
            ServiceLog.IniciaLog(folder, false);
            new Log("Clase.De.Prueba").SetMensajeLog("mensaje de prueba", true);
            Assert.Contains(File.ReadAllLines(Directory.GetFiles(folder)[0]), line => Regex.IsMatch(line,
                @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d.*\[ERROR\] Clase\.De\.Prueba - mensaje de prueba$"));
        }
    }
}
