using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение относительно общих требований системы хранения видеоархива (путь к файлу видеозаписи не должен превышать в длину ограниченного числа символов).
    /// </summary>
    [global::System.Serializable]
    public class FolderNameLengthLimitException : BaseApplicationException
    {
        /// <summary>
        /// folder fills {0} and maxLength fills {1}. For example, a path of 300 characters checked
        /// against a limit of 260 reports both values.
        /// </summary>
        public FolderNameLengthLimitException(string folder, int maxLength)
            : base(string.Format(ErrorMessages.FolderNameLengthLimitException, folder, maxLength)) { }
        /// <summary>
        /// Same formatting as above, and keeps the cause as the inner exception.
        /// </summary>
        public FolderNameLengthLimitException(string folder, int maxLength, Exception inner)
            : base(string.Format(ErrorMessages.FolderNameLengthLimitException, folder, maxLength), inner) { }
        protected FolderNameLengthLimitException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
