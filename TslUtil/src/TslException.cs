/*
 * Exception type for trust list load and lookup failures; each of its four constructors, including
 * the serialization one, passes straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace TslUtil
{
    [Serializable()]
    public class TslException : Exception
    {
        public TslException() : base() { }
        public TslException(string message) : base(message) { }
        public TslException(string message, System.Exception inner) : base(message, inner) { }
        protected TslException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
