using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CamSearch
{
    /// <summary>
    /// Исключение, описывающее ошибку определения модели устройства.
    /// </summary>
    [Serializable]
    public class DeviceSeriesUnknowException : DifferentPublishException
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="ip">Ip-адрес устройства, модель которого не определена.</param>
        public DeviceSeriesUnknowException(String ip) :
            base(String.Format(ErrorMessages.DeviceSeriesUnknowException, ip))
        {
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="info">Данные сериализации и десериализации.</param>
        /// <param name="context">Контекст потока десериализации.</param>
        protected DeviceSeriesUnknowException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
