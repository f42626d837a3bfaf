using System;

using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDRSeries
{
    /// <summary>
    /// Исключение возникает в случае если в ответе устройства не найден код возврата.
    /// </summary>
    [Serializable]
    public class DeviceResponseNotContainsReturnCodeException : DifferentPublishException
    {
        /// <summary>
        /// Исключение возникает в случае если в ответе устройства не найден код возврата.
        /// </summary>
        public DeviceResponseNotContainsReturnCodeException(string uri)
            : base(string.Format(ErrorMessages.DeviceResponseNotContainsReturnCodeException, uri))
        {
            // The uri fills the {0} placeholder of the localized message; the OnlyUser publish
            // variant is set as for the other device exceptions.
            this.publishVariant = PublishVariants.OnlyUser;
        }

        #region Serialization

        /// <summary>
        /// The serialization constructor lets the exception be deserialized; the base class
        /// restores its state.
        /// </summary>
        protected DeviceResponseNotContainsReturnCodeException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
