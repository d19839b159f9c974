/*
 * Holds a message's type, code and description. The constructor defaults them to
 * TipoMensaje.Basico, "000" and null.
 */
using System;

namespace AppFirmaCYLARIA
{
    class MensajeBean
    {
        public TipoMensaje Tipo { get; set; }
        public String Codigo { get; set; }
        public String Descripcion { get; set; }

        public MensajeBean()
        {
            Tipo = TipoMensaje.Basico;
            Codigo = "000";
            Descripcion = null;
        }
    }
}
