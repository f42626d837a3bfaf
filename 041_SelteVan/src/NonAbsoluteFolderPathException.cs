using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение относительно общих требований системы хранения видеоархива (все пути в системе хранения видеоархива должны распознаваться как абсолютные - сначала идет спецификация диска D:).
    /// </summary>
    [global::System.Serializable]
    public class NonAbsoluteFolderPathException : BaseApplicationException
    {
        /// <summary>
        /// folder fills {0}. The check that rejects a relative path is done by the caller.
        /// </summary>
        public NonAbsoluteFolderPathException(string folder)
            : base(string.Format(ErrorMessages.NonAbsoluteFolderPathExceptionException, folder)) { }
        /// <summary>
        /// Keeps the cause as the inner exception.
        /// </summary>
        public NonAbsoluteFolderPathException(string folder, Exception inner)
            : base(string.Format(ErrorMessages.NonAbsoluteFolderPathExceptionException, folder), inner) { }
        protected NonAbsoluteFolderPathException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
