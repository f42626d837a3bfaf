/*
 * Exception for a failed firmware update. Unlike CameraFirmwareVersionUpdatingException, it takes
 * no connection parameters and uses the FirmwareVersionUpdatingException resource string as its
 * message without formatting.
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
    public class FirmwareVersionUpdatingException : BaseApplicationException
    {
        public FirmwareVersionUpdatingException() : base(ErrorMessages.FirmwareVersionUpdatingException) { }
        /// <summary>
        /// Attaches the failure that interrupted the update as InnerException.
        /// </summary>
        public FirmwareVersionUpdatingException(Exception inner)
            : base(ErrorMessages.FirmwareVersionUpdatingException, inner) { }
        protected FirmwareVersionUpdatingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
