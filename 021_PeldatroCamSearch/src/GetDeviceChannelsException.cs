using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;
using VideoSource;

namespace Peldatro.CamSearch
{
    /// <summary>
    /// Исключение, описывающее ошибку получения количества каналов видеокодирования устройства.
    /// </summary>
    [Serializable]
    public class GetDeviceChannelsException : DifferentPublishException
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="conString">Параметры подключения, при которых сложилась ошибка получения данных.</param>
        /// <param name="inner">Внутреннее исключение, приведшее к возникновению данного.</param>
        public GetDeviceChannelsException(ConString conString, Exception inner, PublishVariants publishVariants = PublishVariants.Default) :
            base(String.Format(ErrorMessages.GetDeviceChannelsException, String.Format("{0}({1})", conString.ip, conString.port)), inner)
        {
            // The caller picks the publish variant, and it defaults to PublishVariants.Default.
            // The message names the device as "ip(port)", e.g. ip "cam1" with port 8000 gives
            // "cam1(8000)".
            this.publishVariant = publishVariants;
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="info">Данные сериализации и десериализации.</param>
        /// <param name="context">Контекст потока десериализации.</param>
        protected GetDeviceChannelsException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
