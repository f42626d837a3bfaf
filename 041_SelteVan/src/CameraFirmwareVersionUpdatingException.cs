/*
 * Exception for a failed camera firmware update, whose message inserts the camera IP into the
 * CameraFirmwareVersionUpdatingException template.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке процедуры обновления прошивки камеры.
    /// </summary>
    [global::System.Serializable]
    public class CameraFirmwareVersionUpdatingException : BaseApplicationException
    {
        /// <summary>
        /// Accepts null input: if connParams or its ip is null, an empty string fills placeholder
        /// {0}, so building the exception does not itself throw.
        /// </summary>
        public CameraFirmwareVersionUpdatingException(ConString connParams)
            : base(string.Format(ErrorMessages.CameraFirmwareVersionUpdatingException,
            connParams == null || connParams.ip == null ? "" : connParams.ip)) { }
        /// <summary>
        /// Formats the message the same null-tolerant way and keeps the cause as InnerException.
        /// </summary>
        public CameraFirmwareVersionUpdatingException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.CameraFirmwareVersionUpdatingException,
            connParams == null || connParams.ip == null ? "" : connParams.ip), inner) { }
        protected CameraFirmwareVersionUpdatingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
