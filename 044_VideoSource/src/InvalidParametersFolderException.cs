/*
 * Reports a folder problem by formatting ErrorMessages.InvalidParametersFolderException with the
 * folder path, optionally keeping the causing exception as InnerException. The protected
 * constructor is the serialization hook that a [Serializable] exception needs.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class InvalidParametersFolderException : BaseApplicationException
    {
        public InvalidParametersFolderException(string folder)
            : base(string.Format(ErrorMessages.InvalidParametersFolderException, folder))
        {  }

        public InvalidParametersFolderException(string folder,Exception inner)
            : base(string.Format(ErrorMessages.InvalidParametersFolderException, folder), inner)
        {  }

        protected InvalidParametersFolderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
    }
}
