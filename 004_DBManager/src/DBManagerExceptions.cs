/*
 * Builds DBManager's exceptions, one per failure such as backup, connection, table and index
 * checks, ID generation and transactions. Each derived constructor takes the values its case needs
 * and passes them to the base, together with the matching ErrorMessages format and an optional
 * inner exception. The base fills the format with those values through String.Format, so the
 * argument order must match the placeholder numbers in ErrorMessages. Every type has a protected
 * serialization constructor, so all of them survive serialization through
 * DifferentPublishException.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using DBManager.Properties;
using Peldatro.DifferentPublishExceptions;

namespace DBManager
{
    /// <summary>
    /// Base of the errors DBManager throws or publishes: the message is the ErrorMessages text
    /// with the arguments put in.
    /// </summary>
    [Serializable]
    public class DBManagerException : DifferentPublishException
    {
        /// <summary>
        /// The message is built once, here. For example, BackupException("archive", "a.bak",
        /// "Server=x") gives "Backup of database archive to a.bak failed (connection: Server=x).".
        /// When args is empty, as for GenerateIDException, the format is returned unchanged because
        /// it has no placeholders.
        /// </summary>
        public DBManagerException(string format, Exception inner, params object[] args) : base(String.Format(format, args), inner) { }
        /// <summary>
        /// A deserialized exception gets its message back from info, not by formatting again.
        /// </summary>
        protected DBManagerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The order dbName, fileName, connectionString matches {0}, {1}, {2} of the backup format.
    /// </summary>
    [Serializable] public class BackupException : DBManagerException { public BackupException(string dbName, string fileName, string connectionString, Exception inner) : base(ErrorMessages.BackupException, inner, dbName, fileName, connectionString) { } protected BackupException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// No inner exception is involved: this reports a difference found by comparison. The format
    /// puts {1} right after the colon, so details must bring its own separator.
    /// </summary>
    [Serializable] public class CheckTableIndexesException : DBManagerException { public CheckTableIndexesException(string tableName, string details) : base(ErrorMessages.CheckTableIndexesException, null, tableName, details) { } protected CheckTableIndexesException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// Like the index check above, details is appended straight after the colon of the format.
    /// </summary>
    [Serializable] public class CheckTableStructureException : DBManagerException { public CheckTableStructureException(string tableName, string details) : base(ErrorMessages.CheckTableStructureException, null, tableName, details) { } protected CheckTableStructureException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class CommandExecuteException : DBManagerException
    {
        /// <summary>
        /// The query text fills {0}, so the message shows the statement that failed.
        /// </summary>
        public CommandExecuteException(string query, Exception inner) : base(ErrorMessages.CommandExecuteException, inner, query) { }
        /// <summary>
        /// The format puts state and details side by side inside the brackets. For example, state
        /// Closed, details ", timeout" and query "SELECT 1" give "Query failed (connection Closed,
        /// timeout): SELECT 1". A combined ConnectionState prints as its flag names, for example
        /// "Open, Executing".
        /// </summary>
        public CommandExecuteException(string query, ConnectionState state, string details, Exception inner) : base(ErrorMessages.CommandExecuteExceptionWithState, inner, query, state, details) { }
        protected CommandExecuteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// dbName fills {0} and connectionString fills {1}, so the whole connection string appears in
    /// the message text.
    /// </summary>
    [Serializable] public class DataBaseConnectionException : DBManagerException { public DataBaseConnectionException(string dbName, string connectionString, Exception inner) : base(ErrorMessages.DataBaseConnectionException, inner, dbName, connectionString) { } protected DataBaseConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class DataBaseCreateException : DBManagerException { public DataBaseCreateException(string dbName, Exception inner) : base(ErrorMessages.DataBaseCreateException, inner, dbName) { } protected DataBaseCreateException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class DatabaseDisconnectException : DBManagerException { public DatabaseDisconnectException(string dbName, Exception inner) : base(ErrorMessages.DatabaseDisconnectException, inner, dbName) { } protected DatabaseDisconnectException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// dbName comes first, because the format reads "Database {0}: cannot create table {1}.".
    /// </summary>
    [Serializable] public class ErrorCreateTableException : DBManagerException { public ErrorCreateTableException(string dbName, string tableName, Exception inner) : base(ErrorMessages.ErrorCreateTableException, inner, dbName, tableName) { } protected ErrorCreateTableException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class ErrorErrorCheckingCarsetException : DBManagerException { public ErrorErrorCheckingCarsetException(string dbName, Exception inner) : base(ErrorMessages.ErrorErrorCheckingCarsetException, inner, dbName) { } protected ErrorErrorCheckingCarsetException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class ErrorGetTableListException : DBManagerException { public ErrorGetTableListException(string dbName, Exception inner) : base(ErrorMessages.ErrorGetTableListException, inner, dbName) { } protected ErrorGetTableListException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// Names a single field: fieldName fills {0} and tableName fills {1}.
    /// </summary>
    [Serializable] public class FieldTypeDefinitionException : DBManagerException { public FieldTypeDefinitionException(string fieldName, string tableName) : base(ErrorMessages.FieldTypeDefinitionException, null, fieldName, tableName) { } protected FieldTypeDefinitionException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// The arguments stay in the order typeName, tableName, although the message text names the
    /// table ({1}) before the type ({0}).
    /// </summary>
    [Serializable] public class FieldTypeVerificationException : DBManagerException { public FieldTypeVerificationException(string typeName, string tableName) : base(ErrorMessages.FieldTypeVerificationException, null, typeName, tableName) { } protected FieldTypeVerificationException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// No values are passed, so params args is an empty array and the fixed text is used as it
    /// stands.
    /// </summary>
    [Serializable] public class GenerateIDException : DBManagerException { public GenerateIDException(Exception inner) : base(ErrorMessages.GenerateIDException, inner) { } protected GenerateIDException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class GetTableCharsetException : DBManagerException { public GetTableCharsetException(string tableName, Exception inner) : base(ErrorMessages.GetTableCharsetException, inner, tableName) { } protected GetTableCharsetException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class GetTableEngineException : DBManagerException { public GetTableEngineException(string tableName, Exception inner) : base(ErrorMessages.GetTableEngineException, inner, tableName) { } protected GetTableEngineException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// The format prints indexFields ({1}) before tableName ({0}), yet the arguments are passed in
    /// table-then-fields order.
    /// </summary>
    [Serializable] public class IndexCreatingException : DBManagerException { public IndexCreatingException(string tableName, string indexFields, Exception inner) : base(ErrorMessages.IndexCreatingException, inner, tableName, indexFields) { } protected IndexCreatingException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// Neither this nor MissingDatabaseNameException takes arguments; inner is always null.
    /// </summary>
    [Serializable] public class MissingDatabaseConnectionException : DBManagerException { public MissingDatabaseConnectionException() : base(ErrorMessages.MissingDatabaseConnectionException, null) { } protected MissingDatabaseConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class MissingDatabaseNameException : DBManagerException { public MissingDatabaseNameException() : base(ErrorMessages.MissingDatabaseNameException, null) { } protected MissingDatabaseNameException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class MSSQLDbManagerCreateException : DBManagerException
    {
        public MSSQLDbManagerCreateException() : base(ErrorMessages.MSSQLDbManagerCreateException, null) { }
        /// <summary>
        /// The parameterless overload above gives the same text with no cause attached.
        /// </summary>
        public MSSQLDbManagerCreateException(Exception inner) : base(ErrorMessages.MSSQLDbManagerCreateException, inner) { }
        protected MSSQLDbManagerCreateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// emptySettings is put into {0}, so it should list the settings that were found empty.
    /// </summary>
    [Serializable] public class MSSQLInvalidConnectionParameters : DBManagerException { public MSSQLInvalidConnectionParameters(string emptySettings) : base(ErrorMessages.MSSQLInvalidConnectionParameters, null, emptySettings) { } protected MSSQLInvalidConnectionParameters(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// tableName fills {0} and dbName fills {1}; the order is the reverse of
    /// ErrorCreateTableException.
    /// </summary>
    [Serializable] public class TableExistenceCheckingException : DBManagerException { public TableExistenceCheckingException(string tableName, string dbName, Exception inner) : base(ErrorMessages.TableExistenceCheckingException, inner, tableName, dbName) { } protected TableExistenceCheckingException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class TableIndexesModifyException : DBManagerException { public TableIndexesModifyException(string tableName, Exception inner) : base(ErrorMessages.TableIndexesModifyException, inner, tableName) { } protected TableIndexesModifyException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class TableNotFoundException : DBManagerException { public TableNotFoundException(string tableName) : base(ErrorMessages.TableNotFoundException, null, tableName) { } protected TableNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class TableStructureModifyException : DBManagerException { public TableStructureModifyException(string tableName, Exception inner) : base(ErrorMessages.TableStructureModifyException, inner, tableName) { } protected TableStructureModifyException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// The three transaction exceptions differ only in their message, and each keeps the provider's
    /// error as InnerException.
    /// </summary>
    [Serializable] public class TransactBeginException : DBManagerException { public TransactBeginException(Exception inner) : base(ErrorMessages.TransactBeginException, inner) { } protected TransactBeginException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class TransactCommitException : DBManagerException { public TransactCommitException(Exception inner) : base(ErrorMessages.TransactCommitException, inner) { } protected TransactCommitException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class TransactRollbackException : DBManagerException { public TransactRollbackException(Exception inner) : base(ErrorMessages.TransactRollbackException, inner) { } protected TransactRollbackException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    /// <summary>
    /// Takes no values; the message states the reason as the absence of a running MySQL server.
    /// </summary>
    [Serializable] public class UnableToFindMySQLException : DBManagerException { public UnableToFindMySQLException() : base(ErrorMessages.UnableToFindMySQLException, null) { } protected UnableToFindMySQLException(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}
