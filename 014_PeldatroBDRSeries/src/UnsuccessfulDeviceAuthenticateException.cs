using System;

using Peldatro.DifferentPublishExceptions;
using VideoSource;


namespace Peldatro.BDRSeries
{
    /// <summary>
    /// Исключение возникает, когда попытка аутентификации с Устройством не увенчалась успехом.
    /// </summary>
    [Serializable]
    public class UnsuccessfulDeviceAuthenticateException : DifferentPublishException
    {
        /// <summary>
        /// Исключение возникает, когда попытка аутентификации с Устройством не увенчалась успехом.
        /// </summary>
        public UnsuccessfulDeviceAuthenticateException(ConString conString, byte[] macAddress)
            : base(String.Format(ErrorMessages.UnsuccessfulDeviceAuthenticateException,
            conString.login, conString.ip, conString.port, conString.channel,
            macAddress != null ? ToolsClass.MacAddressToString(macAddress, ":") : "---"))
        {
            // The message is built from the connection login, ip, port and channel, plus the MAC
            // address joined with ":", or "---" when no address is known.
            this.publishVariant = PublishVariants.OnlyUser;
        }


        #region Serialization

        /// <summary>
        /// Required for deserialization; the base class restores the state.
        /// </summary>
        protected UnsuccessfulDeviceAuthenticateException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
