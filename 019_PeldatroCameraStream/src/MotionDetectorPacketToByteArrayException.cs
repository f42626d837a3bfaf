/*
 * Reports a failure to turn a motion detector packet into a byte array. The message is fixed and
 * has no device details. A second constructor keeps the underlying cause.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;

namespace Peldatro.CameraStream {
    [Serializable]
    public class MotionDetectorPacketToByteArrayException : BaseApplicationException {
        public MotionDetectorPacketToByteArrayException() : base(ErrorMessages.MotionDetectorPacketToByteArrayException) {

        }

        public MotionDetectorPacketToByteArrayException(Exception inner) : base(ErrorMessages.MotionDetectorPacketToByteArrayException, inner) {

        }

        protected MotionDetectorPacketToByteArrayException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context) { }
    }
}
