using System;

using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDRSeries
{
    /// <summary>
    /// Исключение возникает в случае если в ответе устройства не найден код возврата 
    /// или код возврата указывает на выполнение с ошибкой.
    /// </summary>
    [Serializable]
    public class BadReturnCodeInDeviceResponseException : DifferentPublishException
    {
        /// <summary>
        /// Исключение возникает в случае если в ответе устройства не найден код возврата 
        /// или код возврата указывает на выполнение с ошибкой.
        /// </summary>
        public BadReturnCodeInDeviceResponseException(string uri, string returnCode)
            : base(string.Format(ErrorMessages.BadReturnCodeInDeviceResponseException, uri, returnCode))
        {
            // The message is built from the uri and the return code. The OnlyUser variant tells
            // the base exception how to publish it.
            this.publishVariant = PublishVariants.OnlyUser;
        }

        #region Serialization

        /// <summary>
        /// Required so the exception can cross serialization boundaries; state is restored by the
        /// base class.
        /// </summary>
        protected BadReturnCodeInDeviceResponseException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
