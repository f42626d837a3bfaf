/*
 * Exception for an error in the permanent-recording timer handler. The camera IP is inserted into
 * the PermanentTimerElapsedException template.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке обработки события таймера постоянной записи.
    /// </summary>
    [global::System.Serializable]
    public class PermanentTimerElapsedException : BaseApplicationException
    {
        /// <summary>
        /// Checks both connParams and its ip for null and substitutes an empty string, so building
        /// the exception does not throw when connection parameters are missing.
        /// </summary>
        public PermanentTimerElapsedException(ConString connParams)
            : base(string.Format(ErrorMessages.PermanentTimerElapsedException, connParams != null && connParams.ip != null ? connParams.ip : "")) { }
        /// <summary>
        /// Formats the message the same way and keeps the cause as InnerException.
        /// </summary>
        public PermanentTimerElapsedException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.PermanentTimerElapsedException, connParams != null && connParams.ip != null ? connParams.ip : ""), inner) { }
        protected PermanentTimerElapsedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
