using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая при освобождении ресурсов FishEye-объектива
    /// </summary>
    [Serializable()]
    public class EPTZWrapperDisposeException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргумента строку подключения
        /// </summary>
        /// <param name="conParams">Строка подключения</param>
        public EPTZWrapperDisposeException(VideoSource.ConString conParams)
            : base(String.Format(Exceptions.ErrorMessages.EPTZWrapperDisposeException, conParams.ip))
        {
            // connParams must not be null, because its ip is read while the message is built.
            // Writing publishVariant without base reaches the same inherited member. Both
            // constructors log the error and show a message box.
            publishVariant = PublishVariants.writeToLogAndShowMessageBox;
        }
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов строку подключения и внутреннее исключение
        /// </summary>
        /// <param name="conParams">Строка подключения</param>
        /// <param name="inner">Внутреннее исключение</param>
        public EPTZWrapperDisposeException(VideoSource.ConString conParams, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.EPTZWrapperDisposeException, conParams.ip), inner) 
        { 
            // Same non-null rule, message and publish choice as the constructor above, with inner
            // kept as the cause.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected EPTZWrapperDisposeException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
