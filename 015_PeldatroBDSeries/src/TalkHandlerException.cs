using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, порожденная конструктором TalkHandler
    /// </summary>
    [Serializable()]
    public class TalkHandlerException : DifferentPublishException
    {

        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргумента строку подключения
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        public TalkHandlerException(VideoSource.ConString connParams)
            : base(String.Format(Exceptions.ErrorMessages.TalkHandlerException, (connParams == null) ? "" : connParams.ip))
        {
            // A null connParams is allowed: the address slot {0} of the message is then filled
            // with an empty string instead of throwing. A failure in the TalkHandler constructor
            // is both logged and shown to the user in a message box.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox;
        }
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов строку подключения и исключение
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        /// <param name="inner">Внутреннее исключение</param>
        public TalkHandlerException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.TalkHandlerException, (connParams == null)?"":connParams.ip), inner) 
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
        protected TalkHandlerException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
