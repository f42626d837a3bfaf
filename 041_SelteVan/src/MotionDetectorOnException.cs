/*
 * Exception for a failure to start motion detection on the recording server. The camera IP from
 * the connection parameters is inserted into the MotionDetectorOnException template.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке запуска детектора движения на сервере записи.
    /// </summary>
    [global::System.Serializable]
    public class MotionDetectorOnException : BaseApplicationException
    {
        /// <summary>
        /// connParams must not be null, since its ip field is read while the message is formatted.
        /// </summary>
        public MotionDetectorOnException(ConString connParams)
            : base(string.Format(ErrorMessages.MotionDetectorOnException, connParams.ip)) { }
        public MotionDetectorOnException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.MotionDetectorOnException, connParams.ip), inner) { }
        protected MotionDetectorOnException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
