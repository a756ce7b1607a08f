// SQL Server stand-in (a replacement for the SQL Server that can't run here):
// one client session on a catalog: runs T-SQL batches, procedures and functions statement by statement on SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public sealed partial class Session : IDisposable
    {
        public sealed class Var { public SqlType Type; public object Value; }
        public sealed class Arg { public string Name; public object Value; public SqlType Type; public bool Output; }
        sealed class Frame
        {
            public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, TableInfo> TableVars = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, Cursor> Cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
            public bool InProc, Silent; public object ReturnValue;
        }
        sealed class Cursor { public SelectStatement Query; public List<object[]> Rows; public int Pos; }
        enum Flow { Next, Break, Continue, Return }

        public readonly Catalog Cat;
        readonly SqliteConnection conn;
        public TokenWriter Out;
        public readonly Dictionary<string, TableInfo> Temps = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        Frame F = new Frame();
        public int TranDepth, FetchStatus = -1;
        public object LastIdentity; public long RowCount; public Exception LastError;
        bool noCount;
        int tmpCounter, runDepth;
        static long tranIds;
        long tranId;
        readonly List<string> statementTemps = new List<string>();

        public Session(Catalog cat)
        {
            Cat = cat;
            conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = cat.Path, Pooling = false }.ToString());
            conn.Open();
            Functions.Register(conn, this);
            Exec("PRAGMA journal_mode=WAL");
            Exec("PRAGMA busy_timeout=30000");
            Exec("PRAGMA recursive_triggers=0");
        }

        public void Dispose()
        {
            try { if (TranDepth > 0) Exec("ROLLBACK"); } catch { }
            conn.Dispose();
        }

        /// <summary>Pooled connection reuse (RESETCONNECTION): temp tables go, an open transaction is rolled back.</summary>
        public void Reset(bool rollback)
        {
            if (rollback && TranDepth > 0) { Exec("ROLLBACK"); TranDepth = 0; }
            foreach (var t in Temps.Keys.ToList()) Exec($"DROP TABLE IF EXISTS temp.[{t}]");
            Temps.Clear(); F = new Frame(); noCount = false;
        }

        // ------------------------------------------------------------------ raw helpers
        public ResultSet Query(string sql, Dictionary<string, object> ps = null) =>
            Raw.Run(conn.Handle, sql, n => ps != null && ps.TryGetValue(n, out var v) ? v : null);

        public int Exec(string sql, params (string, object)[] ps)
        {
            var d = ps.ToDictionary(p => p.Item1, p => p.Item2);
            return Raw.Run(conn.Handle, sql, n => d.TryGetValue(n, out var v) ? v : null).Changes;
        }

        public string DbAlias(Catalog c) => c == Cat ? "main" : c.Name;

        public Catalog Attach(string db)
        {
            if (db == null || db.Equals(Cat.Name, StringComparison.OrdinalIgnoreCase)) return Cat;
            var c = Catalog.Get(db);
            if (attached.Add(db)) Exec($"ATTACH DATABASE @f AS [{db}]", ("@f", c.Path));
            return c;
        }

        public Catalog CatalogOf(SchemaObjectName n) => Attach(n.DatabaseIdentifier?.Value);

        public (string sql, TableInfo info) ResolveTable(SchemaObjectName n)
        {
            string bn = n.BaseIdentifier.Value, db = n.DatabaseIdentifier?.Value;
            if (bn.StartsWith("#")) return ("temp.[" + bn + "]", Temps.TryGetValue(bn, out var ti) ? ti : null);
            if (db != null && db.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) db = null;
            var c = Attach(db);
            if (n.SchemaIdentifier != null && n.SchemaIdentifier.Value.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)
                && (bn.Equals("TABLES", StringComparison.OrdinalIgnoreCase) || bn.Equals("COLUMNS", StringComparison.OrdinalIgnoreCase)))
                return InformationSchema(c, bn.Equals("COLUMNS", StringComparison.OrdinalIgnoreCase));
            TableInfo info; lock (c.Tables) c.Tables.TryGetValue(bn, out info);
            return (c == Cat ? "[" + bn + "]" : "[" + db + "].[" + bn + "]", info);
        }

        readonly HashSet<string> infoSchemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>INFORMATION_SCHEMA.TABLES or .COLUMNS of a catalog: a temporary table of this connection, built once from the catalog's table metadata.</summary>
        (string sql, TableInfo info) InformationSchema(Catalog c, bool columns)
        {
            static string q(string v) => v == null ? "NULL" : "'" + v.Replace("'", "''") + "'";
            var names = new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME" }.Concat(columns ? new[] { "COLUMN_NAME", "ORDINAL_POSITION", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH" } : new[] { "TABLE_TYPE" }).ToArray();
            var rows = new List<string>();
            lock (c.Tables)
                foreach (var t in c.Tables.Values)
                {
                    string head = q(c.Name) + ",'dbo'," + q(t.Name);
                    // Every row gets TABLE_TYPE 'BASE TABLE' and schema 'dbo', including views
                    // recorded in the catalog's tables, whereas SQL Server reports views as VIEW
                    // and shows each table's real schema.
                    if (!columns) rows.Add("(" + head + ",'BASE TABLE')");
                    else for (int i = 0; i < t.Columns.Count; i++)
                        {
                            var ty = t.Columns[i].Type; string tn = ty.ToString(); int p = tn.IndexOf('(');
                            rows.Add("(" + head + "," + q(t.Columns[i].Name) + "," + (i + 1) + "," + q(p < 0 ? tn : tn.Substring(0, p)) + "," + (ty.IsString ? ty.Length.ToString() : "NULL") + ")");
                        }
                }
            var info = new TableInfo { Name = columns ? "COLUMNS" : "TABLES" };
            foreach (var nm in names) info.Columns.Add(new ColumnInfo { Name = nm, Type = nm == "ORDINAL_POSITION" || nm == "CHARACTER_MAXIMUM_LENGTH" ? SqlType.Int : SqlType.NVarChar4000 });
            string cols = string.Join(", ", names.Select((nm, i) => "[" + nm + "]" + (info.Columns[i].Type.IsString ? " TEXT COLLATE NOCASE" : " INTEGER")));
            string temp = "temp.[__information_schema_" + info.Name + "_" + c.Name + "]";
            // The temporary table is filled only on its first use in a connection, so tables
            // created or altered later in the session are missing from it; SQL Server's
            // INFORMATION_SCHEMA views always show the current state.
            if (infoSchemas.Add(temp))
            {
                // names compare as SQL Server's default collation does: without case
                Exec("CREATE TEMP TABLE IF NOT EXISTS " + temp.Substring(5) + " (" + cols + ")");
                if (rows.Count > 0) Exec("INSERT INTO " + temp + " VALUES " + string.Join(",", rows));
            }
            return (temp, info);
        }

        public SqlType ColumnType(string table, string col)
        {
            TableInfo t = Temps.TryGetValue(table, out var tt) ? tt : Cat.Tables.TryGetValue(table, out var ct) ? ct : null;
            return t?.Col(col)?.Type ?? SqlType.Unknown;
        }

        public bool ObjectExists(string name)
        {
            var parts = name.Replace("[", "").Replace("]", "").Split('.');
            string bn = parts.Last();
            if (bn.StartsWith("#")) return Temps.ContainsKey(bn);
            var c = parts.Length >= 3 && parts[0].Length > 0 && !parts[0].Equals("tempdb", StringComparison.OrdinalIgnoreCase) ? Attach(parts[0]) : Cat;
            return c.Tables.ContainsKey(bn) || c.Modules.ContainsKey(bn) || c.Sequences.ContainsKey(bn)
                || Query("SELECT 1 FROM " + (c == Cat ? "main" : "[" + c.Name + "]") + ".sqlite_master WHERE name = @n COLLATE NOCASE", new Dictionary<string, object> { ["@n"] = bn }).Rows.Count > 0;
        }

        // ------------------------------------------------------------------ variables
        public Var GetVar(string name)
        {
            if (F.Vars.TryGetValue(name, out var v)) return v;
            throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
        }

        public TableInfo TableVar(string name) =>
            F.TableVars.TryGetValue(name, out var t) ? t : throw new SqlError(1087, $"Must declare the table variable \"{name}\".", 15);

        /// <summary>A value converted to a declared type, in its SQLite form.</summary>
        public static object Coerce(object v, SqlType t)
        {
            if (v == null || t == null || t.IsUnknown) return v;
            var clr = SqlType.FromStorage(v, t);
            if (clr is string s && t.Length > 0 && s.Length > t.Length) clr = s.Substring(0, t.Length);
            return SqlType.ToStorage(clr);
        }

        void SetVar(string name, object value)
        {
            var v = GetVar(name);
            v.Value = Coerce(value, v.Type);
        }

        // ------------------------------------------------------------------ parsing
        public static TSqlScript Parse(string sql)
        {
            var parser = new TSql160Parser(false);
            var frag = parser.Parse(new StringReader(sql), out IList<ParseError> errors);
            if (errors.Count > 0) throw new SqlError(102, $"Incorrect syntax near line {errors[0].Line}: {errors[0].Message}", 15);
            return (TSqlScript)frag;
        }

        public List<(string Name, SqlType Type, bool Output)> ParseParamDecl(string decl)
        {
            var list = new List<(string, SqlType, bool)>();
            if (string.IsNullOrWhiteSpace(decl)) return list;
            var proc = (CreateProcedureStatement)Parse("CREATE PROCEDURE __p " + decl + " AS RETURN").Batches[0].Statements[0];
            foreach (var p in proc.Parameters) list.Add((p.VariableName.Value, SqlType.FromRef(p.DataType), p.Modifier == ParameterModifier.Output));
            return list;
        }

        // ------------------------------------------------------------------ batches
        /// <summary>Runs a batch; errors go to Out as ERROR tokens. Returns false on error.</summary>
        public bool RunBatch(string sql, Dictionary<string, Var> args, bool inProc, out int status)
        {
            status = 0;
            var saved = F;
            F = new Frame { InProc = inProc };
            if (args != null) foreach (var a in args) F.Vars[a.Key] = a.Value;
            try
            {
                foreach (var batch in Parse(sql).Batches)
                    foreach (var st in batch.Statements)
                        if (Run(st) == Flow.Return) return true;
                return true;
            }
            catch (Exception e) { WriteError(e); return false; }
            finally { DropFrameTables(F); F = saved; }
        }

        /// <summary>Loads a schema script: every GO batch runs; errors are printed and counted.</summary>
        public int LoadScript(string text, string file)
        {
            var parser = new TSql160Parser(false);
            var frag = (TSqlScript)parser.Parse(new StringReader(text), out IList<ParseError> errors);
            foreach (var e in errors) Console.Error.WriteLine($"standin: {file}:{e.Line}: {e.Message}");
            int n = errors.Count;
            foreach (var batch in frag.Batches)
            {
                F = new Frame { Silent = true };
                foreach (var st in batch.Statements)
                {
                    try { Run(st, text); }
                    catch (Exception e) { n++; Console.Error.WriteLine($"standin: {file}:{st.StartLine}: {e.Message}"); }
                }
            }
            F = new Frame();
            return n;
        }

        public void WriteError(Exception e)
        {
            LastError = e;
            if (Out == null) return;
            var se = e as SqlError;
            string msg = e is NotSupportedException ? e.Message : e.Message;
            if (!(e is SqlError) && !(e is NotSupportedException)) Console.Error.WriteLine("standin: " + e);
            Out.Error(se?.Number ?? 50000, msg, se?.Class ?? 16);
        }

        void Done(int count, ushort cmd)
        {
            RowCount = count;
            if (Out == null || F.Silent) return;
            Out.Done((ushort)(0x01 | (noCount ? 0 : 0x10)), cmd, count, F.InProc ? (byte)0xFF : (byte)0xFD);
        }

        void Emit(ResultSet rs)
        {
            RowCount = rs.Rows.Count;
            if (capture != null) capture.Add(rs);
            else if (Out != null && !F.Silent) Out.Result(rs, F.InProc);
        }

        void DropFrameTables(Frame f)
        {
            foreach (var t in f.TableVars.Values) { try { Exec($"DROP TABLE IF EXISTS temp.[{t.Name}]"); } catch { } Temps.Remove(t.Name); }
        }

        // ------------------------------------------------------------------ evaluation
        /// <summary>Runs a translated query and gives its rows the SQL Server types they have.</summary>
        ResultSet RunQuery(Translator tr, string sql, List<Col> cols)
        {
            var rs = Raw.Run(conn.Handle, sql, n => tr.Params.TryGetValue(n, out var v) ? v : null);
            for (int i = 0; i < rs.Names.Length; i++)
            {
                SqlType t = cols != null && cols.Count == rs.Names.Length ? cols[i].Type : SqlType.Unknown;
                var o = rs.Origins[i];
                if (o.table != null && o.col != null)
                {
                    var c = o.db == "main" ? Cat : o.db == "temp" ? null : Catalog.Get(o.db);
                    var ti = c == null ? (Temps.TryGetValue(o.table, out var tt) ? tt : null) : c.Tables.TryGetValue(o.table, out var ct) ? ct : null;
                    var ot = ti?.Col(o.col)?.Type;
                    if (ot != null && (t.IsUnknown || cols == null || cols.Count != rs.Names.Length || cols[i].Type == ot || !(cols[i].Type.IsNumeric || cols[i].Type.IsDate))) t = ot;
                }
                // A column whose type can't be traced to a declared type or table column is typed
                // from its values, and an all-null column is reported as int; SQL Server gives
                // each result column its declared type.
                if (t.IsUnknown)
                {
                    var first = rs.Rows.Select(r => r[i]).FirstOrDefault(v => v != null);
                    t = first == null ? SqlType.Int : SqlType.OfValue(first);
                    if (t.Kind == TK.Int && rs.Rows.Any(r => r[i] is double)) t = SqlType.Float;
                    if (t.Kind == TK.Int && rs.Rows.Any(r => r[i] is long l && (l > int.MaxValue || l < int.MinValue))) t = SqlType.BigInt;
                }
                rs.Types[i] = t;
                if (rs.Names[i].StartsWith("__c")) rs.Names[i] = "";
            }
            Cat.FlushSequences(this);
            return rs;
        }

        public object Eval(ScalarExpression e, out SqlType t)
        {
            switch (e)
            {
                case VariableReference v: { var var = GetVar(v.Name); t = var.Type; return var.Value; }
                case NullLiteral _: t = SqlType.Unknown; return null;
                case IntegerLiteral i when long.TryParse(i.Value, out var l): t = SqlType.Int; return l;
                case StringLiteral s: t = SqlType.NVarChar4000; return s.Value;
            }
            var tr = new Translator(this);
            string sql = tr.Expr(e, new Scope(null), out t);
            var rs = RunQuery(tr, "SELECT " + sql, null);
            return rs.Rows.Count > 0 ? rs.Rows[0][0] : null;
        }

        bool Test(BooleanExpression b)
        {
            var tr = new Translator(this);
            var rs = RunQuery(tr, "SELECT CASE WHEN " + tr.Bool(b, new Scope(null)) + " THEN 1 ELSE 0 END", null);
            return rs.Rows.Count > 0 && Convert.ToInt64(rs.Rows[0][0]) == 1;
        }

        // ------------------------------------------------------------------ statements
        Flow RunList(IEnumerable<TSqlStatement> list)
        {
            foreach (var s in list) { var f = Run(s); if (f != Flow.Next) return f; }
            return Flow.Next;
        }

        Flow Run(TSqlStatement st, string scriptText = null)
        {
            runDepth++;
            try { return RunOne(st, scriptText); }
            finally
            {
                if (--runDepth == 0)
                foreach (var t in statementTemps) { try { Exec($"DROP TABLE IF EXISTS temp.[{t}]"); } catch { } Temps.Remove(t); }
                if (runDepth == 0) statementTemps.Clear();
            }
        }

        Flow RunOne(TSqlStatement st, string scriptText)
        {
            switch (st)
            {
                case SelectStatement s: Select(s); return Flow.Next;
                case InsertStatement i: Insert(i); return Flow.Next;
                case UpdateStatement u: Update(u); return Flow.Next;
                case DeleteStatement d: Delete(d); return Flow.Next;
                case DeclareVariableStatement dv:
                    foreach (var d in dv.Declarations)
                    {
                        var t = SqlType.FromRef(d.DataType);
                        F.Vars[d.VariableName.Value] = new Var { Type = t, Value = d.Value != null ? Coerce(Eval(d.Value, out _), t) : null };
                    }
                    return Flow.Next;
                case DeclareTableVariableStatement dt:
                {
                    var name = "@" + dt.Body.VariableName.Value.TrimStart('@') + "_" + (++tmpCounter);
                    var info = CreateTable(name, dt.Body.Definition, true);
                    F.TableVars[dt.Body.VariableName.Value] = info;
                    return Flow.Next;
                }
                case SetVariableStatement sv:
                {
                    var v = GetVar(sv.Variable.Name);
                    object val = Eval(sv.Expression, out var et);
                    if (sv.AssignmentKind != AssignmentKind.Equals)
                        val = Functions.Arith(sv.AssignmentKind, v.Value, val, v.Type.IsString || et.IsString && v.Type.IsUnknown);
                    SetVar(sv.Variable.Name, val);
                    return Flow.Next;
                }
                case IfStatement ifs:
                    if (Test(ifs.Predicate)) return Run(ifs.ThenStatement, scriptText);
                    return ifs.ElseStatement != null ? Run(ifs.ElseStatement, scriptText) : Flow.Next;
                case WhileStatement w:
                    while (Test(w.Predicate))
                    {
                        var f = Run(w.Statement);
                        if (f == Flow.Break) break;
                        if (f == Flow.Return) return f;
                    }
                    return Flow.Next;
                case BeginEndBlockStatement be: return RunList(be.StatementList.Statements);
                case BreakStatement _: return Flow.Break;
                case ContinueStatement _: return Flow.Continue;
                case ReturnStatement r:
                    F.ReturnValue = r.Expression != null ? Eval(r.Expression, out _) : null;
                    return Flow.Return;
                case TryCatchStatement tc:
                {
                    string sp = "try" + (++tmpCounter);
                    try { return RunList(tc.TryStatements.Statements); }
                    catch (Exception e) when (!(e is NotSupportedException))
                    {
                        LastError = e;
                        return RunList(tc.CatchStatements.Statements);
                    }
                }
                case ExecuteStatement ex: Execute(ex.ExecuteSpecification); return Flow.Next;
                case BeginTransactionStatement _: BeginTran(null); return Flow.Next;
                case CommitTransactionStatement _: CommitTran(); return Flow.Next;
                case RollbackTransactionStatement rb: RollbackTran(rb.Name?.Value?.ToString() ?? rb.Name?.Identifier?.Value); return Flow.Next;
                case SaveTransactionStatement sv: SaveTran(sv.Name?.Identifier?.Value ?? sv.Name?.Value?.ToString()); return Flow.Next;
                case PredicateSetStatement ps:
                    if ((ps.Options & SetOptions.NoCount) != 0) noCount = ps.IsOn;
                    return Flow.Next;
                // PRINT sends nothing to the client here, while SQL Server returns the text as an
                // informational message.
                case PrintStatement _: return Flow.Next;
                case RaiseErrorStatement re:
                {
                    string msg = Convert.ToString(Eval(re.FirstParameter, out _));
                    var args = re.OptionalParameters.Select(p => Eval(p, out _)).ToList();
                    msg = Functions.FormatMessage(msg, args);
                    int sev = Convert.ToInt32(Eval(re.SecondParameter, out _));
                    // RAISERROR with severity 10 or lower produces no message at all, and higher
                    // severities are capped at 16; SQL Server sends low severities as
                    // informational messages and keeps severities above 16.
                    if (sev > 10) throw new SqlError(50000, msg, (byte)Math.Min(sev, 16));
                    return Flow.Next;
                }
                case ThrowStatement th:
                    if (th.ErrorNumber == null) throw LastError ?? new SqlError(50000, "THROW");
                    throw new SqlError(Convert.ToInt32(Eval(th.ErrorNumber, out _)), Convert.ToString(Eval(th.Message, out _)));
                case CreateTableStatement ct:
                {
                    string n = ct.SchemaObjectName.BaseIdentifier.Value;
                    CreateTable(n, ct.Definition, n.StartsWith("#"));
                    return Flow.Next;
                }
                case DropTableStatement dt:
                    foreach (var o in dt.Objects)
                    {
                        var (sql, info) = ResolveTable(o);
                        if (!dt.IsIfExists && info == null && !ObjectExists(o.BaseIdentifier.Value)) throw new SqlError(3701, $"Cannot drop the table '{o.BaseIdentifier.Value}', because it does not exist or you do not have permission.");
                        Exec("DROP TABLE IF EXISTS " + sql);
                        if (o.BaseIdentifier.Value.StartsWith("#")) Temps.Remove(o.BaseIdentifier.Value); else CatalogOf(o).DropTable(this, o.BaseIdentifier.Value);
                    }
                    return Flow.Next;
                case TruncateTableStatement tt:
                {
                    var (sql, _) = ResolveTable(tt.TableName);
                    Exec("DELETE FROM " + sql);
                    try { Exec("DELETE FROM sqlite_sequence WHERE name = @n", ("@n", tt.TableName.BaseIdentifier.Value)); } catch { }
                    return Flow.Next;
                }
                case AlterTableAddTableElementStatement at:
                {
                    var (sql, info) = ResolveTable(at.SchemaObjectName);
                    foreach (var cd in at.Definition.ColumnDefinitions)
                    {
                        var ci = new ColumnInfo { Name = cd.ColumnIdentifier.Value, Type = cd.DataType != null ? SqlType.FromRef(cd.DataType) : SqlType.Unknown };
                        Exec("ALTER TABLE " + sql + " ADD COLUMN " + ColumnSql(cd, ci, info, false));
                        if (info != null) { info.Columns.Add(ci); SaveInfo(at.SchemaObjectName, info); }
                    }
                    return Flow.Next;
                }
                case AlterTableAlterColumnStatement ac:
                {
                    var (_, info) = ResolveTable(ac.SchemaObjectName);
                    var c = info?.Col(ac.ColumnIdentifier.Value);
                    // Only the recorded column type changes: the stored values are not converted
                    // and nullability is not applied, unlike SQL Server, which converts existing
                    // data and enforces the new definition.
                    if (c != null && ac.DataType != null) { c.Type = SqlType.FromRef(ac.DataType); SaveInfo(ac.SchemaObjectName, info); }
                    return Flow.Next;
                }
                case AlterTableDropTableElementStatement ad:
                {
                    var (sql, info) = ResolveTable(ad.SchemaObjectName);
                    foreach (var el in ad.AlterTableDropTableElements.Where(x => x.TableElementType == TableElementType.Column))
                    {
                        Exec("ALTER TABLE " + sql + " DROP COLUMN [" + el.Name.Value + "]");
                        info?.Columns.RemoveAll(c => c.Name.Equals(el.Name.Value, StringComparison.OrdinalIgnoreCase));
                        if (info != null) SaveInfo(ad.SchemaObjectName, info);
                    }
                    return Flow.Next;
                }
                case CreateIndexStatement ci:
                {
                    var (sql, _) = ResolveTable(ci.OnName);
                    string idx = ci.Name.Value + "_" + ci.OnName.BaseIdentifier.Value;
                    string prefix = sql.StartsWith("temp.") ? "temp." : sql.Contains("].[") ? sql.Substring(0, sql.IndexOf("].[") + 2) : "";
                    Exec($"CREATE {(ci.Unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS {prefix}[{idx}] ON [{ci.OnName.BaseIdentifier.Value}] ("
                        + string.Join(", ", ci.Columns.Select(c => "[" + c.Column.MultiPartIdentifier.Identifiers.Last().Value + "]" + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))) + ")");
                    return Flow.Next;
                }
                case CreateSequenceStatement cs:
                {
                    var q = new SequenceInfo { Name = cs.Name.BaseIdentifier.Value, Type = SqlType.BigInt, Increment = 1, Current = 0 };
                    long? start = null;
                    foreach (var o in cs.SequenceOptions)
                    {
                        if (o is DataTypeSequenceOption d) q.Type = SqlType.FromRef(d.DataType);
                        else if (o is ScalarExpressionSequenceOption so && so.OptionValue != null)
                        {
                            long v = Convert.ToInt64(Eval(so.OptionValue, out _));
                            if (so.OptionKind == SequenceOptionKind.Start) start = v;
                            else if (so.OptionKind == SequenceOptionKind.Increment) q.Increment = v;
                            else if (so.OptionKind == SequenceOptionKind.MinValue && start == null) start = v;
                        }
                    }
                    // Without START or MINVALUE the first value is 1, whereas SQL Server starts an
                    // ascending sequence at its minimum value, which by default is the smallest
                    // value of the type. MAXVALUE and CYCLE are ignored.
                    q.Current = (start ?? 1) - q.Increment;
                    CatalogOf(cs.Name).SaveSequence(this, q);
                    return Flow.Next;
                }
                case AlterSequenceStatement als:
                {
                    var c = CatalogOf(als.Name);
                    SequenceInfo q;
                    lock (c.Sequences) if (!c.Sequences.TryGetValue(als.Name.BaseIdentifier.Value, out q)) throw new SqlError(208, $"Invalid object name '{als.Name.BaseIdentifier.Value}'.");
                    foreach (var o in als.SequenceOptions.OfType<ScalarExpressionSequenceOption>().Where(o => o.OptionValue != null))
                        if (o.OptionKind == SequenceOptionKind.Restart) q.Current = Convert.ToInt64(Eval(o.OptionValue, out _)) - q.Increment;
                        else if (o.OptionKind == SequenceOptionKind.Increment) q.Increment = Convert.ToInt64(Eval(o.OptionValue, out _));
                    c.SaveSequence(this, q);
                    return Flow.Next;
                }
                case DropSequenceStatement ds:
                    foreach (var o in ds.Objects) { var c = CatalogOf(o); lock (c.Sequences) c.Sequences.Remove(o.BaseIdentifier.Value); Exec("DELETE FROM main.__standin_meta WHERE kind='sequence' AND name=@n", ("@n", o.BaseIdentifier.Value)); }
                    return Flow.Next;
                case ProcedureStatementBody pb when pb is CreateProcedureStatement || pb is AlterProcedureStatement || pb is CreateOrAlterProcedureStatement:
                    SaveModule(((ProcedureStatementBody)st).ProcedureReference.Name, st, scriptText);
                    return Flow.Next;
                case FunctionStatementBody fb:
                    SaveModule(fb.Name, st, scriptText);
                    return Flow.Next;
                case DropProcedureStatement dp: foreach (var o in dp.Objects) CatalogOf(o).DropModule(this, o.BaseIdentifier.Value); return Flow.Next;
                case DropFunctionStatement df: foreach (var o in df.Objects) CatalogOf(o).DropModule(this, o.BaseIdentifier.Value); return Flow.Next;
                case ViewStatementBody vb:
                {
                    var tr = new Translator(this);
                    string q = tr.Query(vb.SelectStatement.QueryExpression, new Scope(null), out var cols);
                    if (tr.Params.Count > 0) throw new SqlError(50000, "views with parameters are not supported");
                    string vn = vb.SchemaObjectName.BaseIdentifier.Value;
                    if (!(vb is CreateViewStatement)) Exec($"DROP VIEW IF EXISTS [{vn}]");
                    Exec($"CREATE VIEW [{vn}] AS {tr.Ctes_(vb.SelectStatement.WithCtesAndXmlNamespaces, null)}{q}");
                    Cat.SaveTable(this, new TableInfo { Name = vn, Columns = cols.Select(c => new ColumnInfo { Name = c.Name, Type = c.Type }).ToList() });
                    return Flow.Next;
                }
                case DropViewStatement dw: foreach (var o in dw.Objects) { Exec($"DROP VIEW IF EXISTS [{o.BaseIdentifier.Value}]"); Cat.DropTable(this, o.BaseIdentifier.Value); } return Flow.Next;
                case DeclareCursorStatement dc:
                    F.Cursors[dc.Name.Value] = new Cursor { Query = dc.CursorDefinition.Select };
                    return Flow.Next;
                case OpenCursorStatement oc:
                {
                    var c = F.Cursors[oc.Cursor.Name.Value];
                    var tr = new Translator(this);
                    string q = tr.Ctes_(c.Query.WithCtesAndXmlNamespaces, null) + tr.Query(c.Query.QueryExpression, new Scope(null), out var cols);
                    c.Rows = RunQuery(tr, q, cols).Rows; c.Pos = 0;
                    return Flow.Next;
                }
                case FetchCursorStatement fc:
                {
                    var c = F.Cursors[fc.Cursor.Name.Value];
                    if (c.Rows == null || c.Pos >= c.Rows.Count) { FetchStatus = -1; return Flow.Next; }
                    // Every FETCH reads the next row whatever orientation it names, so FETCH
                    // PRIOR, FIRST, LAST, ABSOLUTE and RELATIVE behave like FETCH NEXT, unlike SQL
                    // Server's scrollable cursors.
                    var row = c.Rows[c.Pos++];
                    for (int i = 0; i < fc.IntoVariables.Count && i < row.Length; i++) SetVar(fc.IntoVariables[i].Name, row[i]);
                    FetchStatus = 0;
                    return Flow.Next;
                }
                // CLOSE keeps the rows and the position, so a FETCH after CLOSE still returns
                // rows; in SQL Server that FETCH fails until the cursor is opened again.
                case CloseCursorStatement _: return Flow.Next;
                case DeallocateCursorStatement dd: F.Cursors.Remove(dd.Cursor.Name.Value); return Flow.Next;
                // These statements are accepted and do nothing: USE keeps the same catalog, SET
                // ROWCOUNT limits no rows, CREATE TRIGGER creates no trigger, and DROP INDEX
                // leaves the index in place, unlike SQL Server.
                case UseStatement _: case SetCommandStatement _: case SetIdentityInsertStatement _: case SetTransactionIsolationLevelStatement _:
                case SetOnOffStatement _: case SetRowCountStatement _: case SetErrorLevelStatement _: case SetTextSizeStatement _:
                case CreateSchemaStatement _: case AlterTableConstraintModificationStatement _: case CreateStatisticsStatement _: case UpdateStatisticsStatement _:
                case GrantStatement _: case DenyStatement _: case RevokeStatement _: case CreateTypeStatement _: case DropIndexStatement _: case AlterIndexStatement _:
                case CheckpointStatement _: case DbccStatement _: case WaitForStatement _: case CreateTriggerStatement _: case EnableDisableTriggerStatement _: case AlterTableSetStatement _:
                    return Flow.Next;
                default: throw new NotSupportedException($"The stand-in does not support {st.GetType().Name} (line {st.StartLine}).");
            }
        }

        void SaveInfo(SchemaObjectName n, TableInfo info)
        {
            if (info.Name.StartsWith("#") || info.Name.StartsWith("@")) Temps[info.Name] = info; else CatalogOf(n).SaveTable(this, info);
        }

        void SaveModule(SchemaObjectName name, TSqlStatement st, string scriptText)
        {
            string text = scriptText != null ? scriptText.Substring(st.StartOffset, st.FragmentLength) : string.Concat(st.ScriptTokenStream.Skip(st.FirstTokenIndex).Take(st.LastTokenIndex - st.FirstTokenIndex + 1).Select(t => t.Text));
            CatalogOf(name).SaveModule(this, name.BaseIdentifier.Value, text);
        }

        public TSqlStatement FindModule(string db, string name)
        {
            var c = db == null ? Cat : Attach(db);
            lock (c.Modules)
            {
                if (c.ParsedModules.TryGetValue(name, out var p)) return (TSqlStatement)p;
                if (!c.Modules.TryGetValue(name, out var text)) return null;
                var st = Parse(text).Batches[0].Statements[0];
                c.ParsedModules[name] = st;
                return st;
            }
        }
    }
}
