// SQL Server stand-in (a replacement for the SQL Server that can't run here):
// catalogs (one SQLite file each), their table/sequence/module metadata, and raw SQLite execution.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    public sealed class ColumnInfo
    {
        public string Name; public SqlType Type; public bool Identity, Computed;
    }

    public sealed class TableInfo
    {
        public string Name; public List<ColumnInfo> Columns = new List<ColumnInfo>();
        public ColumnInfo Identity => Columns.FirstOrDefault(c => c.Identity);
        public ColumnInfo Col(string n) => Columns.FirstOrDefault(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
        public string Serialize() => string.Join(";", Columns.Select(c => $"{c.Name}|{c.Type}|{(c.Identity ? "I" : "")}{(c.Computed ? "C" : "")}"));
        public static TableInfo Deserialize(string name, string s) => new TableInfo
        {
            Name = name,
            Columns = s.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('|'))
                .Select(p => new ColumnInfo { Name = p[0], Type = SqlType.Parse(p[1]), Identity = p[2].Contains('I'), Computed = p[2].Contains('C') }).ToList()
        };
    }

    public sealed class SequenceInfo { public string Name; public SqlType Type; public long Current, Increment; public bool Dirty; }

    public sealed class Catalog
    {
        public static string DataDir = "standin-data";
        public static string DefaultSchema;
        public static readonly Dictionary<string, string> Schemas = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Catalog> all = new Dictionary<string, Catalog>(StringComparer.OrdinalIgnoreCase);

        public string Name, Path;
        public readonly Dictionary<string, TableInfo> Tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, SequenceInfo> Sequences = new Dictionary<string, SequenceInfo>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Modules = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, object> ParsedModules = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The catalog of that name; created (and given its schema) the first time.</summary>
        public static Catalog Get(string name)
        {
            lock (all)
            {
                if (all.TryGetValue(name, out var c)) return c;
                // Any name yields a catalog: a name not seen before gets a new SQLite file, loaded
                // from its schema script. SQL Server instead fails when it is given a database
                // that does not exist.
                Directory.CreateDirectory(DataDir);
                c = new Catalog { Name = name, Path = System.IO.Path.Combine(DataDir, SafeFile(name) + ".db") };
                bool fresh = !File.Exists(c.Path);
                all[name] = c;
                using (var s = new Session(c))
                {
                    s.Exec("CREATE TABLE IF NOT EXISTS __standin_meta(kind TEXT, name TEXT COLLATE NOCASE, body TEXT, PRIMARY KEY(kind, name))");
                    foreach (var row in s.Query("SELECT kind, name, body FROM __standin_meta").Rows)
                    {
                        string kind = (string)row[0], n = (string)row[1], body = (string)row[2];
                        if (kind == "table") c.Tables[n] = TableInfo.Deserialize(n, body);
                        else if (kind == "module") c.Modules[n] = body;
                        else if (kind == "sequence")
                        {
                            var p = body.Split('|');
                            c.Sequences[n] = new SequenceInfo { Name = n, Type = SqlType.Parse(p[0]), Current = long.Parse(p[1]), Increment = long.Parse(p[2]) };
                        }
                    }
                    string schema = Schemas.TryGetValue(name, out var f) ? f : name.Equals("master", StringComparison.OrdinalIgnoreCase) || name.Equals("tempdb", StringComparison.OrdinalIgnoreCase) ? null : DefaultSchema;
                    if (fresh && schema != null)
                    {
                        Console.WriteLine($"standin: creating catalog '{name}' from {schema}");
                        int errors = s.LoadScript(File.ReadAllText(schema), schema);
                        Console.WriteLine($"standin: catalog '{name}': {c.Tables.Count} tables, {c.Sequences.Count} sequences, {c.Modules.Count} procedures/functions, {errors} errors");
                    }
                }
                return c;
            }
        }

        static string SafeFile(string n) => new string(n.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' ? ch : '_').ToArray());

        public static bool Exists(string name)
        {
            lock (all) return all.ContainsKey(name) || File.Exists(System.IO.Path.Combine(DataDir, SafeFile(name) + ".db"));
        }

        public void SaveTable(Session s, TableInfo t)
        {
            lock (Tables) Tables[t.Name] = t;
            s.Exec("INSERT OR REPLACE INTO main.__standin_meta(kind,name,body) VALUES('table',@n,@b)", ("@n", t.Name), ("@b", t.Serialize()));
        }

        public void DropTable(Session s, string name)
        {
            lock (Tables) Tables.Remove(name);
            s.Exec("DELETE FROM main.__standin_meta WHERE kind='table' AND name=@n", ("@n", name));
        }

        public void SaveModule(Session s, string name, string text)
        {
            lock (Modules) { Modules[name] = text; ParsedModules.Remove(name); }
            s.Exec("INSERT OR REPLACE INTO main.__standin_meta(kind,name,body) VALUES('module',@n,@b)", ("@n", name), ("@b", text));
        }

        public void DropModule(Session s, string name)
        {
            lock (Modules) { Modules.Remove(name); ParsedModules.Remove(name); }
            s.Exec("DELETE FROM main.__standin_meta WHERE kind='module' AND name=@n", ("@n", name));
        }

        public void SaveSequence(Session s, SequenceInfo q)
        {
            lock (Sequences) { Sequences[q.Name] = q; q.Dirty = false; }
            s.Exec("INSERT OR REPLACE INTO main.__standin_meta(kind,name,body) VALUES('sequence',@n,@b)", ("@n", q.Name), ("@b", $"{q.Type}|{q.Current}|{q.Increment}"));
        }

        public long NextValue(string seq)
        {
            lock (Sequences)
            {
                if (!Sequences.TryGetValue(seq, out var q)) throw new SqlError(208, $"Invalid object name '{seq}'.");
                // The value only grows by the increment and is never checked against the sequence
                // type's range or against a minimum, maximum or CYCLE setting. SQL Server enforces
                // all of these and raises an error when a non-cycling sequence runs out.
                q.Current += q.Increment; q.Dirty = true;
                return q.Current;
            }
        }

        public void FlushSequences(Session s)
        {
            List<SequenceInfo> dirty;
            lock (Sequences) dirty = Sequences.Values.Where(q => q.Dirty).ToList();
            if (dirty.Count == 0) return;
            // SQL Server's sequences stand outside transactions: while another connection's transaction holds the write lock,
            // the values stay in memory (the catalog's current ones) and are written by a later flush, rather than waiting for that lock
            s.Exec("PRAGMA busy_timeout=0");
            try
            {
                foreach (var q in dirty)
                    s.Exec($"INSERT OR REPLACE INTO [{s.DbAlias(this)}].__standin_meta(kind,name,body) VALUES('sequence',@n,@b)", ("@n", q.Name), ("@b", $"{q.Type}|{q.Current}|{q.Increment}"));
                lock (Sequences) foreach (var q in dirty) q.Dirty = false;
            }
            catch (Exception e) when (e.Message.Contains("locked") || e.Message.Contains("busy")) { }
            finally { s.Exec("PRAGMA busy_timeout=30000"); }
        }
    }

    /// <summary>Rows read from SQLite, with the SQL Server types they are reported as.</summary>
    public sealed class ResultSet
    {
        public string[] Names; public SqlType[] Types; public (string db, string table, string col)[] Origins;
        public List<object[]> Rows = new List<object[]>();
        public int Changes;
    }

    /// <summary>Plain SQLite execution on the raw handle (so column origins are known).</summary>
    public static class Raw
    {
        public static ResultSet Run(sqlite3 db, string sql, Func<string, object> bind)
        {
            int rc = raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt st);
            // Any statement SQLite cannot prepare is reported as error 102, SQL Server's syntax
            // error number. This includes one that names a missing table, for which SQL Server
            // gives 208.
            if (rc != raw.SQLITE_OK) throw new SqlError(102, raw.sqlite3_errmsg(db).utf8_to_string() + " [SQLite: " + sql + "]", 15);
            try
            {
                if (st == null || st.IsInvalid) return new ResultSet { Names = new string[0], Types = new SqlType[0], Origins = new (string, string, string)[0] };
                int np = raw.sqlite3_bind_parameter_count(st);
                for (int i = 1; i <= np; i++)
                {
                    string n = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                    object v = bind?.Invoke(n);
                    switch (v)
                    {
                        case null: raw.sqlite3_bind_null(st, i); break;
                        case long l: raw.sqlite3_bind_int64(st, i, l); break;
                        case int x: raw.sqlite3_bind_int64(st, i, x); break;
                        case double d: raw.sqlite3_bind_double(st, i, d); break;
                        case byte[] b: raw.sqlite3_bind_blob(st, i, b); break;
                        default: raw.sqlite3_bind_text(st, i, Convert.ToString(SqlType.ToStorage(v), System.Globalization.CultureInfo.InvariantCulture)); break;
                    }
                }
                int nc = raw.sqlite3_column_count(st);
                var rs = new ResultSet { Names = new string[nc], Types = new SqlType[nc], Origins = new (string, string, string)[nc] };
                for (int i = 0; i < nc; i++)
                {
                    rs.Names[i] = raw.sqlite3_column_name(st, i).utf8_to_string();
                    rs.Origins[i] = (raw.sqlite3_column_database_name(st, i).utf8_to_string(), raw.sqlite3_column_table_name(st, i).utf8_to_string(), raw.sqlite3_column_origin_name(st, i).utf8_to_string());
                }
                while (true)
                {
                    rc = raw.sqlite3_step(st);
                    if (rc == raw.SQLITE_DONE) break;
                    // Every SQLite constraint failure becomes error 2627, SQL Server's number for
                    // a unique key violation. SQL Server reports a NULL in a NOT NULL column as
                    // 515 and a foreign key or check failure as 547.
                    if (rc != raw.SQLITE_ROW) throw new SqlError(rc == raw.SQLITE_CONSTRAINT ? 2627 : 50000, raw.sqlite3_errmsg(db).utf8_to_string());
                    var row = new object[nc];
                    for (int i = 0; i < nc; i++)
                    {
                        switch (raw.sqlite3_column_type(st, i))
                        {
                            case raw.SQLITE_INTEGER: row[i] = raw.sqlite3_column_int64(st, i); break;
                            case raw.SQLITE_FLOAT: row[i] = raw.sqlite3_column_double(st, i); break;
                            case raw.SQLITE_TEXT: row[i] = raw.sqlite3_column_text(st, i).utf8_to_string(); break;
                            case raw.SQLITE_BLOB: row[i] = raw.sqlite3_column_blob(st, i).ToArray(); break;
                            default: row[i] = null; break;
                        }
                    }
                    rs.Rows.Add(row);
                }
                rs.Changes = raw.sqlite3_changes(db);
                return rs;
            }
            finally { st?.Dispose(); }
        }
    }
}
