/*
 * Reports bad data by naming the field and then the function in ErrorMessages.WrongDataException,
 * optionally with the causing exception. The protected constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class WrongDataException : BaseApplicationException
    {
        public WrongDataException(string fieldName, string functionName)
            : base(string.Format(ErrorMessages.WrongDataException, fieldName, functionName))
        {  }

        public WrongDataException(string fieldName, string functionName, Exception inner)
            : base(string.Format(ErrorMessages.WrongDataException, fieldName, functionName), inner)
        {  }

        protected WrongDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
    }
}
