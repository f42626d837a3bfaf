/*
 * Declares a serializable exception whose message is the fixed RecLogNotFoundException resource
 * string, so it names no file; the protected constructor restores an instance from serialized
 * data.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.RecordStorage
{
    [Serializable]
    public class RecLogNotFoundException : BaseApplicationException
    {
        public RecLogNotFoundException()
            : base(ErrorMessages.RecLogNotFoundException)
        {
        }

        protected RecLogNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
