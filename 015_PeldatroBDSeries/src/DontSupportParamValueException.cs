using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая при попытке чтения/записи неподдерживаемого устройством параметра
    /// </summary>
    [Serializable()]
    public class DontSupportParamValueException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов имя и значение параметра
        /// </summary>
        /// <param name="Name">Имя параметра</param>
        /// <param name="Value">Значение параметра</param>
        public DontSupportParamValueException(string Name, string Value)
            : base(String.Format(Exceptions.ErrorMessages.DontSupportParamValueException, Name, Value))
        {
        }
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов имя, значение параметра и внутреннее исключение
        /// </summary>
        /// <param name="Name">Имя параметра</param>
        /// <param name="Value">Значение параметра</param>
        /// <param name="inner">Внутреннее исключение</param>
        public DontSupportParamValueException(string Name, string Value, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.DontSupportParamValueException, Name, Value), inner) { }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected DontSupportParamValueException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
