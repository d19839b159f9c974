/*
 * Holds an Id and two name strings as settable properties.
 */
using System;

namespace AppFirmaCYLARIA
{
    public class CrlBean
    {
        public String Id { get; set; }
        public String Nombre1 { get; set; }
        public String Nombre2 { get; set; }
    }
}
