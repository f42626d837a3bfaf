/*
 * Holds the text of the log lines and error messages in DBManager as constants, to be filled in
 * with String.Format. The number of placeholders in each text must match the values the caller
 * passes, and the exception classes rely on these placeholder positions for their argument order.
 */
namespace DBManager.Properties
{
    internal static class Messages
    {
        internal const string ReconnectMessage = "Reconnected to the database server.";
        /// <summary>
        /// NeedAdd, NeedRemove and NeedChange each take one value, {0}, which gets the affected
        /// field or index names.
        /// </summary>
        internal const string NeedAdd = "to add: {0}";
        internal const string NeedRemove = "to remove: {0}";
        internal const string NeedChange = "to change: {0}";
        /// <summary>
        /// The Log_ texts for tables put the table in {0} and the database in {1}, except
        /// Log_CreateTable, which reverses them.
        /// </summary>
        internal const string Log_CreateTable = "Database {0}: table {1} created.";
        internal const string Log_AddTableFields = "Table {0} (database {1}): fields added: {2}.";
        internal const string Log_DropTableFields = "Table {0} (database {1}): fields removed: {2}.";
        internal const string Log_AlterTableFields = "Table {0} (database {1}): fields changed: {2}.";
        internal const string Log_AddIndexes = "Table {0} (database {1}): indexes created: {2}.";
        internal const string Log_DropIndexes = "Table {0} (database {1}): indexes removed: {2}.";
    }

    internal static class ErrorMessages
    {
        /// <summary>
        /// {0} gets the database type for which no backup routine exists.
        /// </summary>
        internal const string BackupNotImplementedException = "Backup is not implemented for database type {0}.";
        /// <summary>
        /// Has no placeholders, so it can be used without formatting.
        /// </summary>
        internal const string EmptyValue = "The query returned no value.";
        internal const string BackupException = "Backup of database {0} to {1} failed (connection: {2}).";
        /// <summary>
        /// There is no space after the colon; the details text supplies its own separator.
        /// </summary>
        internal const string CheckTableIndexesException = "The indexes of table {0} differ from the required ones:{1}";
        internal const string CheckTableStructureException = "The structure of table {0} differs from the required one:{1}";
        internal const string CommandExecuteException = "Query failed: {0}";
        /// <summary>
        /// {0}, the query, is printed last, after the connection state {1} and the details {2}.
        /// </summary>
        internal const string CommandExecuteExceptionWithState = "Query failed (connection {1}{2}): {0}";
        internal const string DataBaseConnectionException = "Cannot connect to database {0} (connection: {1}).";
        internal const string DataBaseCreateException = "Cannot create database {0}.";
        internal const string DatabaseDisconnectException = "Error while disconnecting from database {0}.";
        internal const string ErrorCreateTableException = "Database {0}: cannot create table {1}.";
        internal const string ErrorErrorCheckingCarsetException = "Cannot check the character set of database {0}.";
        internal const string ErrorGetTableListException = "Cannot read the table list of database {0}.";
        internal const string FieldTypeDefinitionException = "Field {0} of table {1} has an unknown type.";
        /// <summary>
        /// The placeholders appear in reverse order: the table is {1} and the unknown type is {0}.
        /// </summary>
        internal const string FieldTypeVerificationException = "Table {1} holds a field of unknown type {0}.";
        internal const string GenerateIDException = "Cannot get the next generator value.";
        internal const string GetTableCharsetException = "Cannot read the character set of table {0}.";
        internal const string GetTableEngineException = "Cannot read the engine of table {0}.";
        /// <summary>
        /// The index fields {1} appear before the table {0} in the text.
        /// </summary>
        internal const string IndexCreatingException = "Cannot create the index on {1} of table {0}.";
        internal const string MissingDatabaseConnectionException = "There is no database connection.";
        internal const string MissingDatabaseNameException = "No database is named for the connection.";
        internal const string MSSQLDbManagerCreateException = "Unable to connect to the database of the video archive.";
        /// <summary>
        /// {0} lists the connection settings that are empty.
        /// </summary>
        internal const string MSSQLInvalidConnectionParameters = "The connection to the database is not set: {0}.";
        internal const string TableExistenceCheckingException = "Cannot check whether table {0} exists in database {1}.";
        internal const string TableIndexesModifyException = "Cannot change the indexes of table {0}.";
        internal const string TableNotFoundException = "Table {0} does not exist.";
        internal const string TableStructureModifyException = "Cannot change the structure of table {0}.";
        internal const string TransactBeginException = "Cannot begin a transaction.";
        internal const string TransactCommitException = "Cannot commit the transaction.";
        internal const string TransactRollbackException = "Cannot roll back the transaction.";
        /// <summary>
        /// The only message here that names the external mysqldump tool.
        /// </summary>
        internal const string UnableToFindMySQLException = "mysqldump was not found: no running MySQL server.";
    }
}
