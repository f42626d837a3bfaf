/*
 * Describes one table column in a form that can be compared, whether the column comes from a
 * textual description or from a structure query row. Both constructors fill the same properties,
 * then map the raw type name through one lookup table to a FieldType. Unknown names become NONE.
 * Equals compares by name only, while == also compares type and length, so a lookup by name can
 * find a column that == still reports as changed. ColumnIntegralType turns a definition back into
 * DDL type text.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace DBManager
{
    /// <summary>
    /// Column types the table checks tell apart. For Firebird the name is written into the DDL.
    /// </summary>
    public enum FieldType
    {
        NONE,
        SMALLINT,
        INTEGER,
        BIGINT,
        VARCHAR,
        DATE,
        TIME,
        TIMESTAMP,
        DATETIME,
        BLOB
    }

    /// <summary>
    /// One column: parsed from a table description ("NAME VARCHAR(32) PRIMARY KEY") or read from a
    /// structure query (FieldName, FieldType, FieldLength; MySQL adds ColumnKey, CollationName,
    /// COLUMN_TYPE). Equals matches by name, ignoring case; == also needs the same type and length.
    /// </summary>
    public class FieldDefinition
    {
        // Firebird's RDB$TYPES names (SHORT, LONG, INT64, VARYING) and the server DATA_TYPE names.
        private static readonly Dictionary<string, FieldType> typeNames = new Dictionary<string, FieldType>(StringComparer.OrdinalIgnoreCase)
        {
            { "SMALLINT", FieldType.SMALLINT }, { "SHORT", FieldType.SMALLINT },
            { "INTEGER", FieldType.INTEGER }, { "INT", FieldType.INTEGER }, { "LONG", FieldType.INTEGER },
            { "BIGINT", FieldType.BIGINT }, { "INT64", FieldType.BIGINT },
            { "VARCHAR", FieldType.VARCHAR }, { "VARYING", FieldType.VARCHAR }, { "NVARCHAR", FieldType.VARCHAR },
            { "DATE", FieldType.DATE }, { "TIME", FieldType.TIME }, { "TIMESTAMP", FieldType.TIMESTAMP },
            { "DATETIME", FieldType.DATETIME }, { "BLOB", FieldType.BLOB }, { "IMAGE", FieldType.BLOB }
        };
        /// <summary>
        /// These Firebird-only names are replaced by the FieldType name in ColumnIntegralType, so
        /// "LONG" is written as "INTEGER".
        /// </summary>
        private static readonly string[] firebirdOnlyNames = { "SHORT", "LONG", "INT64", "VARYING" };

        /// <summary>
        /// Set only when the row has a COLUMN_TYPE column; when present, it wins in
        /// ColumnIntegralType.
        /// </summary>
        private string columnType;

        public string Name { get; private set; }
        public string TypeName { get; private set; }
        public FieldType Type { get; private set; }
        public int Length { get; set; }
        public string Key { get; private set; }
        public bool CaseSensitive { get; private set; }

        public FieldDefinition(string description)
        {
            // A null separator array splits on any whitespace, and RemoveEmptyEntries drops the
            // empty words that repeated spaces would leave.
            string[] words = description.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Name = words.Length > 0 ? words[0] : "";
            TypeName = words.Length > 1 ? words[1] : "";
            // Example: "VARCHAR(32)" gives Length 32 and TypeName "VARCHAR". If the text inside
            // the brackets does not parse, TryParse leaves 0.
            int bracket = TypeName.IndexOf('(');
            if (bracket >= 0)
            {
                int length;
                int.TryParse(TypeName.Substring(bracket + 1).TrimEnd(')'), out length);
                Length = length;
                TypeName = TypeName.Substring(0, bracket);
            }
            Key = "";
            // The words after the type are parsed here. "BINARY" only sets CaseSensitive; all
            // other words are joined with single spaces, so "PRIMARY KEY" stays whole.
            for (int i = 2; i < words.Length; i++)
            {
                if (words[i].Equals("BINARY", StringComparison.OrdinalIgnoreCase))
                    CaseSensitive = true;
                else
                    Key = (Key + " " + words[i]).Trim();
            }
            Type = ToFieldType(TypeName);
        }

        public FieldDefinition(DataRow dr)
        {
            Name = dr["FieldName"].ToString().Trim();
            TypeName = dr["FieldType"].ToString().Trim();
            // Convert.ToInt64 accepts whatever numeric type the provider returns. Values above
            // int.MaxValue are clamped so the cast cannot overflow, and a NULL length counts as 0.
            Length = dr["FieldLength"] is DBNull ? 0 : (int)Math.Min(Convert.ToInt64(dr["FieldLength"]), int.MaxValue);
            Key = "";
            DataColumnCollection columns = dr.Table.Columns;
            if (columns.Contains("ColumnKey"))
            {
                // These are MySQL's COLUMN_KEY codes; any other value, including empty, leaves Key
                // "".
                switch (dr["ColumnKey"].ToString())
                {
                    case "PRI": Key = "PRIMARY KEY"; break;
                    case "UNI": Key = "UNIQUE"; break;
                    case "MUL": Key = "INDEX"; break;
                }
            }
            if (columns.Contains("CollationName"))
                CaseSensitive = dr["CollationName"].ToString().EndsWith("_bin", StringComparison.OrdinalIgnoreCase);
            if (columns.Contains("COLUMN_TYPE"))
                columnType = dr["COLUMN_TYPE"].ToString();
            Type = ToFieldType(TypeName);
        }

        /// <summary>
        /// The full type as DDL writes it, e.g. "VARCHAR(32)" or "INTEGER".
        /// </summary>
        public string ColumnIntegralType
        {
            get
            {
                // COLUMN_TYPE already holds the full type with its size, for example
                // "varchar(32)", which becomes "VARCHAR(32)".
                if (!String.IsNullOrEmpty(columnType))
                    return columnType.ToUpper();
                // Example: TypeName "VARYING" with Length 40 maps to VARCHAR and gives
                // "VARCHAR(40)". "INT64" gives "BIGINT", without a size.
                string type = Array.IndexOf(firebirdOnlyNames, TypeName.ToUpper()) >= 0 ? Type.ToString() : TypeName.ToUpper();
                return Type == FieldType.VARCHAR ? type + "(" + Length + ")" : type;
            }
        }

        /// <summary>
        /// Length Firebird stores for a column of the type given without a size (RDB$FIELD_LENGTH).
        /// </summary>
        public int GetLengthByType(FieldType type)
        {
            // The sizes are in bytes. VARCHAR and NONE fall to the default 0, because their length
            // comes from the declaration.
            switch (type)
            {
                case FieldType.SMALLINT: return 2;
                case FieldType.INTEGER:
                case FieldType.DATE:
                case FieldType.TIME: return 4;
                case FieldType.BIGINT:
                case FieldType.TIMESTAMP:
                case FieldType.DATETIME:
                case FieldType.BLOB: return 8;
                default: return 0;
            }
        }

        private static FieldType ToFieldType(string typeName)
        {
            FieldType type;
            // Lookups ignore case, so "integer" and "INTEGER" both map to INTEGER.
            return typeNames.TryGetValue(typeName, out type) ? type : FieldType.NONE;
        }

        public override bool Equals(object obj)
        {
            FieldDefinition other = obj as FieldDefinition;
            // Only the name is compared, without regard to case; type, length and key do not
            // matter here.
            return other != null && String.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // The hash uses the upper-cased name, so names that Equals treats as equal get the
            // same hash.
            return Name.ToUpperInvariant().GetHashCode();
        }

        public static bool operator ==(FieldDefinition a, FieldDefinition b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            // This is stricter than Equals: "ID INTEGER" and "id BIGINT" are Equal, but == is
            // false because the types differ.
            return a.Equals(b) && a.Type == b.Type && a.Length == b.Length;
        }

        public static bool operator !=(FieldDefinition a, FieldDefinition b)
        {
            return !(a == b);
        }
    }
}
