using System;

namespace Peldatro.ErrorHandling
{
    /// <summary>
    /// Result of an error log clean-up (ErrorLog.CleanUpProtocol).
    /// </summary>
    public enum CleaningResult
    {
        Success,
        Fail,
        Timeout
    }

    /// <summary>
    /// Cleans the error log over a range of days; MinValue..MaxValue cleans all of it.
    /// </summary>
    public delegate CleaningResult ErrorLogCleanUp(DateTime dtBegin, DateTime dtEnd);

    /// <summary>
    /// Returns a fresh reader over the error log, or null when there is none.
    /// </summary>
    public delegate TemporaryFileReader RefreshErrorLog();
}
