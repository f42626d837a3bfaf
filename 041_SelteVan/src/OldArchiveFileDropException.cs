/*
 * Exception for a failure to delete an outdated video file from the archive. The archive root
 * directory is inserted into the OldArchiveFileDropException template, so the message shows which
 * folder was being cleaned.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке удаления устаревшего видеофайла из архива.
    /// </summary>
    [global::System.Serializable]
    public class OldArchiveFileDropException : BaseApplicationException
    {
        /// <summary>
        /// rootDir fills placeholder {0}; a null value leaves it empty.
        /// </summary>
        public OldArchiveFileDropException(string rootDir)
            : base(string.Format(ErrorMessages.OldArchiveFileDropException, rootDir)) { }
        public OldArchiveFileDropException(string rootDir, Exception inner)
            : base(string.Format(ErrorMessages.OldArchiveFileDropException, rootDir), inner) { }
        protected OldArchiveFileDropException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
