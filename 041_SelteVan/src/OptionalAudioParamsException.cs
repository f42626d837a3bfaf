/*
 * Exception for a failure to obtain audio recording parameters for a camera. The camera IP is
 * inserted into the OptionalAudioParamsException template.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке в процессе получения параметров записи звука.
    /// </summary>
    [global::System.Serializable]
    public class OptionalAudioParamsException : BaseApplicationException
    {
        /// <summary>
        /// A null connParams puts an empty string at placeholder {0}. A non-null connParams with a
        /// null ip also ends up empty, because string.Format writes null arguments as empty text.
        /// </summary>
        public OptionalAudioParamsException(ConString connParams)
            : base(string.Format(ErrorMessages.OptionalAudioParamsException, connParams == null ? "" : connParams.ip)) { }
        public OptionalAudioParamsException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.OptionalAudioParamsException, connParams == null ? "" : connParams.ip), inner) { }
        protected OptionalAudioParamsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
