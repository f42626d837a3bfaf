using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая при установке параметров функции "Преобразование FishEye" 
    /// </summary>
    [Serializable()]
    public class SetFishEyeParametrsException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргумента строку подключения
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        public SetFishEyeParametrsException(VideoSource.ConString connParams)
            : base(String.Format(Exceptions.ErrorMessages.SetFishEyeParametrsException, connParams.ip))
        {
            // connParams must not be null, because its ip is read while the message is built. Both
            // constructors publish with alwaysWriteToLog, so the choice does not depend on whether
            // an inner exception is attached.
            base.publishVariant = PublishVariants.alwaysWriteToLog;
        }
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов строку подключения и внутреннее исключение
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        /// <param name="inner">Внутреннее исключение</param>
        public SetFishEyeParametrsException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.SetFishEyeParametrsException, connParams.ip), inner) 
        { 
            // Same non-null rule, message and alwaysWriteToLog choice as the constructor above,
            // with inner kept as the cause.
            base.publishVariant = PublishVariants.alwaysWriteToLog; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected SetFishEyeParametrsException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
