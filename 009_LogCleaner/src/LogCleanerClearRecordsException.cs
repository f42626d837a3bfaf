/*
 * Exception raised when clearing LOG records fails; it keeps the original error as its inner
 * exception and takes its text from ErrorMessages, either the fixed message or one with extra
 * detail formatted in.
 */
using Peldatro.DifferentPublishExceptions;
using System;
using System.Runtime.Serialization;
namespace LogCleaner
{
    /// <summary>
    /// Исключения, связанные с очистак записей лога-таблицт
    /// </summary>
    [Serializable]
    public class LogCleanerClearRecordsException : DifferentPublishException
    {
        public LogCleanerClearRecordsException(string message, Exception inner) : base(String.Format(ErrorMessages.LogCleanerClearRecordsExceptionWithAdditionalMessage, message), inner) { }
        public LogCleanerClearRecordsException(Exception inner) : base(ErrorMessages.LogCleanerClearRecordsException, inner) { }
        protected LogCleanerClearRecordsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
