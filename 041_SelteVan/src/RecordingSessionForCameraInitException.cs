/*
 * Exception for a failure to create a one-off video recording session for a camera. Its message
 * inserts the camera IP into the RecordingSessionForCameraInitException template.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке создания объекта разового сеанса видеозаписи.
    /// </summary>
    [global::System.Serializable]
    public class RecordingSessionForCameraInitException : BaseApplicationException
    {
        /// <summary>
        /// connParams must not be null; its ip fills placeholder {0}, and the inner-exception
        /// overload below formats the same message.
        /// </summary>
        public RecordingSessionForCameraInitException(ConString connParams)
            : base(string.Format(ErrorMessages.RecordingSessionForCameraInitException, connParams.ip)) { }
        public RecordingSessionForCameraInitException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.RecordingSessionForCameraInitException, connParams.ip), inner) { }
        protected RecordingSessionForCameraInitException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
