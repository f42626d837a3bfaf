using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая во время установки недопустимых значений
    /// </summary>
    [Serializable()]
    public class InvalidParametersException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргумента имя параметра
        /// </summary>
        /// <param name="parameter">Имя параметра</param>
        public InvalidParametersException(string parameter)
            : base(String.Format(Exceptions.ErrorMessages.ProfileConfigSetException, parameter))
        {
            // parameter fills slot {0} of the message. A null parameter leaves that slot empty
            // instead of throwing. The error is published with alwaysWriteToLog, and no message
            // box variant is chosen.
            base.publishVariant = PublishVariants.alwaysWriteToLog;
        }
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов имя параметра и внутреннее исключение
        /// </summary>
        /// <param name="parameter">Имя параметра</param>
        /// <param name="inner">Внутреннее исключение</param>
        public InvalidParametersException(string parameter, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.ProfileConfigSetException, parameter), inner) 
        { 
            // Same message and alwaysWriteToLog choice as the constructor above, with inner kept
            // as the cause.
            base.publishVariant = PublishVariants.alwaysWriteToLog; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected InvalidParametersException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
