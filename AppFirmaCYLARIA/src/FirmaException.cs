/*
 * Exception type for signing failures, such as a certificate rejected during validation, with the
 * standard constructors including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace AppFirmaCYLARIA
{
    [Serializable()]
    public class FirmaException : System.Exception
    {
        public FirmaException() : base() { }
        public FirmaException(string message) : base(message) { }
        public FirmaException(string message, System.Exception inner) : base(message, inner) { }


        protected FirmaException(SerializationInfo info, StreamingContext context) :
        base(info, context)
        { }
    }
}
