/*
 * Exception types for a network listener's setup and client accepting, plus a failed object
 * construction. Each builds its message from the arguments and keeps the cause as the inner
 * exception. The protected constructors let the serialization runtime rebuild an instance from
 * stored data.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class PortListenerCreateException : BaseApplicationException
    {
        /// <summary>
        /// The format puts the address before the port: port 8080 and address "cam" give "Cannot
        /// listen on cam:8080."
        /// </summary>
        public PortListenerCreateException(int port, string address, Exception inner)
            : base(string.Format("Cannot listen on {1}:{0}.", port, address), inner)
        { }

        /// <summary>
        /// Part of the serializable exception pattern; without this constructor, deserializing the
        /// exception fails.
        /// </summary>
        protected PortListenerCreateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public class ClientAcceptBeginException : BaseApplicationException
    {
        public ClientAcceptBeginException(int port, string address, Exception inner)
            : base(string.Format("Cannot wait for clients on {1}:{0}.", port, address), inner)
        { }

        protected ClientAcceptBeginException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public class ClientAcceptEndException : BaseApplicationException
    {
        /// <summary>
        /// Placeholder {0} is the client, and the address again comes before the port: client "c1",
        /// port 8080 and address "cam" give "Cannot accept the client c1 on cam:8080."
        /// </summary>
        public ClientAcceptEndException(string client, int port, string address, Exception inner)
            : base(string.Format("Cannot accept the client {0} on {2}:{1}.", client, port, address), inner)
        { }

        protected ClientAcceptEndException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// Creating an object of the named class failed.
    /// </summary>
    [Serializable]
    public class ObjectConstructorException : BaseApplicationException
    {
        /// <summary>
        /// The class name is only placed in the text, and the cause of the failed construction
        /// stays available as InnerException.
        /// </summary>
        public ObjectConstructorException(string className, Exception inner)
            : base(string.Format("Cannot create an object of {0}.", className), inner)
        { }

        protected ObjectConstructorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
