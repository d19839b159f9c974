/*
 * Carries a message from a sender to a destination with an action, an operation number, an error
 * code, a text and an optional list of EjecutarFirma requests. ToString serialises the whole
 * message to JSON.
 */
using AppFirmaCYLARIA.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AppFirmaCYLARIA.Model
{
    class Message
    {
        public String message { get; set; }
        public List<EjecutarFirma> messageFM { get; set; }
        public String sender { get; set; }
        public String destination { get; set; }
        public string accion { get; set; }
        public string error { get; set; }
        public String nrOperacion { get; set; }

        /// <summary>
        /// The default state reads as a failure, with error "1" and message "ERROR", until the
        /// fields are overwritten.
        /// </summary>
        public Message()
        {
            error = "1";
            message = "ERROR";
        }
        
        public Message(String destination, String error, String message, String sender, String accion, String nrOperacion) {
            this.destination = destination;
            this.error = error;
            this.message = message;
            this.sender = sender;
            this.accion = accion;
            this.nrOperacion = nrOperacion;
        }
        
        /// <summary>
        /// messageFM serialises as null unless set, because neither constructor creates it.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
