using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая при инициализации FishEye-объектива
    /// </summary>
    [Serializable()]
    public class FisheyeInitializationException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргумента строку подключения
        /// </summary>
        /// <param name="connParams">Строка подключения</param>
        public FisheyeInitializationException(VideoSource.ConString connParams)
            : base(String.Format(Exceptions.ErrorMessages.FisheyeInitializationException, connParams.ip))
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
        public FisheyeInitializationException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.FisheyeInitializationException, connParams.ip), inner) 
        { 
            // Only this wrapping form shows a message box as well as logging. Callers choosing
            // between the two constructors also choose whether the user sees the error.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected FisheyeInitializationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
