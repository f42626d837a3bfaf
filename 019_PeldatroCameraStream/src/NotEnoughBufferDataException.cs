/*
 * Reports a buffer holding fewer bytes than needed; for example, available 10 and required 16 give
 * "Not enough data in the buffer: 10 bytes, 16 needed."
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;

namespace Peldatro.CameraStream
{
    [Serializable]
    public class NotEnoughBufferDataException : BaseApplicationException
    {
        public NotEnoughBufferDataException(int available, int required)
            : base(String.Format("Not enough data in the buffer: {0} bytes, {1} needed.", available, required)) { }

        protected NotEnoughBufferDataException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
