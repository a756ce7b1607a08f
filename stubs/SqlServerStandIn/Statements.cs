// SQL Server stand-in (a replacement for the SQL Server that can't run here):
// tables, SELECT/INSERT/UPDATE/DELETE, EXEC, transactions, procedures and functions of a session.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public sealed partial class Session
    {
        // ------------------------------------------------------------------ tables
        string ColumnSql(ColumnDefinition cd, ColumnInfo ci, TableInfo table, bool rowid)
        {
            var tr = new Translator(this);
            var sc = new Scope(null);
            if (table != null) sc.Sources.Add(new Source { Alias = table.Name, Cols = table.Columns.Select(c => new Col(c.Name, c.Type)).ToList() });
            if (cd.ComputedColumnExpression != null)
            {
                string e = tr.Expr(cd.ComputedColumnExpression, sc, out var t);
                if (ci.Type.IsUnknown) ci.Type = t.IsUnknown ? SqlType.NVarCharMax : t;
                return $"[{ci.Name}] GENERATED ALWAYS AS ({e}) VIRTUAL";
            }
            string sql = $"[{ci.Name}] " + (rowid ? "INTEGER PRIMARY KEY AUTOINCREMENT" : ci.Type.Affinity);
            foreach (var c in cd.Constraints)
            {
                if (c is NullableConstraintDefinition n && !n.Nullable) sql += " NOT NULL";
                else if (c is UniqueConstraintDefinition u && !rowid) sql += u.IsPrimaryKey ? (table == null ? " UNIQUE" : " PRIMARY KEY") : " UNIQUE";
            }
            if (cd.DefaultConstraint != null)
            {
                string e = tr.Expr(cd.DefaultConstraint.Expression, sc, out var dt);
                if (tr.Params.Count == 0) sql += " DEFAULT (" + tr.Coerce(e, dt, ci.Type) + ")";
            }
            if (ci.Type.IsString || ci.Type.Kind == TK.UniqueIdentifier) sql += " COLLATE NOCASE";
            return sql;
        }

        TableInfo CreateTable(string name, TableDefinition def, bool temp)
        {
            var info = new TableInfo { Name = name };
            foreach (var cd in def.ColumnDefinitions)
                info.Columns.Add(new ColumnInfo { Name = cd.ColumnIdentifier.Value, Type = cd.DataType != null ? SqlType.FromRef(cd.DataType) : SqlType.Unknown, Identity = cd.IdentityOptions != null, Computed = cd.ComputedColumnExpression != null });
            var ident = def.ColumnDefinitions.FirstOrDefault(c => c.IdentityOptions != null);
            var parts = new List<string>();
            foreach (var cd in def.ColumnDefinitions)
            {
                var ci = info.Col(cd.ColumnIdentifier.Value);
                parts.Add(ColumnSql(cd, ci, info, cd == ident));
            }
            foreach (var tc in def.TableConstraints)
                if (tc is UniqueConstraintDefinition u)
                {
                    var cols = u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value).ToList();
                    if (ident != null && cols.Count == 1 && cols[0].Equals(ident.ColumnIdentifier.Value, StringComparison.OrdinalIgnoreCase)) continue;
                    parts.Add((u.IsPrimaryKey && ident == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(c => "[" + c + "]")) + ")");
                }
            string full = temp ? "temp.[" + name + "]" : "[" + name + "]";
            // An existing temp table with the same name is silently dropped and replaced. SQL
            // Server instead raises error 2714 when the object already exists in the same scope.
            if (temp) Exec("DROP TABLE IF EXISTS " + full);
            Exec($"CREATE {(temp ? "TEMP " : "")}TABLE {full} ({string.Join(", ", parts)})");
            if (ident != null && ident.IdentityOptions.IdentitySeed != null)
            {
                // Only the seed is applied, by writing seed - 1 into sqlite_sequence. For example,
                // IDENTITY(100, 10) gives values 100, 101, 102 here, where SQL Server gives 100,
                // 110, 120, because the increment is never read.
                long seed = Convert.ToInt64(Eval(ident.IdentityOptions.IdentitySeed, out _));
                Exec($"INSERT INTO {(temp ? "temp." : "")}sqlite_sequence(name, seq) VALUES(@n, @s)", ("@n", name), ("@s", seed - 1));
            }
            if (temp) Temps[name] = info; else Cat.SaveTable(this, info);
            return info;
        }

        /// <summary>A temp table made from a result set (SELECT INTO #t, table functions).</summary>
        TableInfo TableFromResult(string name, ResultSet rs, bool temp)
        {
            var info = new TableInfo { Name = name };
            // A result column with an empty name gets a made-up name such as c2. SQL Server
            // rejects SELECT INTO when a column has no name.
            for (int i = 0; i < rs.Names.Length; i++) info.Columns.Add(new ColumnInfo { Name = rs.Names[i].Length > 0 ? rs.Names[i] : "c" + i, Type = rs.Types[i] });
            string full = temp ? "temp.[" + name + "]" : "[" + name + "]";
            Exec($"CREATE {(temp ? "TEMP " : "")}TABLE {full} ({string.Join(", ", info.Columns.Select(c => $"[{c.Name}] {c.Type.Affinity}{(c.Type.IsString ? " COLLATE NOCASE" : "")}"))})");
            if (temp) Temps[name] = info; else Cat.SaveTable(this, info);
            InsertRows(full, info.Columns.Select(c => c.Name).ToList(), rs.Rows);
            return info;
        }

        void InsertRows(string table, List<string> cols, IEnumerable<object[]> rows)
        {
            string sql = $"INSERT INTO {table} ({string.Join(", ", cols.Select(c => "[" + c + "]"))}) VALUES ({string.Join(", ", cols.Select((c, i) => "@v" + i))})";
            foreach (var r in rows) Raw.Run(conn.Handle, sql, n => r[int.Parse(n.Substring(2))]);
        }

        // ------------------------------------------------------------------ SELECT
        void Select(SelectStatement s)
        {
            var tr = new Translator(this);
            string ctes = tr.Ctes_(s.WithCtesAndXmlNamespaces, null);
            string q = tr.Query(s.QueryExpression, new Scope(null), out var cols);
            var rs = RunQuery(tr, ctes + q, cols);
            if (s.Into != null)
            {
                string n = s.Into.BaseIdentifier.Value;
                TableFromResult(n, rs, n.StartsWith("#"));
                Done(rs.Rows.Count, 0xC1);
                return;
            }
            var spec = FirstSpec(s.QueryExpression);
            if (spec != null && spec.SelectElements.Any(e => e is SelectSetVariable))
            {
                RowCount = rs.Rows.Count;
                if (rs.Rows.Count == 0) return;
                var row = rs.Rows[rs.Rows.Count - 1];
                int i = 0;
                foreach (SelectSetVariable sv in spec.SelectElements)
                {
                    var v = GetVar(sv.Variable.Name);
                    object val = row[i++];
                    if (sv.AssignmentKind != AssignmentKind.Equals) val = Functions.Arith(sv.AssignmentKind, v.Value, val, v.Type.IsString);
                    SetVar(sv.Variable.Name, val);
                }
                return;
            }
            Emit(rs);
        }

        static QuerySpecification FirstSpec(QueryExpression q) => q switch
        {
            QuerySpecification s => s, BinaryQueryExpression b => FirstSpec(b.FirstQueryExpression), QueryParenthesisExpression p => FirstSpec(p.QueryExpression), _ => null
        };

        // ------------------------------------------------------------------ INSERT / UPDATE / DELETE
        (string sql, TableInfo info, string name) Target(TableReference t)
        {
            switch (t)
            {
                case NamedTableReference n: { var (sql, info) = ResolveTable(n.SchemaObject); return (sql, info, n.SchemaObject.BaseIdentifier.Value); }
                case VariableTableReference v: { var info = TableVar(v.Variable.Name); return ("temp.[" + info.Name + "]", info, info.Name); }
                default: throw new NotSupportedException("The stand-in does not support this DML target: " + t.GetType().Name);
            }
        }

        string Returning(Translator tr, OutputClause oc, OutputIntoClause oi, string table, out List<Col> cols)
        {
            cols = new List<Col>();
            var elems = oc?.SelectColumns ?? oi?.SelectColumns;
            if (elems == null) return "";
            tr.OutputPrefixTable = table;
            var items = new List<string>();
            int i = 0;
            foreach (var el in elems)
            {
                if (el is SelectScalarExpression se)
                {
                    string e = tr.Expr(se.Expression, new Scope(null), out var t);
                    string name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers.Last().Value : "");
                    items.Add(e + " AS [" + (name.Length > 0 ? name : "__c" + i) + "]"); cols.Add(new Col(name, t));
                }
                else { items.Add("*"); var info = Temps.TryGetValue(table, out var tt) ? tt : Cat.Tables.GetValueOrDefault(table); if (info != null) cols.AddRange(info.Columns.Select(c => new Col(c.Name, c.Type))); }
                i++;
            }
            tr.OutputPrefixTable = null;
            return " RETURNING " + string.Join(", ", items);
        }

        void FinishDml(Translator tr, string sql, OutputClause oc, OutputIntoClause oi, List<Col> outCols, ushort cmd, TableInfo info)
        {
            var rs = RunQuery(tr, sql, outCols);
            int changes = oc != null || oi != null ? rs.Rows.Count : rs.Changes;
            if (cmd == 0xC3 && info?.Identity != null && changes > 0)
                LastIdentity = raw_last_insert_rowid();
            if (oi != null)
            {
                var (tsql, tinfo, _) = Target(oi.IntoTable);
                var cols = oi.IntoTableColumns.Count > 0 ? oi.IntoTableColumns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList()
                    : tinfo.Columns.Where(c => !c.Identity && !c.Computed).Select(c => c.Name).ToList();
                InsertRows(tsql, cols, rs.Rows);
                Done(changes, cmd);
            }
            else if (oc != null) Emit(rs);
            else Done(changes, cmd);
        }

        long raw_last_insert_rowid() => SQLitePCL.raw.sqlite3_last_insert_rowid(conn.Handle);

        void Insert(InsertStatement s)
        {
            var spec = s.InsertSpecification;
            var tr = new Translator(this);
            string ctes = tr.Ctes_(s.WithCtesAndXmlNamespaces, null);
            var (tsql, info, tname) = Target(spec.Target);
            var cols = spec.Columns.Count > 0 ? spec.Columns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList()
                : info?.Columns.Where(c => !c.Identity && !c.Computed).Select(c => c.Name).ToList() ?? new List<string>();
            var types = cols.Select(c => info?.Col(c)?.Type ?? SqlType.Unknown).ToList();
            string ret = Returning(tr, spec.OutputClause, spec.OutputIntoClause, tname, out var outCols);
            string body;
            switch (spec.InsertSource)
            {
                case ValuesInsertSource vs when vs.IsDefaultValues: body = " DEFAULT VALUES"; cols.Clear(); break;
                case ValuesInsertSource vs:
                {
                    var sc = new Scope(null);
                    var keep = Enumerable.Range(0, cols.Count).Where(i => !(vs.RowValues.Count == 1 && vs.RowValues[0].ColumnValues[i] is DefaultLiteral)).ToList();
                    var rows = vs.RowValues.Select(rv => "(" + string.Join(", ", keep.Select(i => { string e = tr.Expr(rv.ColumnValues[i], sc, out var t); return tr.Coerce(e, t, types[i]); })) + ")");
                    cols = keep.Select(i => cols[i]).ToList();
                    body = " VALUES " + string.Join(", ", rows);
                    break;
                }
                case SelectInsertSource ss:
                    body = " " + tr.Query(ss.Select, new Scope(null), out _, false, types);
                    break;
                case ExecuteInsertSource es:
                {
                    var rsAll = CaptureResults(() => Execute(es.Execute));
                    foreach (var r in rsAll) InsertRows(tsql, cols, r.Rows.Select(row => row.Select((v, i) => i < types.Count ? Coerce(v, types[i]) : v).ToArray()));
                    Done(rsAll.Sum(r => r.Rows.Count), 0xC3);
                    return;
                }
                default: throw new NotSupportedException("insert source " + spec.InsertSource.GetType().Name);
            }
            string sql = ctes + "INSERT INTO " + tsql + (cols.Count > 0 ? " (" + string.Join(", ", cols.Select(c => "[" + c + "]")) + ")" : "") + body + ret;
            FinishDml(tr, sql, spec.OutputClause, spec.OutputIntoClause, outCols, 0xC3, info);
        }

        List<ResultSet> CaptureResults(Action a)
        {
            var saved = Out; var list = new List<ResultSet>();
            capture = list; Out = null;
            try { a(); } finally { Out = saved; capture = null; }
            return list;
        }
        List<ResultSet> capture;

        /// <summary>The FROM entry that names the UPDATE/DELETE target, if the target is one of them.</summary>
        static string TargetAlias(string target, FromClause from)
        {
            if (from == null) return null;
            foreach (var r in from.TableReferences)
                foreach (var n in Named(r))
                    if (string.Equals(n.Alias?.Value, target, StringComparison.OrdinalIgnoreCase) || (n.Alias == null && n.SchemaObject.BaseIdentifier.Value.Equals(target, StringComparison.OrdinalIgnoreCase)))
                        return n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value;
            return null;
        }

        static NamedTableReference RealTable(string target, FromClause from) =>
            from?.TableReferences.SelectMany(Named).FirstOrDefault(n => string.Equals(n.Alias?.Value, target, StringComparison.OrdinalIgnoreCase));

        static IEnumerable<NamedTableReference> Named(TableReference r)
        {
            switch (r)
            {
                case NamedTableReference n: yield return n; break;
                case JoinTableReference j: foreach (var x in Named(j.FirstTableReference).Concat(Named(j.SecondTableReference))) yield return x; break;
                case JoinParenthesisTableReference p: foreach (var x in Named(p.Join)) yield return x; break;
            }
        }

        void Update(UpdateStatement s)
        {
            var spec = s.UpdateSpecification;
            var tr = new Translator(this);
            string ctes = tr.Ctes_(s.WithCtesAndXmlNamespaces, null);
            string targetName = (spec.Target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;
            string alias = targetName != null ? TargetAlias(targetName, spec.FromClause) : null;
            var real = alias != null ? RealTable(targetName, spec.FromClause) : null;
            var (tsql, info, tname) = real != null ? Target(real) : Target(spec.Target);
            if (alias != null && real == null) (tsql, info, tname) = Target(spec.Target);
            var sc = new Scope(null);
            string from = "";
            bool trick = spec.FromClause != null && alias != null;
            if (!trick) sc.Sources.Add(new Source { Alias = tname, Table = tname, Cols = info?.Columns.Select(c => new Col(c.Name, c.Type)).ToList() });
            tr.QualifyColumns = trick;
            if (spec.FromClause != null) from = " FROM " + string.Join(", ", spec.FromClause.TableReferences.Select(r => tr.From(r, sc)));
            var sets = new List<string>();
            foreach (var sc0 in spec.SetClauses)
            {
                if (!(sc0 is AssignmentSetClause a) || a.Column == null) throw new NotSupportedException("The stand-in does not support this SET clause.");
                string col = a.Column.MultiPartIdentifier.Identifiers.Last().Value;
                string e = tr.Expr(a.NewValue, sc, out var t);
                var ct = info?.Col(col)?.Type ?? SqlType.Unknown;
                if (a.AssignmentKind == AssignmentKind.AddEquals) e = ct.IsString ? $"([{col}] || {e})" : $"([{col}] + {e})";
                else if (a.AssignmentKind == AssignmentKind.SubtractEquals) e = $"([{col}] - {e})";
                else if (a.AssignmentKind == AssignmentKind.MultiplyEquals) e = $"([{col}] * {e})";
                else if (a.AssignmentKind == AssignmentKind.DivideEquals) e = $"([{col}] / {e})";
                sets.Add($"[{col}] = " + tr.Coerce(e, t, ct));
            }
            string where = spec.WhereClause?.SearchCondition != null ? tr.Bool(spec.WhereClause.SearchCondition, sc) : null;
            string ret = Returning(tr, spec.OutputClause, spec.OutputIntoClause, tname, out var outCols);
            string sql = trick
                ? $"{ctes}UPDATE {tsql} AS [__t] SET {string.Join(", ", sets)}{from} WHERE [__t].rowid = [{alias}].rowid{(where != null ? " AND (" + where + ")" : "")}{ret}"
                : $"{ctes}UPDATE {tsql} SET {string.Join(", ", sets)}{from}{(where != null ? " WHERE " + where : "")}{ret}";
            FinishDml(tr, sql, spec.OutputClause, spec.OutputIntoClause, outCols, 0xC5, info);
        }

        void Delete(DeleteStatement s)
        {
            var spec = s.DeleteSpecification;
            var tr = new Translator(this);
            string ctes = tr.Ctes_(s.WithCtesAndXmlNamespaces, null);
            string targetName = (spec.Target as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;
            string alias = targetName != null ? TargetAlias(targetName, spec.FromClause) : null;
            var real = alias != null ? RealTable(targetName, spec.FromClause) : null;
            var (tsql, info, tname) = real != null ? Target(real) : Target(spec.Target);
            var sc = new Scope(null);
            string sql;
            string ret = Returning(tr, spec.OutputClause, spec.OutputIntoClause, tname, out var outCols);
            if (spec.FromClause == null && spec.TopRowFilter == null)
            {
                sc.Sources.Add(new Source { Alias = tname, Table = tname, Cols = info?.Columns.Select(c => new Col(c.Name, c.Type)).ToList() });
                string where = spec.WhereClause?.SearchCondition != null ? " WHERE " + tr.Bool(spec.WhereClause.SearchCondition, sc) : "";
                sql = $"{ctes}DELETE FROM {tsql}{where}{ret}";
            }
            else
            {
                string from;
                if (spec.FromClause != null && alias != null) from = string.Join(", ", spec.FromClause.TableReferences.Select(r => tr.From(r, sc)));
                else
                {
                    from = tr.From(spec.Target, sc) + (spec.FromClause != null ? ", " + string.Join(", ", spec.FromClause.TableReferences.Select(r => tr.From(r, sc))) : "");
                    alias = sc.Sources[0].Alias;
                }
                string where = spec.WhereClause?.SearchCondition != null ? " WHERE " + tr.Bool(spec.WhereClause.SearchCondition, sc) : "";
                string top = spec.TopRowFilter != null ? " LIMIT " + tr.Expr(spec.TopRowFilter.Expression, sc, out _) : "";
                sql = $"{ctes}DELETE FROM {tsql} WHERE rowid IN (SELECT [{alias}].rowid FROM {from}{where}{top}){ret}";
            }
            FinishDml(tr, sql, spec.OutputClause, spec.OutputIntoClause, outCols, 0xC4, info);
        }

        // ------------------------------------------------------------------ transactions
        byte[] TranBytes() => BitConverter.GetBytes(tranId);

        public void BeginTran(string name)
        {
            if (TranDepth == 0)
            {
                Exec("BEGIN IMMEDIATE");
                tranId = System.Threading.Interlocked.Increment(ref tranIds);
                Out?.EnvChangeBytes(8, TranBytes(), Array.Empty<byte>());
            }
            TranDepth++;
        }

        public void CommitTran()
        {
            if (TranDepth == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--TranDepth == 0) { Exec("COMMIT"); Out?.EnvChangeBytes(9, Array.Empty<byte>(), TranBytes()); }
        }

        public void RollbackTran(string savepoint)
        {
            // A name that is not a known savepoint rolls back the whole transaction. SQL Server
            // raises error 6401 unless the name is the outermost transaction's name. BeginTran
            // keeps no names, so this check cannot be made.
            if (!string.IsNullOrEmpty(savepoint) && TranDepth > 0 && savepoints.Contains(savepoint)) { Exec($"ROLLBACK TO [{savepoint}]"); return; }
            if (TranDepth == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            Exec("ROLLBACK"); TranDepth = 0; savepoints.Clear();
            Out?.EnvChangeBytes(10, Array.Empty<byte>(), TranBytes());
        }

        readonly HashSet<string> savepoints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// With no open transaction, SAVE TRAN first begins one here. SQL Server raises error 628
        /// instead.
        /// </summary>
        public void SaveTran(string name) { if (TranDepth == 0) BeginTran(null); Exec($"SAVEPOINT [{name}]"); savepoints.Add(name); }

        // ------------------------------------------------------------------ EXEC, procedures, functions
        void Execute(ExecuteSpecification spec)
        {

            if (spec.ExecutableEntity is ExecutableStringList sl)
            {
                string sql = string.Concat(sl.Strings.Select(x => Convert.ToString(Eval(x, out _))));
                foreach (var b in Parse(sql).Batches) foreach (var st in b.Statements) if (Run(st) == Flow.Return) break;
                return;
            }
            var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
            string name = pr.ProcedureReference.ProcedureReference?.Name.BaseIdentifier.Value
                ?? Convert.ToString(GetVar(pr.ProcedureReference.ProcedureVariable.Name).Value);
            string db = pr.ProcedureReference.ProcedureReference?.Name.DatabaseIdentifier?.Value;
            var args = pr.Parameters.Select(p => new Arg
            {
                Name = p.Variable?.Name,
                Value = p.ParameterValue is ColumnReferenceExpression cr ? cr.MultiPartIdentifier.Identifiers.Last().Value : Eval(p.ParameterValue, out var t0),
                Type = p.ParameterValue is VariableReference vr ? GetVar(vr.Name).Type : SqlType.Unknown,
                Output = p.IsOutput
            }).ToList();
            object rv = CallProcedure(db, name, args, out var status);
            for (int i = 0; i < args.Count; i++)
                if (args[i].Output && pr.Parameters[i].ParameterValue is VariableReference v) SetVar(v.Name, args[i].Value);
            if (spec.Variable != null) SetVar(spec.Variable.Name, (long)status);
        }

        public bool CallFromRpc(string proc, List<Arg> args, out int status)
        {
            status = 0;
            var parts = proc.Split('.').Select(p => p.Trim('[', ']')).ToArray();
            F = new Frame { InProc = true };
            try { CallProcedure(parts.Length >= 3 ? parts[0] : null, parts.Last(), args, out status); return true; }
            catch (Exception e) { WriteError(e); return false; }
            finally { F = new Frame(); }
        }

        object CallProcedure(string db, string name, List<Arg> args, out int status)
        {
            status = 0;
            string lname = name.ToLowerInvariant();
            if (lname == "sp_executesql")
            {
                var decl = ParseParamDecl(args.Count > 1 ? Convert.ToString(args[1].Value) : null);
                var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
                foreach (var d in decl) vars[d.Name] = new Var { Type = d.Type };
                for (int i = 2; i < args.Count; i++)
                {
                    string an = args[i].Name ?? decl[i - 2].Name;
                    vars[an].Value = Coerce(args[i].Value, vars[an].Type);
                }
                RunInFrame(new Frame { InProc = true, Vars = vars }, () => { foreach (var b in Parse(Convert.ToString(args[0].Value)).Batches) foreach (var st in b.Statements) if (Run(st) == Flow.Return) return; });
                for (int i = 2; i < args.Count; i++) if (args[i].Output) args[i].Value = vars[args[i].Name ?? decl[i - 2].Name].Value;
                return null;
            }
            if (lname == "sp_rename")
            {
                var parts = Convert.ToString(args[0].Value).Replace("[", "").Replace("]", "").Split('.');
                string newName = Convert.ToString(args[1].Value);
                // Only a third argument of COLUMN is recognised. Any other value, such as INDEX,
                // falls through to a table rename, and SQL Server's other object kinds are not
                // supported.
                if (args.Count > 2 && Convert.ToString(args[2].Value).Equals("COLUMN", StringComparison.OrdinalIgnoreCase))
                {
                    string table = parts[parts.Length - 2], col = parts.Last();
                    Exec($"ALTER TABLE [{table}] RENAME COLUMN [{col}] TO [{newName}]");
                    var info = Cat.Tables[table]; info.Col(col).Name = newName; Cat.SaveTable(this, info);
                }
                else
                {
                    string table = parts.Last();
                    Exec($"ALTER TABLE [{table}] RENAME TO [{newName}]");
                    var info = Cat.Tables[table]; Cat.DropTable(this, table); info.Name = newName; Cat.SaveTable(this, info);
                }
                return null;
            }
            var p = FindModule(db, name) as ProcedureStatementBody ?? throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
            var frame = BindParameters(p.Parameters, args);
            RunInFrame(frame, () => RunList(p.StatementList.Statements));
            foreach (var (a, i) in args.Select((a, i) => (a, i)))
            {
                if (!a.Output) continue;
                var pp = a.Name != null ? p.Parameters.FirstOrDefault(x => x.VariableName.Value.Equals(a.Name, StringComparison.OrdinalIgnoreCase)) : i < p.Parameters.Count ? p.Parameters[i] : null;
                if (pp != null) { a.Value = frame.Vars[pp.VariableName.Value].Value; a.Type = frame.Vars[pp.VariableName.Value].Type; }
            }
            status = frame.ReturnValue != null ? Convert.ToInt32(frame.ReturnValue) : 0;
            return frame.ReturnValue;
        }

        Frame BindParameters(IList<ProcedureParameter> ps, List<Arg> args)
        {
            var frame = new Frame { InProc = true, Silent = F.Silent };
            for (int i = 0; i < ps.Count; i++)
            {
                var p = ps[i]; var t = SqlType.FromRef(p.DataType);
                var a = args.FirstOrDefault(x => x.Name != null && x.Name.Equals(p.VariableName.Value, StringComparison.OrdinalIgnoreCase))
                        ?? (i < args.Count && args[i].Name == null ? args[i] : null);
                // A procedure parameter with no matching argument and no default is bound as NULL.
                // SQL Server raises error 201, because the parameter was expected but not
                // supplied.
                object v = a != null && !(a.Value is string s && s == "DEFAULT" && false) ? a.Value : p.Value != null ? Eval(p.Value, out _) : null;
                frame.Vars[p.VariableName.Value] = new Var { Type = t, Value = Coerce(v, t) };
            }
            return frame;
        }

        void RunInFrame(Frame frame, Action a)
        {
            var saved = F; F = frame;
            try { a(); }
            finally { DropFrameTables(frame); F = saved; }
        }

        /// <summary>Called by SQLite (ts_udf) to evaluate a scalar user function.</summary>
        public object CallFunction(string qualified, object[] args)
        {
            var parts = qualified.Split('|');
            var fn = FindModule(parts[0].Length > 0 ? parts[0] : null, parts[1]) as FunctionStatementBody ?? throw new SqlError(4121, $"Cannot find the user-defined function '{parts[1]}'.");
            var frame = BindParameters(fn.Parameters, args.Select(v => new Arg { Value = v is DBNull ? null : v }).ToList());
            frame.Silent = true;
            var rt = ((ScalarFunctionReturnType)fn.ReturnType).DataType;
            RunInFrame(frame, () => RunList(fn.StatementList.Statements));
            return Coerce(frame.ReturnValue, SqlType.FromRef(rt));
        }

        /// <summary>Runs a table-valued function (or STRING_SPLIT) into a temp table that lives for the statement.</summary>
        public (string name, TableInfo info) MaterializeTvf(SchemaObjectName fname, List<object> args)
        {
            string tmp = "__tvf" + (++tmpCounter);
            statementTemps.Add(tmp);
            if (fname.BaseIdentifier.Value.Equals("STRING_SPLIT", StringComparison.OrdinalIgnoreCase))
            {
                var rs = new ResultSet { Names = new[] { "value" }, Types = new[] { SqlType.NVarChar4000 } };
                string s0 = Convert.ToString(args[0]), sep = Convert.ToString(args[1]);
                // The separator may be any length and splits on the whole string. SQL Server
                // accepts only a single-character separator and reports an error otherwise.
                if (args[0] != null) foreach (var x in s0.Split(sep)) rs.Rows.Add(new object[] { x });
                return (tmp, TableFromResult(tmp, rs, true));
            }
            var fn = FindModule(fname.DatabaseIdentifier?.Value, fname.BaseIdentifier.Value) as FunctionStatementBody ?? throw new SqlError(208, $"Invalid object name '{fname.BaseIdentifier.Value}'.");
            var frame = BindParameters(fn.Parameters, args.Select(v => new Arg { Value = v }).ToList());
            frame.Silent = true;
            switch (fn.ReturnType)
            {
                case SelectFunctionReturnType sel:
                {
                    ResultSet rs = null;
                    RunInFrame(frame, () =>
                    {
                        var tr = new Translator(this);
                        string q = tr.Ctes_(sel.SelectStatement.WithCtesAndXmlNamespaces, null) + tr.Query(sel.SelectStatement.QueryExpression, new Scope(null), out var cols);
                        rs = RunQuery(tr, q, cols);
                    });
                    return (tmp, TableFromResult(tmp, rs, true));
                }
                case TableValuedFunctionReturnType tv:
                {
                    var info = CreateTable(tmp, tv.DeclareTableVariableBody.Definition, true);
                    frame.TableVars[tv.DeclareTableVariableBody.VariableName.Value] = info;
                    RunInFrame(frame, () => { RunList(fn.StatementList.Statements); frame.TableVars.Clear(); });
                    Temps[tmp] = info;
                    return (tmp, info);
                }
                default: throw new NotSupportedException("function return type");
            }
        }
    }
}
