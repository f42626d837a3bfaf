/*
 * Exceptions for the event journal's database layer. Each one wraps the underlying error as its
 * inner exception under a fixed message, and the copy and operation variants also put the journal
 * name, plus the operation name, into that message. All derive from BaseApplicationException so
 * they pass through the exception management block.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace EventLogger
{
    [Serializable] public class LoggerDataBaseConnectionException : BaseApplicationException { public LoggerDataBaseConnectionException(Exception inner) : base("The event journal database could not be created or opened.", inner) { } }
    [Serializable] public class LoggerTableCreateException : BaseApplicationException { public LoggerTableCreateException(Exception inner) : base("The event journal table could not be created.", inner) { } }
    [Serializable] public class LoggerCopyDatabaseException : BaseApplicationException { public LoggerCopyDatabaseException(string dbName, Exception inner) : base(String.Format("The event journal {0} could not be copied.", dbName), inner) { } }
    [Serializable] public class LoggerDatabaseOperationException : BaseApplicationException
    {
        /// <summary>
        /// inner defaults to null, so an operation failure can be raised on its own, with no
        /// underlying exception.
        /// </summary>
        public LoggerDatabaseOperationException(string dbName, string operation, Exception inner = null) : base(String.Format("The operation \"{1}\" failed on the event journal {0}.", dbName, operation), inner) { }
    }
}
