namespace AppFirmaCYLARIA
{
    /// <summary>
    /// Pantalla de inicio: muestra el avance de la carga y se cierra al terminar.
    /// </summary>
    public interface ISplashScreen
    {
        void AddMessage(string message);
        void LoadComplete();
    }
}
