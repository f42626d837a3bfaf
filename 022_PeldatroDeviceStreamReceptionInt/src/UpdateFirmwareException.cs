/*
 * Defines a serializable exception for a failed firmware update. Its message comes from the
 * ErrorMessages template, formatted with the device's IP string.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.DeviceStreamReceptionInterface
{
    [Serializable]
    public class UpdateFirmwareException : DifferentPublishException
    {
        /// <summary>
        /// The ip value is the only argument passed to string.Format for the template.
        /// </summary>
        public UpdateFirmwareException(string ip) : base(string.Format(ErrorMessages.UpdateFirmwareException, ip)) { }
        public UpdateFirmwareException(string ip, Exception inner) : base(string.Format(ErrorMessages.UpdateFirmwareException, ip), inner) { }
        /// <summary>
        /// This is the serialization constructor, which restores the exception from serialized
        /// data.
        /// </summary>
        protected UpdateFirmwareException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
