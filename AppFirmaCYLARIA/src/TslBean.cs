/*
 * Holds an Id and a Nombre string as settable properties.
 */
using System;

namespace AppFirmaCYLARIA
{
    public class TslBean
    {
        public String Id { get; set; }
        public String Nombre { get; set; }
    }
}
