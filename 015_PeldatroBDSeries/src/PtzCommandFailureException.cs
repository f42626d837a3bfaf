using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка выполнения PTZ-команды
    /// </summary>
    [Serializable()]
    public class PtzCommandFailureException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор
        /// </summary>
        public PtzCommandFailureException()
            :base(Exceptions.ErrorMessages.PtzCommandFailureException) 
        { 
            // The message takes no arguments, so it names neither the device nor the command. No
            // inner exception can be attached. The error is both logged and shown in a message
            // box.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected PtzCommandFailureException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
