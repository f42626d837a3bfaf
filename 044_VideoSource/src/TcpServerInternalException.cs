/*
 * Wraps a TCP server failure by inserting the caller's message into the
 * ErrorMessages.TcpServerInternalException template, so the final text is that template and not
 * the raw message. An optional inner exception keeps the cause.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class TcpServerInternalException : BaseApplicationException
    {
        public TcpServerInternalException(string message)
            : base(string.Format(ErrorMessages.TcpServerInternalException, message))
        {  }

        public TcpServerInternalException(string message, Exception inner)
            : base(string.Format(ErrorMessages.TcpServerInternalException, message), inner)
        { }

        protected TcpServerInternalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
