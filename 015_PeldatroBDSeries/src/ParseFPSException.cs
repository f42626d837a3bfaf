using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая при парсинге значения fps
    /// </summary>
    [Serializable()]
    public class ParseFPSException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор
        /// </summary>
        public ParseFPSException() 
            : base(Exceptions.ErrorMessages.ParseFPSException) { }
        /// <summary>
        /// Стандартный конструктор, принимающий в качестве аргумента внутреннее исключение
        /// </summary>
        /// <param name="inner">Внутреннее исключение</param>
        public ParseFPSException(Exception inner)
            : base(Exceptions.ErrorMessages.ParseFPSException, inner) { }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected ParseFPSException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
