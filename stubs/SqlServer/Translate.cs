// Stand-in for SQL Server for this project's tests and local runs (SQL Server cannot run here).
// This file rewrites one T-SQL statement into PostgreSQL, covering the constructs the project's code
// sends (see shared SQL.md), and translates CREATE TABLE for loading the schema script.
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>A parameter of sp_executesql, its value already decoded from TDS.</summary>
sealed class Param
{
    public string Name = "";
    public object? Value;      // null, long, bool, double, decimal, DateTime, TimeSpan, string, byte[], Guid
    public bool IsDefault;     // the client sent no value (C# null)
}

/// <summary>Tables and columns of the PostgreSQL database, with their T-SQL spelling (kept as column comments).</summary>
sealed class Schema
{
    public sealed record Col(string Name, string Type, bool Identity, bool Generated);

    readonly object gate = new();
    Dictionary<string, List<Col>> tables = new();
    Dictionary<string, string> spelling = new(StringComparer.OrdinalIgnoreCase);

    public void Load(NpgsqlConnection c)
    {
        const string q = "SELECT cl.relname, a.attname, t.typname, a.attidentity <> '', a.attgenerated <> '', " +
            "col_description(cl.oid, a.attnum) FROM pg_attribute a JOIN pg_class cl ON cl.oid = a.attrelid " +
            "JOIN pg_namespace n ON n.oid = cl.relnamespace JOIN pg_type t ON t.oid = a.atttypid " +
            "WHERE n.nspname = 'public' AND cl.relkind = 'r' AND a.attnum > 0 AND NOT a.attisdropped ORDER BY cl.relname, a.attnum";
        var tabs = new Dictionary<string, List<Col>>();
        var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        using (var cmd = new NpgsqlCommand(q, c))
        using (var r = cmd.ExecuteReader())
        {
            while (r.Read())
            {
                string name = r.IsDBNull(5) ? r.GetString(1) : r.GetString(5);
                if (!tabs.TryGetValue(r.GetString(0), out var cols)) tabs[r.GetString(0)] = cols = new List<Col>();
                cols.Add(new Col(name, r.GetString(2), r.GetBoolean(3), r.GetBoolean(4)));
                names.TryAdd(name, name);
            }
        }
        lock (gate) { tables = tabs; spelling = names; }
    }

    public List<Col>? Table(string name)
    {
        lock (gate) return tables.TryGetValue(name.ToLowerInvariant(), out var c) ? c : null;
    }

    /// <summary>The PostgreSQL type of a column, looked up in the given table first, then in any table.</summary>
    public string? TypeOf(string? table, string column)
    {
        lock (gate)
        {
            if (table != null && tables.TryGetValue(table.ToLowerInvariant(), out var cols))
                foreach (var c in cols) if (string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase)) return c.Type;
            foreach (var cs in tables.Values)
                foreach (var c in cs) if (string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase)) return c.Type;
        }
        return null;
    }

    public string? Spelling(string name) { lock (gate) return spelling.TryGetValue(name, out var s) ? s : null; }
}

/// <summary>One statement ready for PostgreSQL.</summary>
sealed class Translated
{
    public string Sql = "";
    public string Kind = "";                 // SELECT, INSERT, UPDATE, DELETE, CREATE, ...
    public string? Table;                    // target of INSERT/UPDATE/DELETE
    public string? IdentityColumn;           // INSERT into a table with an identity: RETURNING this
    public bool IdentityGiven;               // the INSERT supplies the identity value itself
    public List<string> After = new();       // statements to run afterwards (column comments of a CREATE TABLE)
    public Dictionary<string, string> Names = new(StringComparer.OrdinalIgnoreCase); // result column spelling
}

/// <summary>What the rewrite needs from the connection: parameters, @@ variables, the client's host name.</summary>
interface IContext
{
    Dictionary<string, Param> Params { get; }
    object? LastIdentity { get; }
    long RowCount { get; }
    int TranCount { get; }
    string HostName { get; }
    Schema Schema { get; }
}

