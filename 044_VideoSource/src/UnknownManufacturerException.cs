/*
 * Builds its message from ErrorMessages.UnknownManufacturerException with two values: the ip field
 * of the given ConString and a note. The note is empty except in the overload that takes one, and
 * the protected constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class UnknownManufacturerException : BaseApplicationException
    {
        /// <summary>
        /// connParams must not be null, because its ip field is read while the message is built.
        /// </summary>
        public UnknownManufacturerException(ConString connParams)
            : base(string.Format(ErrorMessages.UnknownManufacturerException, connParams.ip, ""))
        {  }

        public UnknownManufacturerException(ConString connParams,string note)
            : base(string.Format(ErrorMessages.UnknownManufacturerException, connParams.ip,note))
        {  }

        public UnknownManufacturerException(ConString connParams,Exception inner)
            : base(string.Format(ErrorMessages.UnknownManufacturerException, connParams.ip, ""), inner)
        {  }

        protected UnknownManufacturerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
    }
}
