using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая при генерации унифицированного локализатора запроса
    /// </summary>
    [Serializable()]
    public class ErrorOfRequestCreationException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктеор, принимает в качестве аргументов унификаторный локализатор запроса и строку подключения.
        /// </summary>
        /// <param name="request">Унификаторный локализатор запроса</param>
        /// <param name="connection">Строка подключения</param>
        public ErrorOfRequestCreationException(string request, VideoSource.ConString connection)
            : base(String.Format(Exceptions.ErrorMessages.ErrorOfRequestCreationException, request, connection.ip))
        {
            // connection must not be null, because its ip is read while the message is built.
            // request fills slot {0} and the address fills {1}. Unlike the response-parsing error,
            // this one is only written to the log and raises no message box.
            base.publishVariant = PublishVariants.writeToLog;
        }
        /// <summary>
        /// Стандартный конструктер, принимает в качестве аргументов унификаторный локализатор запроса, строку подключения и внутреннее исключение.
        /// </summary>
        /// <param name="request">Унификаторный локализатор запроса</param>
        /// <param name="connection">Строка подключения</param>
        /// <param name="inner">Внутреннее исключение</param>
        public ErrorOfRequestCreationException(string request, VideoSource.ConString connection, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.ErrorOfRequestCreationException, request, connection.ip), inner) 
        { 
            // Same non-null rule, argument order and log-only publishing as the constructor above,
            // with inner kept as the cause.
            base.publishVariant = PublishVariants.writeToLog; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected ErrorOfRequestCreationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
