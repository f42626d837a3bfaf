/*
 * Fixed English texts for failures while removing old event-log records; the two with {0} are
 * string.Format patterns taking one argument.
 */
namespace LogCleaner
{
    internal static class ErrorMessages
    {
        internal const string LogCleanerClearRecordsException = "Old records could not be removed from the event log.";
        internal const string LogCleanerClearRecordsExceptionWithAdditionalMessage = "Old records could not be removed from the event log: {0}";
        internal const string LogFileAppearsCorrupt = "the event log database file appears corrupt {0}";
    }
}
