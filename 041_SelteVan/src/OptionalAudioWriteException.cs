/*
 * Exception for a failure to write an audio frame into the video file. Its message carries the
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
    /// Расширенное исключение об ошибке записи в видеофайл аудиокадра.
    /// </summary>
    [global::System.Serializable]
    public class OptionalAudioWriteException : DifferentPublishException
    {
        /// <summary>
        /// A null connParams yields an empty IP in the message instead of throwing.
        /// </summary>
        public OptionalAudioWriteException(ConString connParams)
            : base(string.Format(ErrorMessages.OptionalAudioWriteException, connParams == null ? "" : connParams.ip))
        { publishVariant = PublishVariants.MessageConfirmNotNotify; }
        public OptionalAudioWriteException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.OptionalAudioWriteException, connParams == null ? "" : connParams.ip), inner)
        { publishVariant = PublishVariants.MessageConfirmNotNotify; }
        /// <summary>
        /// publishVariant is not assigned on this deserialization path.
        /// </summary>
        protected OptionalAudioWriteException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
