/*
 * Wraps ADO.NET access to four kinds of database behind one object: an embedded Firebird file on
 * one side, and SQL Server, MySQL through ODBC and MySQL through its .NET provider on the other.
 * Each side keeps its own connection-string builder, long-lived connection, current transaction
 * and stack of outer transactions. Methods with the MSSQL_ prefix serve the second side, and
 * several of them forward to the Firebird path when the type is Firebird. Callers construct the
 * object, connect, then run queries whose ? placeholders are rewritten per provider, and may nest
 * transactions; WithConnect variants open a private connection per call instead. Schema helpers
 * compare a compact text description of columns or indexes with the live catalog and issue create,
 * alter, drop or index statements to match it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using DBManager.Properties;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using log4net;
using MySql.Data.MySqlClient;
using System.Diagnostics;

namespace DBManager
{
    /// <summary>
    /// Holds state for one database type, fixed by the constructor or by Connect(string) when it
    /// was still NONE. Disposing commits any pending transactions on both sides before closing the
    /// connections, so a caller that wants to abandon work must roll it back first.
    /// </summary>
    public class DBManager : IDisposable
    {
        /// <summary>
        /// Default extra settings given to an MSSQL instance whose extra string is empty;
        /// MSSQL_CreateConnectionStringBuilder loads them with semicolon syntax as the starting
        /// point of the builder.
        /// </summary>
        private const string MSSQL_defaultConnectionString = "Persist Security Info=False;Integrated Security=false;";

        /// <summary>
        /// These fields feed MSSQL_CreateConnectionStringBuilder, and changing them has no effect
        /// until the builder is rebuilt by MSSQL_Connect(string) or MSSQL_Reconnect. SQLDataBase is
        /// also the schema or catalog filter in the MySQL and MSSQL catalog queries, so it must
        /// name the database the connection actually uses.
        /// </summary>
        public string SQLServer = "";
        public string SQLDataBase = "";
        public string SQLUser = "";
        public string SQLPass = "";

        /// <summary>
        /// Selects the provider in every dispatching method. Methods that meet a type they do not
        /// handle mostly return null, false, 0 or -1 instead of throwing, so an instance of the
        /// wrong type tends to fail quietly.
        /// </summary>
        private DatabaseTypes dbType;

        /// <summary>
        /// String.Concat on one object returns its ToString, or an empty string for null, so this
        /// is the text of the MSSQL/MySQL builder, password included, or empty when no builder
        /// exists.
        /// </summary>
        public string ConnectionString
        {
            get { return String.Concat(csbMSSQL); }
        }

        private string exConnectionString = "";
        /// <summary>
        /// Extra connection settings. For MSSQL the text is parsed as a semicolon-separated
        /// connection string; for both MySQL types it is read as a comma-separated list of
        /// key=value pairs.
        /// </summary>
        public string ExConnectionString 
        {
            get { return exConnectionString; }
            set { 
                exConnectionString = value;
                // The fallback only applies when dbType is already MSSQL, which is why the full
                // constructor assigns the type before this property; an empty value set while the
                // type is still something else stays empty.
                if (String.IsNullOrEmpty(exConnectionString) && dbType == DatabaseTypes.MSSQL)
                {
                    exConnectionString = MSSQL_defaultConnectionString;
                }
            }
        }

        /// <summary>
        /// csb is the Firebird builder, made by the database-name constructor or Connect(string),
        /// and Connect(), the Firebird WithConnect methods and every Firebird temporary-connection
        /// helper need it. csbMSSQL's concrete class follows dbType, which DatabaseMSSQL relies on
        /// when it casts to SqlConnectionStringBuilder.
        /// </summary>
        private FbConnectionStringBuilder csb;
        private DbConnectionStringBuilder csbMSSQL;

        /// <summary>
        /// The current transaction is kept outside the stack: TransactBegin pushes the previous
        /// current one and makes the new one current, so each stack holds only outer transactions,
        /// innermost on top.
        /// </summary>
        private FbTransaction _curTransact;
        private DbTransaction _curTransactMSSQL;
        private Stack<FbTransaction> _transact = new Stack<FbTransaction>();
        private Stack<DbTransaction> _transactMSSQL = new Stack<DbTransaction>();

        /// <summary>
        /// The live stacks are exposed, so outside code that pushes or pops here changes what the
        /// commit and rollback methods restore next.
        /// </summary>
        public Stack<FbTransaction> transact
        {
            get { return _transact; }
        }
        public Stack<DbTransaction> transactMSSQL
        {
            get { return _transactMSSQL; }
        }

        /// <summary>
        /// One long-lived connection per side. Several schema helpers set these temporarily to an
        /// unopened connection and clear them again in finally, so a value seen during such a call
        /// may belong to that helper rather than to the caller.
        /// </summary>
        private FbConnection _fCon;
        private DbConnection _fConMSSQL;

        public FbConnection fCon
        {
            get { return _fCon; }
            private set { _fCon = value; }
        }
        public DbConnection fConMSSQL
        {
            get { return _fConMSSQL; }
            private set { _fConMSSQL = value; }
        }

        /// <summary>
        /// Resolves in order: the Firebird connection's database, then SQLDataBase when set, then
        /// the Firebird builder's database, else an empty string. The MySQL helpers pass this value
        /// as a schema name, and with no Firebird connection it yields SQLDataBase.
        /// </summary>
        public string Database
        {
            get
            {
                if (_fCon == null)
                {
                    if (String.IsNullOrEmpty(SQLDataBase))
                    {
                        if (csb == null)
                        {
                            return "";
                        }

                        return csb.Database;
                    }
                    return SQLDataBase;
                }

                return _fCon.Database;
            }
        }
        /// <summary>
        /// With a connection the provider reports its current database. Without one, MSSQL returns
        /// the builder's DataSource, which holds the server name, while both MySQL types read the
        /// DATABASE key the builder was given; other types give an empty string.
        /// </summary>
        public string DatabaseMSSQL
        {
            get
            {
                if (_fConMSSQL != null)
                {
                    return _fConMSSQL.Database; // Обычно возвращает Initial Catalog
                }
                else
                {
                    switch (dbType)
                    {
                        case DatabaseTypes.MSSQL:
                            if (csbMSSQL == null)
                            {
                                return "";
                            }
                            return ((SqlConnectionStringBuilder)csbMSSQL).DataSource;
                        case DatabaseTypes.MySQL_Odbc:
                        case DatabaseTypes.MySQL_Net:
                            if (csbMSSQL != null)
                            {
                                object val = "";
                                // TryGetValue sets val to null when the key is missing, so the
                                // explicit else branch is what keeps the result an empty string
                                // instead of null.
                                if (csbMSSQL.TryGetValue("DATABASE", out val))
                                {
                                    return (string)val;
                                }
                                else
                                {
                                    return "";
                                }
                            }
                            else
                            {
                                return "";
                            }
                        default:
                            return "";
                    }
                }
            }
        }
        public DatabaseTypes DatabaseType
        {
            get { return dbType; }
        }

        /// <summary>
        /// LastAccessTime is refreshed by each MSSQL_ query call, and with AutoReconnect on a gap
        /// of more than 5 hours forces MSSQL_Reconnect. It starts at DateTime.MinValue, so with
        /// AutoReconnect on the very first such call always reconnects.
        /// </summary>
        public DateTime LastAccessTime { get; set; }
        public bool AutoReconnect { get; set; }
        private static readonly ILog log = LogManager.GetLogger(typeof(DBManager));

        /// <summary>
        /// Leaves both builders, both connections and the type at their defaults; Connect(string)
        /// can then make the instance usable, and it picks Firebird when the type is still NONE.
        /// </summary>
        public DBManager() { }

        // конструкторы
        public DBManager(string dbName)
        {
            // The file is created, with up to three attempts, before the builder is stored, so a
            // constructor that returns leaves a database file to connect to; nothing is opened
            // until Connect().
            dbType = DatabaseTypes.Firebird;
            CreateDB(dbName);

            // Built without extra settings, so charset, dialect and pooling come only from
            // CreateConnectionStringBuilder's defaults.
            csb = CreateConnectionStringBuilder(dbName);
        }
        /// <summary>
        /// The shorter overloads pass an empty database name and default either the type to MSSQL
        /// or the extra string to empty; all of them end in the full constructor below.
        /// </summary>
        public DBManager(string SQLServer, string SQLUser, string SQLPass) : this(SQLServer, "", SQLUser, SQLPass) { }
        public DBManager(string SQLServer, string SQLUser, string SQLPass, DatabaseTypes dbType) : this(SQLServer, "", SQLUser, SQLPass, dbType, "") { }
        public DBManager(string SQLServer, string SQLUser, string SQLPass, DatabaseTypes dbType, string connectionString) : this(SQLServer, "", SQLUser, SQLPass, dbType, connectionString) { }
        public DBManager(string SQLServer, string SQLDataBase, string SQLUser, string SQLPass) : this(SQLServer, SQLDataBase, SQLUser, SQLPass, DatabaseTypes.MSSQL) { }
        /// <summary>
        /// Stores the four fields, then the type, then the extra string, and only then builds
        /// csbMSSQL, because the builder reads all of them. No connection is opened, and for
        /// Firebird or NONE the builder stays null.
        /// </summary>
        public DBManager(string SQLServer, string SQLDataBase, string SQLUser, string SQLPass, DatabaseTypes dbType, string connectionString="")
        {
            this.SQLDataBase = SQLDataBase;
            this.SQLServer = SQLServer;
            this.SQLUser = SQLUser;
            this.SQLPass = SQLPass;
            this.dbType = dbType;
            ExConnectionString = connectionString;
            csbMSSQL = MSSQL_CreateConnectionStringBuilder();
        }

        //Методы инициализации
        public static void CreateDB(string databaseName, string exConnectionString = "")
        {
            // Up to three attempts 100 ms apart: a failure on the first or second attempt sleeps
            // and retries, a failure on the third is wrapped in DataBaseCreateException, so the
            // longest total wait is 200 ms. An existing file is left untouched and counts as
            // success.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    // Create folder if needed
                    string folder = Path.GetDirectoryName(databaseName);
                    // Path.GetDirectoryName returns an empty string for a bare file name; then no
                    // folder is created and the file lands in the current directory.
                    if (!String.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    if (!File.Exists(databaseName))
                    {
                        FbConnectionStringBuilder csb = CreateConnectionStringBuilder(databaseName, exConnectionString);
                        // CreateDatabase takes the builder's full string, so charset, dialect and
                        // any extra pairs from exConnectionString shape the new file.
                        FbConnection.CreateDatabase(csb.ToString());
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    // Rethrown at once so an aborting thread is not delayed by the retry sleeps or
                    // reported as a creation failure.
                    throw;
                }
                catch (Exception e)
                {
                    if (i == 2)
                        throw new DataBaseCreateException(databaseName, e);
                    Thread.Sleep(100);
                }
            }
        }
        /// <summary>
        /// Does nothing for Firebird or NONE. The name is concatenated into the SQL unquoted, so it
        /// has to be a plain identifier.
        /// </summary>
        public void MSSQL_CreateDB(string dbName)
        {
            switch (dbType)
            {
                case DatabaseTypes.MSSQL:
                    MSSQL_CreateDB_MSSQL(dbName);
                    break;
                case DatabaseTypes.MySQL_Odbc:
                case DatabaseTypes.MySQL_Net:
                    MSSQL_CreateDB_MySQL(dbName);
                    break;
            }
        }
        private void MSSQL_CreateDB_MSSQL(string dbName)
        {
            // The first attempt is a plain CREATE DATABASE with a Cyrillic case-insensitive
            // collation. MSSQL_QuerryExecuteVoid wraps server errors in CommandExecuteException
            // with the provider error as inner exception, which is why the catch below reads
            // InnerException.Message for the server's own text.
            try 
            {
                // Если БД не существует, то эта команда создаст новую базу
                MSSQL_QuerryExecuteVoid(" create database "+dbName+" collate Cyrillic_General_CI_AS", null);
            }
            catch (Exception e)
            {
                // Recovery applies only when the message names this database's .mdf file and says
                // it already exists, in the server's Russian or English wording; every other error
                // is rethrown.
                string message = e.InnerException.Message;
                // 1920 = The file name 'D:\WORK_MY\БазыДанных\!ТЕСТОВЫЕ БАЗЫ ДАННЫХ\Migration\MSSQL_TestDBMigration_0.mdf' specified in the CREATE DATABASE statement is in use. Use a different file name.
                if (message.Contains("\\"+dbName+".mdf"))
                {
                    if (message.Contains("уже существует") || message.Contains("exists"))
                    {
                        // Пытаемся выполнить прикрепление БД
                        string pattern = @"(\S:.*" + dbName + ".mdf)";
                        // The pattern captures from a drive letter and colon up to "<dbName>.mdf",
                        // so for a message naming X:\dir\Name.mdf with dbName Name the match is
                        // that full path. No match rethrows the original error.
                        Regex reg = new Regex(pattern);

                        string fullFileName = String.Empty;

                        if (reg.Match(message).Length > 0)
                        {
                            fullFileName = reg.Match(message).Value;
                        }
                        else
                        {
                            throw e;
                        }

                        // Existence is checked from this process, so the path in the server's
                        // message must also be reachable here; if it is not, the original error is
                        // rethrown. When it is, the database is attached from that file with FOR
                        // ATTACH_REBUILD_LOG, which lets SQL Server create a new log file when the
                        // old one is missing.
                        FileInfo currentFile = new FileInfo(fullFileName);
                        if (!currentFile.Exists)
                        {
                            throw e;
                        }

                        // стандартный способ привязки базы
                        MSSQL_QuerryExecuteVoid("create database " + dbName + " on (name = " + dbName + ", filename = '" + fullFileName + "') for attach_rebuild_log", null);
                        return;
                    }
                }

                throw e;
            }
        }
        /// <summary>
        /// MySQL gets a schema with utf8 general collation; a failure comes back as
        /// CommandExecuteException with no recovery attempt.
        /// </summary>
        private void MSSQL_CreateDB_MySQL(string dbName)
        {
            MSSQL_QuerryExecuteVoid("create database " + dbName + " collate utf8_general_ci", null);
        }

        // Подключения
        public void Connect(string DBName)
        {
            // Этот способ подключения должен использоваться только для Firebird
            // для СУБД он не требуется
            if (dbType == DatabaseTypes.NONE)
            {
                // определим, что тип базы Firebird
                dbType = DatabaseTypes.Firebird;
            }
            // Replaces the Firebird builder with a default one for the given file, so extra
            // settings from earlier are dropped, then runs Connect(). For the server types the
            // builder is replaced but Connect() does not use it.
            csb = CreateConnectionStringBuilder(DBName);
            Connect();
        }
        /// <summary>
        /// Opens a new connection on every call without closing one already held;
        /// QuerryExecuteSellect and the other Firebird callers dispose the old connection before
        /// calling this.
        /// </summary>
        public void Connect()
        {
            try
            {
                // The three server types are handed entirely to MSSQL_Connect; the Firebird path
                // below needs csb to exist.
                if (dbType == DatabaseTypes.MSSQL
                 || dbType == DatabaseTypes.MySQL_Odbc
                 || dbType == DatabaseTypes.MySQL_Net)
                {
                    MSSQL_Connect();
                    return;
                }

                fCon = new FbConnection(csb.ToString());
                fCon.Open();
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                // On failure the connection is closed and cleared, so later calls see no
                // connection, and the error is rethrown as DataBaseConnectionException with the
                // database name and the connection string after GetConnStringMSSQLwithoutPassword
                // has removed any password entry.
                string connectionString = _fCon.ConnectionString;
                string DBName = _fCon.Database;
                if (_fCon != null && _fCon.State != System.Data.ConnectionState.Closed)
                {
                    _fCon.Close();
                    _fCon.Dispose();
                }
                _fCon = null;
                throw new DataBaseConnectionException(DBName, GetConnStringMSSQLwithoutPassword(connectionString), e);
            }
        }

        /// <summary>
        /// Replaces the extra settings and rebuilds the builder from the current public fields
        /// before connecting, so it is also the way changed server, user or password values take
        /// effect.
        /// </summary>
        public void MSSQL_Connect(string connectionString)
        {
            ExConnectionString = connectionString;
            csbMSSQL = MSSQL_CreateConnectionStringBuilder();
            MSSQL_Connect();
        }

        /// <summary>
        /// Creates the provider-specific connection from csbMSSQL and opens it. For a type without
        /// a case here no new connection object is made.
        /// </summary>
        public void MSSQL_Connect()
        {
            try
            {
                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        _fConMSSQL = new SqlConnection(csbMSSQL.ToString());
                        break;
                    case DatabaseTypes.MySQL_Odbc:
                        _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                        break;
                    case DatabaseTypes.MySQL_Net:
                        _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                        break;
                }

                if (_fConMSSQL != null)
                {
                    _fConMSSQL.Open();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                // Failure handling mirrors Connect(): the connection is closed, disposed and
                // cleared, and the error is rethrown with the password stripped from the reported
                // connection string.
                string connectionString = fConMSSQL.ConnectionString;
                string DBName = fConMSSQL.Database;
                if (_fConMSSQL != null && _fConMSSQL.State != System.Data.ConnectionState.Closed)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                }
                _fConMSSQL = null;
                throw new DataBaseConnectionException(DBName, GetConnStringMSSQLwithoutPassword(connectionString), e);
            }
        }

        /// <summary>
        /// Removes the first segment whose trimmed start is "password", in any case. For
        /// "Server=s;User ID=u;Password=p;Pooling=False" the match is "Password=p"; removing it
        /// leaves "Server=s;User ID=u;;Pooling=False", and collapsing ";;" gives "Server=s;User
        /// ID=u;Pooling=False". Null or empty input is returned unchanged.
        /// </summary>
        public static string GetConnStringMSSQLwithoutPassword(string connStringMSSQL)
        {
            string result = connStringMSSQL;

            if (!String.IsNullOrEmpty(result))
            {
                string[] connStrings = result.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                string pass = connStrings.Where(p => p.TrimStart().StartsWith("password", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (pass != null)
                {
                    // Replace removes every occurrence of the matched text anywhere in the string,
                    // not only the segment that was found.
                    result = result.Replace(pass, "").Replace(";;", ";");
                }
            }

            return result;
        }

        // разрубить соединение
        public void Disconnect()
        {
            // Read before anything is closed, because Database looks at the Firebird connection
            // that is about to be cleared.
            string DBName = Database;

            // The current transaction is committed first, then every outer one from the stack,
            // innermost first, so disconnecting keeps all pending work. Each stage has its own
            // try, so a failed commit is published through ExceptionManager and the connection is
            // still closed.
            try
            {
                if (_curTransact != null)
                {
                    _curTransact.Commit();
                    _curTransact.Dispose();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                ExceptionManager.Publish(new DatabaseDisconnectException(DBName, e));
            }

            try
            {
                if (_transact != null)
                {
                    // If a commit in this loop throws, the transactions still on the stack stay
                    // there uncommitted and the connection is closed by the next stage.
                    while (_transact.Count > 0)
                    {
                        _curTransact = _transact.Pop();
                        _curTransact.Commit();
                        _curTransact.Dispose();
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                ExceptionManager.Publish(new DatabaseDisconnectException(DBName, e));
            }
            finally
            {
                _curTransact = null;
            }

            try
            {
                if (_fCon != null)
                {
                    _fCon.Close();
                    _fCon.Dispose();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                ExceptionManager.Publish(new DatabaseDisconnectException(DBName, e));
            }
            finally
            {
                _fCon = null;
            }
        }
        /// <summary>
        /// Same order as Disconnect: current transaction, then the stack, then the connection, with
        /// errors published instead of thrown. Before the close, the pool is cleared for SqlClient
        /// and MySQL connections, and any failure in that step is ignored.
        /// </summary>
        public void MSSQL_Disconnect()
        {
            string DBName = DatabaseMSSQL;

            // Транзакция
            if (_curTransactMSSQL != null)
            {
                try
                {
                    _curTransactMSSQL.Commit();
                    _curTransactMSSQL.Dispose();
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    ExceptionManager.Publish(new DatabaseDisconnectException(DBName, e));
                }
                finally
                {
                    _curTransactMSSQL = null;
                }
            }

            // стек транзакций
            if (_transactMSSQL != null)
            {
                try
                {
                    while (_transactMSSQL.Count > 0)
                    {
                        _curTransactMSSQL = _transactMSSQL.Pop();
                        _curTransactMSSQL.Commit();
                        _curTransactMSSQL.Dispose();
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    ExceptionManager.Publish(new DatabaseDisconnectException(DBName, e));
                }
                finally
                {
                    _curTransactMSSQL = null;
                }
            }

            if (_fConMSSQL != null)
            {
                try
                {
                    if (_fConMSSQL is MySqlConnection)
                    {
                        // ClearPool drops idle pooled connections for this connection string and
                        // marks those in use, this one included, to be discarded when they close,
                        // so the close below ends the server session.
                        MySqlConnection.ClearPool(_fConMSSQL as MySqlConnection);
                    }
                    else if (_fConMSSQL is SqlConnection)
                    {
                        SqlConnection.ClearPool(_fConMSSQL as SqlConnection);
                    }
                }
                catch { }

                try
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    ExceptionManager.Publish(new DatabaseDisconnectException(DBName, e));
                }
                finally
                {
                    _fConMSSQL = null;
                }
            }
        }

        // Переподключение
        public void MSSQL_Reconnect()
        {
            // Disconnecting commits any open MSSQL-side transactions, so a reconnect in the middle
            // of a transaction finishes that work instead of discarding it.
            if (_fConMSSQL != null)
            {
                MSSQL_Disconnect();
            }

            // The builder is rebuilt so current values of SQLServer, SQLDataBase, SQLUser, SQLPass
            // and ExConnectionString take effect.
            csbMSSQL = MSSQL_CreateConnectionStringBuilder();
            MSSQL_Connect();

            if (log.IsDebugEnabled)
            {
                log.Debug(Messages.ReconnectMessage);
            }
        }

        // Выполнение запросов
        public object QuerryExecuteSellect(string querry, object[] param, int timeout = 15)
        {
            // Firebird SELECT on the long-lived connection. Errors are published through
            // ExceptionManager and reported only as a null return, never thrown; without a
            // connection nothing runs. Though declared as object, the result is a DataSet or null.
            if (_fCon == null)
            {
                ExceptionManager.Publish(new MissingDatabaseConnectionException());
                return null;
            }

            // A closed connection is replaced, not reopened: Dispose, then Connect() builds a
            // fresh FbConnection from csb. The unopened temporary connections installed by the
            // schema helpers take this path, which is how those helpers end up with an open
            // connection.
            if (fCon.State == System.Data.ConnectionState.Closed)
            {
                try
                {
                    fCon.Dispose();
                    Connect();
                }
                catch (ThreadAbortException)
                {
                    return null;
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                    return null;
                }
            }
            FbCommand c = null;
            try
            {
                c = new FbCommand(querry, fCon);
                c.CommandTimeout = timeout;
                // Joining the current transaction lets the query see that transaction's
                // uncommitted changes.
                if (_curTransact != null)
                {
                    c.Transaction = _curTransact;
                }

                // Parameters are positional: each value becomes an unnamed parameter in array
                // order, matching the ? markers left to right. A null array adds none.
                if (param != null)
                {
                    FbParameter par;
                    foreach (object p in param)
                    {
                        par = c.CreateParameter();
                        par.Value = p;
                        c.Parameters.Add(par);
                    }
                }

                DataSet r = new DataSet();
                using (FbDataAdapter a = new FbDataAdapter(c)) 
                {
                    a.Fill(r);
                }
                return r;
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (Exception e)
            {
                // On failure the current transaction is rolled back and discarded, losing all of
                // its earlier work, while the outer transactions on the stack stay untouched; the
                // connection is closed so the next call reconnects.
                if (_curTransact != null)
                {
                    _curTransact.Rollback();
                    TransactDispose();
                }
                if (fCon != null)
                {
                    fCon.Close();
                }
                ExceptionManager.Publish(new CommandExecuteException(querry, fCon.State, "", e));
                return null;
            }
            finally
            {
                if (c != null)
                {
                    c.Dispose();
                }
            }
        }
        /// <summary>
        /// Turns a MySQL LIMIT or SQL Server TOP count into Firebird FIRST. For "select * from t
        /// limit 10" no space follows the count, so it runs to the end: 10 is read, " limit 10" is
        /// cut and "select " becomes "select first 10 ". For "select top 5 a from t", " top 5" is
        /// cut, giving "select first 5 a from t".
        /// </summary>
        private string ModifyQueryTextToFirebird(string queryText)
        {
            string result = queryText;

            string keyWord = " limit ";
            int keyIndex = result.IndexOf(keyWord, StringComparison.InvariantCultureIgnoreCase);
            if (keyIndex == -1)
            {
                keyWord = " top ";
                keyIndex = result.IndexOf(keyWord, StringComparison.InvariantCultureIgnoreCase);
            }

            // The keyword search ignores case, but the final Replace matches only lowercase
            // "select " and rewrites every occurrence, subqueries included. A count that is not a
            // number makes Convert.ToInt32 throw; text with neither keyword comes back unchanged.
            if (keyIndex > 0)
            {
                int limit;
                int counterEndIndex = keyIndex + keyWord.Length;
                int spaceIndex = result.IndexOf(" ", counterEndIndex);
                if (spaceIndex == -1)
                {
                    spaceIndex = result.Length;
                }

                limit = Convert.ToInt32(result.Substring(counterEndIndex, spaceIndex - counterEndIndex));

                result = result.Remove(keyIndex, spaceIndex - keyIndex).Replace("select ", String.Format("select first {0} ", limit));
            }

            return result;
        }
        /// <summary>
        /// Query entry point for all types. Firebird goes through ModifyQueryTextToFirebird and
        /// QuerryExecuteSellect, with -1 meaning the 15-second default there, and its errors come
        /// back as null. The server types throw CommandExecuteException on failure and return null
        /// only on thread abort or an unsupported type.
        /// </summary>
        public DataSet MSSQL_QuerryExecuteSellect(string queryText, object[] param, int commandTimeout = -1)
        {
            object returnValue;

            if (dbType == DatabaseTypes.Firebird)
            {
                returnValue = QuerryExecuteSellect(ModifyQueryTextToFirebird(queryText), param, commandTimeout > -1 ? commandTimeout : 15);
                return returnValue is DataSet ? (returnValue as DataSet) : null;
            }

            // Автоматическое переподключение после определенного времени
            if ((AutoReconnect && (DateTime.Now - LastAccessTime).TotalHours > 5) || _fConMSSQL == null)
            {
                // Reached when AutoReconnect is on and the last MSSQL-side call was more than 5
                // hours ago, for example 6 hours gives TotalHours 6 > 5, or when there is no
                // connection at all. Reconnecting commits any open MSSQL-side transaction.
                MSSQL_Reconnect();
            }

            // Stamped before the query runs, so a failing query still counts as an access for the
            // 5-hour rule.
            LastAccessTime = DateTime.Now;
            if (_fConMSSQL == null)
            {
                throw new MissingDatabaseConnectionException();
            }

            // A closed connection is disposed and rebuilt through MSSQL_Connect; a broken one is
            // closed and reopened on the same object. A failure in either is wrapped in
            // CommandExecuteException carrying the state that was found.
            switch (fConMSSQL.State)
            {
                case System.Data.ConnectionState.Closed:
                {
                    try
                    {
                        fConMSSQL.Dispose();
                        MSSQL_Connect();
                    }
                    catch (ThreadAbortException)
                    {
                        return null;
                    }
                    catch (Exception e)
                    {
                        throw new CommandExecuteException(queryText, System.Data.ConnectionState.Closed, "", e);
                    }

                    break;
                }
                case System.Data.ConnectionState.Broken:
                {
                    try
                    {
                        fConMSSQL.Close();
                        fConMSSQL.Open();
                    }
                    catch (ThreadAbortException)
                    {
                        return null;
                    }
                    catch (Exception e)
                    {
                        throw new CommandExecuteException(queryText, System.Data.ConnectionState.Broken, "", e);
                    }

                    break;
                }
            }

            DbCommand c = null;
            try
            {
                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        c = new SqlCommand(queryText, fConMSSQL as SqlConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_MSSQL(c as SqlCommand, param, null);
                        }
                        break;
                    case DatabaseTypes.MySQL_Odbc:
                        c = new OdbcCommand(queryText, fConMSSQL as OdbcConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_Odbc(c as OdbcCommand, param, null);
                        }
                        break;
                    case DatabaseTypes.MySQL_Net:
                        c = new MySqlCommand(queryText, fConMSSQL as MySqlConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_MySql(c as MySqlCommand, param);
                        }
                        break;
                    case DatabaseTypes.NONE:
                    default:
                        return null;
                }

                // Commands join the current transaction; SqlClient refuses to run a command on a
                // connection with a pending local transaction unless the command is enlisted in
                // it.
                if (_curTransactMSSQL != null)
                {
                    c.Transaction = _curTransactMSSQL;
                }

                // -1 keeps the provider's default timeout; any other value, zero included, is
                // passed through, and zero means no limit for these providers.
                if (commandTimeout > -1)
                {
                    c.CommandTimeout = commandTimeout;
                }
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (Exception e)
            {
                // Errors while building the command or its parameters roll back and discard the
                // current transaction and close the connection before being rethrown.
                if (_curTransactMSSQL != null)
                {
                    _curTransactMSSQL.Rollback();
                    MSSQL_TransactDispose();
                }
                if (fConMSSQL != null)
                {
                    fConMSSQL.Close();
                }
                throw new CommandExecuteException(queryText, fConMSSQL.State, "", e);
            }

            // Errors while filling are wrapped but, unlike the stage above, leave the transaction
            // and the connection as they are.
            DbDataAdapter a = null;
            try
            {
                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        a = new SqlDataAdapter(c as SqlCommand);
                        break;
                    case DatabaseTypes.MySQL_Odbc:
                        a = new OdbcDataAdapter(c as OdbcCommand);
                        break;
                    case DatabaseTypes.MySQL_Net:
                        a = new MySqlDataAdapter(c as MySqlCommand);
                        break;
                }

                DataSet r = new DataSet();
                a.Fill(r);
                return r;
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (Exception e)
            {
                throw new CommandExecuteException(queryText, fConMSSQL.State, "", e);
            }
            finally
            {
                if (a != null)
                {
                    a.Dispose();
                }
                if (c != null)
                {
                    c.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns SQL text that drops the time part of the given column. On MSSQL it counts whole
        /// days since day 0 and adds them back to day 0, giving midnight of the same day; on MySQL
        /// it casts to DATE. The text is inserted as is, so any expression works. Other types throw
        /// NotImplementedException.
        /// </summary>
        public string GetSQLStringDateFromDateTime(string field)
        {
            string res = "";
            switch (dbType)
            {
                case DatabaseTypes.MSSQL:
                    res = "dateadd(dd, 0, datediff(dd, 0, "+field+"))";
                    break;
                case DatabaseTypes.MySQL_Odbc:
                case DatabaseTypes.MySQL_Net:
                    res = "CAST("+field+" AS DATE)";
                    break;
                default:
                    throw new NotImplementedException();
            }

            return res;
        }

        /// <summary>
        /// The two dialects yield different things: MSSQL gives the first day of the month as a
        /// datetime by adding (year-1900)*12+month-1 months to day 0, so a year 2 past 1900 with
        /// month 3 adds 2*12+3-1 = 26 months, while MySQL gives the month number 1 to 12. Other
        /// types throw NotImplementedException.
        /// </summary>
        public string GetSQLStringMonthFromDateTime(string field)
        {
            string res = "";
            switch (dbType)
            {
                case DatabaseTypes.MSSQL:
                    res = "dateadd(month,((year("+field+")-1900)*12)+month("+field+")-1,0)";
                    break;
                case DatabaseTypes.MySQL_Odbc:
                case DatabaseTypes.MySQL_Net:
                    res = "MONTH(CAST("+field+" AS DATE))";
                    break;
                default:
                    throw new NotImplementedException();
            }

            return res;
        }

        /// <summary>
        /// Firebird non-query on the long-lived connection. Returns -1 when there is no connection,
        /// reconnecting fails or the thread aborts, and 0 on success, discarding the affected row
        /// count. Unlike the select, a failing command is thrown as CommandExecuteException after
        /// the current transaction is rolled back and discarded, and the connection stays open.
        /// </summary>
        public int QuerryExecuteVoid(string queryText, object[] param, int commandTimeout = -1)
        {
            if (_fCon == null)
            {
                ExceptionManager.Publish(new MissingDatabaseConnectionException());
                return -1;
            }

            if (fCon.State == System.Data.ConnectionState.Closed)
            {
                try
                {
                    fCon.Dispose();
                    Connect();
                }
                catch (ThreadAbortException)
                {
                    return -1;
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                    return -1;
                }
            }
            FbCommand c = null;
            try
            {
                c = new FbCommand(queryText, fCon);
                if (_curTransact != null)
                {
                    c.Transaction = _curTransact;
                }

                if (param != null)
                {
                    FbParameter par;
                    foreach (object p in param)
                    {
                        par = c.CreateParameter();
                        par.Value = p;
                        c.Parameters.Add(par);
                    }
                }

                // -1 keeps the provider default here, while the Firebird select path turns -1 into
                // 15 seconds.
                if (commandTimeout > -1)
                {
                    c.CommandTimeout = commandTimeout;
                }

                c.ExecuteNonQuery();
                return 0;
            }
            catch (ThreadAbortException)
            {
                return -1;
            }
            catch (Exception e)
            {
                if (_curTransact != null)
                {
                    _curTransact.Rollback();
                    TransactDispose();
                }
                throw new CommandExecuteException(queryText, fCon.State, "", e);
            }
            finally
            {
                if (c != null)
                {
                    c.Dispose();
                }
            }
        }
        /// <summary>
        /// Overload without parameter types, so each value is typed from its runtime type.
        /// </summary>
        public int MSSQL_QuerryExecuteVoid(string queryText, object[] param, int commandTimeout=-1)
        {
            return MSSQL_QuerryExecuteVoid(queryText, param, null, commandTimeout);
        }
        /// <summary>
        /// Non-query for all types; Firebird is forwarded to QuerryExecuteVoid. When paramTypes is
        /// given, its FieldType entries pick each parameter's provider type by index, so it needs
        /// at least as many entries as param. Returns 0 on success and -1 on thread abort or an
        /// unsupported type; other failures throw.
        /// </summary>
        public int MSSQL_QuerryExecuteVoid(string queryText, object[] param, List<object> paramTypes, int commandTimeout=-1)
        {
            if (dbType == DatabaseTypes.Firebird) 
            { 
                return QuerryExecuteVoid(queryText, param, commandTimeout);
            }

            // Автоматическое переподключение после определенного времени
            if ((AutoReconnect && (DateTime.Now - LastAccessTime).TotalHours > 5) || _fConMSSQL == null)
            {
                MSSQL_Reconnect();
            }

            LastAccessTime = DateTime.Now;
            if (_fConMSSQL == null)
            {
                throw new MissingDatabaseConnectionException();
            }

            // Same reconnect handling as the select path, except that failures here are not
            // wrapped and reach the caller as thrown by the provider.
            switch (fConMSSQL.State)
            {
                case System.Data.ConnectionState.Closed:
                {
                    try
                    {
                        _fConMSSQL.Dispose();
                        MSSQL_Connect();
                    }
                    catch (ThreadAbortException)
                    {
                        return -1;
                    }

                    break;
                }
                case System.Data.ConnectionState.Broken:
                {
                    try
                    {
                        _fConMSSQL.Close();
                        _fConMSSQL.Open();
                    }
                    catch (ThreadAbortException)
                    {
                        return -1;
                    }

                    break;
                }
            }            
            
            DbCommand c = null;
            try
            {
                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        c = new SqlCommand(queryText, _fConMSSQL as SqlConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_MSSQL(c as SqlCommand, param, paramTypes);
                        }
                        break;
                    case DatabaseTypes.MySQL_Odbc:
                        c = new OdbcCommand(queryText, _fConMSSQL as OdbcConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_Odbc(c as OdbcCommand, param, paramTypes);
                        }
                        break;
                    case DatabaseTypes.MySQL_Net:
                        c = new MySqlCommand(queryText, _fConMSSQL as MySqlConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_MySql(c as MySqlCommand, param, paramTypes);
                        }
                        break;
                    case DatabaseTypes.NONE:
                    default:
                        return -1;
                }
                
                if (_curTransactMSSQL != null)
                {
                    c.Transaction = _curTransactMSSQL;
                }
                
                if (commandTimeout > -1)
                {
                    c.CommandTimeout = commandTimeout;
                }

                // *** Это сделано после всплывшего таинственного исключения System.InvalidOperationException: Timeout expired.  The timeout period elapsed prior to obtaining a connection from the
                // Предполагаю, что ошибка обуславливается одновременными запросами одного подключения
                object lockObj;
                bool lockTaken = false;
                // Passing lockTaken makes the exit run only when the lock was really acquired. The
                // lock object is the connection itself, so it serializes only calls through this
                // method on the same connection; selects and other users of the connection do not
                // take it.
                Monitor.Enter(lockObj = _fConMSSQL, ref lockTaken);
                try { 
                    c.ExecuteNonQuery();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObj);
                    }
                }
                // ***

                return 0;
            }
            catch (ThreadAbortException)
            {
                return -1;
            }
            catch (Exception e)
            {
                // The current transaction is rolled back and discarded before the error is
                // rethrown; the connection stays open.
                if (_curTransactMSSQL != null)
                {
                    _curTransactMSSQL.Rollback();
                    MSSQL_TransactDispose();
                }
                throw new CommandExecuteException(queryText, fConMSSQL.State, "", e);
            }
        }

        // Выполняет запрос с новым соединением
        public DataSet QuerryExecuteSellectWithConnect(string querry, object[] param)
        {
            // Runs on a private Firebird connection opened from csb, so the long-lived connection
            // and the current transaction are neither used nor changed. The command runs inside
            // its own transaction, which is committed before the DataSet is filled. Failures roll
            // that transaction back and throw CommandExecuteException; a thread abort gives null.
            if (csb == null)
            {
                throw new MissingDatabaseNameException();
            }

            FbConnection cn = null;
            FbTransaction t = null;
            FbCommand c = null;
            FbDataAdapter a = null;
            DataSet r = null;

            try
            {
                cn = new FbConnection(csb.ToString());
                cn.Open();

                c = new FbCommand(querry, cn);
                if (param != null)
                {
                    FbParameter par;
                    foreach (object p in param)
                    {
                        par = c.CreateParameter();
                        par.Value = p;
                        c.Parameters.Add(par);
                    }
                }

                t = cn.BeginTransaction();
                c.Transaction = t;
                c.ExecuteNonQuery();
                t.Commit();

                a = new FbDataAdapter(c);
                r = new DataSet();
                a.Fill(r);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                if (t != null)
                {
                    t.Rollback();
                    t.Dispose();
                }
                throw new CommandExecuteException(querry, e);
            }
            finally
            {
                // Adapter, command and connection are disposed in reverse order of creation on
                // every path; the private transaction is disposed only on failure.
                if (a != null)
                {
                    a.Dispose();
                }
                if (c != null)
                {
                    c.Dispose();
                }
                if (cn != null)
                {
                    cn.Dispose();
                }
            }

            return r;
        }

        public DataSet MSSQL_QuerryExecuteSellectWithConnect(string querry, object[] param, int commandTimeout = -1)
        {
            // Select on a connection opened only for this call from csbMSSQL, so it runs outside
            // any current transaction and leaves the long-lived connection and LastAccessTime
            // alone. Firebird and NONE return null without querying.
            if (csbMSSQL == null)
            {
                throw new MissingDatabaseNameException();
            }

            DbConnection cn = null;
            DbCommand c = null;
            DbDataAdapter a = null;
            DataSet r = null;
            try
            {
                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        cn = new SqlConnection(csbMSSQL.ToString());
                        break;

                    case DatabaseTypes.MySQL_Odbc:
                        cn = new OdbcConnection(csbMSSQL.ToString());
                        break;

                    case DatabaseTypes.MySQL_Net:
                        // Соединение создается вместе с адаптером
                        break;

                    case DatabaseTypes.NONE:
                    default:
                        return null;
                }

                if (cn != null)
                {
                    cn.Open();
                }

                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        c = new SqlCommand(querry, cn as SqlConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_MSSQL(c as SqlCommand, param, null);
                        }
                        break;

                    case DatabaseTypes.MySQL_Odbc:
                        c = new OdbcCommand(querry, cn as OdbcConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_Odbc(c as OdbcCommand, param, null);
                        }
                        break;

                    case DatabaseTypes.MySQL_Net:
                        // Команда создается вместе с адаптером
                        break;

                    case DatabaseTypes.NONE:
                    default:
                        return null;
                }

                if (c != null)
                {
                    if (commandTimeout > -1)
                    {
                        c.CommandTimeout = commandTimeout;
                    }
                }
                
                switch(dbType)
                {
                    case DatabaseTypes.MSSQL:
                        a = new SqlDataAdapter(c as SqlCommand);
                        break;

                    case DatabaseTypes.MySQL_Odbc:
                        a = new OdbcDataAdapter(c as OdbcCommand);
                        break;

                    case DatabaseTypes.MySQL_Net:
                    {
                        // A MySqlDataAdapter built from query text and a connection string makes
                        // its own command and connection, and Fill opens and closes that
                        // connection itself; cn and c stay null for this type, so the pool
                        // clearing below is skipped for it.
                        a = new MySqlDataAdapter(querry, csbMSSQL.ToString());
                        if (param != null)
                        {
                            // Parameters go onto the adapter's own select command after its ?
                            // markers are rewritten to @p1, @p2 and so on.
                            MSSQL_ParamParser_MySql(a.SelectCommand as MySqlCommand, param);
                        }
                        if (commandTimeout > -1)
                        {
                            a.SelectCommand.CommandTimeout = commandTimeout;
                        }
                        break;
                    }
                }

                r = new DataSet();
                a.Fill(r);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new CommandExecuteException(querry, e);
            }
            finally
            {
                if (a != null)
                {
                    a.Dispose();
                }
                if (c != null)
                {
                    c.Dispose();
                }
                // The pool is cleared before disposal so the physical connection is discarded
                // instead of kept for reuse.
                if (cn != null)
                {
                    try
                    {
                        if (cn is MySqlConnection)
                        {
                            MySqlConnection.ClearPool(cn as MySqlConnection);
                        }
                        else if (cn is SqlConnection)
                        {
                            SqlConnection.ClearPool(cn as SqlConnection);
                        }
                    }
                    catch { }

                    cn.Dispose();
                }
            }

            return r;
        }

        // Выполняет запрос с новым соединением
        public void QuerryExecuteVoidWithConnect(string queryText, object[] param, int commandTimeout=-1)
        {
            // Firebird non-query on a private connection in its own committed transaction; the
            // long-lived connection and current transaction are not involved, so its changes stay
            // committed even if the caller later rolls back. Failures roll back the private
            // transaction and throw CommandExecuteException.
            if (csb == null)
            {
                throw new MissingDatabaseNameException();
            }

            FbConnection cn = null;
            FbTransaction t = null;
            FbCommand c = null;
            try
            {
                cn = new FbConnection(csb.ToString());
                cn.Open();

                c = new FbCommand(queryText, cn);
                if (param != null)
                {
                    FbParameter par;
                    foreach (object p in param)
                    {
                        par = c.CreateParameter();
                        par.Value = p;
                        c.Parameters.Add(par);
                    }
                }

                t = cn.BeginTransaction();
                c.Transaction = t;

                if (commandTimeout > -1)
                {
                    c.CommandTimeout = commandTimeout;
                }
                c.ExecuteNonQuery();
                t.Commit();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                if (t != null)
                {
                    t.Rollback();
                    t.Dispose();
                }
                throw new CommandExecuteException(queryText, e);
            }
            finally
            {
                if (c != null)
                {
                    c.Dispose();
                }
                if (cn != null)
                {
                    cn.Dispose();
                }
            }
        }
        /// <summary>
        /// MSSQL and ODBC return the affected row count from ExecuteNonQuery. Firebird is forwarded
        /// without the timeout and reports 0. getAutoIncrementId only has an effect for MySQL_Net,
        /// and a thread abort returns whatever value had been set so far.
        /// </summary>
        public int MSSQL_QuerryExecuteVoidWithConnect(string queryText, object[] param, int commandTimeout = -1, bool getAutoIncrementId = false)
        {
            // После определенного кол-ва запросов следующее соединение с MSSQL виснет.
            // Убрали постоянное соединение, теперь каждый запрос выполняется с новым соединением

            if (dbType == DatabaseTypes.Firebird) 
            { 
                QuerryExecuteVoidWithConnect(queryText, param);
                return 0;
            }

            var returnValue = 0;

            if (csbMSSQL == null)
            {
                throw new MissingDatabaseNameException();
            }
            
            DbConnection cn = null;
            DbCommand c = null;
            try
            {
                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        cn = new SqlConnection(csbMSSQL.ToString());
                        break;

                    case DatabaseTypes.MySQL_Odbc:
                        cn = new OdbcConnection(csbMSSQL.ToString());
                        break;

                    case DatabaseTypes.MySQL_Net:
                        // Соединение создается ниже
                        break;

                    case DatabaseTypes.NONE:
                    default:
                        return 0;
                }

                if (cn != null)
                {
                    cn.Open();
                }

                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        c = new SqlCommand(queryText, cn as SqlConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_MSSQL(c as SqlCommand, param, null);
                        }
                        break;

                    case DatabaseTypes.MySQL_Odbc:
                        c = new OdbcCommand(queryText, cn as OdbcConnection);
                        if (param != null)
                        {
                            MSSQL_ParamParser_Odbc(c as OdbcCommand, param, null);
                        }
                        break;

                    case DatabaseTypes.MySQL_Net:
                    {
                        // Both statements run on one connection opened here from the connection
                        // string. The return value is the affected row count, or the
                        // LAST_INSERT_ID result when getAutoIncrementId is true.
                        using (MySqlConnection mySqlCn = new MySqlConnection(csbMSSQL.ToString()))
                        {
                            mySqlCn.Open();
                            // The ? markers are rewritten to @p names and the parameters typed
                            // from runtime values; commandTimeout is not applied on this path,
                            // because c stays null and the timeout block below is skipped.
                            returnValue = MySql.Data.MySqlClient.MySqlHelper.ExecuteNonQuery(mySqlCn, MSSQL_ParamParser_MySql_UpdateCommandText(queryText), MSSQL_ParamParser_MySql_CreateParameters(param, null));
                            if (getAutoIncrementId)
                            {
                                // LAST_INSERT_ID is tracked per connection, which is why it runs
                                // on mySqlCn before the using block closes it.
                                returnValue = Convert.ToInt32(MySql.Data.MySqlClient.MySqlHelper.ExecuteScalar(mySqlCn, "SELECT LAST_INSERT_ID();"));
                            }
                        }
                        break;
                    }

                    case DatabaseTypes.NONE:
                    default:
                        return 0;
                }

                if (c != null)
                {
                    if (commandTimeout > -1)
                    {
                        c.CommandTimeout = commandTimeout;
                    }
                    returnValue = c.ExecuteNonQuery();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new CommandExecuteException(queryText, e);
            }
            finally
            {
                if (c != null)
                {
                    c.Dispose();
                }
                if (cn != null)
                {
                    try
                    {
                        if (cn is MySqlConnection)
                        {
                            MySqlConnection.ClearPool(cn as MySqlConnection);
                        }
                        else if (cn is SqlConnection)
                        {
                            SqlConnection.ClearPool(cn as SqlConnection);
                        }
                    }
                    catch { }

                    cn.Dispose();
                }
            }

            return returnValue;
        }


        // Освобождение ресурсов
        public void Dispose()
        {
            // Both sides are torn down whatever the type and any exception is swallowed, so
            // Dispose does not throw; pending transactions are committed as part of the two
            // disconnects.
            try
            {
                Disconnect();
            }
            catch { }

            try
            {
                MSSQL_Disconnect();
            }
            catch { }
        }


        #region методы управляющие транзакциями
        /// <summary>
        /// Starts a new Firebird transaction on the long-lived connection and makes it current,
        /// pushing the previous current one. Two calls leave the second transaction current and the
        /// first on the stack. Returns 0 on success and -1 with no connection or on failure, which
        /// is published instead of thrown.
        /// </summary>
        public int TransactBegin()
        {
            if (fCon == null)
            {
                return -1;
            }

            try
            {
                if (_curTransact != null)
                {
                    transact.Push(_curTransact);
                }
                _curTransact = fCon.BeginTransaction();
                return 0;
            }
            catch (ThreadAbortException)
            {
                return -1;
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new TransactBeginException(e));
                return -1;
            }
        }
        /// <summary>
        /// Same stacking for the server types, but a failure throws TransactBeginException. The new
        /// transaction uses the provider's default isolation level, and later MSSQL_ commands join
        /// it through _curTransactMSSQL.
        /// </summary>
        public int MSSQL_TransactBegin()
        {
            if (fConMSSQL == null)
            {
                return -1;
            }

            try
            {
                if (_curTransactMSSQL != null)
                {
                    transactMSSQL.Push(_curTransactMSSQL);
                }

                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        _curTransactMSSQL = (fConMSSQL as SqlConnection).BeginTransaction();
                        break;

                    case DatabaseTypes.MySQL_Odbc:
                        _curTransactMSSQL = (fConMSSQL as OdbcConnection).BeginTransaction();
                        break;

                    case DatabaseTypes.MySQL_Net:
                        _curTransactMSSQL = (fConMSSQL as MySqlConnection).BeginTransaction();
                        break;
                }
                
                return 0;
            }
            catch (ThreadAbortException)
            {
                return -1;
            }
            catch (Exception e)
            {
                throw new TransactBeginException(e);
            }
        }

        /// <summary>
        /// Commits the current transaction and then discards it; the outer one is not made current
        /// again at once but popped by the next commit or rollback. With A stacked and B current,
        /// the first call commits B, the second pops and commits A, a third does nothing. A failed
        /// commit triggers TransactRollBack and is published, not thrown.
        /// </summary>
        public void TransactCommit()
        {
            try
            {
                // проверить и восстановить транзакцию
                if (_curTransact == null || _fCon.State == ConnectionState.Closed)
                {
                    if (transact.Count != 0)
                    {
                        _curTransact = transact.Pop();
                    }
                    else
                    {
                        return;
                    }
                }

                // A transaction no longer attached to a connection is skipped rather than
                // committed, and is still discarded in finally.
                if (_curTransact != null && _curTransact.Connection != null)
                {
                    _curTransact.Commit();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                TransactRollBack();
                ExceptionManager.Publish(new TransactCommitException(e));
            }
            finally
            {
                TransactDispose();
            }
        }
        /// <summary>
        /// Same pop-and-commit logic as TransactCommit, but errors are thrown: SqlException passes
        /// through unchanged, while any other error first rolls the current transaction back and is
        /// then wrapped in TransactCommitException.
        /// </summary>
        public void MSSQL_TransactCommit()
        {
            try
            {
                // проверить и восстановить транзакцию
                if (_curTransactMSSQL == null || _fConMSSQL.State == ConnectionState.Closed)
                {
                    if (transactMSSQL.Count != 0)
                    {
                        _curTransactMSSQL = transactMSSQL.Pop();
                    }
                    else
                    {
                        return;
                    }
                }

                if (_curTransactMSSQL != null && _curTransactMSSQL.Connection != null)
                {
                    _curTransactMSSQL.Commit();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (SqlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                MSSQL_TransactRollBack();
                throw new TransactCommitException(e);
            }
            finally
            {
                MSSQL_TransactDispose();
            }
        }

        /// <summary>
        /// Rolls back and discards the current transaction; when there is none, or the connection
        /// is closed, the innermost outer one is popped and rolled back instead. Errors are
        /// published, not thrown, and the current slot is always cleared.
        /// </summary>
        public void TransactRollBack()
        {
            try
            {
                // проверить и восстановить транзакцию
                if (_curTransact == null || _fCon.State == ConnectionState.Closed)
                {
                    if (transact.Count != 0)
                    {
                        _curTransact = transact.Pop();
                    }
                    else
                    {
                        return;
                    }
                }

                _curTransact.Rollback();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new TransactRollbackException(e));
            }
            finally
            {
                TransactDispose();
            }
        }
        /// <summary>
        /// Same as TransactRollBack for the server side, except that a failure is thrown as
        /// TransactRollbackException after the current slot has been cleared.
        /// </summary>
        public void MSSQL_TransactRollBack()
        {
            try
            {
                // проверить и восстановить транзакцию
                if (_curTransactMSSQL == null || _fConMSSQL.State == ConnectionState.Closed)
                {
                    if (transactMSSQL.Count != 0)
                    {
                        _curTransactMSSQL = transactMSSQL.Pop();
                    }
                    else
                    {
                        return;
                    }
                }

                _curTransactMSSQL.Rollback();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new TransactRollbackException(e);
            }
            finally
            {
                MSSQL_TransactDispose();
            }
        }

        /// <summary>
        /// Clearing the slot is what makes the next commit or rollback fall back to the stack of
        /// outer transactions.
        /// </summary>
        private void TransactDispose()
        {
            if (_curTransact != null)
            {
                _curTransact.Dispose();
                _curTransact = null;
            }
        }
        private void MSSQL_TransactDispose()
        {
            if (_curTransactMSSQL != null)
            {
                _curTransactMSSQL.Dispose();
                _curTransactMSSQL = null;
            }
        }
        #endregion

        #region методы управляющие структурой БД - создание/проверка таблиц, создание/проверка индексов

        // Проверяет существование БД
        public bool MSSQL_ExistsDatabase(string databaseName)
        {
            // Dispatches by type; Firebird and NONE always report false.
            switch (dbType)
            {
                case DatabaseTypes.MSSQL:
                    return MSSQL_ExistsDatabase_MSSQL(databaseName);

                case DatabaseTypes.MySQL_Net:
                case DatabaseTypes.MySQL_Odbc:
                    return MSSQL_ExistsDatabase_MySQL(databaseName);

                default:
                    return false;
            }
        }
        private bool MSSQL_ExistsDatabase_MSSQL(string databaseName)
        {
            bool result = false;
            // With no connection held, an unopened one is installed just for this check;
            // MSSQL_QuerryExecuteSellect then finds it Closed, disposes it and connects through
            // MSSQL_Connect, and finally closes and clears whatever connection exists afterwards.
            // An existing connection is used and left open.
            bool existingConnection = _fConMSSQL != null;

            // Установка соединения
            if (!existingConnection)
            {
                if (csbMSSQL == null)
                {
                    throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                }

                _fConMSSQL = new SqlConnection(csbMSSQL.ToString());
            }

            try
            {
                result = IsMsSqlDatabaseExist(databaseName, "select name from sys.databases");
            }
            finally
            {
                if (!existingConnection)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Scans the first column of every row for an exact, case-sensitive match of the name; a
        /// null result reads as false. The check command runs without parameters.
        /// </summary>
        private bool IsMsSqlDatabaseExist(string databaseName, string checkCommand)
        {
            DataSet r = MSSQL_QuerryExecuteSellect(checkCommand, null);

            if (r != null)
            {
                foreach (DataRow dr in r.Tables[0].Rows)
                {
                    if (dr[0].ToString() == databaseName)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool MSSQL_ExistsDatabase_MySQL(string databaseName)
        {
            bool result = false;
            bool existingConnection = _fConMSSQL != null;

            // Установка соединения
            if (!existingConnection)
            {
                if (csbMSSQL == null)
                {
                    throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                }
                switch (dbType)
                {
                    case DatabaseTypes.MySQL_Odbc:
                        _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                        break;

                    case DatabaseTypes.MySQL_Net:
                        _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                        break;

                    default:
                        return false;
                }
            }

            try
            {
                DataSet r = MSSQL_QuerryExecuteSellect("select schema_name from information_schema.schemata", null);

                if (r != null)
                {
                    foreach (DataRow dr in r.Tables[0].Rows)
                    {
                        // Schema names are compared ignoring case here, unlike the MSSQL check.
                        if (dr[0].ToString().ToLower() == databaseName.ToLower())
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (!existingConnection)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }

            return result;
        }

        // проверяет существование таблицы 
        public bool ExistsTable(string tableName)
        {
            // Same temporary-connection pattern on the Firebird side: an unopened FbConnection is
            // installed, QuerryExecuteSellect swaps it for an open one through Connect(), and
            // finally closes and clears it. The query lists user tables only, leaving out views,
            // which have a view BLR, and system relations.
            bool result = false;
            bool existingConnection = _fCon != null;

            // Установка соединения
            if (!existingConnection)
            {
                if (csb == null)
                {
                    throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                }
                _fCon = new FbConnection(csb.ToString());
            }

            try
            {
                DataSet r = (DataSet)QuerryExecuteSellect("select rdb$relation_name from rdb$relations where rdb$view_blr is null and (rdb$system_flag is null or rdb$system_flag = 0)", null); // Команда получения списка таблиц

                if (r != null)
                {
                    foreach (DataRow dr in r.Tables[0].Rows)
                    {
                        // Relation names come back padded with spaces to the column width, hence
                        // Trim, and the comparison ignores case. A failed query returns null,
                        // which reads here as table not found.
                        if (((string)dr[0]).Trim().ToUpper() == tableName.ToUpper())
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (!existingConnection)
                {
                    _fCon.Close();
                    _fCon.Dispose();
                    _fCon = null;
                }
            }

            return result;
        }
        /// <summary>
        /// Dispatches by type; Firebird and NONE always report false, so Firebird callers use
        /// ExistsTable instead.
        /// </summary>
        public bool MSSQL_ExistsTable(string tableName)
        {
            switch (dbType)
            {
                case DatabaseTypes.MSSQL:
                    return MSSQL_ExistsTable_MSSQL(tableName);

                case DatabaseTypes.MySQL_Net:
                case DatabaseTypes.MySQL_Odbc:
                    return MSSQL_ExistsTable_MySQL(tableName);

                default:
                    return false;
            }
        }
        public bool MSSQL_ExistsTable_MSSQL(string tableName)
        {
            bool result = false;
            bool existingConnection = _fConMSSQL != null;

            // Установка соединения
            if (!existingConnection)
            {
                if (csbMSSQL == null)
                {
                    throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                }
                _fConMSSQL = new SqlConnection(csbMSSQL.ToString());
            }

            try
            {
                // object_id resolves the name with the server's own rules; the ? becomes @p1 and
                // the string is sent as VarChar. The first column of the matching sysobjects row
                // is the object name, compared again here ignoring case.
                DataSet r = MSSQL_QuerryExecuteSellect("select * from sysobjects where id = object_id(?)", new object[] { tableName });

                if (r != null)
                {
                    foreach (DataRow dr in r.Tables[0].Rows)
                    {
                        if (((string)dr[0]).Trim().ToUpper() == tableName.ToUpper())
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }

            return result;
        }
        public bool MSSQL_ExistsTable_MySQL(string tableName)
        {
            bool result = false;
            bool existingConnection = _fConMSSQL != null;

            // Установка соединения
            if (!existingConnection)
            {
                if (csbMSSQL == null)
                {
                    throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                }
                switch (dbType)
                {
                    case DatabaseTypes.MySQL_Odbc:
                        _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                        break;

                    case DatabaseTypes.MySQL_Net:
                        _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                        break;

                    default:
                        return false;
                }
            }

            try
            {
                // The query goes through a private per-call connection, so the temporary
                // connection installed above is not the one that runs it. The schema filter is
                // SQLDataBase, and any returned row means the table exists.
                DataSet r = MSSQL_QuerryExecuteSellectWithConnect("select table_name from information_schema.tables where table_schema=? and table_name=?", new object[] { SQLDataBase, tableName });

                result = r != null && r.Tables.Count > 0 && r.Tables[0].Rows.Count > 0;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception e)
            {
                // The exception names the Database property, which yields SQLDataBase here when it
                // is set.
                throw new TableExistenceCheckingException(tableName, Database, e);
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }

            return result;
        }

        /// <summary>
        /// True exactly when MSSQL_GetTriggerAction_MySQL finds a trigger of that name on that
        /// table in the current schema.
        /// </summary>
        public bool MSSQL_ExistsTrigger_MySQL(string tableName, string triggerName)
        {
            return MSSQL_GetTriggerAction_MySQL(tableName, triggerName) != null;
        }

        /// <summary>
        /// Returns the body text of the first matching trigger, or null when no row matches or the
        /// type is not a MySQL one. The schema filter uses the Database property, and the
        /// temporary-connection pattern applies when no connection is held.
        /// </summary>
        public string MSSQL_GetTriggerAction_MySQL(string tableName, string triggerName)
        {
            string result = null;

            bool existingConnection = _fConMSSQL != null;

            // Установка соединения
            if (!existingConnection)
            {
                if (csbMSSQL == null)
                {
                    throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                }
                switch (dbType)
                {
                    case DatabaseTypes.MySQL_Odbc:
                        _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                        break;

                    case DatabaseTypes.MySQL_Net:
                        _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                        break;

                    default:
                        return null;
                }
            }

            try
            {
                DataSet r = MSSQL_QuerryExecuteSellect("select action_statement from information_schema.triggers where trigger_name=? and event_object_table=? and event_object_schema=?", new object[] { triggerName, tableName, Database });

                if (r != null && r.Tables.Count > 0 && r.Tables[0].Rows.Count > 0)
                {
                    result = (string)r.Tables[0].Rows[0]["action_statement"];
                }
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }

            return result;            
        }

        /// <summary>
        /// Builds the Firebird settings: embedded server, dialect 3, pooling off, and a charset
        /// that depends on the OEM trademark resource. The extra text is a comma-separated list of
        /// key=value pairs; charset, dialect and pooling override the defaults and any other key is
        /// added as is, so "charset=UTF8,dialect=1" replaces both defaults. Entries that do not
        /// split into exactly two parts, such as "a=b=c" or "flag", are ignored.
        /// </summary>
        private static FbConnectionStringBuilder CreateConnectionStringBuilder(string dbName, string exConnectionString="")
        {
            FbConnectionStringBuilder connectionStringBuilder = new FbConnectionStringBuilder();
            connectionStringBuilder.Database = dbName;
            connectionStringBuilder.UserID = "SYSDBA";
            connectionStringBuilder.Password = "masterkey";
            connectionStringBuilder.ServerType = FbServerType.Embedded;
            // Off Windows the embedded engine comes with the system's Firebird client library
            // (Debian: libfbclient2 with firebird3.0-server-core), not fbembed.dll.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                connectionStringBuilder.ClientLibrary = "libfbclient.so.2";
            }
            connectionStringBuilder.Dialect = 3;
            if (OEMResources.Items.TradeMark == "SAFE")
            {
                connectionStringBuilder.Charset = "UTF8";
            }
            else
            {
                connectionStringBuilder.Charset = "Win1251";
            }
            // With pooling off, each Close ends the attachment instead of leaving it in a pool,
            // which lets the file be copied or deleted afterwards, as ChangeDBCharsetToUTF8 does.
            connectionStringBuilder.Pooling = false;

            if (!String.IsNullOrEmpty(exConnectionString))
            {
                foreach (string p in exConnectionString.Split(new[]{','}))
                {
                    var param = p.Split(new[] { '=' });

                    if (param.Length == 2)
                    {
                        // The three known keys match in any case. Convert.ToInt32 and
                        // Convert.ToBoolean throw on values they cannot parse, such as
                        // "dialect=x", so a bad extra string fails the whole build.
                        switch (param[0].ToLower())
                        {
                            case "charset":
                                // переопределение кодировки
                                connectionStringBuilder.Charset = param[1];
                                break;
                            case "dialect":
                                connectionStringBuilder.Dialect = Convert.ToInt32(param[1]);
                                break;
                            case "pooling":
                                connectionStringBuilder.Pooling = Convert.ToBoolean(param[1]);
                                break;
                            default:
                                connectionStringBuilder.Add(param[0], param[1]);
                                break;
                        }
                    }
                }
            }

            return connectionStringBuilder;
        }
        /// <summary>
        /// Builds the builder for the current type from the public fields and the extra settings.
        /// Firebird and NONE get null, which the helpers later report as
        /// MissingDatabaseNameException.
        /// </summary>
        private DbConnectionStringBuilder MSSQL_CreateConnectionStringBuilder()
        {
            string[] connectionAttrArray = null;

            switch (dbType)
            {
                case DatabaseTypes.MSSQL:
                    SqlConnectionStringBuilder connectionStringBuilderMSSQL = new SqlConnectionStringBuilder();
                    // The MSSQL extra text is loaded as a full connection string; the fields set
                    // afterwards override the matching keys, and empty fields leave its values in
                    // place. Integrated security and pooling are forced off whatever it says.
                    connectionStringBuilderMSSQL.ConnectionString = exConnectionString;
                    connectionStringBuilderMSSQL.IntegratedSecurity = false;
                    if (!String.IsNullOrEmpty(SQLDataBase))
                    {
                        connectionStringBuilderMSSQL.InitialCatalog = SQLDataBase;
                    }
                    if (!String.IsNullOrEmpty(SQLServer))
                    {
                        connectionStringBuilderMSSQL.DataSource = SQLServer;
                    }
                    if (!String.IsNullOrEmpty(SQLUser))
                    {
                        connectionStringBuilderMSSQL.UserID = SQLUser;
                    }
                    if (!String.IsNullOrEmpty(SQLPass))
                    {
                        connectionStringBuilderMSSQL.Password = SQLPass;
                    }

                    connectionStringBuilderMSSQL.Pooling = false;

                    return connectionStringBuilderMSSQL;

                case DatabaseTypes.MySQL_Odbc:
                    OdbcConnectionStringBuilder connectionStringBuilderMySQL_Odbc = new OdbcConnectionStringBuilder();
                    // The ODBC driver name and the server are fixed, so SQLServer is ignored for
                    // this type, and SQLDataBase must not be null because its Length is read.
                    // Extra settings use the comma-and-equals form, so "PORT=3307,CHARSET=utf8"
                    // adds two keys, and a repeated key overwrites the earlier value.
                    connectionStringBuilderMySQL_Odbc.Driver = "MySQL ODBC 5.1 Driver";
                    connectionStringBuilderMySQL_Odbc.Add("SERVER", "localhost");
                    if (SQLDataBase.Length > 0)
                    {
                        connectionStringBuilderMySQL_Odbc.Add("DATABASE", SQLDataBase);
                    }
                    connectionStringBuilderMySQL_Odbc.Add("UID", SQLUser);
                    connectionStringBuilderMySQL_Odbc.Add("PASSWORD", SQLPass);
                    connectionStringBuilderMySQL_Odbc.Add("OPTION", "3");

                    if (!String.IsNullOrEmpty(exConnectionString))
                    {
                        // Дополнительные параметры соединения
                        connectionAttrArray = exConnectionString.Split(new[] { ',' });
                        foreach (string connectionAttr in connectionAttrArray)
                        {
                            var connectionParams = connectionAttr.Split(new[] { '=' });
                            if (connectionParams.Length == 2)
                            {
                                connectionStringBuilderMySQL_Odbc.Add(connectionParams[0], connectionParams[1]);
                            }
                        }
                    }

                    return connectionStringBuilderMySQL_Odbc;

                case DatabaseTypes.MySQL_Net:
                    MySqlConnectionStringBuilder connectionStringBuilderMySQL_Net = new MySqlConnectionStringBuilder();
                    // The server falls back to localhost only when SQLServer is empty; user and
                    // password are always added, even when empty.
                    connectionStringBuilderMySQL_Net.Add("SERVER", string.IsNullOrEmpty(SQLServer)?"localhost":SQLServer);
                    if (SQLDataBase.Length > 0)
                    {
                        connectionStringBuilderMySQL_Net.Add("DATABASE", SQLDataBase);
                    }
                    connectionStringBuilderMySQL_Net.Add("UID", SQLUser);
                    connectionStringBuilderMySQL_Net.Add("PASSWORD", SQLPass);

                    if (!String.IsNullOrEmpty(exConnectionString))
                    {
                        // Дополнительные параметры соединения
                        connectionAttrArray = exConnectionString.Split(new[] { ',' });
                        foreach (string connectionAttr in connectionAttrArray)
                        {
                            var connectionParams = connectionAttr.Split(new[] { '=' });
                            if (connectionParams.Length == 2)
                            {
                                connectionStringBuilderMySQL_Net.Add(connectionParams[0], connectionParams[1]);
                            }
                        }
                    }

                    return connectionStringBuilderMySQL_Net;

                default:
                    return null;
            }
        }

        // создает таблицу если она не существует и проверяет структуру - формат структуры таблицы =НАЗВАНИЕ ПОЛЯ.ТИП ПОЛЯ(РАЗМЕР)/.PRIMARY_KEY, разделитель - запятая
        public void CheckTableStructure(string tableName, string tableStructure)
        {
            // Firebird schema sync. Each comma-separated description is parsed by FieldDefinition;
            // an unknown type aborts before any statement runs, and a zero length is replaced by
            // the type's default length. Empty entries are not removed here, unlike in
            // ParseTableStructure.
            List<FieldDefinition> requiredFields = new List<FieldDefinition>(); // хранится структура таблицы, включая созданные
            string[] fieldsDescriptions = tableStructure.Split(new[] { ',' });
            FieldDefinition currentField;
            foreach (string fieldDescription in fieldsDescriptions)
            {
                currentField = new FieldDefinition(fieldDescription);
                if (currentField.Type == FieldType.NONE)
                {
                    throw new FieldTypeDefinitionException(currentField.Name, tableName); // выбросить исключение - неопознаный тип
                }
                if (currentField.Length == 0)
                {
                    // устанавливаем значение по умолчанию
                    currentField.Length = currentField.GetLengthByType(currentField.Type);
                }
                requiredFields.Add(currentField);
            }

            // The same description text is then reused as the CREATE TABLE column list, after its
            // dots become commas and PRIMARY_KEY becomes PRIMARY KEY.
            tableStructure = tableStructure.Replace(".", ",").Replace("PRIMARY_KEY", "PRIMARY KEY");
            // A null structure means the table is missing or its columns could not be read, and
            // leads to CREATE TABLE; otherwise the live columns are compared with the required
            // ones.
            List<FieldDefinition> existingFields = GetTableStructure(tableName);
            if (existingFields == null)
            {
                // таблица не существует
                bool existingConnection = _fCon != null;
                try
                {
                    if (!existingConnection)
                    {
                        if (csb == null)
                        {
                            throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                        }
                        _fCon = new FbConnection(csb.ToString());
                    }
                    QuerryExecuteVoid("create table " + tableName.ToUpper() + " (" + tableStructure + ")", null);
                }
                finally
                {
                    if (!existingConnection && _fCon != null)
                    {
                        _fCon.Close();
                        _fCon.Dispose();
                        _fCon = null;
                    }
                }
            }
            else
            {
                // таблица существует
                // ALTER TABLE projects ADD name VARCHAR(40);
                // ALTER TABLE projects DROP name;
                // ALTER TABLE projects ALTER column name TYPE VARCHAR(20);
                string queryString = string.Empty;
                // For each required field, an equal existing field needs nothing, a field with the
                // same name but another definition gets an ALTER ... TYPE clause, and a missing
                // one gets ADD; only VARCHAR carries its length. Clauses start with a comma that
                // Substring(1) strips, so ",add NOTE VARCHAR(40),alter QTY type INTEGER" becomes
                // "alter table T add NOTE VARCHAR(40),alter QTY type INTEGER".
                foreach (FieldDefinition nf in requiredFields)
                {
                    bool isAdd = true;
                    foreach (FieldDefinition ef in existingFields)
                    {
                        if (nf == ef)
                        {
                            isAdd = false;
                            break;
                        }
                        else
                        {
                            if (nf.Name.ToUpper() == ef.Name.ToUpper())
                            {
                                queryString += ",alter " + nf.Name.ToUpper() + " type " + nf.Type + (nf.Type == FieldType.VARCHAR ? "(" + nf.Length + ")" : "");
                                isAdd = false;
                                break;
                            }
                        }
                    }
                    if (isAdd)
                    {
                        queryString += ",add " + nf.Name.ToUpper() + " " + nf.Type + (nf.Type == FieldType.VARCHAR ? "(" + nf.Length + ")" : "");
                    }
                }
                // An existing column of unknown type stops the sync. The first existing column
                // that is not required gets a DROP clause and the scan stops there, so one call
                // drops at most one column.
                foreach (FieldDefinition ef in existingFields)
                {
                    if (ef.Type == FieldType.NONE)
                    {
                        throw new FieldTypeVerificationException(ef.TypeName, tableName); // выбросить исключение - неопознаный тип
                    }
                    else if (!requiredFields.Contains(ef))
                    {
                        queryString += ",drop " + ef.Name;
                        break;
                    }
                }

                if (queryString != string.Empty)
                {
                    // было измененение структуры
                    bool existingConnection = _fCon != null;
                    try
                    {
                        if (!existingConnection)
                        {
                            if (csb == null)
                            {
                                throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                            }
                            _fCon = new FbConnection(csb.ToString());
                        }
                        // All clauses go out as one ALTER TABLE through the same
                        // temporary-connection pattern used for CREATE; any failure is wrapped in
                        // TableStructureModifyException.
                        QuerryExecuteVoid("alter table " + tableName.ToUpper() + " " + queryString.Substring(1), null);
                    }
                    catch (Exception e)
                    {
                        throw new TableStructureModifyException(tableName, e);
                    }
                    finally
                    {
                        if (!existingConnection && _fCon != null)
                        {
                            _fCon.Close();
                            _fCon.Dispose();
                            _fCon = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Schema sync for the server types. The description may carry table options after a slash,
        /// as in "ID.INTEGER,NAME.VARCHAR(40)/ENGINE=E", and that part replaces createParameters.
        /// With isReadOnly, differences are only reported by throwing; otherwise a missing table is
        /// created, and an existing one gets its ADD, DROP, column and MySQL engine or charset
        /// changes inside one MSSQL-side transaction.
        /// </summary>
        public void MSSQL_CheckTableStructure(string tableName, string tableStructure, string createParameters = "", bool isReadOnly = false)
        {
            var tableStructurePart = tableStructure.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (tableStructurePart.Length > 1)
            {
                createParameters = tableStructurePart[1];
            }

            tableStructure = tableStructurePart[0];

            List<FieldDefinition> requiredFields = ParseTableStructure(tableName, tableStructure);

            tableStructure = tableStructure.Replace(".", ",").Replace("PRIMARY_KEY", "PRIMARY KEY");

            List<FieldDefinition> existingFields = MSSQL_GetTableStructure(tableName);
            if (existingFields == null)
            {
                // таблица не существует
                if (isReadOnly)
                {
                    throw new TableNotFoundException(tableName);
                }

                MSSQL_CreateTable(tableName, tableStructure, createParameters);
            }
            else
            {
                // таблица существует
                // ALTER TABLE projects ADD name VARCHAR(40);
                // ALTER TABLE projects DROP name;
                // ALTER TABLE projects ALTER column name TYPE VARCHAR(20);

                string addCommands = string.Empty;
                string dropCommands = string.Empty;
                string engineCommands = string.Empty;
                List<string> alterCommands = new List<string>();

                // Membership uses FieldDefinition's equality, so a required field is queued for
                // ADD whenever no existing field equals it, even if one has the same name; only
                // when an equal field exists does the loop below compare the same-name column's
                // type, case sensitivity and key.
                foreach (FieldDefinition nf in requiredFields)
                {
                    if (!existingFields.Contains(nf))
                    {
                        // ДОБАВИТЬ ПОЛЕ
                        addCommands += "; " + nf.Name + " " + nf.ColumnIntegralType + " " + nf.Key + (nf.CaseSensitive ? " BINARY " : "");
                    }
                    else
                    {
                        foreach (FieldDefinition ef in existingFields)
                        {
                            if (ef.Name.ToUpper() == nf.Name.ToUpper())
                            {
                                if (ef.ColumnIntegralType != nf.ColumnIntegralType || ef.CaseSensitive != nf.CaseSensitive)
                                {
                                    alterCommands.Add(nf.Name + " " + nf.ColumnIntegralType + (nf.CaseSensitive ? " BINARY " : ""));
                                }
                                
                                // A differing, non-empty key is queued as its own clause such as
                                // ";<key> (ID)", which the MySQL branch later turns into "add
                                // <key> (ID)".
                                if (ef.Key != nf.Key && nf.Key != "")
                                {
                                    addCommands += ";" + nf.Key + " (" + nf.Name + ")";
                                }
                                break;
                            }
                        }
                    }
                }
                // Drop clauses build up as ", column A, column B"; every existing column that is
                // not required is listed, unlike in the Firebird version.
                foreach (FieldDefinition ef in existingFields)
                {
                    if (ef.Type == FieldType.NONE)
                    {
                        throw new FieldTypeVerificationException(ef.TypeName, tableName);
                    }
                    else if (!requiredFields.Contains(ef))
                    {
                        // УДАЛИТЬ ПОЛЕ
                        dropCommands = dropCommands + ", column " + ef.Name;
                    }
                }

                // Если поменялся тип таблицы
                if (!String.IsNullOrEmpty(createParameters))
                {
                    // Only ENGINE and CHARACTER SET are compared with the table's current values,
                    // ignoring case, and only for the MySQL types. For "ENGINE=E2" on a table
                    // whose engine is E1 the clause ", ENGINE = E2" is queued; other keys are
                    // ignored.
                    if (dbType == DatabaseTypes.MySQL_Net
                     || dbType == DatabaseTypes.MySQL_Odbc)
                    {
                        string[] createParametersArr = createParameters.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        foreach (var parameter in createParametersArr)
                        {
                            string[] parameterArr = parameter.Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            if (parameterArr.Length == 2) 
                            {
                                string engineParameter = parameterArr[0].Trim();
                                string engineParameterValue = parameterArr[1].Trim();

                                string engineParameterCurr = null;
                                if (engineParameter.Equals("ENGINE", StringComparison.OrdinalIgnoreCase))
                                {
                                    engineParameterCurr = MSSQL_GetTableEngine_MySQL(tableName);
                                }
                                else if (engineParameter.Equals("CHARACTER SET", StringComparison.OrdinalIgnoreCase))
                                {
                                    engineParameterCurr = MSSQL_GetTableCharset_MySQL(tableName);
                                }

                                if (engineParameterCurr != null && !engineParameterValue.Equals(engineParameterCurr, StringComparison.OrdinalIgnoreCase))
                                {
                                    engineCommands += String.Format(", {0} = {1}", engineParameter, engineParameterValue);
                                }
                            }
                        }
                    }
                }

                if (addCommands != string.Empty || dropCommands != string.Empty || alterCommands.Count > 0 || engineCommands != string.Empty)
                {
                    // было измененение структуры
                    if (isReadOnly)
                    {
                        // The read-only report puts each kind of change on its own line through
                        // the Messages templates, after stripping the leading separator from each
                        // list.
                        string detailMessage = "";
                        if (!String.IsNullOrEmpty(addCommands))
                        {
                            detailMessage = detailMessage + Environment.NewLine + String.Format(Messages.NeedAdd, addCommands.Substring(1).Replace(";", ",")) + ";";
                        }
                        if (!String.IsNullOrEmpty(dropCommands))
                        {
                            detailMessage = detailMessage + Environment.NewLine + String.Format(Messages.NeedRemove, dropCommands.Substring(1)) + ";";
                        }
                        if (!String.IsNullOrEmpty(engineCommands))
                        {
                            detailMessage = detailMessage + Environment.NewLine + string.Format(Messages.NeedChange, engineCommands.Substring(1)) + ";";
                        }
                        if (alterCommands.Count > 0)
                        {
                            detailMessage = detailMessage + Environment.NewLine + String.Format(Messages.NeedChange, string.Join(", ", alterCommands)) + ".";
                        }
                        throw new CheckTableStructureException(tableName, detailMessage);
                    }

                    bool existingConnection = _fConMSSQL != null;
                    try
                    {
                        if (!existingConnection)
                        {
                            if (csbMSSQL == null)
                            {
                                throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                            }

                            switch (dbType)
                            {
                                case DatabaseTypes.MSSQL:
                                    _fConMSSQL = new SqlConnection(csbMSSQL.ToString());
                                    break;

                                case DatabaseTypes.MySQL_Odbc:
                                    _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                                    break;

                                case DatabaseTypes.MySQL_Net:
                                    _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                                    break;

                                default:
                                    return;
                            }
                        }

                        // The connection must be open before MSSQL_TransactBegin, which returns -1
                        // without a connection; every statement below then joins that transaction.
                        if (_fConMSSQL.State == ConnectionState.Closed)
                        {
                            _fConMSSQL.Open();
                        }
                        MSSQL_TransactBegin();

                        // Выполнение запроса по добавлению/удалению/изменению столбцов и изменению движка
                        if (addCommands != string.Empty)
                        {
                            switch (dbType)
                            {
                                case DatabaseTypes.MSSQL:
                                    {
                                        MSSQL_QuerryExecuteVoid("alter table " + tableName.ToUpper() + " add " + addCommands.Substring(1), null);
                                    }
                                    break;

                                case DatabaseTypes.MySQL_Odbc:
                                case DatabaseTypes.MySQL_Net:
                                    {
                                        // Для MySQL изменения полей типа ALTER TABLE Tbl MODIFY (ADD, DROP и CHANGE) должны выполняться по одному, иначе возникает ошибка:
                                        // error: 42S21: [MySQL][ODBC 5.1 Driver][mysqld-5.6.19-enterprise-commercial-advanced-log]Duplicate column name 'SEAT_NUMBER'
                                        // error: 42S22: [MySQL][ODBC 5.1 Driver][mysqld-5.6.19-enterprise-commercial-advanced-log]Can't DROP 'SEAT_NUMBER'; check that column/key exists
                                        string commandTmp = "";
                                        // Each queued item gets its own ADD and all are joined
                                        // into one statement: "; A INT ; B TEXT " becomes "alter
                                        // table T add  A INT ,add  B TEXT ".
                                        foreach (string addCommand in addCommands.Substring(1).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                        {
                                            commandTmp += ",add " + addCommand;
                                        }
                                        MSSQL_QuerryExecuteVoid("alter table " + tableName + " " + commandTmp.Substring(1), null);
                                    }
                                    break;

                                default:
                                    return;
                            }
                        }

                        if (dropCommands != string.Empty)
                        {
                            switch (dbType)
                            {
                                case DatabaseTypes.MSSQL:
                                    {
                                        MSSQL_QuerryExecuteVoid("alter table " + tableName.ToUpper() + " drop " + dropCommands.Substring(1), null);
                                    }
                                    break;

                                case DatabaseTypes.MySQL_Odbc:
                                case DatabaseTypes.MySQL_Net:
                                    {
                                        // Для MySQL изменения полей типа ALTER TABLE Tbl MODIFY (ADD, DROP и CHANGE) должны выполняться по одному, иначе возникает ошибка:
                                        // error: 42S21: [MySQL][ODBC 5.1 Driver][mysqld-5.6.19-enterprise-commercial-advanced-log]Duplicate column name 'SEAT_NUMBER'
                                        // error: 42S22: [MySQL][ODBC 5.1 Driver][mysqld-5.6.19-enterprise-commercial-advanced-log]Can't DROP 'SEAT_NUMBER'; check that column/key exists
                                        string commandTmp = "";
                                        // Drops follow the same joining: ", column A, column B"
                                        // becomes "alter table T drop  column A,drop  column B".
                                        foreach (string dropCommand in dropCommands.Substring(1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                                        {
                                            commandTmp += ",drop " + dropCommand;
                                        }
                                        MSSQL_QuerryExecuteVoid("alter table " + tableName + " " + commandTmp.Substring(1), null);
                                    }
                                    break;

                                default:
                                    return;
                            }
                        }

                        // Column changes run one statement each, ALTER COLUMN on MSSQL and MODIFY
                        // COLUMN on MySQL, with BINARY appended for case-sensitive fields.
                        foreach (string alterCommand in alterCommands)
                        {
                            switch (dbType)
                            {
                                case DatabaseTypes.MSSQL:
                                    {
                                        MSSQL_QuerryExecuteVoid("alter table " + tableName.ToUpper() + " alter column " + alterCommand, null);
                                    }
                                    break;

                                case DatabaseTypes.MySQL_Odbc:
                                case DatabaseTypes.MySQL_Net:
                                    {
                                        MSSQL_QuerryExecuteVoid("alter table " + tableName + " modify column " + alterCommand, null);
                                    }
                                    break;
                            }
                        }

                        if (engineCommands != string.Empty)
                        {
                            switch (dbType)
                            {
                                case DatabaseTypes.MySQL_Odbc:
                                case DatabaseTypes.MySQL_Net:
                                    MSSQL_QuerryExecuteVoid("alter table " + tableName + " " + engineCommands.Substring(1), null);
                                    break;
                            }
                        }

                        // The commit runs only when every statement succeeded; a failing statement
                        // has already rolled back and discarded the transaction inside
                        // MSSQL_QuerryExecuteVoid before its error reaches the wrapper below.
                        MSSQL_TransactCommit();

                        // Log lines are written only after the commit, so they record applied
                        // changes; engine and charset changes are not logged.
                        if (log.IsInfoEnabled)
                        {
                            if (!String.IsNullOrEmpty(addCommands))
                            {
                                log.Info(String.Format(Messages.Log_AddTableFields, tableName, Database, addCommands.Substring(1).Replace(";", ",")));
                            }
                            if (!String.IsNullOrEmpty(dropCommands))
                            {
                                log.Info(String.Format(Messages.Log_DropTableFields, tableName, Database, dropCommands.Substring(1)));
                            }
                            if (alterCommands.Count > 0)
                            {
                                log.Info(String.Format(Messages.Log_AlterTableFields, tableName, Database, string.Join(",", alterCommands)));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new TableStructureModifyException(tableName, e);
                    }
                    finally
                    {
                        if (!existingConnection && _fConMSSQL != null)
                        {
                            _fConMSSQL.Close();
                            _fConMSSQL.Dispose();
                            _fConMSSQL = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses a comma-separated field list into FieldDefinition objects, skipping empty entries
        /// and failing on the first unknown type; unlike CheckTableStructure, zero lengths are kept
        /// as they are.
        /// </summary>
        public List<FieldDefinition> ParseTableStructure(string tableName, string tableStructure)
        {
            List<FieldDefinition> requiredFields = new List<FieldDefinition>(); // хранится структура таблицы, включая созданные
            string[] fieldsDescriptions = tableStructure.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            FieldDefinition currentField;
            foreach (string fieldDescription in fieldsDescriptions)
            {
                currentField = new FieldDefinition(fieldDescription);
                if (currentField.Type == FieldType.NONE)
                {
                    throw new FieldTypeDefinitionException(currentField.Name, tableName); // выбросить исключение - неопознаный тип
                }
                requiredFields.Add(currentField);
            }

            return requiredFields;
        }

        /// <summary>
        /// Backups exist only for the MySQL types; MSSQL and every other type throw
        /// NotImplementedException, which passes through unwrapped. Other failures become
        /// BackupException with the connection string minus its password.
        /// </summary>
        public void MSSQL_PerformBackup(string fileName, List<string> tablesList = null)
        {
            try
            {
                switch (dbType)
                {
                    case DatabaseTypes.MySQL_Odbc:
                    case DatabaseTypes.MySQL_Net:
                        MSSQL_PerformBackup_MySQL(fileName, tablesList);
                        break;

                    case DatabaseTypes.MSSQL:
                    default:
                        throw new NotImplementedException(String.Format(ErrorMessages.BackupNotImplementedException, dbType));
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (NotImplementedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BackupException(DatabaseMSSQL, fileName, csbMSSQL != null ? GetConnStringMSSQLwithoutPassword(csbMSSQL.ToString()) : "", e);
            }
        }

        private void MSSQL_PerformBackup_MySQL(string fileFullName, List<string> tablesList = null)
        {
            // Runs mysqldump, located next to the running server, with every argument quoted by
            // QuoteArgument and no window, and blocks until the process exits.
            if (String.IsNullOrEmpty(SQLDataBase))
            {
                throw new MissingDatabaseNameException();
            }

            string mySqlDumpPath = GetMySqlDumpPath();
            // GetMySqlDumpPath gives null when no server process is found, and File.Exists(null)
            // is false, so that case also ends in UnableToFindMySQLException.
            if (!File.Exists(mySqlDumpPath))
            {
                throw new UnableToFindMySQLException();
            }

            ProcessStartInfo psi = new ProcessStartInfo(mySqlDumpPath, String.Format(mySqlDumpArgsTemplate, QuoteArgument(SQLUser), QuoteArgument(SQLPass), QuoteArgument(SQLServer), QuoteArgument(fileFullName), QuoteArgument(SQLDataBase)));
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.UseShellExecute = false;
            Process.Start(psi).WaitForExit();
        }

        // экранирует значение аргумента командной строки
        private static string QuoteArgument(string value)
        {
            // Applies the usual Windows command-line quoting: backslashes right before a quote are
            // doubled and the quote escaped, trailing backslashes are doubled so they cannot
            // escape the closing quote, and the value is wrapped in quotes. a"b becomes "a\"b", x\
            // becomes "x\\", and null becomes "".
            string escaped = Regex.Replace(value ?? "", @"(\\*)""", "$1$1\\\"");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Placeholders are {0} user, {1} password, {2} host, {3} output file and {4} database; the
        /// dump runs as one transaction, includes routines and uses a utf8 client charset.
        /// </summary>
        private const string mySqlDumpArgsTemplate = "--user={0} --password={1} --host={2} --max_allowed_packet=10G --default-character-set=utf8 --single-transaction=TRUE --routines --result-file={3} --database {4}";
        
        /// <summary>
        /// Cached path to the dump tool; once found it is reused for the life of this instance.
        /// </summary>
        private string mySqlDumpPath;

        private string GetMySqlDumpPath()
        {
            // Asks WMI, which is Windows-only, for processes named mysqld.exe, takes the first one
            // returned and points at mysqldump.exe in that executable's folder. With no match the
            // cache stays empty, null is returned, and the query runs again on the next call.
            if (String.IsNullOrEmpty(mySqlDumpPath))
            {
                // ищем последний запущенный процесс mysqld.exe
                string query = "SELECT ExecutablePath FROM Win32_Process where Name='mysqld.exe'";

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    using (ManagementObjectCollection result = searcher.Get())
                    {
                        ManagementObject firstProcess = result.Cast<ManagementObject>().FirstOrDefault();
                        if (firstProcess != null)
                        {
                            mySqlDumpPath = Path.Combine(Directory.GetParent(firstProcess["ExecutablePath"].ToString()).FullName, "mysqldump.exe");
                        }
                    }
                }
            }

            return mySqlDumpPath;
        }

        // создает новую таблицу
        public void MSSQL_CreateTable(string tableName, string tableStructure, string createParameters=null)
        {
            // Appends the options text after the column list, so ("T", "ID int", "ENGINE=E") gives
            // "create table T (ID int) ENGINE=E", and a null value adds nothing. No existence
            // check is made, so a clash comes back as the server's error wrapped in
            // CommandExecuteException. A temporary connection is used when none is held.
            bool existingConnection = _fConMSSQL != null;
            try
            {
                if (!existingConnection)
                {
                    if (csbMSSQL == null)
                    {
                        throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                    }

                    switch (dbType)
                    {
                        case DatabaseTypes.MSSQL:
                            _fConMSSQL = new SqlConnection(csbMSSQL.ToString());
                            break;

                        case DatabaseTypes.MySQL_Odbc:
                            _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                            break;

                        case DatabaseTypes.MySQL_Net:
                            _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                            break;

                        default:
                            return;
                    }
                }

                MSSQL_QuerryExecuteVoid("create table " + tableName + " (" + tableStructure + ") "+createParameters, null);

                if (log.IsInfoEnabled)
                {
                    log.Info(String.Format(Messages.Log_CreateTable, Database, tableName));
                }
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }
        }

        // Получение структуры таблицы
        public List<FieldDefinition> GetTableStructure(string tableName)
        {
            // Returns null when the table is missing or its column query fails, otherwise one
            // FieldDefinition per column in position order. The query maps each numeric field type
            // to its name through rdb$types and passes the table name upper-cased, the form
            // Firebird stores for unquoted names.
            List<FieldDefinition> result = null;
            if (ExistsTable(tableName))
            {
                bool existingConnection = _fCon != null;
                string query = "select r.rdb$field_name as FieldName, t.rdb$type_name as FieldType, f.rdb$field_length as FieldLength " +
                                "from rdb$relation_fields r, rdb$types t, rdb$fields f " +
                                "where r.rdb$relation_name=? and f.rdb$field_name=r.rdb$field_source and " +
                                "      t.rdb$field_name='RDB$FIELD_TYPE' and f.rdb$field_type=t.rdb$type " +
                                "order by r.rdb$field_position";
                try
                {
                    if (!existingConnection)
                    {
                        if (csb == null)
                        {
                            throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                        }
                        _fCon = new FbConnection(csb.ToString());
                    }
                    DataSet r = (DataSet)QuerryExecuteSellect(query, new object[] { tableName.ToUpper() });
                    if (r != null)
                    {
                        result = new List<FieldDefinition>();
                        foreach (DataRow dr in r.Tables[0].Rows)
                        {
                            result.Add(new FieldDefinition(dr));
                        }
                    }
                }
                finally
                {
                    if (!existingConnection && _fCon != null)
                    {
                        _fCon.Close();
                        _fCon.Dispose();
                        _fCon = null;
                    }
                }
            }
            return result;
        }
        public List<FieldDefinition> MSSQL_GetTableStructure(string tableName)
        {
            // Null when the table does not exist or the type is Firebird or NONE. The per-type
            // queries alias their columns as FieldName, FieldType and FieldLength for the
            // FieldDefinition row constructor.
            List<FieldDefinition> result = null;
            DataSet r = null;
            if (MSSQL_ExistsTable(tableName))
            {
                switch (dbType)
                {
                    case DatabaseTypes.MSSQL:
                        r = MSSQL_GetTableStructure_MSSQL(tableName);
                        break;

                    case DatabaseTypes.MySQL_Odbc:
                    case DatabaseTypes.MySQL_Net:
                        r = MSSQL_GetTableStructure_MySQL(tableName);
                        break;
                }
            }

            if (r != null)
            {
                result = new List<FieldDefinition>();
                foreach (DataRow dr in r.Tables[0].Rows)
                {
                    result.Add(new FieldDefinition(dr));
                }
            }

            return result;
        }
        private DataSet MSSQL_GetTableStructure_MSSQL(string tableName)
        {
            bool existingConnection = _fConMSSQL != null;

            try
            {
                if (!existingConnection)
                {
                    if (csbMSSQL == null)
                    {
                        throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                    }
                    _fConMSSQL = new SqlConnection(csbMSSQL.ToString());
                }

                // Filters on table name and on SQLDataBase as catalog and returns columns in
                // ordinal order; CHARACTER_MAXIMUM_LENGTH is null for non-character types.
                string query = "select COLUMN_NAME as FieldName, DATA_TYPE as FieldType, CHARACTER_MAXIMUM_LENGTH as FieldLength "+
                               "from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = ? and TABLE_CATALOG = ? order by ORDINAL_POSITION asc";

                return MSSQL_QuerryExecuteSellect(query, new object[] { tableName, SQLDataBase });
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }    
        }
        private DataSet MSSQL_GetTableStructure_MySQL(string tableName)
        {
            bool existingConnection = _fConMSSQL != null;

            try
            {
                if (!existingConnection)
                {
                    if (csbMSSQL == null)
                    {
                        throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                    }

                    switch (dbType)
                    {
                        case DatabaseTypes.MySQL_Odbc:
                            _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                            break;

                        case DatabaseTypes.MySQL_Net:
                            _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                            break;

                        default:
                            return null;
                    }
                }

                // Also returns key, collation and full column type, which
                // MSSQL_CheckTableStructure compares through FieldDefinition; in MySQL
                // TABLE_SCHEMA holds the database name, hence SQLDataBase.
                string query = "select COLUMN_NAME as FieldName, DATA_TYPE as FieldType, CHARACTER_MAXIMUM_LENGTH as FieldLength, COLUMN_KEY as ColumnKey, COLLATION_NAME as CollationName, COLUMN_TYPE " +
                               "from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = ? and TABLE_SCHEMA = ? order by ORDINAL_POSITION asc";

                return MSSQL_QuerryExecuteSellect(query, new object[] { tableName, SQLDataBase });
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }    
        }

        private string MSSQL_GetTableEngine_MySQL(string tableName)
        {
            bool existingConnection = _fConMSSQL != null;

            try
            {
                if (!existingConnection)
                {
                    if (csbMSSQL == null)
                    {
                        throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                    }

                    switch (dbType)
                    {
                        case DatabaseTypes.MySQL_Odbc:
                            _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                            break;

                        case DatabaseTypes.MySQL_Net:
                            _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                            break;

                        default:
                            return null;
                    }
                }

                // A missing row is turned into an exception, so every failure, including an
                // unknown table, leaves as GetTableEngineException; thread aborts are rethrown
                // unwrapped.
                DataSet r = MSSQL_QuerryExecuteSellect("select ENGINE from INFORMATION_SCHEMA.TABLES where TABLE_NAME=? and TABLE_SCHEMA=?", new object[] { tableName, SQLDataBase });
                if (r != null && r.Tables.Count > 0 && r.Tables[0].Rows.Count > 0)
                {
                    return r.Tables[0].Rows[0]["ENGINE"].ToString();
                }

                throw new Exception(ErrorMessages.EmptyValue);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new GetTableEngineException(tableName, e);
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }    
        }

        private string MSSQL_GetTableCharset_MySQL(string tableName)
        {
            bool existingConnection = _fConMSSQL != null;

            try
            {
                if (!existingConnection)
                {
                    if (csbMSSQL == null)
                    {
                        throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                    }

                    switch (dbType)
                    {
                        case DatabaseTypes.MySQL_Odbc:
                            _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                            break;

                        case DatabaseTypes.MySQL_Net:
                            _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                            break;

                        default:
                            return null;
                    }
                }

                // The table's collation is mapped to its character set through the collation
                // applicability view; MSSQL_CheckTableStructure compares the result ignoring case.
                string queryText = "select CCSA.character_set_name from information_schema.`TABLES` T, information_schema.`COLLATION_CHARACTER_SET_APPLICABILITY` CCSA " +
                                   "where CCSA.collation_name = T.table_collation and TABLE_NAME=? and TABLE_SCHEMA=?";

                DataSet r = MSSQL_QuerryExecuteSellect(queryText, new object[] { tableName, SQLDataBase });
                if (r != null && r.Tables.Count > 0 && r.Tables[0].Rows.Count > 0)
                {
                    return r.Tables[0].Rows[0]["character_set_name"].ToString();
                }

                throw new Exception(ErrorMessages.EmptyValue);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new GetTableCharsetException(tableName, e);
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }
        }

        // создает индекс, если он ещё не существует
        public void CreateIndex(string tableName, string indexName, string indexFields)
        {
            // Firebird: creation is skipped when a user-defined index of that name exists, without
            // comparing its columns. GetIndexes throws TableNotFoundException for a missing table,
            // which is wrapped here in IndexCreatingException like every other failure.
            bool existingConnection = _fCon != null;
            try
            {
                // проверить индекс
                List<string> curIndices = GetIndexes(tableName, true);
                // Firebird stores unquoted names upper-case, hence ToUpper on the requested name
                // before the lookup and in the create statement.
                if (curIndices!= null && curIndices.Contains(indexName.ToUpper()))
                {
                    // индекс уже определен - нечего не делаем
                    return;
                }
                if (!existingConnection)
                {
                    if (csb == null)
                    {
                        throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                    }
                    _fCon = new FbConnection(csb.ToString());
                }
                QuerryExecuteVoid("create index " + indexName.ToUpper() + " on " + tableName.ToUpper() + " (" + indexFields + ")", null);
            }
            catch (Exception e)
            {
                throw new IndexCreatingException(tableName, indexFields, e);
            }
            finally
            {
                if (!existingConnection && _fCon != null)
                {
                    _fCon.Close();
                    _fCon.Dispose();
                    _fCon = null;
                }
            }
        }
        /// <summary>
        /// needReCreate starts false, so the existing index is always checked. An index with the
        /// same columns in the same order is kept. Different columns cause a drop and a re-create.
        /// A different column count is handled the same way.
        /// </summary>
        public void MSSQL_CreateIndex(string tableName, string indexName, string indexFields)
        {
            bool existingConnection = _fConMSSQL != null;
            try
            {
                bool needReCreate = false;
                if (!needReCreate)
                {
                    DataTable existingIndexesData = MSSQL_GetIndexes(tableName).Tables[0];

                    if (existingIndexesData != null)
                    {
                        // DataTable.Select takes a filter expression, so the name is placed inside
                        // quotes and the rows come back in column order. Existing columns (A,B)
                        // against requested "A,B" match and the method returns; "A" or "B,A" lead
                        // to drop and re-create.
                        DataRow[] rows = existingIndexesData.Select("index_name = '" + indexName.ToUpper() + "'", "seq_in_index ASC");

                        if (rows.Length > 0)
                        {
                            string[] fieldNames = indexFields.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                            if (fieldNames.Length == rows.Length)
                            {
                                for (int i = 0; i < rows.Length; i++)
                                {
                                    if (fieldNames[i].ToUpper() != rows[i]["column_name"].ToString().ToUpper())
                                    {
                                        needReCreate = true;
                                        break;
                                    }
                                }

                                if (!needReCreate)
                                {
                                    // индекс уже определен - нечего не делаем
                                    return;
                                }
                            }
                            else
                            {
                                needReCreate = true;
                            }
                        }
                    }
                }

                if (!existingConnection)
                {
                    if (csbMSSQL == null)
                    {
                        throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                    }
                    _fConMSSQL = new SqlConnection(csbMSSQL.ToString());
                }

                if (needReCreate)
                {
                    MSSQL_QuerryExecuteVoid("drop index " + indexName.ToUpper() + " on " + tableName.ToUpper(), null);                
                }
                // The create gets a command timeout of 2100 seconds, that is 35 minutes, instead
                // of the provider default.
                MSSQL_QuerryExecuteVoid("create index " + indexName.ToUpper() + " on " + tableName.ToUpper() + " (" + indexFields + ")", null, 2100);
            }
            catch (Exception e)
            {
                throw new IndexCreatingException(tableName, indexFields, e);
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }
        }

        /// <summary>
        /// Brings a table's indexes in line with a description such as "IX_A:COL1,COL2;IX_B:COL3".
        /// indexesTmp gathers indexes to drop and indexesDescriptionsTmp those to create; every
        /// entry needs a colon, or parts[1] throws. With isReadOnly, needed changes are only
        /// reported through CheckTableIndexesException.
        /// </summary>
        public void MSSQL_CheckTableIndexes(string tableName, string indexesDescriptions, bool isReadOnly=false)
        {
            List<string> indexesTmp = new List<string>();

            Dictionary<string, string> indexesDescriptionsTmp = new Dictionary<string, string>();
            string[] indexesDescriptionsArr = indexesDescriptions.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string[] parts;
            string indexName;
            string indexFields;

            // An empty description changes nothing, not even dropping existing indexes.
            if (indexesDescriptionsArr.Length > 0)
            {
                var existingIndexesData = MSSQL_GetIndexes(tableName).Tables[0];

                if (existingIndexesData != null)
                {
                    List<string> indexNames = new List<string>();

                    // Шаг 1: Формируем совокупность индексов для обновления и собираем имена индексов 
                    //        для сравнения с действующей структурой таблицы
                    foreach (string indexDescription in indexesDescriptionsArr)
                    {
                        parts = indexDescription.Split(new[] { ':' });

                        indexName = parts[0].ToUpper();
                        indexNames.Add(indexName);

                        indexFields = parts[1];

                        // Rows come one per indexed column. An index with the same column names in
                        // the same order is skipped; a column mismatch or a different column count
                        // queues it for drop and re-create, and an index that does not exist yet
                        // is only queued for creation.
                        DataRow[] rows = existingIndexesData.Select("index_name = '" + indexName + "'", "seq_in_index ASC");

                        if (rows.Length > 0)
                        {
                            string[] fieldNames = indexFields.Split(new[] { ',' });
                            if (fieldNames.Length == rows.Length)
                            {
                                for (int i = 0; i < rows.Length; i++)
                                {
                                    if (fieldNames[i].ToUpper() != rows[i]["column_name"].ToString().ToUpper())
                                    {
                                        indexesTmp.Add(indexName);
                                        break;
                                    }
                                }

                                if (!indexesTmp.Contains(indexName))
                                {
                                    // индекс уже определен - нечего не делаем
                                    continue;
                                }
                            }
                            else
                            {
                                if (!indexesTmp.Contains(indexName))
                                {
                                    indexesTmp.Add(indexName);
                                }
                            }
                        }

                        indexesDescriptionsTmp[indexName] = indexFields;
                    }

                    // Шаг 2: Формируем массив индексов, не совпадающих с действующей структурой, для гарантированного удаления
                    if (indexNames.Count > 0)
                    {
                        // Every other existing index except the one named primary, in any case, is
                        // queued for drop. For the example description, with IX_A existing on COL1
                        // only, IX_C on COL4 and PRIMARY, the plan drops IX_A and IX_C and creates
                        // IX_A and IX_B.
                        for (int i = 0; i < existingIndexesData.Rows.Count; i++)
                        {
                            indexName = existingIndexesData.Rows[i]["index_name"].ToString().ToUpper();

                            if (!indexNames.Contains(indexName) && !indexesTmp.Contains(indexName) && String.Compare(indexName, "primary", true) != 0)
                            {
                                indexesTmp.Add(indexName);
                            }
                        }
                    }
                }
            }

            if (indexesTmp.Count > 0 || indexesDescriptionsTmp.Count > 0)
            {
                 if (isReadOnly)
                 {
                     string needMessage = "";
                     if (indexesDescriptionsTmp.Count > 0)
                     {
                         string needChangeMessage = "";
                         string needAddMessage = "";

                         foreach (var index in indexesDescriptionsTmp)
                         {
                             // An index queued both for drop and for creation is reported as
                             // changed; the remove list still includes it, so it appears under
                             // both headings.
                             if (indexesTmp.Contains(index.Key))
                             {
                                 needChangeMessage = needChangeMessage + index.Key + ",";
                             }
                             else
                             {
                                 needAddMessage = needAddMessage + index.Key + ",";
                             }
                         }

                         if (needAddMessage.Length > 0)
                         {
                             needAddMessage = needAddMessage.Remove(needAddMessage.Length - 1);
                             needMessage = needMessage + Environment.NewLine + String.Format(Messages.NeedAdd, needAddMessage) + ";";
                         }

                         if (needChangeMessage.Length > 0)
                         {
                             needChangeMessage = needChangeMessage.Remove(needChangeMessage.Length - 1);
                             needMessage = needMessage + Environment.NewLine + String.Format(Messages.NeedChange, needChangeMessage) + ";";
                         }
                     }

                     if (indexesTmp.Count > 0)
                     {
                         string needRemoveMessage = "";
                         foreach (var item in indexesTmp)
                         {
                             needRemoveMessage = needRemoveMessage + item + ",";
                         }
                         needRemoveMessage = needRemoveMessage.Remove(needRemoveMessage.Length - 1);
                         needMessage = needMessage + Environment.NewLine + String.Format(Messages.NeedRemove, needRemoveMessage) + ".";
                     }

                     throw new CheckTableIndexesException(tableName, needMessage);
                 }

                 bool existingConnection = _fConMSSQL != null;
                 try
                 {
                     if (!existingConnection)
                     {
                         if (csbMSSQL == null)
                         {
                             throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                         }

                         switch (dbType)
                         {
                             case DatabaseTypes.MSSQL:
                                 _fConMSSQL = new SqlConnection(csbMSSQL.ToString());
                                 break;

                             case DatabaseTypes.MySQL_Odbc:
                                 _fConMSSQL = new OdbcConnection(csbMSSQL.ToString());
                                 break;

                             case DatabaseTypes.MySQL_Net:
                                 _fConMSSQL = new MySqlConnection(csbMSSQL.ToString());
                                 break;

                             default:
                                 return;
                         }
                     }

                     if (_fConMSSQL.State == ConnectionState.Closed)
                     {
                         _fConMSSQL.Open();
                     }
                     MSSQL_TransactBegin();

                     string dropedIndexes = "";
                     // All drops run before any create, inside one MSSQL-side transaction, and
                     // each create gets a 2100-second timeout.
                     foreach (string index in indexesTmp)
                     {
                         //пересоздаем - удаляем плохой, добавляем необходимый
                         MSSQL_QuerryExecuteVoid("drop index " + index + " on " + tableName.ToUpper(), null);
                         dropedIndexes = dropedIndexes + "," + index;
                     }

                     string createdIndexes = "";
                     foreach (var index in indexesDescriptionsTmp)
                     {
                         MSSQL_QuerryExecuteVoid("create index " + index.Key + " on " + tableName.ToUpper() + " (" + index.Value + ")", null, 2100);
                         createdIndexes = createdIndexes + "," + index.Key;
                     }

                     MSSQL_TransactCommit();
                    
                     if (log.IsInfoEnabled)
                     {
                         if (!String.IsNullOrEmpty(dropedIndexes))
                         {
                             log.Info(String.Format(Messages.Log_DropIndexes, tableName, Database, dropedIndexes.Substring(1)));
                         }

                         if (!String.IsNullOrEmpty(createdIndexes))
                         {
                             log.Info(String.Format(Messages.Log_AddIndexes, tableName, Database, createdIndexes.Substring(1)));
                         }
                     }
                 }
                 catch (Exception e)
                 {
                     throw new TableIndexesModifyException(tableName, e);
                 }
                 finally
                 {
                     if (!existingConnection && _fConMSSQL != null)
                     {
                         _fConMSSQL.Close();
                         _fConMSSQL.Dispose();
                         _fConMSSQL = null;
                     }
                 }
            }
        }

        // Получает список индексов, назвачений для таблицы
        private List<string> GetIndexes(string tableName, bool onlyUserDefined)
        {
            // Firebird index names for a table; onlyUserDefined leaves out names starting with
            // RDB$. A missing table throws TableNotFoundException before any connection work, and
            // a failed query returns null.
            List<string> result = null;

            if (!ExistsTable(tableName))
            {
                throw new TableNotFoundException(tableName);
            }

            bool existingConnection = _fCon != null;

            string querry = "select RDB$INDEX_NAME as NAME from rdb$indices where rdb$relation_name=?" + (onlyUserDefined ? " AND NOT (RDB$INDEX_NAME STARTING WITH 'RDB$')" : "");

            try
            {
                if (!existingConnection)
                {
                    if (csb == null)
                    {
                        throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                    }
                    _fCon = new FbConnection(csb.ToString());
                }

                DataSet ds = (DataSet)QuerryExecuteSellect(querry, new object[] { tableName.ToUpper() });
                if (ds != null)
                {
                    result = new List<string>();
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        result.Add(((string)dr["NAME"]).Trim());
                    }
                }
            }
            finally
            {
                if (!existingConnection && _fCon != null)
                {
                    _fCon.Close();
                    _fCon.Dispose();
                    _fCon = null;
                }
            }

            return result;
        }

        private DataSet MSSQL_GetIndexes(string tableName)
        {
            if (!MSSQL_ExistsTable(tableName))
            {
               throw new TableNotFoundException(tableName);
            }

            bool existingConnection = _fConMSSQL != null;

            string indexesQueryText = null;
            object[] indexesQueryParams = null;

            // MSSQL uses sp_statistics and MySQL reads INFORMATION_SCHEMA.STATISTICS filtered by
            // table and schema; both give one row per index column with its position, which the
            // callers order by seq_in_index. For Firebird or NONE the query text stays null.
            switch (dbType)
            {
                case DatabaseTypes.MSSQL:
                    indexesQueryText = "sp_statistics @table_name = ?";
                    indexesQueryParams = new object[] { tableName.ToUpper() };
                    break;

                case DatabaseTypes.MySQL_Odbc:
                case DatabaseTypes.MySQL_Net:
                    indexesQueryText = "SELECT index_name, seq_in_index, column_name FROM INFORMATION_SCHEMA.STATISTICS WHERE table_name=? AND table_schema=?";
                    indexesQueryParams = new object[] { tableName.ToUpper(), SQLDataBase };
                    break;
            }

            DataSet result;
            try
            {
                if (!existingConnection)
                {
                    if (csbMSSQL == null)
                    {
                        throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                    }

                    _fConMSSQL = new SqlConnection(csbMSSQL.ToString());
                }

                result = MSSQL_QuerryExecuteSellect(indexesQueryText, indexesQueryParams);
            }
            finally
            {
                if (!existingConnection && _fConMSSQL != null)
                {
                    _fConMSSQL.Close();
                    _fConMSSQL.Dispose();
                    _fConMSSQL = null;
                }
            }    

            return result;
        }
#endregion

        #region методы для работы с коллекциями DataRow и DataSet
        // запись строки в таблицу
        public DataRow InsertWithGenReturn(string TableName, DataRow inDataRow, string GenName, string GenColumnName)
        {
            // Inserts one DataRow into a Firebird table and returns that same row, with the
            // generator value written into it when asked; any failure is published and reported as
            // null. Only row columns that exist in the table, compared ignoring case, are sent, or
            // every column when the structure cannot be read.
            if (_fCon == null)
            {
                ExceptionManager.Publish(new MissingDatabaseConnectionException());
                return null;
            }

            if (fCon.State == System.Data.ConnectionState.Closed)
            {
                try
                {
                    fCon.Dispose();
                    Connect();
                }
                catch (ThreadAbortException)
                {
                    return null;
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                    return null;
                }
            }
            FbCommand c = null;
            string queryStr = "";
            try
            {
                // получаем значение генератора
                if (GenColumnName != "" || GenName != "")
                {
                    // GEN_ID(name, 1) advances the generator and returns its new value, which is
                    // written to GenColumnName before the column list is built, so it goes into
                    // the insert. If only one of the two names is given, the statement or the
                    // column lookup fails and the method returns null.
                    DataSet r1 = (DataSet)QuerryExecuteSellect("select GEN_ID(" + GenName + ",1) as new_val from RDB$database", null);
                    int newID = Convert.ToInt32(r1.Tables[0].Rows[0][0]);
                    inDataRow[GenColumnName] = newID;
                }

                c = new FbCommand();
                c.Connection = fCon;
                if (_curTransact != null)
                {
                    c.Transaction = _curTransact;
                }

                List<FieldDefinition> fields = GetTableStructure(TableName);
                string cn = "";
                string cv = "";
                foreach (DataColumn col in inDataRow.Table.Columns)
                {
                    if (fields != null)
                    {
                        bool isFieldFound = false;
                        foreach (FieldDefinition fd in fields)
                        {
                            if (fd.Name.ToUpper() == col.ColumnName.ToUpper())
                            {
                                isFieldFound = true;
                                break;
                            }
                        }
                        if (!isFieldFound)
                        {
                            continue;
                        }
                    }
                    // Column names and ? markers grow in step: a row with ID, NAME and an extra
                    // TMP against a table with ID and NAME gives "insert into T (ID,NAME) values
                    // (?,?)" with two positional parameters.
                    cn = (cn.Length > 0 ? cn + "," : "") + col.ColumnName;
                    FbParameter par;
                    par = c.CreateParameter();
                    par.Value = inDataRow[col.ColumnName];
                    c.Parameters.Add(par);
                    cv = (cv.Length > 0 ? cv + "," : "") + "?";
                }
                // A row with no matching columns inserts nothing but still returns the row as
                // success.
                if (cn.Length > 0)
                {
                    queryStr = "insert into " + TableName + " (" + cn + ") values (" + cv + ")";
                    c.CommandText = queryStr;
                    c.ExecuteNonQuery();
                }

                return inDataRow;
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (Exception e)
            {
                if (_curTransact != null)
                {
                    _curTransact.Rollback();
                    TransactDispose();
                }
                ExceptionManager.Publish(new CommandExecuteException(queryStr, fCon.State, "", e));
                return null;
            }
            finally
            {
                if (c != null)
                {
                    c.Dispose();
                }
            }
        }

        // получение следующего значения генератора
        public int GenerateID(string generatorName)
        {
            // Advances the named generator by one and returns its new value; an empty name returns
            // 0 without touching the database. A failed query yields a null DataSet, so the
            // indexing below throws and surfaces as GenerateIDException.
            int result = 0;
            try
            {
                if (generatorName != "")
                {
                    DataSet r1 = (DataSet)QuerryExecuteSellect("select GEN_ID(" + generatorName + ",1) as new_val from RDB$database", null);
                    result = Convert.ToInt32(r1.Tables[0].Rows[0][0]);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new GenerateIDException(e);
            }

            return result;
        }

        // обновление строки в таблице
        public int UpdateFromRow(string TableName, DataRow inData, string Where, List<string> WhereColumnsNames)
        {
            // Updates a Firebird table from a DataRow: each column that exists in the table and is
            // not in WhereColumnsNames becomes "COL=?", and Where is appended verbatim. Only SET
            // values are bound, so Where must carry its values as literal text, and
            // WhereColumnsNames is matched case-sensitively. Returns 0 on success or when nothing
            // is to be set, -1 on any failure, which is published.
            if (_fCon == null)
            {
                ExceptionManager.Publish(new MissingDatabaseConnectionException());
                return -1;
            }

            if (fCon.State == System.Data.ConnectionState.Closed)
            {
                try
                {
                    fCon.Dispose();
                    Connect();
                }
                catch (ThreadAbortException)
                {
                    return -1;
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                    return -1;
                }
            }
            FbCommand c = null;
            string queryStr = "";
            try
            {
                List<FieldDefinition> fields = GetTableStructure(TableName);
                c = new FbCommand();
                foreach (DataColumn col in inData.Table.Columns)
                {
                    if (fields != null)
                    {
                        bool isFieldFound = false;
                        foreach (FieldDefinition fd in fields)
                        {
                            if (fd.Name.ToUpper() == col.ColumnName.ToUpper())
                            {
                                isFieldFound = true;
                                break;
                            }
                        }
                        if (!isFieldFound)
                        {
                            continue;
                        }
                    }
                    if (!WhereColumnsNames.Contains(col.ColumnName))
                    {
                        queryStr = (queryStr.Length > 0 ? queryStr + "," : "") + col.ColumnName + "=?";
                        FbParameter par;
                        par = c.CreateParameter();
                        par.Value = inData[col];
                        c.Parameters.Add(par);
                    }
                }
                // Columns ID, NAME, QTY with WhereColumnsNames [ID] and Where "ID=5" give "update
                // T set NAME=?,QTY=? where ID=5" with two parameters.
                if (queryStr.Length > 0)
                {
                    queryStr = "update " + TableName + " set " + queryStr + " where " + Where;
                    c.Connection = fCon;
                    if (_curTransact != null)
                    {
                        c.Transaction = _curTransact;
                    }
                    c.CommandText = queryStr;
                    c.ExecuteNonQuery();
                }
                return 0;
            }
            catch (ThreadAbortException)
            {
                return -1;
            }
            catch (Exception e)
            {
                if (_curTransact != null)
                {
                    _curTransact.Rollback();
                    TransactDispose();
                }
                ExceptionManager.Publish(new CommandExecuteException(queryStr, fCon.State, "", e));
                return -1;
            }
            finally
            {
                if (c != null)
                {
                    c.Dispose();
                }
            }
        }

        /// <summary>
        /// Empty generator names skip the GEN_ID step, so this is a plain insert: 0 on success, -1
        /// when InsertWithGenReturn reported failure with null.
        /// </summary>
        public int InsertWithoutGen(string TableName, DataRow inDataRow)
        {
            if (InsertWithGenReturn(TableName, inDataRow, "", "") != null)
            {
                return 0;
            }
            return -1;
        }

        private void MSSQL_ParamParser_MSSQL(SqlCommand _com, object[] _par, List<object> _type)
        {
            // SqlClient needs named parameters, so each ? is replaced left to right with @p1, @p2
            // and so on, and the loop stops when a replace changes nothing. For "a=? and b=?" the
            // passes give "a=@p1 and b=?", then "a=@p1 and b=@p2", then no change. Every ? is
            // replaced, including one inside a quoted literal.
            string sActiveSql = _com.CommandText;
            string sTempSql = sActiveSql;

            Regex re = new Regex("[?]");
            int count = 1;
            do
            {
                sActiveSql = sTempSql;
                sTempSql = re.Replace(sActiveSql, "@p" + count.ToString(), 1);
                count++;

            } while (sActiveSql != sTempSql);

            _com.CommandText = sActiveSql;

            count = 0;
            // Without a type list each value's runtime type picks the SQL type: Int32, Int16,
            // Int64, DateTime, byte array and string map directly, and anything else, null
            // included, goes as Variant. DateTime.MinValue is sent as NULL.
            if (_type == null)
            {
                foreach (object _p in _par)
                {
                    count++;
                    if (_p is Int32)
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.Int);
                    else if (_p is Int16)
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.SmallInt);
                    else if (_p is Int64)
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.BigInt);
                    else if (_p is DateTime)
                    {
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.DateTime);
                        if (Convert.ToDateTime(_p) == DateTime.MinValue)
                        {
                            _com.Parameters["@p" + count.ToString()].Value = DBNull.Value;
                            continue;
                        }
                    }
                    else if (_p is Byte[])
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.Image);
                    else if (_p is string)
                    {
                        string str = _p as string;
                        if (str != null)
                        {
                            _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.VarChar);
                        }
                    }
                    else
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.Variant);
                    _com.Parameters["@p" + count.ToString()].Value = _p;
                }
            }
            else
            {
                // With a type list, entry i, a FieldType, picks the SQL type for value i; null or
                // DBNull DATETIME values and null VARCHAR values are sent as DBNull.
                for (int i = 0; i < _par.Length; i++)
                {
                    count++;
                    if ((FieldType)_type[i] == FieldType.INTEGER)
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.Int);
                    else if ((FieldType)_type[i] == FieldType.SMALLINT)
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.SmallInt);
                    else if ((FieldType)_type[i] == FieldType.DATETIME)
                    {
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.DateTime);
                        if (_par[i] == null || _par[i] == DBNull.Value)
                        {
                            _com.Parameters["@p" + count.ToString()].Value = DBNull.Value;
                            continue;
                        }
                    }
                    else if ((FieldType)_type[i] == FieldType.BLOB)
                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.Image);
                    else if ((FieldType)_type[i] == FieldType.VARCHAR)
                    {

                        _com.Parameters.Add("@p" + count.ToString(), System.Data.SqlDbType.VarChar);
                        if (_par[i] == null)
                        {
                            _com.Parameters["@p" + count.ToString()].Value = DBNull.Value;
                            continue;
                        }
                    }
                    _com.Parameters["@p" + count.ToString()].Value = _par[i];
                }
            }
        }
        private void MSSQL_ParamParser_Odbc(OdbcCommand _com, object[] _par, List<object> _type)
        {
            // ODBC binds by position, so the ? markers stay in the text and parameters are only
            // added in order; the p1, p2 names are labels. Types follow the SqlClient rules, with
            // Char for strings, VarBinary as the fallback and no Int64 case.
            int count = 0;
            if (_type == null)
            {
                foreach(var _p in _par)
                {
                    count++;
                    if (_p is Int32)
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.Int);
                    else if (_p is Int16)
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.SmallInt);
                    else if (_p is DateTime)
                    {
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.DateTime);
                        if (Convert.ToDateTime(_p) == DateTime.MinValue)
                        {
                            _com.Parameters["p" + count.ToString()].Value = DBNull.Value;
                            continue;
                        }
                    }
                    else if (_p is Byte[])
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.Image);
                    else if (_p is string)
                    {
                        string str = _p as string;
                        if (str != null)
                        {
                            _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.Char);
                        }
                    }
                    else
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.VarBinary);
                    _com.Parameters["p" + count.ToString()].Value = _p;
                }
            }
            else
            {
                for (int i = 0; i < _par.Length; i++)
                {
                    count++;
                    if ((FieldType)_type[i] == FieldType.INTEGER)
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.Int);
                    else if ((FieldType)_type[i] == FieldType.SMALLINT)
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.SmallInt);
                    else if ((FieldType)_type[i] == FieldType.DATETIME)
                    {
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.DateTime);
                        if (_par[i] == null || _par[i] == DBNull.Value)
                        {
                            _com.Parameters["p" + count.ToString()].Value = DBNull.Value;
                            continue;
                        }
                    }
                    else if ((FieldType)_type[i] == FieldType.BLOB)
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.Image);
                    else if ((FieldType)_type[i] == FieldType.VARCHAR)
                    {
                        _com.Parameters.Add("p" + count.ToString(), System.Data.Odbc.OdbcType.Char);
                        if (_par[i] == null)
                        {
                            _com.Parameters["p" + count.ToString()].Value = DBNull.Value;
                            continue;
                        }
                    }
                    _com.Parameters["p" + count.ToString()].Value = _par[i];
                }
            }
        }
        private void MSSQL_ParamParser_MySql(MySqlCommand _com, object[] _par, List<object> _type = null)
        {
            // Rewrites the ? markers to @p names and attaches the parameters from
            // MSSQL_ParamParser_MySql_CreateParameters; a null value array leaves the command
            // without parameters.
            _com.CommandText = MSSQL_ParamParser_MySql_UpdateCommandText(_com.CommandText);

            MySqlParameter[] parameters = MSSQL_ParamParser_MySql_CreateParameters(_par, _type);
            if (parameters != null && parameters.Length > 0)
            {
                foreach (MySqlParameter parameter in parameters)
                {
                   _com.Parameters.Add(parameter);
                }
            }
        }

        private string MSSQL_ParamParser_MySql_UpdateCommandText(string commandText)
        {
            // Same left-to-right rewrite of ? to @p1, @p2 as the SqlClient parser, returned as
            // text so the per-call MySqlHelper path can use it as well.
            string sActiveSql = commandText;
            string sTempSql = sActiveSql;

            Regex re = new Regex("[?]");
            int count = 1;
            do
            {
                sActiveSql = sTempSql;
                sTempSql = re.Replace(sActiveSql, "@p" + count.ToString(), 1);
                count++;

            } while (sActiveSql != sTempSql);

            return sActiveSql;
        }

        private MySqlParameter[] MSSQL_ParamParser_MySql_CreateParameters(object[] _par, List<object> _type=null)
        {
            // Null for a null array; otherwise one parameter per value, named @p1 upward. By
            // runtime type, Int32, Int16, DateTime (MinValue sent as NULL), byte array, string and
            // decimal are mapped and everything else is Text; with a type list, entry i decides,
            // and VARCHAR is set only when the value is a non-null string.
            if (_par == null)
            {
                return null;
            }

            List<MySqlParameter> result = new List<MySqlParameter>();

            int count = 0;
            MySqlParameter newParameter;
            if (_type == null)
            {
                foreach (object _p in _par)
                {
                    count++;
                    newParameter = new MySqlParameter() { ParameterName = "@p" + count.ToString(), Value = _p };

                    if (_p is Int32)
                        newParameter.MySqlDbType = MySqlDbType.Int32;
                    else if (_p is Int16)
                        newParameter.MySqlDbType = MySqlDbType.Int16;
                    else if (_p is DateTime)
                    {
                        newParameter.MySqlDbType = MySqlDbType.DateTime;
                        if (Convert.ToDateTime(_p) == DateTime.MinValue)
                        {
                            newParameter.Value = DBNull.Value;
                        }
                    }
                    else if (_p is Byte[])
                        newParameter.MySqlDbType = MySqlDbType.Blob;
                    else if (_p is string)
                    {
                        string str = _p as string;
                        if (str != null)
                        {
                            newParameter.MySqlDbType = MySqlDbType.VarChar;
                        }
                    }
                    else if (_p is decimal)
                        newParameter.MySqlDbType = MySqlDbType.Decimal;
                    else
                        newParameter.MySqlDbType = MySqlDbType.Text;

                    result.Add(newParameter);
                }
            }
            else
            {
                for (int i = 0; i < _par.Length; i++)
                {
                    count++;
                    newParameter = new MySqlParameter() { ParameterName = "@p" + count.ToString(), Value = _par[i] };

                    if ((FieldType)_type[i] == FieldType.INTEGER)
                        newParameter.MySqlDbType = MySqlDbType.Int32;
                    else if ((FieldType)_type[i] == FieldType.SMALLINT)
                        newParameter.MySqlDbType = MySqlDbType.Int16;
                    else if ((FieldType)_type[i] == FieldType.DATETIME)
                    {
                        newParameter.MySqlDbType = MySqlDbType.DateTime;
                        if (_par[i] == null || _par[i] == DBNull.Value)
                        {
                            newParameter.Value = DBNull.Value;
                        }
                    }
                    else if ((FieldType)_type[i] == FieldType.BLOB)
                        newParameter.MySqlDbType = MySqlDbType.Blob;
                    else if ((FieldType)_type[i] == FieldType.VARCHAR)
                    {
                        string str = _par[i] as string;
                        if (str != null)
                        {
                            newParameter.MySqlDbType = MySqlDbType.VarChar;
                        }
                    }

                    result.Add(newParameter);
                }
            }

            return result.ToArray();
        }

        public static void ChangeDBCharsetToUTF8(string DBName)
        {
            // Rebuilds a Firebird file with the current charset settings: it is copied to "old"
            // plus its name in the same folder, so D:\db\base.fdb becomes D:\db\oldbase.fdb, the
            // original is deleted and recreated, and each user table's structure and rows plus
            // each generator's value are copied across. On any failure the copy is written back
            // over the original; the copy is deleted in every case.
            FileInfo originalFile = new FileInfo(DBName);
            FileInfo oldDBCopy = new FileInfo(originalFile.DirectoryName+"\\old"+originalFile.Name);
            originalFile.CopyTo(oldDBCopy.FullName, true);
            originalFile.Delete();
            try
            {
                // The DBManager(string) constructor also calls CreateDB, which leaves an existing
                // file alone, so opening the copy does not recreate it.
                using (DBManager dbOld = new DBManager(oldDBCopy.FullName))
                {
                    dbOld.Connect(); //открываем старую БД
                    DBManager.CreateDB(DBName); //создаем новую БД
                    using (DBManager dbNew = new DBManager(DBName))
                    {
                        dbNew.Connect();
                        List<string> tableNames = dbOld.GetTableList();
                        foreach (string tName in tableNames)
                        {
                            dbNew.CreateTableStructure(tName, dbOld.GetTableStructure(tName)); // создаем структуру
                            // Rows go in one by one with positional values from ItemArray, whose
                            // order matches the column list built from the same table: columns ID,
                            // NAME give "insert into T (ID, NAME) values (?, ?)".
                            DataSet inData = (DataSet)dbOld.QuerryExecuteSellect("select * from " + tName, null); // получаем данные
                            if (inData != null)
                            {

                                foreach (DataRow mydataRow in inData.Tables[0].Rows)
                                {
                                    string cn = "";
                                    string cv = "";
                                    DataColumnCollection myDataColumns = inData.Tables[0].Columns;
                                    int lastColumnIndex = myDataColumns.Count - 1;
                                    for (int colIndex = 0; colIndex <= lastColumnIndex; colIndex++)
                                    {
                                        DataColumn col = myDataColumns[colIndex];
                                        cn = cn + col.ColumnName + (colIndex < lastColumnIndex ? ", " : "");
                                        cv = cv + "?" + (colIndex < lastColumnIndex ? ", " : "");
                                    }
                                    dbNew.QuerryExecuteVoid("insert into " + tName + " (" + cn + ") values (" + cv + ")", mydataRow.ItemArray);
                                }
                            }
                        }
                        //копируем содержимое генераторов
                        DataSet gens = (DataSet)dbOld.QuerryExecuteSellect("select RDB$GENERATOR_NAME from RDB$GENERATORS where RDB$SYSTEM_FLAG = 0", null);
                        if (gens != null)
                        {
                            foreach (DataRow gen in gens.Tables[0].Rows)
                            {
                                string genName = gen["RDB$GENERATOR_NAME"].ToString().Trim();
                                // GEN_ID with step 0 reads a generator without advancing it, and
                                // the new database gets a sequence restarted at that value.
                                DataSet inData = (DataSet)dbOld.QuerryExecuteSellect("SELECT GEN_ID(" + genName + ", 0) FROM RDB$DATABASE", null);
                                dbNew.QuerryExecuteVoid("CREATE SEQUENCE " + genName + ";", null); // создаем структуру
                                dbNew.QuerryExecuteVoid("ALTER SEQUENCE " + genName + " RESTART WITH " + inData.Tables[0].Rows[0][0].ToString().Trim() + ";", null);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                oldDBCopy.CopyTo(originalFile.FullName, true);
            }
            finally
            {
                oldDBCopy.Delete();
            }
        }

        /// <summary>
        /// Lists user tables of the Firebird database, excluding views and system relations, with
        /// the padding trimmed from each name. It uses the long-lived connection and leaves it as
        /// it is; failures become ErrorGetTableListException naming the builder's database.
        /// </summary>
        private List<string> GetTableList()
        {
            // список таблиц в ДБ
            if (_fCon == null)
            {
                if (csb == null)
                {
                    throw new MissingDatabaseNameException(); // выбросить исключение - отсутствует соединение
                }
                _fCon = new FbConnection(csb.ToString());
            }
            List<string> tableList = new List<string>();
            try
            {
                FbCommand command = new FbCommand(@"
select rdb$relation_name from rdb$relations 
where rdb$view_blr is null and (rdb$system_flag is null or rdb$system_flag = 0)"
                    , fCon);
                using (FbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tableList.Add(reader[0].ToString().Trim());
                    }
                }
            }
            catch (Exception e)
            {
                throw new ErrorGetTableListException(csb.Database, e);
            }
            return tableList;
        }

        /// <summary>
        /// Recreates a table from FieldDefinition objects as "&lt;name&gt; &lt;type&gt;
        /// &lt;key&gt;" entries joined with ", " and upper-cases the table name. Any failure,
        /// including a null list, is wrapped in ErrorCreateTableException.
        /// </summary>
        private void CreateTableStructure(string TableName, List<FieldDefinition> FD)
        {
            try
            {
                string fields = "";
                int count = FD.Count-1;
                for (int i = 0; i <= count; i++)
                {
                    FieldDefinition curField = FD[i];
                    fields += curField.Name+" "+ curField.ColumnIntegralType+" "+ curField.Key + (i < count ? ", " : "");
                }
                QuerryExecuteVoid("create table " + TableName.ToUpper() + " (" + fields + ")",null);
            }
            catch (Exception e)
            {
                throw new ErrorCreateTableException(csb.Database, TableName, e);
            }
        }

        /// <summary>
        /// True as soon as one column of a non-system table has a character set id other than 4;
        /// relations starting with RDB$ or MON$ are skipped, and columns with no charset id do not
        /// count. Any error is published and read as false.
        /// </summary>
        public static bool HaveDBCarsetIsNotUTF8(string DBName)
        {
            try
            {
                using (FbConnection csn = new FbConnection(CreateConnectionStringBuilder(DBName).ToString()))
                {
                    csn.Open();
                    FbCommand command = new FbCommand(@"
select f.rdb$character_set_id
from
	RDB$RELATION_FIELDS rf inner join rdb$fields f
	on f.rdb$field_name = rf.rdb$field_source
where
	rf.rdb$relation_name not starting with 'RDB$'
	and rf.rdb$relation_name not starting with 'MON$'
	and f.rdb$character_set_id is not null
	and f.rdb$character_set_id != 4"
                    , csn);
                    using (FbDataReader reader = command.ExecuteReader())
                    {
                        return reader.Read();
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new ErrorErrorCheckingCarsetException(DBName, e));
                return false;
            }
        }
        /// <summary>
        /// Converts only when the check returns true, so a file whose check fails is left as it is.
        /// </summary>
        public static void CheckAndChangeDBCharsetToUTF8(string DBName)
        {
            if (DBManager.HaveDBCarsetIsNotUTF8(DBName))
            {
                DBManager.ChangeDBCharsetToUTF8(DBName);
            }
        }

        #endregion
    }
}