static class Translator
{
    static readonly HashSet<string> PgReserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "all", "analyse", "analyze", "and", "any", "array", "as", "asc", "asymmetric", "both", "case", "cast", "check",
        "collate", "column", "constraint", "create", "current_catalog", "current_date", "current_role", "current_time",
        "current_timestamp", "current_user", "default", "deferrable", "desc", "distinct", "do", "else", "end", "except",
        "false", "fetch", "for", "foreign", "from", "grant", "group", "having", "in", "initially", "intersect", "into",
        "lateral", "leading", "limit", "localtime", "localtimestamp", "not", "null", "offset", "on", "only", "or", "order",
        "placing", "primary", "references", "returning", "select", "session_user", "some", "symmetric", "table", "then",
        "to", "trailing", "true", "union", "unique", "user", "using", "variadic", "when", "where", "window", "with"
    };
    static readonly HashSet<string> ClauseEnd = new(StringComparer.OrdinalIgnoreCase)
    {
        "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "INTO", "LIMIT", "OFFSET", "FOR"
    };
    static readonly string[] TimeFormats = { "h:mm tt", "hh:mm tt", "h:mm:ss tt", "hh:mm:ss tt", "H:mm", "HH:mm", "H:mm:ss", "HH:mm:ss", "HH:mm:ss.fff", "h:mmtt", "htt", "h tt" };

    public static Translated Translate(List<Tok> source, IContext cx)
    {
        var t = new List<Tok>(source);
        for (int j = 0; j + 1 < t.Count; j++)
            if (t[j].IsIdent && t[j].V.Equals("dbo", StringComparison.OrdinalIgnoreCase) && t[j + 1].IsOp(".")) t.RemoveRange(j--, 2);
        var tr = new Translated { Kind = t[0].V.ToUpperInvariant() };
        if (tr.Kind == "CREATE" && t.Count > 2 && t[1].Is("TABLE")) return CreateTable(t, tr, cx);

        List<string>? insertCols = null;
        if (tr.Kind == "INSERT")
        {
            if (!t[1].Is("INTO")) t.Insert(1, new Tok(T.Word, "INTO"));
            tr.Table = t[2].V;
            var cols = cx.Schema.Table(tr.Table);
            if (t.Count > 3 && t[3].IsOp("("))
            {
                int close = Match(t, 3);
                insertCols = t.GetRange(4, close - 4).Where(x => x.IsIdent).Select(x => x.V).ToList();
            }
            else if (cols != null)
            {
                insertCols = cols.Where(c => !c.Identity && !c.Generated).Select(c => c.Name).ToList();
                var list = new List<Tok> { new(T.Op, "(") };
                foreach (var c in insertCols) { if (list.Count > 1) list.Add(new Tok(T.Op, ",")); list.Add(new Tok(T.QId, c)); }
                list.Add(new Tok(T.Op, ")"));
                t.InsertRange(3, list);
            }
            var id = cols?.FirstOrDefault(c => c.Identity);
            if (id != null)
            {
                tr.IdentityColumn = id.Name;
                tr.IdentityGiven = insertCols != null && insertCols.Contains(id.Name, StringComparer.OrdinalIgnoreCase);
            }
        }
        else if (tr.Kind == "DELETE")
        {
            if (!t[1].Is("FROM")) t.Insert(1, new Tok(T.Word, "FROM"));
            tr.Table = t[2].V;
        }
        else if (tr.Kind == "UPDATE") tr.Table = t[1].V;

        Aliases(t, tr);
        Functions(t, cx);
        Params(t, tr, insertCols, cx);
        OrderBy(t);
        Top(t);
        var sb = Render(t);
        if (tr.Kind == "INSERT" && tr.IdentityColumn != null) sb.Append(" RETURNING ").Append(Ident(tr.IdentityColumn));
        tr.Sql = sb.ToString();
        return tr;
    }

    // ---- rendering ----

    public static string Ident(string name)
    {
        string low = name.ToLowerInvariant();
        return Regex.IsMatch(low, "^[a-z_][a-z0-9_$]*$") && !PgReserved.Contains(low) ? low : "\"" + low.Replace("\"", "\"\"") + "\"";
    }

    public static string Quote(string s) => "'" + s.Replace("\0", "").Replace("'", "''") + "'";

    static StringBuilder Render(List<Tok> t)
    {
        var sb = new StringBuilder();
        foreach (var x in t)
        {
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(x.K switch
            {
                T.QId => Ident(x.V),
                T.Str => Quote(x.V),
                T.Param => throw new SqlError(137, $"Must declare the scalar variable \"{x.V}\"."),
                T.Var => throw new SqlError(137, $"Must declare the scalar variable \"{x.V}\"."),
                _ => x.V
            });
        }
        return sb;
    }

    // ---- token helpers ----

    /// <summary>Index of the ')' matching the '(' at index open.</summary>
    static int Match(List<Tok> t, int open)
    {
        int depth = 0;
        for (int j = open; j < t.Count; j++)
        {
            if (t[j].IsOp("(")) depth++;
            else if (t[j].IsOp(")") && --depth == 0) return j;
        }
        throw new SqlError(102, "Incorrect syntax: missing ')'.");
    }

    /// <summary>Splits t[from..to) at commas outside parentheses.</summary>
    static List<(int From, int To)> Split(List<Tok> t, int from, int to)
    {
        var r = new List<(int, int)>();
        int depth = 0, st = from;
        for (int j = from; j < to; j++)
        {
            if (t[j].IsOp("(")) depth++;
            else if (t[j].IsOp(")")) depth--;
            else if (t[j].IsOp(",") && depth == 0) { r.Add((st, j)); st = j + 1; }
        }
        if (to > st) r.Add((st, to));
        return r;
    }

    /// <summary>Where the clause that starts at index from ends: a closing ')' of the enclosing level, a stop word or the end.</summary>
    static int ScopeEnd(List<Tok> t, int from, ISet<string>? stops)
    {
        int depth = 0;
        for (int j = from; j < t.Count; j++)
        {
            if (t[j].IsOp("(")) depth++;
            else if (t[j].IsOp(")")) { if (--depth < 0) return j; }
            else if (depth == 0 && (t[j].IsOp(";") || (stops != null && t[j].K == T.Word && stops.Contains(t[j].V)) || (t[j].K == T.Raw && t[j].V.StartsWith("LIMIT")))) return j;
        }
        return t.Count;
    }

    /// <summary>The select list of the SELECT at index sel: the items between its head (DISTINCT, TOP n) and FROM.</summary>
    static List<(int From, int To)> SelectItems(List<Tok> t, int sel)
    {
        int j = sel + 1;
        while (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) j++;
        if (j < t.Count && t[j].Is("TOP")) j = t[j + 1].IsOp("(") ? Match(t, j + 1) + 1 : j + 2;
        return Split(t, j, ScopeEnd(t, j, ClauseEnd));
    }

    // ---- rewrites ----

    /// <summary>`alias = expr` in select lists becomes `expr AS alias`; notes the spelling of result columns.</summary>
    static void Aliases(List<Tok> t, Translated tr)
    {
        for (int s = 0; s < t.Count; s++)
        {
            if (!t[s].Is("SELECT")) continue;
            var items = SelectItems(t, s);
            for (int k = items.Count - 1; k >= 0; k--)
            {
                var (a, b) = items[k];
                if (b - a > 2 && t[a].IsIdent && t[a + 1].IsOp("="))
                {
                    var alias = t[a];
                    t.RemoveRange(a, 2);
                    t.Insert(b - 2, new Tok(T.Word, "AS"));
                    t.Insert(b - 1, alias);
                }
                for (int j = a; j < b && j < t.Count; j++)
                    if (t[j].IsIdent && !(j + 1 < t.Count && t[j + 1].IsOp(".")) && !t[j].Is("AS")) tr.Names.TryAdd(t[j].V, t[j].V);
            }
        }
    }

    /// <summary>Built-in functions and @@ variables.</summary>
    static void Functions(List<Tok> t, IContext cx)
    {
        for (int j = 0; j < t.Count; j++)
        {
            var x = t[j];
            if (x.K == T.Var)
            {
                // @@SPID gives the managed thread ID and @@VERSION a fixed text in this stub,
                // unlike SQL Server, which gives the session ID and its own version and build
                // information.
                t[j] = new Tok(T.Raw, x.V.ToUpperInvariant() switch
                {
                    "@@IDENTITY" => "CAST(" + (cx.LastIdentity == null ? "NULL" : Convert.ToString(cx.LastIdentity, CultureInfo.InvariantCulture)) + " AS numeric(38,0))",
                    "@@ROWCOUNT" => cx.RowCount.ToString(CultureInfo.InvariantCulture),
                    "@@TRANCOUNT" => cx.TranCount.ToString(CultureInfo.InvariantCulture),
                    "@@SERVERNAME" => Quote(Environment.MachineName),
                    "@@VERSION" => Quote("SQL Server stand-in on " + "PostgreSQL"),
                    "@@SPID" => Environment.CurrentManagedThreadId.ToString(CultureInfo.InvariantCulture),
                    _ => throw new SqlError(137, $"Must declare the scalar variable \"{x.V}\".")
                });
                continue;
            }
            if (x.K != T.Word || j + 1 >= t.Count || !t[j + 1].IsOp("(")) continue;
            switch (x.V.ToUpperInvariant())
            {
                case "ISNULL": t[j] = new Tok(T.Word, "COALESCE"); break;
                // LEN becomes length, which counts trailing spaces, unlike SQL Server's LEN, which
                // leaves them out.
                case "LEN": t[j] = new Tok(T.Word, "length"); break;
                // GETDATE becomes LOCALTIMESTAMP, which in PostgreSQL stays fixed at the start of
                // the transaction, unlike SQL Server, where each statement reads the clock anew.
                case "GETDATE": t.RemoveRange(j, 3); t.Insert(j, new Tok(T.Raw, "LOCALTIMESTAMP")); break;
                case "GETUTCDATE": t.RemoveRange(j, 3); t.Insert(j, new Tok(T.Raw, "(now() AT TIME ZONE 'UTC')")); break;
                case "HOST_NAME": t.RemoveRange(j, 3); t.Insert(j, new Tok(T.Raw, Quote(cx.HostName))); break;
                case "DATEADD":
                case "DATEDIFF":
                case "DATEPART":
                    if (t[j + 2].IsIdent) t[j + 2] = new Tok(T.Str, t[j + 2].V.ToLowerInvariant());
                    break;
                case "CAST":
                {
                    int close = Match(t, j + 1), asAt = -1;
                    for (int k = close - 1; k > j + 1 && asAt < 0; k--) if (t[k].Is("AS") && Depth(t, j + 2, k) == 0) asAt = k;
                    if (asAt > 0) ReplaceType(t, asAt + 1, close);
                    break;
                }
                case "CONVERT":
                {
                    int close = Match(t, j + 1);
                    var args = Split(t, j + 2, close);
                    if (args.Count < 2) break;
                    var expr = t.GetRange(args[1].From, args[1].To - args[1].From);
                    string? style = args.Count > 2 ? t[args[2].From].V : null;
                    var repl = new List<Tok>();
                    // Only style 112 is honored. Any other style argument is dropped here, while
                    // SQL Server formats the value by it.
                    if (style == "112")
                    {
                        repl.Add(new Tok(T.Raw, "to_char(")); repl.AddRange(expr); repl.Add(new Tok(T.Raw, ", 'YYYYMMDD')"));
                    }
                    else
                    {
                        repl.Add(new Tok(T.Raw, "CAST(")); repl.AddRange(expr); repl.Add(new Tok(T.Word, "AS"));
                        repl.Add(new Tok(T.Raw, MapType(t[args[0].From].V, TypeArgs(t, args[0].From + 1, args[0].To))));
                        repl.Add(new Tok(T.Op, ")"));
                    }
                    t.RemoveRange(j, close - j + 1);
                    t.InsertRange(j, repl);
                    j--;
                    break;
                }
            }
        }
    }

    static int Depth(List<Tok> t, int from, int to)
    {
        int d = 0;
        for (int k = from; k < to; k++) { if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--; }
        return d;
    }

    static string TypeArgs(List<Tok> t, int from, int to) => from < to ? string.Concat(t.GetRange(from, to - from).Select(x => x.V)) : "";

    static void ReplaceType(List<Tok> t, int from, int to)
    {
        string mapped = MapType(t[from].V, TypeArgs(t, from + 1, to));
        t.RemoveRange(from, to - from);
        t.Insert(from, new Tok(T.Raw, mapped));
    }

    /// <summary>A T-SQL type name (and its arguments such as "(8)") as a PostgreSQL type.</summary>
    public static string MapType(string name, string args) => name.ToLowerInvariant() switch
    {
        "int" or "integer" => "int",
        "bigint" => "bigint",
        "smallint" or "tinyint" => "smallint",
        "bit" => "boolean",
        "datetime" or "smalldatetime" or "datetime2" => "timestamp",
        "date" => "date",
        "time" => "time",
        "nvarchar" or "varchar" or "nchar" or "char" or "ntext" or "text" or "sysname" or "xml" => "citext",
        "varbinary" or "binary" or "image" or "rowversion" or "timestamp" => "bytea",
        "decimal" or "numeric" => "numeric" + args,
        "money" => "numeric(19,4)",
        "smallmoney" => "numeric(10,4)",
        "float" => "double precision",
        "real" => "real",
        "uniqueidentifier" => "uuid",
        _ => name + args
    };

    /// <summary>Puts the parameter values into the statement as literals that fit the column they meet (also 0/1 for bit columns).</summary>
    static void Params(List<Tok> t, Translated tr, List<string>? insertCols, IContext cx)
    {
        var targets = new Dictionary<int, string>();
        if (tr.Kind == "INSERT" && insertCols != null)
        {
            int v = t.FindIndex(x => x.Is("VALUES") || x.Is("SELECT"));
            if (v > 0)
            {
                var items = t[v].Is("VALUES") ? Split(t, v + 2, Match(t, v + 1)) : SelectItems(t, v);
                for (int k = 0; k < items.Count && k < insertCols.Count; k++)
                    if (items[k].To - items[k].From == 1) targets[items[k].From] = insertCols[k];
            }
        }
        for (int j = 0; j < t.Count; j++)
        {
            if (t[j].K != T.Param && t[j].K != T.Num) continue;
            Param? p = null;
            if (t[j].K == T.Param && !cx.Params.TryGetValue(t[j].V, out p)) throw new SqlError(137, $"Must declare the scalar variable \"{t[j].V}\".");
            string? col = null;
            if (targets.TryGetValue(j, out var c)) col = c;
            else if (j >= 2 && IsCompare(t[j - 1]) && t[j - 2].IsIdent) col = t[j - 2].V;
            else if (j + 2 < t.Count && IsCompare(t[j + 1]) && t[j + 2].IsIdent)
                col = j + 4 < t.Count && t[j + 3].IsOp(".") ? t[j + 4].V : t[j + 2].V;
            string? type = col == null ? null : cx.Schema.TypeOf(tr.Table, col);
            if (p != null) t[j] = new Tok(T.Raw, Literal(p.Value, type));
            else if (type == "bool" && t[j].V is "0" or "1") t[j] = new Tok(T.Raw, t[j].V == "1" ? "true" : "false"); // bit column = 1
        }
    }

    static bool IsCompare(Tok x) => x.K == T.Op && x.V is "=" or "<>" or "<" or ">" or "<=" or ">=" or "!=";

    static string Literal(object? v, string? type)
    {
        static string Num(string s) => s.StartsWith('-') ? "(" + s + ")" : s;
        bool toBool = type == "bool", toTime = type is "timestamp" or "date";
        switch (v)
        {
            case null:
            case DBNull:
                return "NULL";
            case bool b:
                return toBool ? (b ? "true" : "false") : type != null && type != "citext" && type != "text" ? (b ? "1" : "0") : (b ? "'1'" : "'0'");
            case long l:
                return toBool ? (l != 0 ? "true" : "false") : Num(l.ToString(CultureInfo.InvariantCulture));
            case double d:
                return "(" + d.ToString("R", CultureInfo.InvariantCulture) + ")::float8";
            case decimal m:
                return Num(m.ToString(CultureInfo.InvariantCulture));
            case DateTime dt:
                return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture).TrimEnd('.') + "'::timestamp";
            case TimeSpan ts:
                return type == "time" ? "'" + ts.ToString("c", CultureInfo.InvariantCulture) + "'::time"
                    : "'" + new DateTime(1900, 1, 1).Add(ts).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture).TrimEnd('.') + "'::timestamp";
            case byte[] bytes:
                return "'\\x" + Convert.ToHexString(bytes) + "'::bytea";
            case string s:
                if (toTime)
                {
                    // SQL Server reads '' as 1900-01-01, a time alone as that time on 1900-01-01, and US-style dates.
                    var us = CultureInfo.InvariantCulture; // month first, AM/PM
                    if (s.Trim().Length == 0) return "'1900-01-01'";
                    if (DateTime.TryParseExact(s.Trim(), TimeFormats, us, DateTimeStyles.None, out var tm))
                        return "'1900-01-01 " + tm.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                    if (DateTime.TryParse(s, us, DateTimeStyles.None, out var dt2))
                        return "'" + dt2.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture).TrimEnd('.') + "'";
                }
                if (type is "int4" or "int2" or "int8" or "numeric" or "float8" && s.Trim().Length == 0) return "0";
                return Quote(s);
            default:
                return Quote(Convert.ToString(v, CultureInfo.InvariantCulture) ?? "");
        }
    }

    /// <summary>SQL Server sorts NULLs first ascending and last descending; PostgreSQL the other way round.</summary>
    static void OrderBy(List<Tok> t)
    {
        for (int j = t.Count - 2; j >= 0; j--)
        {
            if (!t[j].Is("ORDER") || !t[j + 1].Is("BY")) continue;
            int end = ScopeEnd(t, j + 2, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "LIMIT", "OFFSET", "FOR", "UNION", "EXCEPT", "INTERSECT" });
            var items = Split(t, j + 2, end);
            for (int k = items.Count - 1; k >= 0; k--)
                t.Insert(items[k].To, new Tok(T.Raw, t[items[k].To - 1].Is("DESC") ? "NULLS LAST" : "NULLS FIRST"));
        }
    }

    /// <summary>TOP n becomes LIMIT n at the end of its SELECT.</summary>
    static void Top(List<Tok> t)
    {
        for (int s = t.Count - 1; s >= 0; s--)
        {
            if (!t[s].Is("SELECT")) continue;
            int j = s + 1;
            while (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) j++;
            if (j >= t.Count || !t[j].Is("TOP")) continue;
            List<Tok> n;
            if (t[j + 1].IsOp("(")) { int c = Match(t, j + 1); n = t.GetRange(j + 2, c - j - 2); t.RemoveRange(j, c - j + 1); }
            else { n = new List<Tok> { t[j + 1] }; t.RemoveRange(j, 2); }
            int end = ScopeEnd(t, j, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "UNION", "EXCEPT", "INTERSECT" });
            t.Insert(end, new Tok(T.Raw, "LIMIT " + Render(n)));
        }
    }

    // ---- CREATE TABLE ----

    static Translated CreateTable(List<Tok> t, Translated tr, IContext cx)
    {
        tr.Table = t[2].V;
        string table = Ident(tr.Table);
        int open = 3, close = Match(t, open);
        var defs = new List<string>();
        var types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (a, b) in Split(t, open + 1, close))
        {
            var item = t.GetRange(a, b - a);
            if (item[0].Is("CONSTRAINT") || item[0].Is("PRIMARY") || item[0].Is("UNIQUE") || item[0].Is("FOREIGN") || item[0].Is("CHECK"))
            {
                defs.Add(TableConstraint(item));
                continue;
            }
            string col = item[0].V;
            tr.After.Add($"COMMENT ON COLUMN {table}.{Ident(col)} IS {Quote(col)}");
            if (item.Count > 1 && item[1].Is("AS"))
            {
                var expr = item.GetRange(2, item.Count - 2).Where(x => !x.Is("PERSISTED")).ToList();
                var inner = expr.Where(x => x.IsIdent).ToList();
                // A computed column gets int unless its expression names exactly one earlier
                // column, and it is always STORED. SQL Server derives the type from the expression
                // and persists the column only when PERSISTED is given.
                string type = inner.Count == 1 && types.TryGetValue(inner[0].V, out var ty) ? ty : "int";
                defs.Add($"{Ident(col)} {type} GENERATED ALWAYS AS ({Render(expr)}) STORED");
                continue;
            }
            int k = 2;
            string args = "";
            if (k < item.Count && item[k].IsOp("(")) { int c = Match(item, k); args = TypeArgs(item, k, c + 1); k = c + 1; }
            // Character types lose their length here, so nvarchar(10) becomes citext with no limit
            // and a longer value is stored, where SQL Server refuses it as truncated. timestamp
            // and rowversion become plain bytea, which is not filled in on insert or update as SQL
            // Server does.
            string pgType = MapType(item[1].V, args);
            types[col] = pgType;
            var sb = new StringBuilder(Ident(col) + " " + pgType);
            while (k < item.Count)
            {
                var x = item[k];
                if (x.Is("IDENTITY"))
                {
                    sb.Append(" GENERATED BY DEFAULT AS IDENTITY");
                    // The seed and increment of IDENTITY(seed, increment) are skipped, so the
                    // column starts at 1 and steps by 1, unlike SQL Server, which uses them.
                    k = k + 1 < item.Count && item[k + 1].IsOp("(") ? Match(item, k + 1) + 1 : k + 1;
                }
                else if (x.Is("DEFAULT"))
                {
                    int e = k + 1;
                    if (item[e].IsOp("(")) e = Match(item, e) + 1;
                    else { if (item[e].IsOp("-")) e++; e++; if (e < item.Count && item[e].IsOp("(")) e = Match(item, e) + 1; }
                    var expr = new List<Tok>();
                    foreach (var y in item.GetRange(k + 1, e - k - 1))
                    {
                        // numbers become untyped literals, so that DEFAULT ((0)) also fits a boolean column
                        if (y.K == T.Num && expr.Count > 0 && expr[^1].IsOp("-")) expr[^1] = new Tok(T.Str, "-" + y.V);
                        else expr.Add(y.K == T.Num ? new Tok(T.Str, y.V) : y);
                    }
                    Functions(expr, cx);
                    sb.Append(" DEFAULT ").Append(Render(expr));
                    k = e;
                }
                else if (x.Is("CONSTRAINT") || x.Is("COLLATE")) k += 2;
                else if (x.Is("CLUSTERED") || x.Is("NONCLUSTERED") || x.Is("ROWGUIDCOL") || x.Is("SPARSE")) k++;
                else { sb.Append(' ').Append(x.K == T.QId ? Ident(x.V) : x.V); k++; }
            }
            defs.Add(sb.ToString());
        }
        tr.Sql = $"CREATE TABLE {table} (" + string.Join(", ", defs) + ")";
        return tr;
    }

    static string TableConstraint(List<Tok> item)
    {
        var keep = new List<Tok>();
        for (int k = 0; k < item.Count; k++)
        {
            var x = item[k];
            if (x.Is("CLUSTERED") || x.Is("NONCLUSTERED") || x.Is("ASC") || x.Is("DESC")) continue;
            if (x.Is("WITH") && k + 1 < item.Count && item[k + 1].IsOp("(")) { k = Match(item, k + 1); continue; }
            if (x.Is("ON") && k + 1 < item.Count && !item[k + 1].Is("DELETE") && !item[k + 1].Is("UPDATE")) { k++; continue; }
            keep.Add(x);
        }
        return Render(keep).ToString();
    }
}
