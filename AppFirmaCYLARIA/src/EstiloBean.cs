/*
 * Holds three settable strings: Id, Color and Codigo.
 */
using System;

namespace AppFirmaCYLARIA
{
    public class EstiloBean
    {
        public String Id { get; set; }
        public String Color { get; set; }
        public String Codigo { get; set; }
    }
}
