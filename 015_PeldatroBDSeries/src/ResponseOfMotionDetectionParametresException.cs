using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка разбора XML-ответа CGI-запроса считывания/записи параметров детектирования движения
    /// </summary>
    [Serializable()]
    public class ResponseOfMotionDetectionParametresException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктель, принимает в качестве аргументов ункализатор запроса и строку подключения
        /// </summary>
        /// <param name="request">Унифицированный локализатор запроса</param>
        /// <param name="connection">Строка подключения</param>
        public ResponseOfMotionDetectionParametresException(string request, VideoSource.ConString connection)
            : base(String.Format(Exceptions.ErrorMessages.ResponseOfMotionDetectionParametresException, request, connection.ip))
        {
            // connection must not be null, because its ip is read while the message is built. That
            // happens before this body runs. request fills slot {0} and the address fills {1}. The
            // error is both logged and shown in a message box.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox;
        }
        /// <summary>
        /// Стандартный конструктель, принимает в качестве аргументов ункализатор запроса, строку подключения и внутреннее исключение
        /// </summary>
        /// <param name="request">Унифицированный локализатор запроса</param>
        /// <param name="connection">Строка подключения</param>
        /// <param name="inner">Внутреннее исключение</param>
        public ResponseOfMotionDetectionParametresException(string request, VideoSource.ConString connection, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.ResponseOfMotionDetectionParametresException, request, connection.ip), inner) 
        { 
            // Same argument order, non-null rule for connection and publish choice as the
            // constructor above. inner is kept as the cause.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected ResponseOfMotionDetectionParametresException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
