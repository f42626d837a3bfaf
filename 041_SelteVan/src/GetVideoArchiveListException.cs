/*
 * Exception for a failed video archive query. The caller's query-parameter text is inserted at
 * placeholder {0} of the GetVideoArchiveListException template, so the message shows what was
 * requested.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке при запросе video archive.
    /// </summary>
    [global::System.Serializable]
    public class GetVideoArchiveListException : BaseApplicationException
    {
        /// <summary>
        /// requeryParams is passed to string.Format unchanged; a null value leaves the slot empty.
        /// </summary>
        public GetVideoArchiveListException(string requeryParams)
            : base(string.Format(ErrorMessages.GetVideoArchiveListException, requeryParams)) { }
        public GetVideoArchiveListException(string requeryParams, Exception inner)
            : base(string.Format(ErrorMessages.GetVideoArchiveListException, requeryParams), inner) { }
        protected GetVideoArchiveListException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
