/*
 * Holds an Id and a Name string as settable properties.
 */
using System;

namespace AppFirmaCYLARIA
{
    public class UbicacionBean
    {
        public String Id { get; set; }
        public String Name { get; set; }
    }
}
