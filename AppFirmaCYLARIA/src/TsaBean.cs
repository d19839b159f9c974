/*
 * Holds six strings, Id, Url, User, Password, Estado and DetalleEst, each freely settable.
 */
using System;

namespace AppFirmaCYLARIA
{
    public class TsaBean
    {        
        public String Id { get; set; }
        public String Url { get; set; }
        public String User { get; set; }
        public String Password { get; set; }
        public String Estado { get; set; }
        public String DetalleEst { get; set; }         
    }
}
