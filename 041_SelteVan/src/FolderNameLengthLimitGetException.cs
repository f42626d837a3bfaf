/*
 * Exception for a failure while determining the attributes applied to a local file system object.
 * Its message is the fixed FolderNameLengthLimitGetException resource string.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение о сбое позиционирования накладываемых атрибутов на объект локальной файловой системы.
    /// </summary>
    [global::System.Serializable]
    public class FolderNameLengthLimitGetException : BaseApplicationException
    {
        /// <summary>
        /// No-argument form, for use when no underlying exception is available.
        /// </summary>
        public FolderNameLengthLimitGetException()
            : base(ErrorMessages.FolderNameLengthLimitGetException) { }
        /// <summary>
        /// Keeps the file system error as InnerException.
        /// </summary>
        public FolderNameLengthLimitGetException(Exception inner)
            : base(ErrorMessages.FolderNameLengthLimitGetException, inner) { }
        protected FolderNameLengthLimitGetException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
