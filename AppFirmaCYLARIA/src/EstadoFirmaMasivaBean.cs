/*
 * Holds a single settable Estado string and nothing else.
 */
using System;

namespace AppFirmaCYLARIA
{
    public class EstadoFirmaMasivaBean
    {
        public String Estado { get; set; }
    }
}
