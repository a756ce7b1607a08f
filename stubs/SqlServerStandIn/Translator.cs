// SQL Server stand-in (a replacement for the SQL Server that can't run here):
// turns T-SQL queries and expressions (ScriptDom trees) into SQLite SQL, inferring SQL Server types on the way.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public sealed class Col { public string Name; public SqlType Type; public Col(string n, SqlType t) { Name = n; Type = t; } }
    public sealed class Source { public string Alias, Table; public List<Col> Cols; public QueryExpression Apply; public Scope ApplyScope; public List<List<string>> Values; }
    public sealed class Scope
    {
        public Scope Parent; public List<Source> Sources = new List<Source>();
        public Scope(Scope parent) { Parent = parent; }
    }

    public sealed class Translator
    {
        readonly Session S;
        public readonly Dictionary<string, object> Params = new Dictionary<string, object>();
        public Dictionary<string, List<Col>> Ctes = new Dictionary<string, List<Col>>(StringComparer.OrdinalIgnoreCase);
        public string OutputPrefixTable;    // while translating OUTPUT/RETURNING: INSERTED./DELETED. columns are plain
        public bool QualifyColumns;         // UPDATE ... FROM naming the target again: SQLite sees the target twice, so a bare column names its FROM entry
        public Translator(Session s) { S = s; }

        static string Id(string n) => "[" + n + "]";
        static string Q(string s) => "'" + s.Replace("'", "''") + "'";
        NotSupportedException No(TSqlFragment f) => new NotSupportedException($"The stand-in does not support {f.GetType().Name} (line {f.StartLine}).");

        public string Param(object value)
        {
            string n = "@p" + Params.Count;
            Params[n] = value;
            return n;
        }

        // ------------------------------------------------------------------ queries
        public string Ctes_(WithCtesAndXmlNamespaces w, Scope outer)
        {
            if (w == null || w.CommonTableExpressions.Count == 0) return "";
            var parts = new List<string>();
            foreach (var c in w.CommonTableExpressions)
            {
                string name = c.ExpressionName.Value;
                var names = c.Columns.Select(x => x.Value).ToList();
                Ctes[name] = names.Select(n => new Col(n, SqlType.Unknown)).ToList();
                if (names.Count == 0 && c.QueryExpression is BinaryQueryExpression rec)
                {   // a recursive CTE without a column list: its recursive part sees the anchor's columns and types
                    var before = Params.Keys.ToList();
                    Query(rec.FirstQueryExpression, outer, out var anchor);
                    foreach (var k in Params.Keys.Except(before).ToList()) Params.Remove(k);
                    Ctes[name] = anchor;
                }
                string q = Query(c.QueryExpression, outer, out var cols);
                if (names.Count > 0) for (int i = 0; i < names.Count && i < cols.Count; i++) cols[i] = new Col(names[i], cols[i].Type);
                Ctes[name] = cols;
                parts.Add(Id(name) + (names.Count > 0 ? "(" + string.Join(",", names.Select(Id)) + ")" : "") + " AS (" + q + ")");
            }
            return "WITH RECURSIVE " + string.Join(", ", parts) + " ";
        }

        public string Query(QueryExpression q, Scope outer, out List<Col> cols, bool operand = false, List<SqlType> coerce = null, int only = -1)
        {
            string sql, tail;
            switch (q)
            {
                case QuerySpecification s:
                {
                    var sc = new Scope(outer);
                    string from = s.FromClause != null ? " FROM " + string.Join(", ", s.FromClause.TableReferences.Select(r => From(r, sc))) : "";
                    cols = new List<Col>();
                    var items = new List<string>();
                    int i = 0;
                    foreach (var el in s.SelectElements)
                    {
                        switch (el)
                        {
                            case SelectScalarExpression se:
                            {
                                string e = Expr(se.Expression, sc, out var t);
                                string name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null ? cr.MultiPartIdentifier.Identifiers.Last().Value : "");
                                if (coerce != null && i < coerce.Count) { e = Coerce(e, t, coerce[i]); t = coerce[i]; }
                                items.Add(e + " AS " + Id(name.Length > 0 ? name : "__c" + i));
                                cols.Add(new Col(name, t)); i++;
                                break;
                            }
                            case SelectSetVariable sv:
                            {
                                string e = Expr(sv.Expression, sc, out var t);
                                items.Add(e + " AS " + Id("__c" + i)); cols.Add(new Col(sv.Variable.Name, t)); i++;
                                break;
                            }
                            case SelectStarExpression st:
                            {
                                string qual = st.Qualifier?.Identifiers.Last().Value;
                                items.Add(qual != null ? Id(qual) + ".*" : "*");
                                foreach (var src in sc.Sources.Where(x => qual == null || string.Equals(x.Alias, qual, StringComparison.OrdinalIgnoreCase)))
                                    if (src.Cols != null) cols.AddRange(src.Cols); else cols = null;
                                if (cols == null) cols = new List<Col>();
                                i = cols.Count;
                                break;
                            }
                            default: throw No(el);
                        }
                    }
                    var names = items.Select(x => x.LastIndexOf(" AS [") >= 0 ? x.Substring(x.LastIndexOf(" AS [") + 4) : x).ToList();
                    if (only >= 0) { items = new List<string> { items[only] }; names = new List<string> { names[only] }; }
                    // SQLite cannot see outer columns in a subquery's ORDER BY: order on computed columns one level up instead
                    bool lift = q.OrderByClause != null && outer != null && !items.Contains("*") && q.OrderByClause.OrderByElements.Any(o => RefsOuter(o.Expression, sc));
                    if (lift) items.AddRange(q.OrderByClause.OrderByElements.Select((o, k) => Expr(o.Expression, sc, out _) + " AS [__o" + k + "]"));
                    sql = "SELECT " + (s.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + string.Join(", ", items) + from;
                    if (s.WhereClause?.SearchCondition != null) sql += " WHERE " + Bool(s.WhereClause.SearchCondition, sc);
                    if (s.GroupByClause != null)
                        sql += " GROUP BY " + string.Join(", ", s.GroupByClause.GroupingSpecifications.Select(g => g is ExpressionGroupingSpecification eg ? Expr(eg.Expression, sc, out _) : throw No(g)));
                    if (s.HavingClause != null) sql += " HAVING " + Bool(s.HavingClause.SearchCondition, sc);
                    if (lift)
                    {
                        sql = "SELECT " + string.Join(", ", names) + " FROM (" + sql + ") ORDER BY " + string.Join(", ", q.OrderByClause.OrderByElements.Select((o, k) => "[__o" + k + "]" + (o.SortOrder == SortOrder.Descending ? " DESC" : "")));
                        tail = s.TopRowFilter != null && !s.TopRowFilter.Percent ? " LIMIT " + Expr(s.TopRowFilter.Expression, sc, out _) : "";
                    }
                    else tail = OrderAndLimit(q, sc, s.TopRowFilter);
                    break;
                }
                case BinaryQueryExpression b:
                {
                    string l = Query(b.FirstQueryExpression, outer, out cols, true, coerce);
                    string r = Query(b.SecondQueryExpression, outer, out var c2, true, coerce);
                    for (int i = 0; i < cols.Count && i < c2.Count; i++) cols[i] = new Col(cols[i].Name, SqlType.Higher(cols[i].Type, c2[i].Type));
                    string op = b.BinaryQueryExpressionType switch { BinaryQueryExpressionType.Union => b.All ? "UNION ALL" : "UNION", BinaryQueryExpressionType.Except => "EXCEPT", _ => "INTERSECT" };
                    sql = l + " " + op + " " + r;
                    var sc = new Scope(outer); sc.Sources.Add(new Source { Cols = cols });
                    tail = OrderAndLimit(q, sc, null);
                    break;
                }
                case QueryParenthesisExpression p:
                {
                    sql = Query(p.QueryExpression, outer, out cols, false, coerce);
                    var sc = new Scope(outer); sc.Sources.Add(new Source { Cols = cols });
                    tail = OrderAndLimit(q, sc, null);
                    if (operand || tail.Length > 0) sql = "SELECT * FROM (" + sql + ")";
                    break;
                }
                default: throw No(q);
            }
            sql += tail;
            if (operand && tail.Length > 0) sql = "SELECT * FROM (" + sql + ")";
            return sql;
        }

        sealed class ColRefs : TSqlFragmentVisitor
        {
            public List<ColumnReferenceExpression> Found = new List<ColumnReferenceExpression>();
            public override void Visit(ColumnReferenceExpression node) => Found.Add(node);
        }

        static bool RefsOuter(TSqlFragment f, Scope sc)
        {
            var v = new ColRefs(); f.Accept(v);
            return v.Found.Any(c => c.MultiPartIdentifier != null && c.MultiPartIdentifier.Identifiers.Count > 1 &&
                !sc.Sources.Any(s => string.Equals(s.Alias, c.MultiPartIdentifier.Identifiers[c.MultiPartIdentifier.Identifiers.Count - 2].Value, StringComparison.OrdinalIgnoreCase)));
        }

        string OrderAndLimit(QueryExpression q, Scope sc, TopRowFilter top)
        {
            var sb = new StringBuilder();
            if (q.OrderByClause != null)
                sb.Append(" ORDER BY " + string.Join(", ", q.OrderByClause.OrderByElements.Select(o => Expr(o.Expression, sc, out _) + (o.SortOrder == SortOrder.Descending ? " DESC" : ""))));
            // TOP with PERCENT adds no limit at all, so every row comes back, unlike SQL Server,
            // which returns that share of the rows.
            if (top != null && !top.Percent) sb.Append(" LIMIT " + Expr(top.Expression, sc, out _));
            else if (q.OffsetClause != null)
                sb.Append(" LIMIT " + (q.OffsetClause.FetchExpression != null ? Expr(q.OffsetClause.FetchExpression, sc, out _) : "-1") + " OFFSET " + Expr(q.OffsetClause.OffsetExpression, sc, out _));
            return sb.ToString();
        }

        public string From(TableReference r, Scope sc)
        {
            switch (r)
            {
                case NamedTableReference n:
                {
                    string bn = n.SchemaObject.BaseIdentifier.Value, alias = n.Alias?.Value;
                    string sql; List<Col> cols;
                    if (n.SchemaObject.SchemaIdentifier == null && Ctes.TryGetValue(bn, out var cc)) { sql = Id(bn); cols = cc; }
                    else { var (s, info) = S.ResolveTable(n.SchemaObject); sql = s; cols = info?.Columns.Select(c => new Col(c.Name, c.Type)).ToList(); }
                    sc.Sources.Add(new Source { Alias = alias ?? bn, Table = bn, Cols = cols });
                    return sql + (alias != null ? " AS " + Id(alias) : "");
                }
                case QualifiedJoin j:
                {
                    string l = From(j.FirstTableReference, sc), rr = From(j.SecondTableReference, sc);
                    string jt = j.QualifiedJoinType switch { QualifiedJoinType.LeftOuter => " LEFT JOIN ", QualifiedJoinType.RightOuter => " RIGHT JOIN ", QualifiedJoinType.FullOuter => " FULL JOIN ", _ => " INNER JOIN " };
                    return l + jt + rr + " ON " + Bool(j.SearchCondition, sc);
                }
                case UnqualifiedJoin u when u.UnqualifiedJoinType == UnqualifiedJoinType.CrossJoin:
                    return From(u.FirstTableReference, sc) + " CROSS JOIN " + From(u.SecondTableReference, sc);
                case UnqualifiedJoin u when u.SecondTableReference is QueryDerivedTable ad && u.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin:
                {
                    // APPLY: each column of the applied query becomes a correlated subquery (exact for the TOP 1 form)
                    string l = From(u.FirstTableReference, sc);
                    string q = Query(ad.QueryExpression, sc, out var cols);
                    string alias = ad.Alias.Value;
                    sc.Sources.Add(new Source { Alias = alias, Cols = cols, Apply = ad.QueryExpression, ApplyScope = sc });
                    return l + (u.UnqualifiedJoinType == UnqualifiedJoinType.CrossApply ? $" INNER JOIN (SELECT 1 AS __x) AS [{alias}] ON EXISTS ({q})" : $" LEFT JOIN (SELECT 1 AS __x) AS [{alias}] ON 1");
                }
                case UnqualifiedJoin u when u.SecondTableReference is InlineDerivedTable av:
                {
                    // APPLY (VALUES ...) a(c): one numbered row per VALUES row, each column a CASE over that number
                    string l = From(u.FirstTableReference, sc);
                    var rows = av.RowValues.Select(rv => rv.ColumnValues.Select(e => Expr(e, sc, out _)).ToList()).ToList();
                    sc.Sources.Add(new Source { Alias = av.Alias.Value, Cols = av.Columns.Select(c => new Col(c.Value, SqlType.Unknown)).ToList(), Values = rows });
                    return l + " CROSS JOIN (" + string.Join(" UNION ALL ", rows.Select((r, i) => "SELECT " + (i + 1) + " AS __n")) + ") AS " + Id(av.Alias.Value);
                }
                case JoinParenthesisTableReference p: return "(" + From(p.Join, sc) + ")";
                case QueryDerivedTable d:
                {
                    string q = Query(d.QueryExpression, sc, out var cols);
                    string alias = d.Alias?.Value ?? "__d";
                    if (d.Columns.Count > 0)
                    {
                        q = "SELECT " + string.Join(", ", cols.Select((c, i) => Id(c.Name.Length > 0 ? c.Name : "__c" + i) + " AS " + Id(d.Columns[i].Value))) + " FROM (" + q + ")";
                        cols = cols.Select((c, i) => new Col(d.Columns[i].Value, c.Type)).ToList();
                    }
                    sc.Sources.Add(new Source { Alias = alias, Cols = cols });
                    return "(" + q + ") AS " + Id(alias);
                }
                case InlineDerivedTable v:
                {
                    var rows = v.RowValues.Select(rv => "(" + string.Join(", ", rv.ColumnValues.Select(e => Expr(e, sc, out _))) + ")");
                    var names = v.Columns.Select(c => c.Value).ToList();
                    string alias = v.Alias.Value;
                    sc.Sources.Add(new Source { Alias = alias, Cols = names.Select(n => new Col(n, SqlType.Unknown)).ToList() });
                    return "(SELECT " + string.Join(", ", names.Select((n, i) => "column" + (i + 1) + " AS " + Id(n))) + " FROM (VALUES " + string.Join(", ", rows) + ")) AS " + Id(alias);
                }
                case SchemaObjectFunctionTableReference f:
                {
                    var args = f.Parameters.Select(p => S.Eval(p, out _)).ToList();
                    var (name, info) = S.MaterializeTvf(f.SchemaObject, args);
                    string alias = f.Alias?.Value ?? f.SchemaObject.BaseIdentifier.Value;
                    sc.Sources.Add(new Source { Alias = alias, Cols = info.Columns.Select(c => new Col(c.Name, c.Type)).ToList() });
                    return "temp." + Id(name) + " AS " + Id(alias);
                }
                case VariableTableReference vt:
                {
                    var info = S.TableVar(vt.Variable.Name);
                    string alias = vt.Alias?.Value ?? vt.Variable.Name;
                    sc.Sources.Add(new Source { Alias = alias, Cols = info.Columns.Select(c => new Col(c.Name, c.Type)).ToList() });
                    return "temp." + Id(info.Name) + " AS " + Id(alias);
                }
                default: throw No(r);
            }
        }

        // ------------------------------------------------------------------ predicates
        static readonly HashSet<string> DateParts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public string Bool(BooleanExpression b, Scope sc)
        {
            switch (b)
            {
                case BooleanComparisonExpression c:
                {
                    string l = Expr(c.FirstExpression, sc, out var tl), r = Expr(c.SecondExpression, sc, out var tr);
                    Align(ref l, tl, ref r, tr);
                    string op = c.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => "=", BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<",
                        BooleanComparisonType.GreaterThanOrEqualTo => ">=", BooleanComparisonType.LessThanOrEqualTo => "<=",
                        BooleanComparisonType.NotGreaterThan => "<=", BooleanComparisonType.NotLessThan => ">=", _ => "<>"
                    };
                    if (NeedsNoCase(c.FirstExpression, tl, c.SecondExpression, tr)) l = "(" + l + ") COLLATE NOCASE";
                    return l + " " + op + " " + r;
                }
                case BooleanBinaryExpression bb:
                    return "(" + Bool(bb.FirstExpression, sc) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(bb.SecondExpression, sc) + ")";
                case BooleanNotExpression n: return "NOT (" + Bool(n.Expression, sc) + ")";
                case BooleanParenthesisExpression p: return "(" + Bool(p.Expression, sc) + ")";
                case BooleanIsNullExpression isn: return Expr(isn.Expression, sc, out _) + (isn.IsNot ? " IS NOT NULL" : " IS NULL");
                case LikePredicate lk:
                {
                    string l = Expr(lk.FirstExpression, sc, out _), r = Expr(lk.SecondExpression, sc, out _);
                    if (lk.SecondExpression is StringLiteral sl && sl.Value.Contains('['))
                        return (lk.NotDefined ? "NOT " : "") + "ts_like(" + l + ", " + r + ")";
                    return l + (lk.NotDefined ? " NOT LIKE " : " LIKE ") + r + (lk.EscapeExpression != null ? " ESCAPE " + Expr(lk.EscapeExpression, sc, out _) : "");
                }
                case InPredicate ip:
                {
                    string l = Expr(ip.Expression, sc, out var tl);
                    string list;
                    if (ip.Subquery != null) list = Query(ip.Subquery.QueryExpression, sc, out _);
                    else list = string.Join(", ", ip.Values.Select(v => { string e = Expr(v, sc, out var tv); return tl.IsDate && !tv.IsDate ? Coerce(e, tv, tl) : e; }));
                    if (!(ip.Expression is ColumnReferenceExpression) && (tl.IsString || tl.IsUnknown)) l = "(" + l + ") COLLATE NOCASE";
                    return l + (ip.NotDefined ? " NOT IN (" : " IN (") + list + ")";
                }
                case ExistsPredicate ex: return "EXISTS (" + Query(ex.Subquery.QueryExpression, sc, out _) + ")";
                case BooleanTernaryExpression t:
                {
                    string a = Expr(t.FirstExpression, sc, out var ta), x = Expr(t.SecondExpression, sc, out var tx), y = Expr(t.ThirdExpression, sc, out var ty);
                    if (ta.IsDate) { if (!tx.IsDate) x = Coerce(x, tx, ta); if (!ty.IsDate) y = Coerce(y, ty, ta); }
                    return a + (t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT BETWEEN " : " BETWEEN ") + x + " AND " + y;
                }
                case SubqueryComparisonPredicate sq when sq.ComparisonType == BooleanComparisonType.Equals && sq.SubqueryComparisonPredicateType != SubqueryComparisonPredicateType.All:
                    return Expr(sq.Expression, sc, out _) + " IN (" + Query(sq.Subquery.QueryExpression, sc, out _) + ")";
                default: throw No(b);
            }
        }

        static bool NeedsNoCase(ScalarExpression a, SqlType ta, ScalarExpression b, SqlType tb) =>
            !(a is ColumnReferenceExpression) && !(b is ColumnReferenceExpression) && (ta.IsString || ta.IsUnknown) && (tb.IsString || tb.IsUnknown);

        /// <summary>Compares dates as dates when one side is a date and the other text or a number.</summary>
        void Align(ref string l, SqlType tl, ref string r, SqlType tr)
        {
            if (tl.IsDate && !tr.IsDate && !tr.IsUnknown) r = Coerce(r, tr, SqlType.DateTime);
            else if (tr.IsDate && !tl.IsDate && !tl.IsUnknown) l = Coerce(l, tl, SqlType.DateTime);
        }

        /// <summary>Converts a value as SQL Server does when it is stored in (or compared with) the target type.</summary>
        public string Coerce(string sql, SqlType from, SqlType to)
        {
            if (to == null || to.IsUnknown || sql == "NULL") return sql;
            bool need = to.IsDate ? !from.IsDate || (to.Kind == TK.Date && from.Kind != TK.Date)
                : to.Kind == TK.Bit ? from.Kind != TK.Bit
                : to.Kind == TK.UniqueIdentifier ? from.Kind != TK.UniqueIdentifier
                : to.IsInteger ? !from.IsInteger && !from.IsUnknown
                : to.Kind == TK.Decimal || to.Kind == TK.Money || to.Kind == TK.SmallMoney ? !from.IsInteger && !(from.Kind == to.Kind && from.Scale <= to.Scale)
                : to.IsString ? from.IsDate || from.Kind == TK.UniqueIdentifier || from.Kind == TK.Decimal || from.Kind == TK.Money || from.Kind == TK.Bit
                : false;
            return need ? $"ts_convert({sql}, '{to}', 0, '{from}')" : sql;
        }

        // ------------------------------------------------------------------ expressions
        public string Expr(ScalarExpression e, Scope sc, out SqlType t)
        {
            t = SqlType.Unknown;
            switch (e)
            {
                case IntegerLiteral i:
                    t = long.TryParse(i.Value, out var iv) && iv <= int.MaxValue ? SqlType.Int : SqlType.Dec(i.Value.Length, 0);
                    return i.Value;
                case NumericLiteral n:
                {
                    int dot = n.Value.IndexOf('.');
                    t = SqlType.Dec(n.Value.Replace(".", "").TrimStart('-').Length, dot < 0 ? 0 : n.Value.Length - dot - 1);
                    return n.Value.StartsWith(".") ? "0" + n.Value : n.Value.EndsWith(".") ? n.Value + "0" : n.Value;
                }
                case RealLiteral r: t = SqlType.Float; return r.Value;
                case MoneyLiteral m: t = new SqlType(TK.Money); return m.Value.TrimStart('$', '£', '€');
                case StringLiteral s: t = new SqlType(s.IsNational ? TK.NVarChar : TK.VarChar, Math.Max(1, s.Value.Length)); return Q(s.Value);
                case NullLiteral _: return "NULL";
                case BinaryLiteral bl: t = SqlType.VarBinaryMax; return "X'" + (bl.Value.Length > 2 ? bl.Value.Substring(2) : "") + (bl.Value.Length % 2 == 1 ? "0" : "") + "'";
                case VariableReference v: { var var = S.GetVar(v.Name); t = var.Type; return Param(var.Value); }
                case GlobalVariableExpression g: return Global(g.Name, out t);
                case ColumnReferenceExpression c: return Column(c, sc, out t);
                case ParenthesisExpression p: return "(" + Expr(p.Expression, sc, out t) + ")";
                case UnaryExpression u:
                {
                    string x = Expr(u.Expression, sc, out t);
                    return u.UnaryExpressionType switch { UnaryExpressionType.Negative => "(-" + x + ")", UnaryExpressionType.BitwiseNot => "(~" + x + ")", _ => x };
                }
                case BinaryExpression b: return Binary(b, sc, out t);
                case ScalarSubquery sq: { string q = Query(sq.QueryExpression, sc, out var cols); t = cols.Count > 0 ? cols[0].Type : SqlType.Unknown; return "(" + q + ")"; }
                case CastCall cc: return Convert(cc.Parameter, cc.DataType, null, sc, out t);
                case ConvertCall cv: return Convert(cv.Parameter, cv.DataType, cv.Style, sc, out t);
                case TryCastCall tc: return Convert(tc.Parameter, tc.DataType, null, sc, out t, true);
                case TryConvertCall tv: return Convert(tv.Parameter, tv.DataType, tv.Style, sc, out t, true);
                case SearchedCaseExpression sce:
                {
                    var sb = new StringBuilder("CASE");
                    foreach (var w in sce.WhenClauses) { sb.Append(" WHEN " + Bool(w.WhenExpression, sc) + " THEN " + Expr(w.ThenExpression, sc, out var tt)); t = SqlType.Higher(t, tt); }
                    if (sce.ElseExpression != null) { sb.Append(" ELSE " + Expr(sce.ElseExpression, sc, out var te)); t = SqlType.Higher(t, te); }
                    return sb + " END";
                }
                case SimpleCaseExpression sce:
                {
                    string input = Expr(sce.InputExpression, sc, out var ti);
                    var sb = new StringBuilder("CASE " + (ti.IsString || ti.IsUnknown ? "(" + input + ") COLLATE NOCASE" : input));
                    foreach (var w in sce.WhenClauses) { sb.Append(" WHEN " + Expr(w.WhenExpression, sc, out _) + " THEN " + Expr(w.ThenExpression, sc, out var tt)); t = SqlType.Higher(t, tt); }
                    if (sce.ElseExpression != null) { sb.Append(" ELSE " + Expr(sce.ElseExpression, sc, out var te)); t = SqlType.Higher(t, te); }
                    return sb + " END";
                }
                case CoalesceExpression co:
                {
                    var parts = new List<string>();
                    foreach (var x in co.Expressions) { parts.Add(Expr(x, sc, out var tx)); t = SqlType.Higher(t, tx); }
                    return "coalesce(" + string.Join(", ", parts) + (parts.Count == 1 ? ", NULL" : "") + ")";
                }
                case NullIfExpression ni: { string a = Expr(ni.FirstExpression, sc, out t), b = Expr(ni.SecondExpression, sc, out _); return "nullif(" + a + ", " + b + ")"; }
                case IIfCall ii:
                {
                    string a = Expr(ii.ThenExpression, sc, out var ta), b = Expr(ii.ElseExpression, sc, out var tb); t = SqlType.Higher(ta, tb);
                    return "CASE WHEN " + Bool(ii.Predicate, sc) + " THEN " + a + " ELSE " + b + " END";
                }
                case NextValueForExpression nv:
                {
                    var cat = S.CatalogOf(nv.SequenceName);
                    string seq = nv.SequenceName.BaseIdentifier.Value;
                    t = cat.Sequences.TryGetValue(seq, out var si) ? si.Type : SqlType.BigInt;
                    return $"ts_nextval({Q(cat.Name)}, {Q(seq)})";
                }
                case ParameterlessCall pc:
                    // Every parameterless call other than CURRENT_TIMESTAMP, such as USER or
                    // SYSTEM_USER, gives the text dbo here, while SQL Server gives the actual user
                    // or login name.
                    t = pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? SqlType.DateTime : SqlType.NVarChar4000;
                    return pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? Now : "'dbo'";
                case LeftFunctionCall lf: { string s = Expr(lf.Parameters[0], sc, out t), n = Expr(lf.Parameters[1], sc, out _); t = Str(t); return $"substr({s}, 1, {n})"; }
                case RightFunctionCall rf: { string s = Expr(rf.Parameters[0], sc, out t), n = Expr(rf.Parameters[1], sc, out _); t = Str(t); return $"ts_right({s}, {n})"; }
                case FunctionCall f: return Function(f, sc, out t);
                case DefaultLiteral _: return "DEFAULT";
                default: throw No(e);
            }
        }

        const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        static SqlType Str(SqlType t) => t.IsString ? t : SqlType.NVarChar4000;

        string Global(string name, out SqlType t)
        {
            t = SqlType.Int;
            switch (name.ToUpperInvariant())
            {
                case "@@IDENTITY": t = SqlType.Numeric38; return Param(S.LastIdentity);
                case "@@ROWCOUNT": return Param(S.RowCount);
                // @@ERROR is always 0 here; SQL Server returns the error number of the previous
                // statement, or 0 if it succeeded.
                case "@@ERROR": return Param(0L);
                case "@@TRANCOUNT": return Param((long)S.TranDepth);
                case "@@FETCH_STATUS": return Param((long)S.FetchStatus);
                // @@SPID is always 51 here, whatever session id the connection was given, while
                // SQL Server returns the current session's id.
                case "@@SPID": return "51";
                case "@@VERSION": t = SqlType.NVarChar4000; return Q("Microsoft SQL Server 2022 (stand-in on SQLite)");
                case "@@SERVERNAME": case "@@SERVICENAME": t = SqlType.NVarChar4000; return Q("standin");
                // Any other @@ name gives NULL here, including ones SQL Server defines such as
                // @@DATEFIRST or @@LANGUAGE, which there return the session's setting.
                default: return "NULL";
            }
        }

        string Column(ColumnReferenceExpression c, Scope sc, out SqlType t)
        {
            t = SqlType.Unknown;
            if (c.ColumnType == ColumnType.Wildcard) return "*";
            var ids = c.MultiPartIdentifier.Identifiers;
            string col = ids[ids.Count - 1].Value, qual = ids.Count > 1 ? ids[ids.Count - 2].Value : null;
            if (OutputPrefixTable != null && qual != null && (qual.Equals("inserted", StringComparison.OrdinalIgnoreCase) || qual.Equals("deleted", StringComparison.OrdinalIgnoreCase)))
            {
                t = S.ColumnType(OutputPrefixTable, col);
                return Id(col);
            }
            for (var s = sc; s != null; s = s.Parent)
            {
                foreach (var src in s.Sources)
                {
                    if (qual != null && !string.Equals(src.Alias, qual, StringComparison.OrdinalIgnoreCase) && !string.Equals(src.Table, qual, StringComparison.OrdinalIgnoreCase)) continue;
                    var found = src.Cols?.FirstOrDefault(x => x.Name.Equals(col, StringComparison.OrdinalIgnoreCase));
                    if (found != null)
                    {
                        t = found.Type;
                        if (src.Apply != null) return "(" + Query(src.Apply, src.ApplyScope, out _, false, null, src.Cols.IndexOf(found)) + ")";
                        if (src.Values != null) return "(CASE " + Id(src.Alias) + ".__n " + string.Concat(src.Values.Select((r, i) => $"WHEN {i + 1} THEN {r[src.Cols.IndexOf(found)]} ")) + "END)";
                        if (qual == null && QualifyColumns && src.Alias != null) return Id(src.Alias) + "." + Id(col);
                        goto done;
                    }
                }
            }
            done:
            return qual != null ? Id(qual) + "." + Id(col) : Id(col);
        }

        string Binary(BinaryExpression b, Scope sc, out SqlType t)
        {
            string l = Expr(b.FirstExpression, sc, out var tl), r = Expr(b.SecondExpression, sc, out var tr);
            switch (b.BinaryExpressionType)
            {
                case BinaryExpressionType.Add:
                    if (tl.IsString && (tr.IsString || tr.IsUnknown) || tr.IsString && tl.IsUnknown)
                    { t = SqlType.Higher(Str(tl), Str(tr)); return "(" + l + " || " + r + ")"; }
                    if (tl.IsDate && (tr.IsNumeric)) { t = tl; return $"ts_dateadd('day', {r}, {l})"; }
                    if (tr.IsDate && (tl.IsNumeric)) { t = tr; return $"ts_dateadd('day', {l}, {r})"; }
                    if (tl.IsUnknown && tr.IsUnknown) { t = SqlType.Unknown; return $"ts_add({l}, {r})"; }
                    t = Arith(tl, tr, false); return "(" + l + " + " + r + ")";
                case BinaryExpressionType.Subtract:
                    if (tl.IsDate && tr.IsNumeric) { t = tl; return $"ts_dateadd('day', -({r}), {l})"; }
                    t = Arith(tl, tr, false); return "(" + l + " - " + r + ")";
                case BinaryExpressionType.Multiply: t = Arith(tl, tr, false); return "(" + l + " * " + r + ")";
                case BinaryExpressionType.Divide:
                    t = Arith(tl, tr, true);
                    // Division with a non-integer side runs in SQLite floating point through a
                    // REAL cast, so decimal and money quotients can lose digits that SQL Server's
                    // exact decimal division keeps.
                    return tl.IsInteger && tr.IsInteger ? "(" + l + " / " + r + ")" : "(CAST(" + l + " AS REAL) / " + r + ")";
                case BinaryExpressionType.Modulo: t = Arith(tl, tr, false); return "(" + l + " % " + r + ")";
                case BinaryExpressionType.BitwiseAnd: t = SqlType.Higher(tl, tr); return "(" + l + " & " + r + ")";
                case BinaryExpressionType.BitwiseOr: t = SqlType.Higher(tl, tr); return "(" + l + " | " + r + ")";
                case BinaryExpressionType.BitwiseXor: t = SqlType.Higher(tl, tr); return $"(({l} | {r}) - ({l} & {r}))";
                default: throw No(b);
            }
        }

        static SqlType Arith(SqlType a, SqlType b, bool divide)
        {
            if (a.IsString) a = SqlType.Unknown; if (b.IsString) b = SqlType.Unknown;
            var h = SqlType.Higher(a, b);
            if (h.Kind == TK.Bit) return SqlType.Int;
            // Decimal results always get precision 38 here, and adding or subtracting two decimals
            // sums their scales (up to 12) as multiplication does: decimal(5,2) plus decimal(5,2)
            // gives scale 4 here, where SQL Server keeps the larger scale, 2, for addition and
            // subtraction.
            if (h.Kind == TK.Decimal) return SqlType.Dec(38, divide ? Math.Max(6, (int)h.Scale) : a.Kind == TK.Decimal && b.Kind == TK.Decimal ? Math.Min(12, a.Scale + b.Scale) : h.Scale);
            return h;
        }

        string Convert(ScalarExpression arg, DataTypeReference dt, ScalarExpression style, Scope sc, out SqlType t, bool tryMode = false)
        {
            string x = Expr(arg, sc, out var from);
            t = SqlType.FromRef(dt);
            if (t.IsString && dt is SqlDataTypeReference sd && sd.Parameters.Count == 0) t = new SqlType(t.Kind, 30);
            string st = style != null ? Expr(style, sc, out _) : "0";
            return $"ts_convert({x}, '{t}', {st}, '{from}'{(tryMode ? ", 1" : "")})";
        }

        static string PartName(ScalarExpression e) => e is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers.Last().Value : e is StringLiteral s ? s.Value
            : e.ScriptTokenStream != null && e.FirstTokenIndex >= 0 ? e.ScriptTokenStream[e.FirstTokenIndex].Text : "day";

        string Function(FunctionCall f, Scope sc, out SqlType t)
        {
            string name = f.FunctionName.Value.ToUpperInvariant();
            var ps = f.Parameters;
            string A(int i) => Expr(ps[i], sc, out _);
            SqlType T0() { Expr(ps[0], sc, out var tt); return tt; }
            string All() => string.Join(", ", ps.Select(p => Expr(p, sc, out _)));
            string over = f.OverClause != null ? Over(f.OverClause, sc) : "";
            t = SqlType.Unknown;
            if (f.CallTarget is MultiPartIdentifierCallTarget || (!Builtins.Contains(name) && S.FindModule(null, f.FunctionName.Value) != null))
            {
                var target = f.CallTarget as MultiPartIdentifierCallTarget;
                string db = target != null && target.MultiPartIdentifier.Identifiers.Count > 1 ? target.MultiPartIdentifier.Identifiers[0].Value : null;
                var fn = S.FindModule(db, f.FunctionName.Value) as CreateFunctionStatement ?? throw new SqlError(4121, $"Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo.{f.FunctionName.Value}\", or the name is ambiguous.");
                t = fn.ReturnType is ScalarFunctionReturnType sr ? SqlType.FromRef(sr.DataType) : SqlType.Unknown;
                return $"ts_udf({Q((db ?? "") + "|" + f.FunctionName.Value)}{(ps.Count > 0 ? ", " + All() : "")})";
            }
            switch (name)
            {
                case "COUNT": t = SqlType.Int; goto agg;
                case "COUNT_BIG": t = SqlType.BigInt; name = "COUNT"; goto agg;
                case "SUM":
                {
                    var a = T0();
                    t = a.IsInteger ? (a.Kind == TK.BigInt ? SqlType.BigInt : SqlType.Int) : a.Kind == TK.Decimal ? SqlType.Dec(38, a.Scale) : a.Kind == TK.Real ? SqlType.Float : a;
                    goto agg;
                }
                case "AVG":
                {
                    var a = T0();
                    t = a.IsInteger ? (a.Kind == TK.BigInt ? SqlType.BigInt : SqlType.Int) : a.Kind == TK.Decimal ? SqlType.Dec(38, Math.Max(6, (int)a.Scale)) : a.Kind == TK.Real ? SqlType.Float : a;
                    string s0 = "avg(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + A(0) + ")" + over;
                    return t.IsInteger ? "CAST(" + s0 + " AS INTEGER)" : s0;
                }
                case "MIN": case "MAX": t = T0(); goto agg;
                case "STRING_AGG": t = SqlType.NVarCharMax; name = "GROUP_CONCAT"; goto agg;
                // STDEV, VAR, STDEVP and VARP raise a not-supported error here, though SQL Server
                // computes them.
                case "STDEV": case "VAR": case "STDEVP": case "VARP": throw No(f);
                agg:
                    return name.ToLowerInvariant() + "(" + (f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + (ps.Count == 0 ? "*" : All()) + ")" + over;
                case "ROW_NUMBER": case "RANK": case "DENSE_RANK": case "NTILE": t = SqlType.BigInt; return name.ToLowerInvariant() + "(" + All() + ")" + over;
                case "LAG": case "LEAD": case "FIRST_VALUE": case "LAST_VALUE": t = T0(); return name.ToLowerInvariant() + "(" + All() + ")" + over;
                case "ISNULL":
                {
                    string a = Expr(ps[0], sc, out var ta), b = Expr(ps[1], sc, out var tb);
                    t = ta.IsUnknown ? tb : ta;
                    return "ifnull(" + a + ", " + (ta.IsUnknown ? b : Coerce(b, tb, ta)) + ")";
                }
                // SYSDATETIME and SYSUTCDATETIME give the same millisecond datetime as GETDATE and
                // GETUTCDATE here, while SQL Server returns datetime2(7) with finer precision.
                case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": t = SqlType.DateTime; return Now;
                case "GETUTCDATE": case "SYSUTCDATETIME": t = SqlType.DateTime; return "strftime('%Y-%m-%d %H:%M:%f','now')";
                case "DATEADD":
                {
                    string d = Expr(ps[2], sc, out t); if (!t.IsDate) t = SqlType.DateTime;
                    return $"ts_dateadd({Q(PartName(ps[0]))}, {A(1)}, {d})";
                }
                case "DATEDIFF": t = SqlType.Int; return $"ts_datediff({Q(PartName(ps[0]))}, {A(1)}, {A(2)})";
                case "DATEDIFF_BIG": t = SqlType.BigInt; return $"ts_datediff({Q(PartName(ps[0]))}, {A(1)}, {A(2)})";
                case "DATEPART": t = SqlType.Int; return $"ts_datepart({Q(PartName(ps[0]))}, {A(1)})";
                case "DATENAME": t = SqlType.NVarChar4000; return $"ts_datename({Q(PartName(ps[0]))}, {A(1)})";
                case "YEAR": case "MONTH": case "DAY": t = SqlType.Int; return $"ts_datepart({Q(name)}, {A(0)})";
                case "EOMONTH": t = new SqlType(TK.Date); return $"ts_dateadd('day', -1, ts_dateadd('month', 1 + {(ps.Count > 1 ? A(1) : "0")}, ts_convert(ts_dateadd('day', 1 - ts_datepart('day', {A(0)}), {A(0)}), 'date', 0, 'datetime')))";
                // DATEFROMPARTS only formats the three numbers, so an impossible date such as
                // month 13 yields text like 2020-13-01 rather than the error SQL Server raises.
                case "DATEFROMPARTS": t = new SqlType(TK.Date); return $"printf('%04d-%02d-%02d 00:00:00.000', {A(0)}, {A(1)}, {A(2)})";
                case "LEN": t = SqlType.Int; return $"length(rtrim({A(0)}))";
                case "DATALENGTH": t = SqlType.Int; return $"length(CAST({A(0)} AS BLOB))";
                case "SUBSTRING": t = Str(T0()); return $"substr({All()})";
                case "CHARINDEX": t = SqlType.Int; return $"ts_charindex({All()})";
                case "PATINDEX": t = SqlType.Int; return $"ts_patindex({All()})";
                case "REPLACE": t = Str(T0()); return $"ts_replace({All()})";
                case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "TRIM": t = Str(T0()); return name.ToLowerInvariant() + "(" + All() + ")";
                case "REPLICATE": t = SqlType.NVarCharMax; return $"ts_replicate({All()})";
                case "SPACE": t = SqlType.NVarChar4000; return $"ts_replicate(' ', {A(0)})";
                case "REVERSE": t = Str(T0()); return $"ts_reverse({A(0)})";
                case "STUFF": t = Str(T0()); return $"ts_stuff({All()})";
                case "CONCAT": t = SqlType.NVarCharMax; return $"ts_concat({All()})";
                case "CONCAT_WS": t = SqlType.NVarCharMax; return $"ts_concat_ws({All()})";
                case "STR": t = SqlType.NVarChar4000; return $"ts_str({All()})";
                case "FORMAT": t = SqlType.NVarChar4000; return $"ts_format({All()})";
                case "CHAR": case "NCHAR": t = SqlType.NVarChar4000; return $"char({A(0)})";
                case "ASCII": case "UNICODE": t = SqlType.Int; return $"unicode({A(0)})";
                // QUOTENAME wraps the value in brackets without doubling a ] inside it and ignores
                // a second argument, unlike SQL Server, which escapes ] and accepts another quote
                // character.
                case "QUOTENAME": t = SqlType.NVarChar4000; return $"('[' || {A(0)} || ']')";
                case "ROUND": t = T0(); return $"ts_round({All()})";
                case "ABS": t = T0(); return $"abs({A(0)})";
                case "FLOOR": case "CEILING": t = T0(); if (t.Kind == TK.Decimal) t = SqlType.Dec(t.Precision, 0); return $"ts_math({Q(name)}, {A(0)})";
                // LOG takes only its first argument, so LOG(x, base) gives the natural logarithm
                // here instead of the logarithm to that base as in SQL Server.
                case "SQRT": case "EXP": case "LOG": case "LOG10": case "SIN": case "COS": case "TAN": case "SQUARE": t = SqlType.Float; return $"ts_math({Q(name)}, {A(0)})";
                case "POWER": t = T0(); if (t.IsInteger) t = SqlType.Float; return $"ts_power({All()})";
                case "SIGN": t = T0(); return $"sign({A(0)})";
                case "PI": t = SqlType.Float; return "3.141592653589793";
                // RAND ignores a seed argument, so RAND(n) is not repeatable here as it is in SQL
                // Server.
                case "RAND": t = SqlType.Float; return "(abs(random()) / 9223372036854775807.0)";
                case "ENCRYPTBYPASSPHRASE": case "DECRYPTBYPASSPHRASE": t = SqlType.VarBinaryMax; return $"ts_{name.ToLowerInvariant()}({A(0)}, {A(1)})";
                case "NEWID": t = SqlType.Guid; return "ts_newid()";
                case "ISNUMERIC": t = SqlType.Int; return $"ts_isnumeric({A(0)})";
                case "ISDATE": t = SqlType.Int; return $"ts_isdate({A(0)})";
                // IDENT_CURRENT ignores its table argument and returns the session's last
                // identity, whereas SQL Server returns the last identity generated for that table
                // by any session.
                case "SCOPE_IDENTITY": case "IDENT_CURRENT": t = SqlType.Numeric38; return Param(S.LastIdentity);
                // OBJECT_ID returns 1 for an existing object rather than its real id, and NULL for
                // any argument that is not a string literal, even a variable naming an existing
                // object.
                case "OBJECT_ID": t = SqlType.Int; return ps.Count > 0 && ps[0] is StringLiteral ol ? (S.ObjectExists(ol.Value) ? "1" : "NULL") : "NULL";
                // DB_NAME ignores a database id argument and always names the session's database,
                // and DB_ID below returns 5 for any name or none; SQL Server looks both up.
                case "DB_NAME": t = SqlType.NVarChar4000; return Q(S.Cat.Name);
                case "DB_ID": t = SqlType.Int; return "5";
                // These user functions always return dbo and ignore any argument, while SQL Server
                // returns the actual login or user name.
                case "USER_NAME": case "SUSER_SNAME": case "SUSER_NAME": case "CURRENT_USER": t = SqlType.NVarChar4000; return "'dbo'";
                case "HOST_NAME": t = SqlType.NVarChar4000; return "'standin'";
                // APP_NAME is always empty here even though LOGIN7 carries an application name,
                // which SQL Server returns.
                case "APP_NAME": t = SqlType.NVarChar4000; return "''";
                case "ERROR_MESSAGE": t = SqlType.NVarChar4000; return Param(S.LastError?.Message);
                case "ERROR_NUMBER": return Param((long)((S.LastError as SqlError)?.Number ?? (S.LastError != null ? 50000 : 0)));
                // ERROR_SEVERITY is fixed at 16 and ERROR_STATE and ERROR_LINE at 1 whenever an
                // error is held, rather than the values of the actual error as SQL Server reports
                // them.
                case "ERROR_SEVERITY": return Param(S.LastError != null ? 16L : (object)null);
                case "ERROR_STATE": case "ERROR_LINE": return Param(S.LastError != null ? 1L : (object)null);
                // ERROR_PROCEDURE is always NULL here, even for an error raised inside a
                // procedure.
                case "ERROR_PROCEDURE": t = SqlType.NVarChar4000; return "NULL";
                // XACT_STATE never reports -1, the uncommittable state SQL Server can enter after
                // an error inside a transaction.
                case "XACT_STATE": return Param(S.TranDepth > 0 ? 1L : 0L);
                default: throw new SqlError(195, $"'{f.FunctionName.Value}' is not a recognized built-in function name (stand-in).");
            }
        }

        static readonly HashSet<string> Builtins = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "COUNT", "SUM", "MIN", "MAX", "AVG", "LEN", "LEFT", "RIGHT", "ISNULL", "ROUND", "ABS", "YEAR", "MONTH", "DAY" };

        string Over(OverClause o, Scope sc)
        {
            var parts = new List<string>();
            if (o.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", o.Partitions.Select(p => Expr(p, sc, out _))));
            if (o.OrderByClause != null) parts.Add("ORDER BY " + string.Join(", ", o.OrderByClause.OrderByElements.Select(x => Expr(x.Expression, sc, out _) + (x.SortOrder == SortOrder.Descending ? " DESC" : ""))));
            return " OVER (" + string.Join(" ", parts) + ")";
        }
    }
}
