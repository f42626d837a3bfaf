/*
 * Exception for a failure to create the event logger object. It carries the
 * EventLoggerCreateException resource text as its message and can also carry the underlying cause.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке при создании объекта Logger.
    /// </summary>
    [global::System.Serializable]
    public class EventLoggerCreateException : BaseApplicationException
    {
        public EventLoggerCreateException() : base(ErrorMessages.EventLoggerCreateException) { }
        /// <summary>
        /// Wraps the failure raised while creating the logger as InnerException.
        /// </summary>
        public EventLoggerCreateException(Exception inner)
            : base(ErrorMessages.EventLoggerCreateException, inner) { }
        protected EventLoggerCreateException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
