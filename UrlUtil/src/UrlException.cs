using System;

namespace UrlUtil
{
    /// <summary>
    /// Needed with the protected constructor so the exception can cross application domains.
    /// </summary>
    [Serializable()]
    public class UrlException : Exception
    {
        public UrlException() : base() { }
        public UrlException(string message) : base(message) { }
        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public UrlException(string message, System.Exception inner) : base(message, inner) { }
        
        // A constructor is needed for serialization when an 
        // exception propagates from a remoting server to the client.  
        protected UrlException(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
