// Part of the SQL Server stand-in: writes the TDS reply tokens and reads the RPC parameter values
// SqlClient sends for the SqlDbTypes DBManager uses (Int, SmallInt, BigInt, DateTime, VarChar,
// Image, Variant) and the NVarChar/NText statement text.
using System;
using System.IO;
using System.Text;

namespace MSSQLServer
{
    internal enum ColumnKind { Int2, Int4, Int8, Bit, Float, DateTime, NVarChar, VarBinary }

    internal class TokenWriter
    {
        public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        // Cyrillic_General_CI_AS: LCID 0x0419, ignore case, kana and width; sort id 0.
        public static readonly byte[] Collation = { 0x19, 0x04, 0xD0, 0x00, 0x00 };
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        private readonly MemoryStream m = new MemoryStream();
        private readonly BinaryWriter w;

        public TokenWriter()
        {
            w = new BinaryWriter(m);
        }

        public byte[] ToArray()
        {
            w.Flush();
            return m.ToArray();
        }

        private void BVarchar(string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        // A token whose body is written by body(), prefixed with its 2-byte length.
        private void Sized(byte token, Action<BinaryWriter> body)
        {
            var inner = new MemoryStream();
            var iw = new BinaryWriter(inner);
            body(iw);
            iw.Flush();
            w.Write(token);
            w.Write((ushort)inner.Length);
            w.Write(inner.ToArray());
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Sized(0xE3, b =>
            {
                b.Write(type);
                b.Write((byte)newValue.Length);
                b.Write(Encoding.Unicode.GetBytes(newValue));
                b.Write((byte)oldValue.Length);
                b.Write(Encoding.Unicode.GetBytes(oldValue));
            });
        }

        public void EnvChangeCollation()
        {
            Sized(0xE3, b =>
            {
                b.Write((byte)7);
                b.Write((byte)Collation.Length);
                b.Write(Collation);
                b.Write((byte)0);
            });
        }

        // Begin (type 8) carries the new descriptor, commit (9) and rollback (10) the old one.
        public void EnvChangeTransaction(byte type, long newId, long oldId)
        {
            Sized(0xE3, b =>
            {
                b.Write(type);
                if (newId != 0) { b.Write((byte)8); b.Write(newId); } else b.Write((byte)0);
                if (oldId != 0) { b.Write((byte)8); b.Write(oldId); } else b.Write((byte)0);
            });
        }

        public void LoginAck()
        {
            Sized(0xAD, b =>
            {
                b.Write((byte)1);
                b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                string name = "Microsoft SQL Server";
                b.Write((byte)name.Length);
                b.Write(Encoding.Unicode.GetBytes(name));
                b.Write(new byte[] { 11, 0, 0, 0 });
            });
        }

        public void Error(int number, byte severity, string message)
        {
            Sized(0xAA, b =>
            {
                b.Write(number);
                b.Write((byte)1);
                b.Write(severity);
                b.Write((ushort)message.Length);
                b.Write(Encoding.Unicode.GetBytes(message));
                b.Write((byte)0);
                b.Write((byte)0);
                // State and line number are always 1 and the server and procedure names are empty,
                // where SQL Server gives its own name and the line of the failing statement.
                b.Write(1);
            });
        }

        public void Done(byte token, ushort status, ushort command, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(rows);
        }

        public void ReturnStatus(int value)
        {
            w.Write((byte)0x79);
            w.Write(value);
        }

        public void ColumnMetadata(string[] names, ColumnKind[] kinds, bool[] max)
        {
            w.Write((byte)0x81);
            w.Write((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                // User type 0 and flags 1 (nullable) are sent for every column, and non-MAX text
                // or binary always declares 8000 bytes. SQL Server sends each column's own
                // nullability, identity and update flags and its declared length.
                w.Write(0);
                w.Write((ushort)1);
                switch (kinds[i])
                {
                    case ColumnKind.Int2: w.Write((byte)0x26); w.Write((byte)2); break;
                    case ColumnKind.Int4: w.Write((byte)0x26); w.Write((byte)4); break;
                    case ColumnKind.Int8: w.Write((byte)0x26); w.Write((byte)8); break;
                    case ColumnKind.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                    case ColumnKind.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                    case ColumnKind.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                    case ColumnKind.NVarChar: w.Write((byte)0xE7); w.Write((ushort)(max[i] ? 0xFFFF : 8000)); w.Write(Collation); break;
                    case ColumnKind.VarBinary: w.Write((byte)0xA5); w.Write((ushort)(max[i] ? 0xFFFF : 8000)); break;
                }
                BVarchar(names[i]);
            }
        }

        public void Row(object[] values, ColumnKind[] kinds, bool[] max)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                object v = values[i];
                bool isNull = v == null || v is DBNull;
                switch (kinds[i])
                {
                    case ColumnKind.Int2: w.Write((byte)(isNull ? 0 : 2)); if (!isNull) w.Write(Convert.ToInt16(v)); break;
                    case ColumnKind.Int4: w.Write((byte)(isNull ? 0 : 4)); if (!isNull) w.Write(Convert.ToInt32(v)); break;
                    case ColumnKind.Int8: w.Write((byte)(isNull ? 0 : 8)); if (!isNull) w.Write(Convert.ToInt64(v)); break;
                    case ColumnKind.Bit: w.Write((byte)(isNull ? 0 : 1)); if (!isNull) w.Write(Convert.ToBoolean(v)); break;
                    case ColumnKind.Float: w.Write((byte)(isNull ? 0 : 8)); if (!isNull) w.Write(Convert.ToDouble(v)); break;
                    case ColumnKind.DateTime:
                        w.Write((byte)(isNull ? 0 : 8));
                        if (!isNull)
                        {
                            DateTime d = v is DateTime ? (DateTime)v : SqlEngine.ParseDateTime((string)v);
                            int ticks = (int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                            int days = (d.Date - SqlEpoch).Days;
                            if (ticks >= 25920000) { ticks = 0; days++; }
                            w.Write(days);
                            w.Write(ticks);
                        }
                        break;
                    case ColumnKind.NVarChar:
                    case ColumnKind.VarBinary:
                        byte[] data = isNull ? null : kinds[i] == ColumnKind.VarBinary ? (byte[])v : Encoding.Unicode.GetBytes(SqlEngine.ToText(v));
                        if (max[i])
                        {
                            w.Write(isNull ? -1L : data.Length);
                            if (!isNull)
                            {
                                if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                                w.Write(0);
                            }
                        }
                        else
                        {
                            w.Write((ushort)(isNull ? 0xFFFF : data.Length));
                            if (!isNull) w.Write(data);
                        }
                        break;
                }
            }
        }
    }

