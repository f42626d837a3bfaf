/*
 * Reports a failure to extract a frame from a device stream. A null connection object gives an
 * empty address in the message, and a null ip formats as empty as well.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;

namespace Peldatro.CameraStream {
    [Serializable]
    public class FrameExtractException : BaseApplicationException {
        public FrameExtractException(ConString connectionParams) : base(String.Format(ErrorMessages.FrameExtractException, connectionParams == null ? "" : connectionParams.ip)) {
            
        }

        public FrameExtractException(ConString connectionParams, Exception inner) : base(String.Format(ErrorMessages.FrameExtractException, connectionParams == null ? "" : connectionParams.ip), inner) {
            
        }

        protected FrameExtractException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context) { }
    }
}
