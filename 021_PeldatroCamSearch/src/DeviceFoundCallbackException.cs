using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CamSearch
{
    /// <summary>
    /// Исключение, описывающее неудачное срабатывание callback функции.
    /// </summary>
    [Serializable]
    public class DeviceFoundCallbackException : DifferentPublishException
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="inner">Внутреннее исключение, приведшее к возникновению данного.</param>
        public DeviceFoundCallbackException(Exception inner) :
            base(String.Format(ErrorMessages.DeviceFoundCallbackException), inner)
        {
            // Always published as WriteLogAndDescription, whatever the caller passes.
            // GetDeviceChannelsException is the type whose variant the caller chooses.
            this.publishVariant = PublishVariants.WriteLogAndDescription;
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="info">Данные сериализации и десериализации.</param>
        /// <param name="context">Контекст потока десериализации.</param>
        protected DeviceFoundCallbackException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
