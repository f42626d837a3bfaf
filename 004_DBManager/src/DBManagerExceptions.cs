using System;
using System.Data;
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
        public DBManagerException(string format, Exception inner, params object[] args) : base(String.Format(format, args), inner) { }
    }

    [Serializable] public class BackupException : DBManagerException { public BackupException(string dbName, string fileName, string connectionString, Exception inner) : base(ErrorMessages.BackupException, inner, dbName, fileName, connectionString) { } }
    [Serializable] public class CheckTableIndexesException : DBManagerException { public CheckTableIndexesException(string tableName, string details) : base(ErrorMessages.CheckTableIndexesException, null, tableName, details) { } }
    [Serializable] public class CheckTableStructureException : DBManagerException { public CheckTableStructureException(string tableName, string details) : base(ErrorMessages.CheckTableStructureException, null, tableName, details) { } }
    [Serializable] public class CommandExecuteException : DBManagerException
    {
        public CommandExecuteException(string query, Exception inner) : base(ErrorMessages.CommandExecuteException, inner, query) { }
        public CommandExecuteException(string query, ConnectionState state, string details, Exception inner) : base(ErrorMessages.CommandExecuteExceptionWithState, inner, query, state, details) { }
    }
    [Serializable] public class DataBaseConnectionException : DBManagerException { public DataBaseConnectionException(string dbName, string connectionString, Exception inner) : base(ErrorMessages.DataBaseConnectionException, inner, dbName, connectionString) { } }
    [Serializable] public class DataBaseCreateException : DBManagerException { public DataBaseCreateException(string dbName, Exception inner) : base(ErrorMessages.DataBaseCreateException, inner, dbName) { } }
    [Serializable] public class DatabaseDisconnectException : DBManagerException { public DatabaseDisconnectException(string dbName, Exception inner) : base(ErrorMessages.DatabaseDisconnectException, inner, dbName) { } }
    [Serializable] public class ErrorCreateTableException : DBManagerException { public ErrorCreateTableException(string dbName, string tableName, Exception inner) : base(ErrorMessages.ErrorCreateTableException, inner, dbName, tableName) { } }
    [Serializable] public class ErrorErrorCheckingCarsetException : DBManagerException { public ErrorErrorCheckingCarsetException(string dbName, Exception inner) : base(ErrorMessages.ErrorErrorCheckingCarsetException, inner, dbName) { } }
    [Serializable] public class ErrorGetTableListException : DBManagerException { public ErrorGetTableListException(string dbName, Exception inner) : base(ErrorMessages.ErrorGetTableListException, inner, dbName) { } }
    [Serializable] public class FieldTypeDefinitionException : DBManagerException { public FieldTypeDefinitionException(string fieldName, string tableName) : base(ErrorMessages.FieldTypeDefinitionException, null, fieldName, tableName) { } }
    [Serializable] public class FieldTypeVerificationException : DBManagerException { public FieldTypeVerificationException(string typeName, string tableName) : base(ErrorMessages.FieldTypeVerificationException, null, typeName, tableName) { } }
    [Serializable] public class GenerateIDException : DBManagerException { public GenerateIDException(Exception inner) : base(ErrorMessages.GenerateIDException, inner) { } }
    [Serializable] public class GetTableCharsetException : DBManagerException { public GetTableCharsetException(string tableName, Exception inner) : base(ErrorMessages.GetTableCharsetException, inner, tableName) { } }
    [Serializable] public class GetTableEngineException : DBManagerException { public GetTableEngineException(string tableName, Exception inner) : base(ErrorMessages.GetTableEngineException, inner, tableName) { } }
    [Serializable] public class IndexCreatingException : DBManagerException { public IndexCreatingException(string tableName, string indexFields, Exception inner) : base(ErrorMessages.IndexCreatingException, inner, tableName, indexFields) { } }
    [Serializable] public class MissingDatabaseConnectionException : DBManagerException { public MissingDatabaseConnectionException() : base(ErrorMessages.MissingDatabaseConnectionException, null) { } }
    [Serializable] public class MissingDatabaseNameException : DBManagerException { public MissingDatabaseNameException() : base(ErrorMessages.MissingDatabaseNameException, null) { } }
    [Serializable] public class TableExistenceCheckingException : DBManagerException { public TableExistenceCheckingException(string tableName, string dbName, Exception inner) : base(ErrorMessages.TableExistenceCheckingException, inner, tableName, dbName) { } }
    [Serializable] public class TableIndexesModifyException : DBManagerException { public TableIndexesModifyException(string tableName, Exception inner) : base(ErrorMessages.TableIndexesModifyException, inner, tableName) { } }
    [Serializable] public class TableNotFoundException : DBManagerException { public TableNotFoundException(string tableName) : base(ErrorMessages.TableNotFoundException, null, tableName) { } }
    [Serializable] public class TableStructureModifyException : DBManagerException { public TableStructureModifyException(string tableName, Exception inner) : base(ErrorMessages.TableStructureModifyException, inner, tableName) { } }
    [Serializable] public class TransactBeginException : DBManagerException { public TransactBeginException(Exception inner) : base(ErrorMessages.TransactBeginException, inner) { } }
    [Serializable] public class TransactCommitException : DBManagerException { public TransactCommitException(Exception inner) : base(ErrorMessages.TransactCommitException, inner) { } }
    [Serializable] public class TransactRollbackException : DBManagerException { public TransactRollbackException(Exception inner) : base(ErrorMessages.TransactRollbackException, inner) { } }
    [Serializable] public class UnableToFindMySQLException : DBManagerException { public UnableToFindMySQLException() : base(ErrorMessages.UnableToFindMySQLException, null) { } }
}
