/*
 * Exception for a failure to create a recorder. The IP from the connection parameters is inserted
 * into the RecorderCreatingException template as the host.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке создания рекодера.
    /// </summary>
    [global::System.Serializable]
    public class RecorderCreatingException : BaseApplicationException
    {
        /// <summary>
        /// connParams must not be null, because its ip is read when the message is built.
        /// </summary>
        public RecorderCreatingException(ConString connParams)
            : base(string.Format(ErrorMessages.RecorderCreatingException, connParams.ip)) { }
        public RecorderCreatingException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.RecorderCreatingException, connParams.ip), inner) { }
        protected RecorderCreatingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
