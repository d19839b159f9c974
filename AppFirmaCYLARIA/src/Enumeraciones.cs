/*
 * Enumerations for alert levels, message kinds, signature appearance styles and the answers of
 * confirmation windows. Each member's value follows its place from zero, so the first member of
 * every enum is its default value, and reordering members changes their numbers.
 */
namespace AppFirmaCYLARIA
{
    public enum TipoAlerta
    {
        Normal,
        Alerta,
        Error,
        Exito
    }

    public enum TipoMensaje
    {
        Basico,
        FirmaOk,
        FirmaCancelar,
        FirmaCancelar2,
        FirmaError,
        FirmaErrorCaduca,
        FirmaErrorTSL,
        FirmaCRLServer,
        FileError,
        CarpetaOk,
        CarpetaError
    }

    public enum TipoFirmaEstilo
    {
        GraphicAndDescription,
        GraphicAndDescriptionAndNumber
    }

    // Una ventana de confirmación cerrada sin elegir queda con el primer valor: cancelar.
    public enum ConfirmRpta
    {
        cancelar,
        si,
        no
    }

    public enum ConfirmRpta2
    {
        cancelar,
        si,
        no
    }

    public enum ConfirmRpta3
    {
        cancelar,
        si
    }

    public enum ConfirmRpta4
    {
        cancelar,
        si
    }
}