    internal static class TypeReader
    {
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        public static object ReadValue(BinaryReader r, int codePage)
        {
            byte type = r.ReadByte();
            int max, length;
            switch (type)
            {
                case 0x26: // INTN
                case 0x6F: // DATETIMEN
                    r.ReadByte();
                    length = r.ReadByte();
                    return length == 0 ? DBNull.Value : Fixed(r, type, length);
                case 0xE7: // NVARCHAR
                case 0xA7: // BIGVARCHAR
                case 0xA5: // BIGVARBINARY
                    max = r.ReadUInt16();
                    // The five collation bytes of a text parameter are skipped, and VARCHAR is
                    // decoded with the codePage argument. SQL Server reads non-Unicode text by the
                    // collation sent with it.
                    if (type != 0xA5) r.ReadBytes(5);
                    byte[] data = max == 0xFFFF ? ReadPlp(r) : ReadShortData(r);
                    return data == null ? DBNull.Value : Bytes(type, data, codePage);
                case 0x63: // NTEXT
                case 0x22: // IMAGE
                    r.ReadInt32();
                    if (type != 0x22) r.ReadBytes(5);
                    length = r.ReadInt32();
                    return length < 0 ? DBNull.Value : Bytes(type, r.ReadBytes(length), codePage);
                case 0x62: // SSVARIANT: base type, property bytes, value
                    r.ReadInt32();
                    length = r.ReadInt32();
                    if (length == 0) return DBNull.Value;
                    byte baseType = r.ReadByte();
                    byte[] props = r.ReadBytes(r.ReadByte());
                    int dataLength = length - 2 - props.Length;
                    switch (baseType)
                    {
                        case 0xE7:
                        case 0xA7:
                        case 0xA5:
                        case 0xAD:
                            return Bytes(baseType, r.ReadBytes(dataLength), codePage);
                        case 0x6A:
                        case 0x6C:
                            return ReadDecimal(r, dataLength - 1, props[1]);
                        default:
                            return Fixed(r, baseType, dataLength);
                    }
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private static object Bytes(byte type, byte[] data, int codePage)
        {
            switch (type)
            {
                case 0xE7:
                case 0x63:
                    return Encoding.Unicode.GetString(data);
                case 0xA7:
                    return Encoding.GetEncoding(codePage).GetString(data);
                default:
                    return data;
            }
        }

        private static object Fixed(BinaryReader r, byte type, int length)
        {
            if (type == 0x24)
                return new Guid(r.ReadBytes(16)).ToString();
            if (type == 0x6F || type == 0x3D || type == 0x3A)
            {
                if (length == 4)
                    return SqlEpoch.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16());
                int days = r.ReadInt32();
                return SqlEpoch.AddDays(days).AddMilliseconds(Math.Round(r.ReadUInt32() / 0.3));
            }
            if (type == 0x6D || type == 0x3B || type == 0x3E)
                return length == 4 ? r.ReadSingle() : r.ReadDouble();
            if (type == 0x68 || type == 0x32)
                return r.ReadByte() != 0;
            switch (length)
            {
                case 1: return (long)r.ReadByte();
                case 2: return (long)r.ReadInt16();
                case 4: return (long)r.ReadInt32();
                default: return r.ReadInt64();
            }
        }

        private static object ReadDecimal(BinaryReader r, int length, byte scale)
        {
            bool positive = r.ReadByte() == 1;
            var bits = new int[4];
            for (int i = 0; i < length / 4; i++)
                bits[i] = r.ReadInt32();
            return new decimal(bits[0], bits[1], bits[2], !positive, scale);
        }

        private static byte[] ReadShortData(BinaryReader r)
        {
            int length = r.ReadUInt16();
            return length == 0xFFFF ? null : r.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader r)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue) return null;
            var m = new MemoryStream();
            int chunk;
            while ((chunk = r.ReadInt32()) != 0)
                m.Write(r.ReadBytes(chunk), 0, chunk);
            return m.ToArray();
        }
    }
}
