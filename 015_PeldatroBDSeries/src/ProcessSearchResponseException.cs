using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;
using System.Net;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая при обработке ответа Search-запроса
    /// </summary>
    [Serializable()]
    public class ProcessSearchResponseException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов IP-адрес узла, с которого был получен ответ и внутреннее исключение.
        /// </summary>
        /// <param name="ep">IP-адрес узла, с которого был получен ответ</param>
        /// <param name="inner">Внутреннее исключение</param>
        public ProcessSearchResponseException(IPEndPoint ep, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.ProcessSearchResponseException, ep), inner)
        {
            // ep is formatted through its ToString, so slot {0} holds the address and port. A null
            // ep leaves the slot empty. Only a wrapping constructor exists, so this error always
            // carries the failure as inner. It is logged and shown.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox;
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected ProcessSearchResponseException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
