/*
 * Exception for a failure while releasing audio recording resources. Its message carries the
 * camera IP, and both public constructors set the inherited publishVariant to
 * MessageConfirmNotNotify.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Peldatro.DifferentPublishExceptions;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке освобождения ресурсов записи звука.
    /// </summary>
    [global::System.Serializable]
    public class OptionalAudioWriteDisposeException : DifferentPublishException
    {
        /// <summary>
        /// A null connParams yields an empty IP in the message instead of throwing.
        /// </summary>
        public OptionalAudioWriteDisposeException(ConString connParams)
            : base(string.Format(ErrorMessages.OptionalAudioWriteDisposeException, connParams == null ? "" : connParams.ip))
        { publishVariant = PublishVariants.MessageConfirmNotNotify; }
        public OptionalAudioWriteDisposeException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.OptionalAudioWriteDisposeException, connParams == null ? "" : connParams.ip), inner)
        { publishVariant = PublishVariants.MessageConfirmNotNotify; }
        /// <summary>
        /// publishVariant is not assigned on this deserialization path.
        /// </summary>
        protected OptionalAudioWriteDisposeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
