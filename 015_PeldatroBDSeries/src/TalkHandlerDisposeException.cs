using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка освобождения ресурсов, занятых TalkHandler
    /// </summary>
    [Serializable()]
    public class TalkHandlerDisposeException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргумента строку подключения
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        public TalkHandlerDisposeException(VideoSource.ConString connParams)
            : base(String.Format(Exceptions.ErrorMessages.TalkHandlerDisposeException, (connParams == null) ? "" : connParams.ip))
        {
            // A null connParams leaves the address slot {0} of the message empty instead of
            // throwing. A failure to release TalkHandler resources is both written to the log and
            // shown to the user in a message box.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox;
        }
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов строку подключения и исключение
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        /// <param name="inner">Внутреннее исключение</param>
        public TalkHandlerDisposeException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.TalkHandlerDisposeException, (connParams == null) ? "" : connParams.ip), inner) 
        { 
            // Same message, null handling and publish choice as the constructor above, with inner
            // kept as the cause of this error.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected TalkHandlerDisposeException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
