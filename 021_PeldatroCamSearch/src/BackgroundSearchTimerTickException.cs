using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CamSearch
{
    /// <summary>
    /// Исключение, описывающее неудачное срабатывание работы таймера.
    /// </summary>
    [Serializable]
    public class BackgroundSearchTimerTickException : DifferentPublishException
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="inner">Внутреннее исключение, приведшее к возникновению данного.</param>
        public BackgroundSearchTimerTickException(Exception inner) :
            base(String.Format(ErrorMessages.BackgroundSearchTimerTickException), inner)
        {
            // The publish variant is fixed here. GetDeviceChannelsException lets the caller choose
            // it instead.
            this.publishVariant = PublishVariants.WriteLogAndDescription;
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="info">Данные сериализации и десериализации.</param>
        /// <param name="context">Контекст потока десериализации.</param>
        protected BackgroundSearchTimerTickException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
