/*
 * Shares a short parameter string between running copies of this program through a named
 * memory-mapped region, and signals another copy with a window message. crearNuevoMMF claims the
 * name at start-up and keeps the mapping in mmf. grabarCadenaMMF and leoCandenaMMF each reopen the
 * mapping by name and use the same layout: an Int32 length at offset 0, then one byte per
 * character from offset 4. enviarCadenaMMFParaAplicacionPrincipal sends RF_TESTMESSAGE, with both
 * parameters zero, to every other process that has this program's name.
 */
using LogUtil;
using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AppFirmaCYLARIA
{
    //Memory Mapped File
    public class ServiceMMF
    {
        public String MMF_NAME { get { return "paramFirmaCylaria.txt"; } }
        public MemoryMappedFile mmf { get; set; }
        /// <summary>
        /// Message id passed to SendMessage; the receiving window has to test for this same value.
        /// </summary>
        public int RF_TESTMESSAGE = 0xA123;
        public Log log = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

        public ServiceApp serviceApp { get; set; }

        public ServiceMMF()
        {
            serviceApp = new ServiceApp();
        }

        public void crearNuevoMMF()
        {
            try
            {
                // CreateNew throws when the name already exists, so a failure here means another
                // copy holds it; this copy then shows a notice and calls serviceApp's
                // terminarOtrosFirmaCylaria and matarEsteProceso.
                mmf = MemoryMappedFile.CreateNew(MMF_NAME, 5);
            }
            catch (Exception mmfEx)
            {
                log.SetMensajeLog("Error al crear la MMF." + mmfEx.Message, true);
                MessageBox.Show("El aplicativo FirmaCYLARIA ya esta siendo utilizado. \n" + mmfEx.Message, "AVISO");
                serviceApp.terminarOtrosFirmaCylaria();
                serviceApp.matarEsteProceso();
            }
        }

        public void grabarCadenaMMF(String parametros)
        {
            try
            {
                MemoryMappedFile mmf = MemoryMappedFile.OpenExisting(MMF_NAME);
                MemoryMappedViewAccessor accessor = mmf.CreateViewAccessor();

                byte[] theMessageBytes = new byte[parametros.Length];
                for (int i = 0; i < parametros.Length; i++)
                {
                    // The cast keeps only the low 8 bits of each char, so 'ñ' (U+00F1) survives
                    // but characters above U+00FF are changed.
                    theMessageBytes[i] = (byte)parametros[i];
                }

                // The first four bytes store the length, so a string of several paths fits as
                // well; the characters follow from byte 4.
                accessor.Write(0, parametros.Length);
                // j starts at 1, so offset j + 3 puts the first character at byte 4; for "ab" the
                // length 2 fills bytes 0 to 3, 'a' is at 4 and 'b' at 5.
                for (int j = 1; j <= parametros.Length; j++)
                {
                    accessor.Write(j + 3, theMessageBytes[j - 1]);
                }
                accessor.Dispose();
                mmf.Dispose();
            }
            catch (Exception mmfEx)
            {
                log.SetMensajeLog("Error al grabar cadena MMF: " + mmfEx.Message, true);
            }
        }

        public String leoCandenaMMF()
        {
            String parametros = "";
            try
            {
                MemoryMappedFile mmf = MemoryMappedFile.OpenExisting(MMF_NAME);
                MemoryMappedViewAccessor accessor = mmf.CreateViewAccessor();
                // The length in the first four bytes sets how many bytes follow; any failure is
                // only logged, and the empty string is returned.
                int theBytesArrayLenght = accessor.ReadInt32(0);
                byte[] theMessageBytes = new byte[theBytesArrayLenght];
                for (int i = 1; i <= theBytesArrayLenght; i++)
                {
                    theMessageBytes[i - 1] = accessor.ReadByte(i + 3);
                }
                accessor.Dispose();
                mmf.Dispose();
                for (int i = 0; i < theMessageBytes.Length; i++)
                {
                    parametros = parametros + (char)theMessageBytes[i];
                }
            }
            catch (Exception mmfEx)
            {
                log.SetMensajeLog("Error al leer en MMF: " + mmfEx.Message, true);
            }
            return parametros;
        }

        public void enviarCadenaMMFParaAplicacionPrincipal()
        {
            Process curProcess = Process.GetCurrentProcess();
            // The match is by process name, so the result includes this process; the Id check
            // keeps the message from going to itself.
            Process[] thePreviousProcesses = Process.GetProcessesByName(curProcess.ProcessName);
            if (thePreviousProcesses.Length > 1)
            {
                foreach (Process proc in thePreviousProcesses)
                {
                    if (proc.Id != curProcess.Id)
                    {
                        // SendMessage waits until the target window has handled the message.
                        SendMessage(proc.MainWindowHandle, RF_TESTMESSAGE, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
            else
            {
                log.SetMensajeLog("Si no se encuentra la aplicación principal, debería abrirse esta como principal.", true);
            }
        }
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessage(IntPtr hwnd, [MarshalAs(UnmanagedType.U4)] int Msg, IntPtr wParam, IntPtr lParam);
    }
}
