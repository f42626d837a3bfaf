/*
 * Inserts the given IP address string into ErrorMessages.WrongIPAddressException and can keep an
 * inner exception as the cause. The protected constructor lets the exception be rebuilt when it is
 * deserialized.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class WrongIPAddressException : BaseApplicationException
    {
        public WrongIPAddressException(string ipAddr)
            : base(string.Format(ErrorMessages.WrongIPAddressException, ipAddr))
        {  }

        public WrongIPAddressException(string ipAddr,Exception inner)
            : base(string.Format(ErrorMessages.WrongIPAddressException, ipAddr),inner)
        {  }

        protected WrongIPAddressException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
    }
}
