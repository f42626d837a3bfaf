using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка парсинга идентификатора предустановки
    /// </summary>
    [Serializable()]
    public class ErrorOfParsePresetNumberException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргумента внутреннее исключение
        /// </summary>
        /// <param name="inner">Внутреннее исключение</param>
        public ErrorOfParsePresetNumberException(Exception inner)
            : base(Exceptions.ErrorMessages.ErrorOfParsePresetNumberException, inner) 
        { 
            // Only a wrapping constructor exists, so this error always carries the parse failure
            // as inner. The message takes no arguments and names no device. It is both logged and
            // shown.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected ErrorOfParsePresetNumberException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
