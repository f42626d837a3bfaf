using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая при декодировании и деварпинге кадра
    /// </summary>
    [Serializable()]
    public class DecodeAndDewarpFrameException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргумента строку подключения
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        public DecodeAndDewarpFrameException(VideoSource.ConString connParams)
            : base(String.Format(Exceptions.ErrorMessages.DecodeAndDewarpFrameException, connParams.ip))
        {
            // connParams must not be null, because its ip is read while the message is built.
            // Without an inner exception this error uses alwaysWriteToLog. The wrapping
            // constructor below uses writeToLogAndShowMessageBox instead.
            base.publishVariant = PublishVariants.alwaysWriteToLog;
        }
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов строку подключения и внутреннее исключение
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        /// <param name="inner">Внутреннее исключение</param>
        public DecodeAndDewarpFrameException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.DecodeAndDewarpFrameException, connParams.ip), inner) 
        { 
            // Only this wrapping form shows a message box as well as logging. Picking a
            // constructor therefore also decides whether the user sees the error.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected DecodeAndDewarpFrameException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
