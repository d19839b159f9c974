/*
 * Holds a message text, a code and an error flag that starts false.
 */
using System;

namespace AppFirmaCYLARIA
{
    public class MessageThreadBean
    {
        public String mensaje { get; set; }
        public String codigo { get; set; }
        public Boolean esError { get; set; }

        public MessageThreadBean() {
            esError = false;
        }
    }
}
