// SQL Server stand-in (a replacement for the SQL Server that can't run here):
// SQL Server data types, how their values are kept in SQLite, and how they travel in TDS.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public enum TK
    {
        Unknown, Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Money, SmallMoney, Float, Real,
        DateTime, SmallDateTime, Date, Time, DateTime2, DateTimeOffset,
        NVarChar, VarChar, NChar, Char, NText, Text, Xml, UniqueIdentifier, VarBinary, Binary, Image
    }

    public sealed class SqlType
    {
        public TK Kind;
        public int Length;          // characters or bytes; -1 = MAX
        public byte Precision, Scale;

        public SqlType(TK kind, int length = 0, byte precision = 0, byte scale = 0)
        { Kind = kind; Length = length; Precision = precision; Scale = scale; }

        public static readonly SqlType Unknown = new SqlType(TK.Unknown);
        public static readonly SqlType Int = new SqlType(TK.Int);
        public static readonly SqlType BigInt = new SqlType(TK.BigInt);
        public static readonly SqlType Bit = new SqlType(TK.Bit);
        public static readonly SqlType Float = new SqlType(TK.Float);
        public static readonly SqlType DateTime = new SqlType(TK.DateTime);
        public static readonly SqlType Guid = new SqlType(TK.UniqueIdentifier);
        public static readonly SqlType NVarCharMax = new SqlType(TK.NVarChar, -1);
        public static readonly SqlType NVarChar4000 = new SqlType(TK.NVarChar, 4000);
        public static readonly SqlType VarBinaryMax = new SqlType(TK.VarBinary, -1);
        public static readonly SqlType Numeric38 = new SqlType(TK.Decimal, 0, 38, 0);
        public static SqlType Dec(int p, int s) => new SqlType(TK.Decimal, 0, (byte)Math.Min(38, Math.Max(1, p)), (byte)Math.Min(Math.Max(0, s), Math.Min(38, Math.Max(1, p))));

        public bool IsUnknown => Kind == TK.Unknown;
        public bool IsString => Kind >= TK.NVarChar && Kind <= TK.Xml;
        public bool IsInteger => Kind >= TK.Bit && Kind <= TK.BigInt;
        public bool IsNumeric => Kind >= TK.Bit && Kind <= TK.Real;
        public bool IsExact => Kind >= TK.Bit && Kind <= TK.SmallMoney;
        public bool IsDate => Kind >= TK.DateTime && Kind <= TK.DateTimeOffset;
        public bool IsBinary => Kind >= TK.VarBinary;

        /// <summary>SQLite column affinity used to store this type.</summary>
        public string Affinity => IsInteger ? "INTEGER" : IsNumeric ? "REAL" : IsBinary ? "BLOB" : "TEXT";

        // Data type precedence (higher wins), as SQL Server orders it.
        public int Precedence => Kind switch
        {
            TK.DateTimeOffset => 30, TK.DateTime2 => 29, TK.DateTime => 28, TK.SmallDateTime => 27, TK.Date => 26, TK.Time => 25,
            TK.Float => 24, TK.Real => 23, TK.Decimal => 22, TK.Money => 21, TK.SmallMoney => 20, TK.BigInt => 19, TK.Int => 18,
            TK.SmallInt => 17, TK.TinyInt => 16, TK.Bit => 15, TK.NText => 14, TK.Text => 13, TK.Image => 12,
            TK.UniqueIdentifier => 11, TK.NVarChar => 10, TK.NChar => 9, TK.VarChar => 8, TK.Char => 7, TK.Xml => 31,
            TK.VarBinary => 5, TK.Binary => 4, _ => 0
        };

        public static SqlType Higher(SqlType a, SqlType b)
        {
            if (a == null || a.IsUnknown) return b ?? Unknown;
            if (b == null || b.IsUnknown) return a;
            if (a.Kind == TK.Decimal && b.Kind == TK.Decimal) return Dec(Math.Max(a.Precision - a.Scale, b.Precision - b.Scale) + Math.Max(a.Scale, b.Scale), Math.Max(a.Scale, b.Scale));
            if (a.IsString && b.IsString) return new SqlType(a.Kind == TK.NVarChar || b.Kind == TK.NVarChar || a.Kind == TK.NChar || b.Kind == TK.NChar ? TK.NVarChar : TK.VarChar,
                a.Length < 0 || b.Length < 0 ? -1 : Math.Max(a.Length, b.Length));
            return a.Precedence >= b.Precedence ? a : b;
        }

        public override string ToString()
        {
            string n = Kind.ToString().ToLowerInvariant();
            switch (Kind)
            {
                case TK.Decimal: return $"decimal({Precision},{Scale})";
                case TK.NVarChar: case TK.VarChar: case TK.NChar: case TK.Char: case TK.VarBinary: case TK.Binary:
                    return n + "(" + (Length < 0 ? "max" : Length.ToString()) + ")";
                default: return n;
            }
        }

        public static SqlType FromName(string name, int len = 0, int prec = 0, int scale = 0, bool max = false)
        {
            name = name.ToLowerInvariant();
            int L(int dflt) => max ? -1 : len > 0 ? len : dflt;
            switch (name)
            {
                case "bit": return new SqlType(TK.Bit);
                case "tinyint": return new SqlType(TK.TinyInt);
                case "smallint": return new SqlType(TK.SmallInt);
                case "int": case "integer": return new SqlType(TK.Int);
                case "bigint": return new SqlType(TK.BigInt);
                case "decimal": case "numeric": case "dec": return Dec(prec > 0 ? prec : 18, prec > 0 ? scale : 0);
                case "money": return new SqlType(TK.Money);
                case "smallmoney": return new SqlType(TK.SmallMoney);
                case "float": return new SqlType(prec > 0 && prec <= 24 ? TK.Real : TK.Float);
                case "real": return new SqlType(TK.Real);
                case "datetime": return new SqlType(TK.DateTime);
                case "smalldatetime": return new SqlType(TK.SmallDateTime);
                case "date": return new SqlType(TK.Date);
                case "time": return new SqlType(TK.Time);
                case "datetime2": return new SqlType(TK.DateTime2);
                case "datetimeoffset": return new SqlType(TK.DateTimeOffset);
                case "nvarchar": case "sysname": return new SqlType(TK.NVarChar, name == "sysname" ? 128 : L(1));
                case "varchar": return new SqlType(TK.VarChar, L(1));
                case "nchar": return new SqlType(TK.NChar, L(1));
                case "char": return new SqlType(TK.Char, L(1));
                case "ntext": return new SqlType(TK.NText, -1);
                case "text": return new SqlType(TK.Text, -1);
                case "xml": return new SqlType(TK.Xml, -1);
                case "uniqueidentifier": return new SqlType(TK.UniqueIdentifier);
                case "varbinary": return new SqlType(TK.VarBinary, L(1));
                case "binary": case "timestamp": case "rowversion": return new SqlType(TK.Binary, name == "binary" ? L(1) : 8);
                case "image": return new SqlType(TK.Image, -1);
                // A name the switch does not know gives nvarchar(max) here, unlike SQL Server,
                // which rejects an unknown data type with an error.
                default: return NVarCharMax;
            }
        }

        public static SqlType FromRef(DataTypeReference r)
        {
            if (r is SqlDataTypeReference s)
            {
                var ps = s.Parameters;
                bool max = ps.Count > 0 && ps[0] is MaxLiteral;
                int a = ps.Count > 0 && !max ? int.Parse(ps[0].Value) : 0, b = ps.Count > 1 ? int.Parse(ps[1].Value) : 0;
                string name = s.SqlDataTypeOption.ToString();
                if (name == "Decimal" || name == "Numeric") return FromName(name, 0, a, b);
                if (name == "Float") return FromName(name, 0, a);
                return FromName(name, a, 0, 0, max);
            }
            if (r is UserDataTypeReference u) return FromName(u.Name.BaseIdentifier.Value);
            return NVarCharMax;
        }

        /// <summary>Parses a text like "decimal(18,2)" or "nvarchar(max)".</summary>
        public static SqlType Parse(string text)
        {
            text = text.Trim();
            int p = text.IndexOf('(');
            if (p < 0) return FromName(text);
            var args = text.Substring(p + 1).TrimEnd(')').Split(',');
            string n = text.Substring(0, p).Trim().ToLowerInvariant();
            if (args[0].Trim().Equals("max", StringComparison.OrdinalIgnoreCase)) return FromName(n, 0, 0, 0, true);
            int a = int.Parse(args[0]), b = args.Length > 1 ? int.Parse(args[1]) : 0;
            return n == "decimal" || n == "numeric" || n == "float" ? FromName(n, 0, a, b) : FromName(n, a);
        }

        // ---------------------------------------------------------------- values
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        /// <summary>A CLR value (from a parameter) as kept in SQLite.</summary>
        public static object ToStorage(object v)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case bool b: return b ? 1L : 0L;
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                // The offset is dropped and only the local clock time is kept, and FromStorage
                // gives it back with offset zero; SQL Server keeps the offset.
                case DateTimeOffset o: return o.DateTime.ToString(DateFormat, CultureInfo.InvariantCulture);
                case TimeSpan t: return t.ToString("c", CultureInfo.InvariantCulture);
                case Guid g: return g.ToString();
                // Decimal and money values are stored as double, so digits beyond what a double
                // holds are lost, unlike SQL Server's decimal, which keeps up to 38 digits
                // exactly.
                case decimal m: return (double)m;
                case float f: return (double)f;
                case byte or short or int or long or sbyte or ushort or uint: return Convert.ToInt64(v);
                default: return v;
            }
        }

        /// <summary>Parses a date given as text the ways SQL Server (us_english, mdy) takes it; ints are days since 1900.</summary>
        public static DateTime? ToDate(object v)
        {
            switch (v)
            {
                case null: return null;
                case DateTime d: return d;
                case long l: return Base1900.AddDays(l);
                case double x: return Base1900.AddDays(x);
                case string s:
                    s = s.Trim();
                    if (s.Length == 8 && long.TryParse(s, out _) && System.DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var e)) return e;
                    if (System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d2)) return d2;
                    // Text that fails the invariant parse is tried day-first, so '25/12/2020' is
                    // accepted, which SQL Server under mdy rejects with error 241.
                    if (System.DateTime.TryParse(s, CultureInfo.GetCultureInfo("en-GB"), DateTimeStyles.AllowWhiteSpaces, out d2)) return d2;
                    throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                default: return Convert.ToDateTime(v, CultureInfo.InvariantCulture);
            }
        }

        public static string DateText(DateTime? d) => d?.ToString(DateFormat, CultureInfo.InvariantCulture);

        /// <summary>Converts a value read from SQLite to the CLR value of the given type.</summary>
        public static object FromStorage(object v, SqlType t)
        {
            if (v == null || v is DBNull) return null;
            var inv = CultureInfo.InvariantCulture;
            try
            {
                switch (t.Kind)
                {
                    case TK.Bit: return v is string bs ? (bs == "1" || bs.Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToDouble(v, inv) != 0;
                    case TK.TinyInt: return Convert.ToByte(Num(v), inv);
                    case TK.SmallInt: return Convert.ToInt16(Num(v), inv);
                    case TK.Int: return Convert.ToInt32(Num(v), inv);
                    case TK.BigInt: return Convert.ToInt64(Num(v), inv);
                    case TK.Decimal: case TK.Money: case TK.SmallMoney:
                        var m = v is double dd ? (decimal)dd : Convert.ToDecimal(v is string ss ? decimal.Parse(ss, NumberStyles.Float, inv) : v, inv);
                        return Math.Round(m, t.Kind == TK.Decimal ? t.Scale : 4, MidpointRounding.AwayFromZero);
                    case TK.Float: return Convert.ToDouble(v, inv);
                    case TK.Real: return Convert.ToSingle(v, inv);
                    case TK.DateTime: case TK.SmallDateTime: case TK.DateTime2: case TK.Date:
                        var d = ToDate(v).Value; return t.Kind == TK.Date ? d.Date : d;
                    case TK.DateTimeOffset: return new DateTimeOffset(ToDate(v).Value, TimeSpan.Zero);
                    case TK.Time: return v is string ts && TimeSpan.TryParse(ts, inv, out var span) ? span : ToDate(v).Value.TimeOfDay;
                    case TK.UniqueIdentifier: return v is byte[] gb && gb.Length == 16 ? new Guid(gb) : System.Guid.Parse(v.ToString());
                    case TK.VarBinary: case TK.Binary: case TK.Image: return v is byte[] ? v : Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
                    default: return v is double x ? x.ToString("R", inv) : v is byte[] b ? Encoding.Unicode.GetString(b) : Convert.ToString(v, inv);
                }
            }
            catch (SqlError) { throw; }
            catch (Exception)
            {
                throw new SqlError(245, $"Conversion failed when converting the value '{v}' to data type {t}.");
            }
        }

        static object Num(object v)
        {
            if (v is double d) return Math.Truncate(d);
            // A numeric string is truncated here, so '1.5' read as int gives 1, whereas SQL Server
            // fails to convert such a string to an integer type.
            if (v is string s) return decimal.Truncate(decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture));
            return v;
        }

        /// <summary>The type of a value whose type nobody declared.</summary>
        public static SqlType OfValue(object v) => v switch
        {
            long l => l >= int.MinValue && l <= int.MaxValue ? Int : BigInt,
            double _ => Float,
            byte[] _ => VarBinaryMax,
            string _ => NVarChar4000,
            _ => Unknown
        };

        // ---------------------------------------------------------------- TDS
        static byte DecLen(int p) => (byte)(p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17);

        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        /// <summary>Writes TYPE_INFO for a result column or return value.</summary>
        public void WriteTypeInfo(BinaryWriter w)
        {
            switch (Kind)
            {
                case TK.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case TK.TinyInt: w.Write((byte)0x26); w.Write((byte)1); break;
                case TK.SmallInt: w.Write((byte)0x26); w.Write((byte)2); break;
                case TK.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                case TK.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                case TK.Decimal: w.Write((byte)0x6A); w.Write(DecLen(Precision)); w.Write(Precision); w.Write(Scale); break;
                case TK.Money: w.Write((byte)0x6E); w.Write((byte)8); break;
                case TK.SmallMoney: w.Write((byte)0x6E); w.Write((byte)4); break;
                case TK.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                case TK.Real: w.Write((byte)0x6D); w.Write((byte)4); break;
                case TK.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                case TK.SmallDateTime: w.Write((byte)0x6F); w.Write((byte)4); break;
                case TK.Date: w.Write((byte)0x28); break;
                // time, datetime2 and datetimeoffset always announce scale 7, because SqlType
                // keeps no scale for them; SQL Server sends the declared scale.
                case TK.Time: w.Write((byte)0x29); w.Write((byte)7); break;
                case TK.DateTime2: w.Write((byte)0x2A); w.Write((byte)7); break;
                case TK.DateTimeOffset: w.Write((byte)0x2B); w.Write((byte)7); break;
                case TK.UniqueIdentifier: w.Write((byte)0x24); w.Write((byte)16); break;
                case TK.VarBinary: case TK.Binary: case TK.Image:
                    // binary and image go out as varbinary (0xA5), not as the fixed binary or
                    // image types SQL Server uses.
                    w.Write((byte)0xA5); w.Write((ushort)(Length < 0 || Length > 8000 || Kind == TK.Image ? 0xFFFF : Math.Max(1, Length))); break;
                default:
                    // Every character kind, varchar, char, text and xml included, is described as
                    // nvarchar (0xE7) with its length doubled, or as a max type. SQL Server
                    // instead sends varchar and char with their own single-byte types,
                    // fixed-length strings as fixed types, and text, ntext and xml with their own
                    // types.
                    w.Write((byte)0xE7); w.Write((ushort)(Length < 0 || Length > 4000 || Kind == TK.NText || Kind == TK.Text || Kind == TK.Xml || Kind == TK.Unknown ? 0xFFFF : Math.Max(1, Length) * 2));
                    w.Write(Collation); break;
            }
        }

        bool IsPlp => (IsString || Kind == TK.Unknown) && (Length < 0 || Length > 4000 || Kind == TK.NText || Kind == TK.Text || Kind == TK.Xml || Kind == TK.Unknown)
                      || IsBinary && (Length < 0 || Length > 8000 || Kind == TK.Image);

        /// <summary>Writes one value (CLR, already converted by FromStorage) in this type's TDS form.</summary>
        public void WriteValue(BinaryWriter w, object v)
        {
            if (v is DBNull) v = null;
            if (IsPlp)
            {
                if (v == null) { w.Write(ulong.MaxValue); return; }
                byte[] data = v as byte[] ?? Encoding.Unicode.GetBytes(v.ToString());
                w.Write((ulong)data.Length);
                if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                w.Write(0);
                return;
            }
            if (IsString)
            {
                if (v == null) { w.Write((ushort)0xFFFF); return; }
                var b = Encoding.Unicode.GetBytes(v.ToString());
                w.Write((ushort)b.Length); w.Write(b); return;
            }
            if (IsBinary)
            {
                if (v == null) { w.Write((ushort)0xFFFF); return; }
                var b = (byte[])v; w.Write((ushort)b.Length); w.Write(b); return;
            }
            if (v == null) { w.Write((byte)0); return; }
            switch (Kind)
            {
                case TK.Bit: w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0)); break;
                case TK.TinyInt: w.Write((byte)1); w.Write((byte)v); break;
                case TK.SmallInt: w.Write((byte)2); w.Write((short)v); break;
                case TK.Int: w.Write((byte)4); w.Write((int)v); break;
                case TK.BigInt: w.Write((byte)8); w.Write((long)v); break;
                case TK.Decimal:
                {
                    decimal m = (decimal)v;
                    byte len = DecLen(Precision);
                    decimal scaled = decimal.Truncate(Math.Abs(m) * Pow10(Scale));
                    int[] bits = decimal.GetBits(scaled);
                    w.Write(len); w.Write((byte)(m < 0 ? 0 : 1));
                    var ib = new byte[16];
                    BitConverter.GetBytes(bits[0]).CopyTo(ib, 0); BitConverter.GetBytes(bits[1]).CopyTo(ib, 4); BitConverter.GetBytes(bits[2]).CopyTo(ib, 8);
                    w.Write(ib, 0, len - 1);
                    break;
                }
                case TK.Money:
                {
                    long x = (long)Math.Round((decimal)v * 10000m);
                    w.Write((byte)8); w.Write((int)(x >> 32)); w.Write((uint)(x & 0xFFFFFFFF)); break;
                }
                case TK.SmallMoney: w.Write((byte)4); w.Write((int)Math.Round((decimal)v * 10000m)); break;
                case TK.Float: w.Write((byte)8); w.Write((double)v); break;
                case TK.Real: w.Write((byte)4); w.Write((float)v); break;
                case TK.DateTime:
                {
                    var d = (DateTime)v;
                    // Dates before 1753 are raised to 1753-01-01 rather than failing as out of
                    // range for datetime, as they would in SQL Server.
                    if (d < new DateTime(1753, 1, 1)) d = new DateTime(1753, 1, 1);
                    int days = (d.Date - Base1900).Days;
                    long ticks = (long)Math.Round(d.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    w.Write((byte)8); w.Write(days); w.Write((uint)ticks); break;
                }
                case TK.SmallDateTime:
                {
                    var d = (DateTime)v;
                    // Minutes are cut off rather than rounded, so 10:29:59 goes out as 10:29,
                    // while SQL Server rounds smalldatetime to the nearest minute.
                    w.Write((byte)4); w.Write((ushort)(d.Date - Base1900).Days); w.Write((ushort)d.TimeOfDay.TotalMinutes); break;
                }
                case TK.Date: w.Write((byte)3); WriteDays(w, (DateTime)v); break;
                case TK.Time: w.Write((byte)5); Write5(w, ((TimeSpan)v).Ticks); break;
                case TK.DateTime2: { var d = (DateTime)v; w.Write((byte)8); Write5(w, d.TimeOfDay.Ticks); WriteDays(w, d); break; }
                case TK.DateTimeOffset:
                {
                    var o = (DateTimeOffset)v; var u = o.UtcDateTime;
                    w.Write((byte)10); Write5(w, u.TimeOfDay.Ticks); WriteDays(w, u); w.Write((short)o.Offset.TotalMinutes); break;
                }
                case TK.UniqueIdentifier: w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); break;
                default: throw new InvalidOperationException("type " + Kind);
            }
        }

        static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
        static void WriteDays(BinaryWriter w, DateTime d) { int days = (int)(d.Date.Ticks / TimeSpan.TicksPerDay); w.Write((byte)days); w.Write((byte)(days >> 8)); w.Write((byte)(days >> 16)); }
        static void Write5(BinaryWriter w, long t) { for (int i = 0; i < 5; i++) w.Write((byte)(t >> (8 * i))); }

        /// <summary>Reads TYPE_INFO and a value of an RPC parameter; returns the CLR value.</summary>
        public static object ReadTypeAndValue(BinaryReader r, out SqlType type)
        {
            byte t = r.ReadByte();
            switch (t)
            {
                case 0x1F: type = Unknown; return null;
                case 0x30: type = new SqlType(TK.TinyInt); return r.ReadByte();
                case 0x32: type = Bit; return r.ReadByte() != 0;
                case 0x34: type = new SqlType(TK.SmallInt); return r.ReadInt16();
                case 0x38: type = Int; return r.ReadInt32();
                case 0x7F: type = BigInt; return r.ReadInt64();
                case 0x3B: type = new SqlType(TK.Real); return r.ReadSingle();
                case 0x3E: type = Float; return r.ReadDouble();
                case 0x3C: type = new SqlType(TK.Money); return ReadMoney(r, 8);
                case 0x7A: type = new SqlType(TK.SmallMoney); return ReadMoney(r, 4);
                case 0x3D: type = DateTime; return ReadDateTime(r, 8);
                case 0x3A: type = new SqlType(TK.SmallDateTime); return ReadDateTime(r, 4);
                case 0x26: { byte ml = r.ReadByte(); type = ml == 1 ? new SqlType(TK.TinyInt) : ml == 2 ? new SqlType(TK.SmallInt) : ml == 4 ? Int : BigInt;
                    byte l = r.ReadByte(); return l == 0 ? null : l == 1 ? r.ReadByte() : l == 2 ? r.ReadInt16() : l == 4 ? r.ReadInt32() : (object)r.ReadInt64(); }
                case 0x68: { r.ReadByte(); type = Bit; byte l = r.ReadByte(); return l == 0 ? null : (object)(r.ReadByte() != 0); }
                case 0x6D: { byte ml = r.ReadByte(); type = ml == 4 ? new SqlType(TK.Real) : Float; byte l = r.ReadByte(); return l == 0 ? null : l == 4 ? r.ReadSingle() : (object)r.ReadDouble(); }
                case 0x6E: { byte ml = r.ReadByte(); type = new SqlType(ml == 4 ? TK.SmallMoney : TK.Money); byte l = r.ReadByte(); return l == 0 ? null : ReadMoney(r, l); }
                case 0x6F: { byte ml = r.ReadByte(); type = ml == 4 ? new SqlType(TK.SmallDateTime) : DateTime; byte l = r.ReadByte(); return l == 0 ? null : ReadDateTime(r, l); }
                case 0x24: { r.ReadByte(); type = Guid; byte l = r.ReadByte(); return l == 0 ? null : new Guid(r.ReadBytes(16)); }
                case 0x6A: case 0x6C: case 0x37: case 0x3F:
                {
                    r.ReadByte(); byte p = r.ReadByte(), s = r.ReadByte(); type = Dec(p, s);
                    byte l = r.ReadByte(); if (l == 0) return null;
                    bool pos = r.ReadByte() == 1; var b = r.ReadBytes(l - 1); var ib = new byte[16]; Array.Copy(b, ib, b.Length);
                    var m = new decimal(BitConverter.ToInt32(ib, 0), BitConverter.ToInt32(ib, 4), BitConverter.ToInt32(ib, 8), !pos, s);
                    return m;
                }
                case 0x28: { type = new SqlType(TK.Date); byte l = r.ReadByte(); return l == 0 ? null : (object)new DateTime(ReadDays(r) * TimeSpan.TicksPerDay); }
                case 0x29: { byte sc = r.ReadByte(); type = new SqlType(TK.Time); byte l = r.ReadByte(); return l == 0 ? null : (object)new TimeSpan(ReadTime(r, l, sc)); }
                case 0x2A: { byte sc = r.ReadByte(); type = new SqlType(TK.DateTime2); byte l = r.ReadByte(); if (l == 0) return null;
                    long tm = ReadTime(r, l - 3, sc); return new DateTime(ReadDays(r) * TimeSpan.TicksPerDay + tm); }
                case 0x2B: { byte sc = r.ReadByte(); type = new SqlType(TK.DateTimeOffset); byte l = r.ReadByte(); if (l == 0) return null;
                    long tm = ReadTime(r, l - 5, sc); var u = new DateTime(ReadDays(r) * TimeSpan.TicksPerDay + tm); short off = r.ReadInt16();
                    return new DateTimeOffset(u.AddMinutes(off), TimeSpan.FromMinutes(off)); }
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    ushort ml = r.ReadUInt16(); bool chr = t != 0xA5 && t != 0xAD, uni = t == 0xE7 || t == 0xEF;
                    // The collation bytes are skipped and single-byte text is decoded as Latin-1,
                    // whereas SQL Server uses the code page that the collation names.
                    if (chr) r.ReadBytes(5);
                    type = chr ? new SqlType(uni ? TK.NVarChar : TK.VarChar, ml == 0xFFFF ? -1 : uni ? ml / 2 : ml) : new SqlType(TK.VarBinary, ml == 0xFFFF ? -1 : ml);
                    byte[] data;
                    if (ml == 0xFFFF) data = ReadPlp(r);
                    else { ushort l = r.ReadUInt16(); data = l == 0xFFFF ? null : r.ReadBytes(l); }
                    if (data == null) return null;
                    return !chr ? data : uni ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
                case 0x23: case 0x63: case 0x22:
                {
                    r.ReadInt32(); if (t != 0x22) r.ReadBytes(5);
                    type = t == 0x22 ? VarBinaryMax : NVarCharMax;
                    int l = r.ReadInt32(); if (l == -1) return null; var data = r.ReadBytes(l); // an RPC parameter's text/ntext/image value: LONGLEN and the data (no text pointer)
                    return t == 0x22 ? data : t == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
                case 0xF1:
                {
                    if (r.ReadByte() != 0) { r.ReadBytes(r.ReadByte() * 2); r.ReadBytes(r.ReadByte() * 2); r.ReadBytes(r.ReadUInt16() * 2); }
                    // An xml parameter is typed nvarchar(max) here, not xml as in SQL Server.
                    type = NVarCharMax; var data = ReadPlp(r); return data == null ? null : Encoding.Unicode.GetString(data);
                }
                default: throw new SqlError(8009, $"The incoming RPC parameter type 0x{t:X2} is not supported by the stand-in.");
            }
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n));
            return ms.ToArray();
        }

        static decimal ReadMoney(BinaryReader r, int l)
        {
            if (l == 4) return r.ReadInt32() / 10000m;
            long hi = r.ReadInt32(); uint lo = r.ReadUInt32();
            return ((hi << 32) | lo) / 10000m;
        }

        static DateTime ReadDateTime(BinaryReader r, int l)
        {
            if (l == 4) { ushort d = r.ReadUInt16(), m = r.ReadUInt16(); return Base1900.AddDays(d).AddMinutes(m); }
            int days = r.ReadInt32(); uint ticks = r.ReadUInt32();
            return Base1900.AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0)));
        }

        static long ReadDays(BinaryReader r) { var b = r.ReadBytes(3); return b[0] | (b[1] << 8) | (b[2] << 16); }
        static long ReadTime(BinaryReader r, int l, int scale)
        {
            var b = r.ReadBytes(l); long v = 0;
            for (int i = l - 1; i >= 0; i--) v = (v << 8) | b[i];
            for (int i = scale; i < 7; i++) v *= 10;
            return v;
        }
    }

    /// <summary>An error that goes back to the client as a TDS ERROR token.</summary>
    public sealed class SqlError : Exception
    {
        public int Number; public byte Class;
        public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
    }
}
