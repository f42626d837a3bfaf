// Part of the SQL Server stand-in: one session's database work. Each database is the SQLite file
// <name>.db in the data folder. Only the T-SQL forms the project sends are translated (CREATE
// DATABASE, sys.databases, sysobjects/object_id, INFORMATION_SCHEMA.COLUMNS, sp_statistics, TOP,
// WITH(NOLOCK), CAST(column AS DATETIME), LEFT, the DBManager day/month expressions, 'yyyyMMdd' date literals, multi-column
// ALTER TABLE ADD/DROP, DROP INDEX ... ON); everything else goes to SQLite as written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace MSSQLServer
{
    internal class SqlEngine : IDisposable
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly Regex DateText = new Regex(@"^\d{4}-\d{2}-\d{2}( \d{2}:\d{2}:\d{2}(\.\d+)?)?$");
        private static long lastTransactionId;

        private readonly string folder;
        private string database;
        private SqliteConnection connection;
        private SqliteTransaction transaction;
        private long transactionId;

        public SqlEngine(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Always 1251 here, for every database and column; SQL Server takes the code page of
        /// non-Unicode text from the collation in use.
        /// </summary>
        public int CodePage { get { return 1251; } }

        private string FileOf(string name)
        {
            return Path.Combine(folder, name + ".db");
        }

        public bool Use(string name)
        {
            if (!Regex.IsMatch(name, @"^\w+$") || (name != "master" && !File.Exists(FileOf(name))))
            {
                return false;
            }
            Dispose();
            connection = Open(name);
            database = name;
            return true;
        }

        private SqliteConnection Open(string name)
        {
            var c = new SqliteConnection("Data Source=" + FileOf(name) + ";Version=3;Journal Mode=WAL;Default Timeout=30");
            c.Open();
            return c;
        }

        public long Begin()
        {
            if (transaction != null)
            {
                // A second BEGIN fails here, whereas SQL Server accepts a nested BEGIN TRANSACTION
                // and only raises @@TRANCOUNT.
                throw new InvalidOperationException("A transaction is already open in this session.");
            }
            transaction = connection.BeginTransaction();
            transactionId = System.Threading.Interlocked.Increment(ref lastTransactionId);
            return transactionId;
        }

        public long Commit()
        {
            return End(true);
        }

        public long Rollback()
        {
            return End(false);
        }

        private long End(bool commit)
        {
            if (transaction == null)
            {
                throw new InvalidOperationException("The " + (commit ? "COMMIT" : "ROLLBACK") + " TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            }
            try
            {
                if (commit) transaction.Commit(); else transaction.Rollback();
            }
            finally
            {
                transaction.Dispose();
                transaction = null;
            }
            return transactionId;
        }

        /// <summary>
        /// Runs each statement of the text and writes its result; the first failure is written as
        /// an ERROR token and ends the request.
        /// </summary>
        public void Execute(string sql, Dictionary<string, object> parameters, TokenWriter w, bool rpc)
        {
            byte doneToken = rpc ? TokenWriter.DONEINPROC : TokenWriter.DONE;
            ushort status = 0;
            // Any failure stops the remaining statements here. SQL Server goes on to the next
            // statement after many statement-level errors, such as a constraint violation, unless
            // XACT_ABORT is on.
            try
            {
                List<string> statements = Split(sql);
                for (int i = 0; i < statements.Count; i++)
                {
                    Statement(statements[i], parameters, w, doneToken, !rpc && i == statements.Count - 1);
                }
                if (statements.Count == 0 && !rpc)
                {
                    w.Done(doneToken, 0, 0, 0);
                }
            }
            catch (Exception e)
            {
                int number;
                string message = ErrorText(e, out number);
                w.Error(number, 16, message);
                status = 2;
                if (!rpc)
                {
                    w.Done(TokenWriter.DONE, status, 0, 0);
                }
            }
            if (rpc)
            {
                w.ReturnStatus(0);
                w.Done(TokenWriter.DONEPROC, status, 0xE0, 0);
            }
        }

        private static string ErrorText(Exception e, out int number)
        {
            string message = e.Message;
            Match m;
            if ((m = Regex.Match(message, @"no such table: (\S+)")).Success)
            {
                number = 208;
                return "Invalid object name '" + m.Groups[1].Value + "'.";
            }
            if ((m = Regex.Match(message, @"(?:table|index) (\S+) already exists")).Success)
            {
                number = 2714;
                return "There is already an object named '" + m.Groups[1].Value + "' in the database.";
            }
            number = e is SqlStandInException ? ((SqlStandInException)e).Number : 50000;
            return message.Replace("SQLite error" + Environment.NewLine, "").Replace("\n", " ");
        }

        private void Statement(string text, Dictionary<string, object> parameters, TokenWriter w, byte doneToken, bool last)
        {
            ushort more = (ushort)(last ? 0 : 1);
            text = text.Trim();
            Match m = Regex.Match(text, @"^create\s+database\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string name = m.Groups[1].Value;
                if (name.Equals("master", StringComparison.OrdinalIgnoreCase) || File.Exists(FileOf(name)))
                {
                    throw new SqlStandInException(1801, "Database '" + name + "' already exists. Choose a different database name.");
                }
                Open(name).Dispose();
                w.Done(doneToken, more, 0, 0);
                return;
            }

            string command = text.Split(new[] { ' ', '\t', '\r', '\n', '(' }, 2)[0].ToLowerInvariant();
            var result = new List<object[]>();
            int affected = 0;
            string[] names = null;
            string[] declared = null;
            foreach (string sqlite in Translate(text))
            {
                using (var cmd = new SqliteCommand(sqlite, connection, transaction))
                {
                    if (parameters != null)
                    {
                        foreach (var p in parameters)
                        {
                            object v = p.Value is DateTime ? ((DateTime)p.Value).ToString(DateFormat, CultureInfo.InvariantCulture) : p.Value;
                            cmd.Parameters.Add(new SqliteParameter(p.Key, v));
                        }
                    }
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.FieldCount > 0)
                        {
                            names = new string[reader.FieldCount];
                            declared = new string[reader.FieldCount];
                            for (int i = 0; i < names.Length; i++)
                            {
                                names[i] = reader.GetName(i);
                                declared[i] = reader.GetDataTypeName(i) ?? "";
                            }
                            while (reader.Read())
                            {
                                var row = new object[names.Length];
                                reader.GetValues(row);
                                result.Add(row);
                            }
                        }
                        reader.Close();
                        affected += Math.Max(reader.RecordsAffected, 0);
                    }
                }
            }

            if (names != null)
            {
                ColumnKind[] kinds = new ColumnKind[names.Length];
                bool[] max = new bool[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    kinds[i] = Kind(declared[i], result.Select(r => r[i]).Where(v => v != null && !(v is DBNull)).ToList());
                    // A column is sent as MAX only when a returned value is over 4000 characters
                    // or 8000 bytes. SQL Server decides this from the declared type, so here the
                    // same query can switch between the two forms as its data changes.
                    max[i] = result.Any(r => r[i] is string && ((string)r[i]).Length > 4000 || r[i] is byte[] && ((byte[])r[i]).Length > 8000);
                }
                w.ColumnMetadata(names, kinds, max);
                foreach (object[] row in result)
                {
                    w.Row(row, kinds, max);
                }
                w.Done(doneToken, (ushort)(more | 0x10), 0xC1, result.Count);
                return;
            }
            switch (command)
            {
                case "insert": w.Done(doneToken, (ushort)(more | 0x10), 0xC3, affected); break;
                case "delete": w.Done(doneToken, (ushort)(more | 0x10), 0xC4, affected); break;
                case "update": w.Done(doneToken, (ushort)(more | 0x10), 0xC5, affected); break;
                default: w.Done(doneToken, more, 0, 0); break;
            }
        }

        // The SQL Server type of a result column: from its declared type, else from its values.
        private static ColumnKind Kind(string declared, List<object> values)
        {
            // DECIMAL, NUMERIC and MONEY come out as FLOAT, every other declared type not matched
            // below as NVARCHAR, and an undeclared column with no rows as NVARCHAR. SQL Server
            // would report each column's own type.
            string t = declared.ToUpperInvariant();
            if (t.StartsWith("SMALLINT") || t.StartsWith("TINYINT")) return ColumnKind.Int2;
            if (t.StartsWith("BIGINT")) return ColumnKind.Int8;
            if (t.StartsWith("INT")) return ColumnKind.Int4;
            if (t.StartsWith("BIT")) return ColumnKind.Bit;
            if (t.StartsWith("DATE") || t.StartsWith("SMALLDATETIME") || t.StartsWith("TIMESTAMP")) return ColumnKind.DateTime;
            if (t.StartsWith("FLOAT") || t.StartsWith("REAL") || t.StartsWith("DOUBLE") || t.StartsWith("DECIMAL") || t.StartsWith("NUMERIC") || t.StartsWith("MONEY")) return ColumnKind.Float;
            if (t.StartsWith("IMAGE") || t.StartsWith("BLOB") || t.Contains("BINARY")) return ColumnKind.VarBinary;
            if (t != "" || values.Count == 0) return ColumnKind.NVarChar;
            if (values.All(v => v is long || v is int || v is short))
                return values.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? ColumnKind.Int4 : ColumnKind.Int8;
            if (values.All(v => v is double || v is long)) return ColumnKind.Float;
            if (values.All(v => v is byte[])) return ColumnKind.VarBinary;
            if (values.All(v => v is DateTime || v is string && DateText.IsMatch((string)v))) return ColumnKind.DateTime;
            return ColumnKind.NVarChar;
        }

        public static DateTime ParseDateTime(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        public static string ToText(object v)
        {
            return v is DateTime ? ((DateTime)v).ToString(DateFormat, CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        private static string Literal(string s)
        {
            return "'" + s.Replace("'", "''") + "'";
        }

        // T-SQL -> SQLite statements (one T-SQL statement may need several in SQLite).
        private IEnumerable<string> Translate(string text)
        {
            string s = text.Trim();
            RegexOptions ic = RegexOptions.IgnoreCase;

            Match m = Regex.Match(s, @"^sp_statistics\s+@table_name\s*=\s*(\S+)$", ic);
            if (m.Success)
            {
                // Every index row gets TYPE 3 and no table-statistics row is returned. SQL
                // Server's sp_statistics adds a TYPE 0 row for the table and marks clustered
                // indexes with 1.
                return new[] { "select " + Literal(database) + " as TABLE_QUALIFIER, 'dbo' as TABLE_OWNER, t.name as TABLE_NAME, 1 - il.\"unique\" as NON_UNIQUE, t.name as INDEX_QUALIFIER, " +
                    "il.name as INDEX_NAME, 3 as TYPE, ii.seqno + 1 as SEQ_IN_INDEX, ii.name as COLUMN_NAME " +
                    "from sqlite_master t join pragma_index_list(t.name) il join pragma_index_info(il.name) ii " +
                    "where t.type = 'table' and t.name = " + m.Groups[1].Value + " collate nocase order by NON_UNIQUE, INDEX_NAME, SEQ_IN_INDEX" };
            }
            m = Regex.Match(s, @"^drop\s+index\s+(\S+)\s+on\s+\S+$", ic);
            if (m.Success)
            {
                return new[] { "drop index " + m.Groups[1].Value };
            }
            // SQLite alters one column per statement.
            m = Regex.Match(s, @"^alter\s+table\s+(\S+)\s+(add|drop)\s+(.*)$", ic | RegexOptions.Singleline);
            if (m.Success)
            {
                return m.Groups[3].Value.Split(',').Select(c => "alter table " + m.Groups[1].Value + " " + m.Groups[2].Value + " column " + Regex.Replace(c.Trim(), @"^column\s+", "", ic)).ToList();
            }

            // sys.databases, sysobjects and INFORMATION_SCHEMA.COLUMNS become subqueries with only
            // the columns built here (sys.databases has just name). object_id yields a SQLite
            // rowid rather than a SQL Server object id.
            if (Regex.IsMatch(s, @"\bsys\.databases\b", ic))
            {
                IEnumerable<string> names = new[] { "master" }.Concat(Directory.GetFiles(folder, "*.db").Select(Path.GetFileNameWithoutExtension).Where(n => n != "master"));
                s = Regex.Replace(s, @"\bsys\.databases\b", "(" + string.Join(" union all ", names.Select(n => "select " + Literal(n) + " as name")) + ")", ic);
            }
            s = Regex.Replace(s, @"\bobject_id\s*\(([^)]*)\)", "(select rowid from sqlite_master where type in ('table', 'view') and name = $1 collate nocase)", ic);
            s = Regex.Replace(s, @"\bsysobjects\b", "(select name, rowid as id, case type when 'view' then 'V' else 'U' end as xtype from sqlite_master where type in ('table', 'view'))", ic);
            s = Regex.Replace(s, @"\bINFORMATION_SCHEMA\.COLUMNS\b",
                "(select " + Literal(database) + " as TABLE_CATALOG, 'dbo' as TABLE_SCHEMA, t.name collate nocase as TABLE_NAME, c.name collate nocase as COLUMN_NAME, c.cid + 1 as ORDINAL_POSITION, " +
                "lower(trim(substr(c.type, 1, instr(c.type || '(', '(') - 1))) as DATA_TYPE, " +
                "case when instr(c.type, '(') > 0 then cast(substr(c.type, instr(c.type, '(') + 1) as integer) end as CHARACTER_MAXIMUM_LENGTH " +
                "from sqlite_master t join pragma_table_info(t.name) c where t.type = 'table')", ic);
            s = Regex.Replace(s, @"\bwith\s*\(\s*nolock\s*\)", "", ic);
            // The CAST is dropped, so the stored value comes back unconverted, where SQL Server
            // would convert it or fail on text it cannot read as a date.
            s = Regex.Replace(s, @"\bcast\s*\(\s*([\w.]+)\s+as\s+datetime\s*\)", "$1", ic);
            s = Regex.Replace(s, @"\bleft\s*\(([^,()]+),", "substr($1, 1,", ic);
            s = Regex.Replace(s, @"\bdateadd\(dd,\s*0,\s*datediff\(dd,\s*0,\s*([\w.]+)\)\)", "datetime(date($1))", ic);
            s = Regex.Replace(s, @"\bdateadd\(month,\(\(year\(([\w.]+)\)-1900\)\*12\)\+month\(\1\)-1,0\)", "datetime(date($1, 'start of month'))", ic);
            // A 'yyyyMMdd' literal compared with a DATETIME column is read as that date.
            s = Regex.Replace(s, @"\b(\w+)(\s*(?:<=|>=|<>|=|<|>)\s*)'(\d{4})(\d{2})(\d{2})'", d =>
                DateTimeColumns().Contains(d.Groups[1].Value.ToUpperInvariant()) ? d.Groups[1].Value + d.Groups[2].Value + "'" + d.Groups[3].Value + "-" + d.Groups[4].Value + "-" + d.Groups[5].Value + "'" : d.Value);
            m = Regex.Match(s, @"^select\s+(distinct\s+)?top\s*(\((?:[^()]|\([^()]*\))*\)|\d+)\s+", ic);
            if (m.Success)
            {
                s = "select " + m.Groups[1].Value + s.Substring(m.Length) + " limit " + m.Groups[2].Value;
            }
            return new[] { s };
        }

        private HashSet<string> DateTimeColumns()
        {
            // Names come from DATE% columns of every table, so a 'yyyyMMdd' literal is rewritten
            // whenever its left-hand name matches such a column anywhere in the database. SQL
            // Server instead converts by the type of the column actually compared.
            var result = new HashSet<string>();
            using (var cmd = new SqliteCommand("select c.name from sqlite_master t join pragma_table_info(t.name) c where t.type = 'table' and upper(c.type) like 'DATE%'", connection, transaction))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    result.Add(r.GetString(0).ToUpperInvariant());
                }
            }
            return result;
        }

        // Splits at ';' outside quotes and brackets; empty statements are dropped.
        private static List<string> Split(string sql)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (char c in sql)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') quote = ']';
                else if (c == ';')
                {
                    if (current.ToString().Trim() != "") result.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.ToString().Trim() != "") result.Add(current.ToString());
            return result;
        }

        public void Dispose()
        {
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
            }
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }
    }

    internal class SqlStandInException : Exception
    {
        public int Number { get; private set; }

        public SqlStandInException(int number, string message) : base(message)
        {
            Number = number;
        }
    }
}
