/*
 * Builds an exception whose message fills the AsyncCallException template with a method name and a
 * camera IP. Both public constructors set the inherited publishVariant field to
 * MessageConfirmNotNotify.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Peldatro.DifferentPublishExceptions;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение асинхронного синхронизированного вызова.
    /// </summary>
    [global::System.Serializable]
    public class AsyncCallException : DifferentPublishException
    {
        /// <summary>
        /// connParams must not be null, because its ip is read to fill placeholder {1}; methodName
        /// fills {0}.
        /// </summary>
        public AsyncCallException(ConString connParams, string methodName)
            : base(string.Format(ErrorMessages.AsyncCallException, methodName, connParams.ip)) 
        { publishVariant = PublishVariants.MessageConfirmNotNotify; }
        public AsyncCallException(ConString connParams, string methodName, Exception inner)
            : base(string.Format(ErrorMessages.AsyncCallException, methodName, connParams.ip), inner)
        { publishVariant = PublishVariants.MessageConfirmNotNotify; }
        /// <summary>
        /// Deserialization constructor; unlike the public constructors, it does not assign
        /// publishVariant.
        /// </summary>
        protected AsyncCallException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
