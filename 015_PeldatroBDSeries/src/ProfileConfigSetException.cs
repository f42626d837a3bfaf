using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка записи конфигурации настроек профайлов
    /// </summary>
    [Serializable()]
    public class ProfileConfigSetException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргумента строку подключения
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        public ProfileConfigSetException(VideoSource.ConString connParams)
            : base(String.Format(Exceptions.ErrorMessages.ProfileConfigSetException, connParams.Host))
        {
            // connParams must not be null, because its Host is read while the message is built,
            // before this body runs. The error is published with alwaysWriteToLog. That is a
            // different variant from the writeToLog used by the request-creation error.
            base.publishVariant = PublishVariants.alwaysWriteToLog;
        }
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов строку подключения и исключение
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        /// <param name="inner">Внутреннее исключение</param>
        public ProfileConfigSetException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.ProfileConfigSetException, connParams.Host), inner) 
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
        protected ProfileConfigSetException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
