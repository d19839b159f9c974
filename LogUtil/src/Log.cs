namespace LogUtil
{
    /// <summary>
    /// Bitácora de una clase: cada mensaje se escribe con el nombre de la clase en el log que
    /// inició ServiceLog.IniciaLog.
    /// </summary>
    public class Log
    {
        private string _className;

        public Log(string className)
        {
            _className = className;
        }

        public void SetMensajeLog(string mensaje, bool esError)
        {
            ServiceLog.Escribir(_className, mensaje, esError);
        }
    }
}
