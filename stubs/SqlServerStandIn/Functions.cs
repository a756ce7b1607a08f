// SQL Server stand-in (a replacement for the SQL Server that can't run here):
// T-SQL built-in functions that SQLite lacks or does differently, registered on each SQLite connection.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public static class Functions
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static object R(object v) => v ?? DBNull.Value;
        static object N(object v) => v is DBNull ? null : v;
        static string S(object v) => v == null || v is DBNull ? null : v is double d ? d.ToString("R", Inv) : Convert.ToString(v, Inv);
        static long L(object v) => v is long l ? l : v is double d ? (long)d : long.Parse(Convert.ToString(v, Inv), Inv);

        public static void Register(SqliteConnection c, Session s)
        {
            c.CreateFunction("ts_dateadd", (object p, object n, object d) => N(d) == null || N(n) == null ? DBNull.Value : R(DateAdd(S(p), Convert.ToDouble(n, Inv), SqlType.ToDate(d).Value)));
            c.CreateFunction("ts_datediff", (object p, object a, object b) => N(a) == null || N(b) == null ? DBNull.Value : (object)DateDiff(S(p), SqlType.ToDate(a).Value, SqlType.ToDate(b).Value));
            c.CreateFunction("ts_datepart", (object p, object d) => N(d) == null ? DBNull.Value : (object)DatePart(S(p), SqlType.ToDate(d).Value));
            c.CreateFunction("ts_datename", (object p, object d) => N(d) == null ? DBNull.Value : (object)DateName(S(p), SqlType.ToDate(d).Value));
            c.CreateFunction("ts_convert", (object[] a) => R(ConvertTo(N(a[0]), S(a[1]), a[2] is long st ? st : 0, S(a[3]), a.Length > 4)));
            c.CreateFunction("ts_right", (object x, object n) => N(x) == null || N(n) == null ? DBNull.Value : (object)Right(S(x), (int)L(n)));
            c.CreateFunction("ts_charindex", (object[] a) =>
            {
                if (N(a[0]) == null || N(a[1]) == null) return DBNull.Value;
                // Case is always ignored here, whereas SQL Server follows the arguments'
                // collation. Under a case-sensitive collation, CHARINDEX('a','A') gives 1 here and
                // 0 there.
                string n = S(a[0]), h = S(a[1]); int start = a.Length > 2 && N(a[2]) != null ? Math.Max(1, (int)L(a[2])) : 1;
                if (start > h.Length) return (object)0L;
                return (object)(long)(h.IndexOf(n, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            });
            c.CreateFunction("ts_patindex", (object p, object x) =>
            {
                if (N(p) == null || N(x) == null) return DBNull.Value;
                string pat = S(p); pat = pat.StartsWith("%") ? pat.Substring(1) : "^" + pat; pat = pat.EndsWith("%") ? pat.Substring(0, pat.Length - 1) : pat + "$";
                var m = Regex.Match(S(x), LikeRegex(pat, false), RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return (object)(long)(m.Success ? m.Index + 1 : 0);
            });
            // As in ts_charindex, case is always ignored whatever the collation.
            c.CreateFunction("ts_replace", (object x, object a, object b) => N(x) == null || N(a) == null || N(b) == null ? DBNull.Value : (object)(S(a).Length == 0 ? S(x) : S(x).Replace(S(a), S(b), StringComparison.OrdinalIgnoreCase)));
            c.CreateFunction("ts_replicate", (object x, object n) => N(x) == null || N(n) == null ? DBNull.Value : (object)string.Concat(Enumerable.Repeat(S(x), (int)Math.Max(0, L(n)))));
            c.CreateFunction("ts_reverse", (object x) => N(x) == null ? DBNull.Value : (object)new string(S(x).Reverse().ToArray()));
            c.CreateFunction("ts_stuff", (object x, object st, object len, object r) =>
            {
                if (N(x) == null) return DBNull.Value;
                string s0 = S(x); int i = (int)L(st) - 1, n = (int)L(len);
                if (i < 0 || i > s0.Length) return DBNull.Value;
                return (object)(s0.Substring(0, i) + S(r) + (i + n < s0.Length ? s0.Substring(i + n) : ""));
            });
            c.CreateFunction("ts_concat", (object[] a) => string.Concat(a.Select(x => S(N(x)) ?? "")));
            c.CreateFunction("ts_concat_ws", (object[] a) => string.Join(S(a[0]) ?? "", a.Skip(1).Where(x => N(x) != null).Select(S)));
            c.CreateFunction("ts_str", (object[] a) =>
            {
                if (N(a[0]) == null) return DBNull.Value;
                int len = a.Length > 1 ? (int)L(a[1]) : 10, dec = a.Length > 2 ? (int)L(a[2]) : 0;
                string t = Math.Round(Convert.ToDouble(a[0], Inv), dec, MidpointRounding.AwayFromZero).ToString("F" + dec, Inv);
                return (object)(t.Length > len ? new string('*', len) : t.PadLeft(len));
            });
            c.CreateFunction("ts_format", (object[] a) =>
            {
                if (N(a[0]) == null) return DBNull.Value;
                var culture = a.Length > 2 ? CultureInfo.GetCultureInfo(S(a[2])) : Inv;
                string fmt = S(a[1]);
                if (a[0] is string str && (fmt.IndexOfAny(new[] { 'y', 'd', 'H', 'h', 'm', 's' }) >= 0 || fmt.Length == 1 && "dDtTfFgGMmYy".Contains(fmt)))
                    return (object)SqlType.ToDate(str).Value.ToString(fmt, culture);
                return (object)(a[0] is long l ? l.ToString(fmt, culture) : Convert.ToDecimal(a[0], Inv).ToString(fmt, culture));
            });
            c.CreateFunction("ts_round", (object[] a) =>
            {
                if (N(a[0]) == null) return DBNull.Value;
                int n = a.Length > 1 ? (int)L(a[1]) : 0; bool trunc = a.Length > 2 && L(a[2]) != 0;
                decimal x = Convert.ToDecimal(a[0] is string sv ? decimal.Parse(sv, NumberStyles.Float, Inv) : a[0], Inv), f = 1;
                for (int i = 0; i < Math.Abs(n); i++) f *= 10;
                decimal r = n >= 0 ? (trunc ? decimal.Truncate(x * f) / f : Math.Round(x, n, MidpointRounding.AwayFromZero))
                                   : (trunc ? decimal.Truncate(x / f) * f : Math.Round(x / f, MidpointRounding.AwayFromZero) * f);
                return a[0] is long ? (object)(long)r : (double)r;
            });
            c.CreateFunction("ts_math", (object name, object x) =>
            {
                if (N(x) == null) return DBNull.Value;
                double v = Convert.ToDouble(x, Inv);
                switch (S(name))
                {
                    case "FLOOR": return x is long ? x : Math.Floor(v);
                    case "CEILING": return x is long ? x : Math.Ceiling(v);
                    case "SQRT": return Math.Sqrt(v);
                    case "EXP": return Math.Exp(v);
                    case "LOG": return Math.Log(v);
                    case "LOG10": return Math.Log10(v);
                    case "SIN": return Math.Sin(v);
                    case "COS": return Math.Cos(v);
                    case "TAN": return Math.Tan(v);
                    case "SQUARE": return v * v;
                    default: return DBNull.Value;
                }
            });
            c.CreateFunction("ts_power", (object x, object y) => N(x) == null || N(y) == null ? DBNull.Value : (object)Math.Pow(Convert.ToDouble(x, Inv), Convert.ToDouble(y, Inv)));
            // Guid.ToString gives lowercase hex, while SQL Server shows a uniqueidentifier
            // converted to text in uppercase.
            c.CreateFunction("ts_newid", () => Guid.NewGuid().ToString());
            c.CreateFunction("ts_isnumeric", (object x) => (long)(x is long || x is double || x is string sx && decimal.TryParse(sx, NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol, Inv, out _) ? 1 : 0));
            c.CreateFunction("ts_isdate", (object x) => { try { return x is string && SqlType.ToDate(x) != null ? 1L : 0L; } catch { return 0L; } });
            c.CreateFunction("ts_add", (object a, object b) =>
            {
                if (N(a) == null || N(b) == null) return DBNull.Value;
                // Two strings that both parse as numbers are added as numbers, so '1' and '2' give
                // 3. SQL Server concatenates two character values, giving '12'.
                if (a is string sa && b is string sb && !(double.TryParse(sa, NumberStyles.Float, Inv, out _) && double.TryParse(sb, NumberStyles.Float, Inv, out _))) return (object)(sa + sb);
                return Arith(AssignmentKind.AddEquals, a, b, false);
            });
            // Case is always ignored and no ESCAPE character can be given. SQL Server's LIKE
            // follows the collation and accepts an ESCAPE clause.
            c.CreateFunction("ts_like", (object x, object p) => N(x) == null || N(p) == null ? DBNull.Value : (object)(Regex.IsMatch(S(x), "^" + LikeRegex(S(p), true) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline) ? 1L : 0L));
            c.CreateFunction("ts_nextval", (object cat, object seq) => Catalog.Get(S(cat)).NextValue(S(seq)));
            c.CreateFunction("ts_encryptbypassphrase", (object p, object x) => N(p) == null || N(x) == null ? DBNull.Value : (object)PassPhrase(S(p), x is byte[] xb ? xb : Encoding.Unicode.GetBytes(S(x)), true));
            c.CreateFunction("ts_decryptbypassphrase", (object p, object x) => N(p) == null || !(x is byte[] xb) ? DBNull.Value : R(PassPhrase(S(p), xb, false)));
            c.CreateFunction("ts_udf", (object[] a) => R(s.CallFunction(S(a[0]), a.Skip(1).Select(N).ToArray())));
        }

        // ENCRYPTBYPASSPHRASE/DECRYPTBYPASSPHRASE: AES with a key hashed from the passphrase; a wrong passphrase decrypts to NULL
        static byte[] PassPhrase(string pass, byte[] data, bool encrypt)
        {
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = System.Security.Cryptography.SHA256.HashData(Encoding.Unicode.GetBytes(pass));
            // The output is a random 16-byte IV followed by AES-CBC of a fixed four-byte marker
            // and the data. SQL Server writes a different layout, so a value encrypted by either
            // one cannot be decrypted by the other.
            byte[] magic = { 0xBA, 0xAD, 0xF0, 0x0D };
            if (encrypt) { var iv = aes.IV; return iv.Concat(aes.EncryptCbc(magic.Concat(data).ToArray(), iv)).ToArray(); }
            try
            {
                if (data.Length < 32) return null;
                var clear = aes.DecryptCbc(data.Skip(16).ToArray(), data.Take(16).ToArray());
                return clear.Take(4).SequenceEqual(magic) ? clear.Skip(4).ToArray() : null;
            }
            catch (System.Security.Cryptography.CryptographicException) { return null; }
        }

        public static object Arith(AssignmentKind k, object a, object b, bool str)
        {
            if (a == null || b == null) return null;
            if (str) return k == AssignmentKind.AddEquals ? S(a) + S(b) : throw new SqlError(402, "The data types are incompatible in the operator.");
            if (a is string) a = double.Parse((string)a, Inv); if (b is string) b = double.Parse((string)b, Inv);
            // A zero divisor raises DivideByZeroException for two longs and gives infinity or NaN
            // for doubles, where SQL Server raises error 8134.
            if (a is long x && b is long y)
                return k switch { AssignmentKind.AddEquals => x + y, AssignmentKind.SubtractEquals => x - y, AssignmentKind.MultiplyEquals => x * y, AssignmentKind.DivideEquals => x / y, AssignmentKind.ModEquals => x % y, _ => b };
            double p = Convert.ToDouble(a, Inv), q = Convert.ToDouble(b, Inv);
            return k switch { AssignmentKind.AddEquals => p + q, AssignmentKind.SubtractEquals => p - q, AssignmentKind.MultiplyEquals => p * q, AssignmentKind.DivideEquals => p / q, AssignmentKind.ModEquals => p % q, _ => b };
        }

        public static string FormatMessage(string msg, System.Collections.Generic.List<object> args)
        {
            int i = 0;
            // Flags and widths are matched but dropped, so %5d yields the bare number. RAISERROR
            // pads the value to the given width.
            return Regex.Replace(msg ?? "", "%[-+ 0#]*\\d*[sdiu]", m => i < args.Count ? S(args[i++]) ?? "(null)" : m.Value);
        }

        static string LikeRegex(string p, bool anchoredPercent)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < p.Length; i++)
            {
                char ch = p[i];
                if (ch == '%') sb.Append(".*");
                else if (ch == '_') sb.Append('.');
                else if (ch == '[') { int j = p.IndexOf(']', i + 1); if (j < 0) { sb.Append("\\["); continue; } string set = p.Substring(i + 1, j - i - 1); sb.Append('[').Append(set.StartsWith("^") ? "^" + Regex.Escape(set.Substring(1)).Replace("\\-", "-") : Regex.Escape(set).Replace("\\-", "-")).Append(']'); i = j; }
                else sb.Append(Regex.Escape(ch.ToString()));
            }
            return sb.ToString();
        }

        static string Right(string s, int n) => n <= 0 ? "" : n >= s.Length ? s : s.Substring(s.Length - n);

        static string Part(string p)
        {
            switch (p.ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dd": case "d": case "day": return "day";
                // The ISO week names map to plain week, so DATEPART(iso_week, ...) gives
                // Sunday-based numbering here instead of SQL Server's ISO 8601 week number.
                case "wk": case "ww": case "week": case "iso_week": case "isowk": case "isoww": return "week";
                case "dw": case "w": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                // Microsecond and nanosecond parts (mcs, ns) are not listed, so they raise error
                // 155 here, though SQL Server accepts them.
                default: throw new SqlError(155, $"'{p}' is not a recognized datepart option.");
            }
        }

        static string DateAdd(string part, double n, DateTime d)
        {
            int i = (int)Math.Truncate(n);
            DateTime r = Part(part) switch
            {
                "year" => d.AddYears(i), "quarter" => d.AddMonths(3 * i), "month" => d.AddMonths(i),
                "dayofyear" or "day" or "weekday" => d.AddDays(i), "week" => d.AddDays(7 * i), "hour" => d.AddHours(i),
                "minute" => d.AddMinutes(i), "second" => d.AddSeconds(i), _ => d.AddMilliseconds(i)
            };
            return SqlType.DateText(r);
        }

        static long DateDiff(string part, DateTime a, DateTime b)
        {
            switch (Part(part))
            {
                case "year": return b.Year - a.Year;
                case "quarter": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
                case "month": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
                case "week": return (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
                case "hour": return (b.Ticks / TimeSpan.TicksPerHour) - (a.Ticks / TimeSpan.TicksPerHour);
                case "minute": return (b.Ticks / TimeSpan.TicksPerMinute) - (a.Ticks / TimeSpan.TicksPerMinute);
                case "second": return (b.Ticks / TimeSpan.TicksPerSecond) - (a.Ticks / TimeSpan.TicksPerSecond);
                case "millisecond": return (b.Ticks / TimeSpan.TicksPerMillisecond) - (a.Ticks / TimeSpan.TicksPerMillisecond);
                default: return (long)(b.Date - a.Date).TotalDays;
            }
        }

        static long DatePart(string part, DateTime d) => Part(part) switch
        {
            "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "dayofyear" => d.DayOfYear, "day" => d.Day,
            "week" => Inv.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday), "weekday" => (int)d.DayOfWeek + 1,
            "hour" => d.Hour, "minute" => d.Minute, "second" => d.Second, _ => d.Millisecond
        };

        static string DateName(string part, DateTime d) => Part(part) switch
        {
            "month" => d.ToString("MMMM", Inv), "weekday" => d.ToString("dddd", Inv), _ => DatePart(part, d).ToString(Inv)
        };

        static readonly (int style, string fmt)[] DateStyles =
        {
            (1, "MM/dd/yy"), (101, "MM/dd/yyyy"), (2, "yy.MM.dd"), (102, "yyyy.MM.dd"), (3, "dd/MM/yy"), (103, "dd/MM/yyyy"), (4, "dd.MM.yy"), (104, "dd.MM.yyyy"),
            (5, "dd-MM-yy"), (105, "dd-MM-yyyy"), (6, "dd MMM yy"), (106, "dd MMM yyyy"), (7, "MMM dd, yy"), (107, "MMM dd, yyyy"), (8, "HH:mm:ss"), (108, "HH:mm:ss"),
            (10, "MM-dd-yy"), (110, "MM-dd-yyyy"), (11, "yy/MM/dd"), (111, "yyyy/MM/dd"), (12, "yyMMdd"), (112, "yyyyMMdd"), (113, "dd MMM yyyy HH:mm:ss:fff"),
            (114, "HH:mm:ss:fff"), (20, "yyyy-MM-dd HH:mm:ss"), (120, "yyyy-MM-dd HH:mm:ss"), (21, "yyyy-MM-dd HH:mm:ss.fff"), (121, "yyyy-MM-dd HH:mm:ss.fff"),
            (23, "yyyy-MM-dd"), (126, "yyyy-MM-ddTHH:mm:ss.fff"), (127, "yyyy-MM-ddTHH:mm:ss.fff")
        };

        static object ConvertTo(object v, string to, long style, string from, bool tryMode)
        {
            if (v == null) return null;
            var tt = SqlType.Parse(to);
            var ft = from == "unknown" ? SqlType.Unknown : SqlType.Parse(from);
            try
            {
                if (tt.IsString)
                {
                    string s = v is byte[] vb && tt.Kind is TK.NVarChar or TK.NChar or TK.NText ? Encoding.Unicode.GetString(vb) : ToText(v, ft, (int)style);
                    return tt.Length > 0 && s.Length > tt.Length ? s.Substring(0, tt.Length) : s;
                }
                if (tt.IsDate)
                {
                    DateTime d;
                    var fmt = DateStyles.FirstOrDefault(x => x.style == style).fmt;
                    if (v is string sv && fmt != null && DateTime.TryParseExact(sv.Trim(), new[] { fmt, fmt.Split(' ')[0] }, Inv, DateTimeStyles.AllowWhiteSpaces, out var pd)) d = pd;
                    else d = SqlType.ToDate(v).Value;
                    if (tt.Kind == TK.Time) return d.TimeOfDay.ToString("c", Inv);
                    return SqlType.DateText(tt.Kind == TK.Date ? d.Date : d);
                }
                return SqlType.ToStorage(SqlType.FromStorage(v, tt));
            }
            catch when (tryMode) { return null; }
        }

        static string ToText(object v, SqlType ft, int style)
        {
            if (ft.IsDate)
            {
                var d = SqlType.ToDate(v).Value;
                var fmt = DateStyles.FirstOrDefault(x => x.style == style).fmt;
                if (fmt != null) return d.ToString(fmt, Inv);
                if (ft.Kind == TK.Date) return d.ToString("yyyy-MM-dd", Inv);
                if (ft.Kind == TK.DateTime2) return d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv);
                int h = d.Hour % 12 == 0 ? 12 : d.Hour % 12;
                return $"{d.ToString("MMM", Inv)} {d.Day,2} {d.Year} {h,2}:{d:mm}{(d.Hour < 12 ? "AM" : "PM")}";
            }
            switch (ft.Kind)
            {
                case TK.Decimal: return ((decimal)SqlType.FromStorage(v, ft)).ToString("F" + ft.Scale, Inv);
                case TK.Money: case TK.SmallMoney: return ((decimal)SqlType.FromStorage(v, ft)).ToString(style == 1 ? "N2" : style == 2 ? "F4" : "F2", Inv);
                case TK.Bit: return (bool)SqlType.FromStorage(v, ft) ? "1" : "0";
                case TK.UniqueIdentifier: return SqlType.FromStorage(v, ft).ToString().ToUpperInvariant();
            }
            return v is byte[] b ? Encoding.Latin1.GetString(b) : S(v);
        }
    }
}
