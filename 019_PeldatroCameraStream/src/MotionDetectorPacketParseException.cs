/*
 * Reports a failure to parse a motion detector packet. The message is fixed and carries no
 * connection details. The original cause can optionally be attached as the inner exception.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;

namespace Peldatro.CameraStream {
    [Serializable]
    public class MotionDetectorPacketParseException : BaseApplicationException {
        public MotionDetectorPacketParseException() : base(ErrorMessages.MotionDetectorPacketParseException) {

        }

        public MotionDetectorPacketParseException(Exception inner) : base(ErrorMessages.MotionDetectorPacketParseException, inner) {

        }

        protected MotionDetectorPacketParseException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context) { }
    }
}
