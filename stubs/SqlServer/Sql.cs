// Stand-in for SQL Server for this project's tests and local runs (SQL Server cannot run here).
// This file reads T-SQL: a tokenizer, and a parser that splits a batch into statements and the
// control flow the code sends (IF [NOT] EXISTS, IF @@ROWCOUNT, BEGIN..END, BEGIN/COMMIT TRANSACTION).
using System.Text;

namespace SqlServerStandIn;

enum T { Word, QId, Str, Num, Param, Var, Op, Raw }

sealed class Tok
{
    public T K;
    public string V;
    public Tok(T k, string v) { K = k; V = v; }
    public bool Is(string w) => K == T.Word && string.Equals(V, w, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string o) => K == T.Op && V == o;
    public bool IsIdent => K == T.Word || K == T.QId;
    public override string ToString() => V;
}

/// <summary>An error reported to the client as an ERROR token, with a SQL Server error number.</summary>
sealed class SqlError : Exception
{
    public int Number;
    public SqlError(int number, string message) : base(message) { Number = number; }
}

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? n : e + 2; continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == '\'')
                    {
                        if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                        i++; break;
                    }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok(T.Str, sb.ToString()));
                continue;
            }
            // Double quotes always delimit an identifier here, whatever QUOTED_IDENTIFIER is,
            // while SQL Server reads them as a string when that option is OFF.
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < n)
                {
                    if (s[i] == close)
                    {
                        if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                        break;
                    }
                    sb.Append(s[i++]);
                }
                i++;
                r.Add(new Tok(T.QId, sb.ToString()));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                int st = i;
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                {
                    i += 2;
                    while (i < n && char.IsDigit(s[i])) i++;
                }
                r.Add(new Tok(T.Num, s[st..i]));
                continue;
            }
            if (c == '@')
            {
                int st = i;
                bool isVar = i + 1 < n && s[i + 1] == '@';
                i += isVar ? 2 : 1;
                while (i < n && IsNameChar(s[i])) i++;
                r.Add(new Tok(isVar ? T.Var : T.Param, s[st..i]));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#')
            {
                int st = i;
                while (i < n && IsNameChar(s[i])) i++;
                r.Add(new Tok(T.Word, s[st..i]));
                continue;
            }
            if (i + 1 < n)
            {
                string two = s.Substring(i, 2);
                if (two is "<>" or "<=" or ">=" or "!=" or "!<" or "!>")
                {
                    r.Add(new Tok(T.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                    i += 2; continue;
                }
            }
            r.Add(new Tok(T.Op, c.ToString()));
            i++;
        }
        return r;
    }

    static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';
}

abstract class Node { }
sealed class SqlNode : Node { public List<Tok> Toks = new(); }
sealed class IfNode : Node { public List<Tok> Cond = new(); public Node? Then; public Node? Else; }
sealed class BlockNode : Node { public List<Node> Body = new(); }
sealed class TranNode : Node { public string Op = ""; }
sealed class ExecNode : Node { public string Proc = ""; }
sealed class FailNode : Node { public int Number; public string Message = ""; }

/// <summary>Splits a batch into statements. Statements may follow each other without ';'.</summary>
sealed class Parser
{
    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "COMMIT", "ROLLBACK", "USE", "SET",
        "EXEC", "EXECUTE", "DECLARE", "BACKUP", "RESTORE", "WHILE", "RETURN", "CREATE", "ALTER", "DROP", "TRUNCATE",
        "GO", "PRINT", "SAVE"
    };

    readonly List<Tok> t;
    int i;

    Parser(List<Tok> toks) { t = toks; }

    public static List<Node> Parse(List<Tok> toks)
    {
        var p = new Parser(toks);
        var list = new List<Node>();
        while (p.Skip())
        {
            var node = p.One();
            if (node != null) list.Add(node);
        }
        return list;
    }

    bool Skip()
    {
        while (i < t.Count && t[i].IsOp(";")) i++;
        return i < t.Count;
    }

    bool NextIs(params string[] words) => i + 1 < t.Count && words.Any(w => t[i + 1].Is(w));

    Node? One()
    {
        var w = t[i];
        // USE only skips one name token here: the database is never switched and no ENVCHANGE is
        // sent, unlike SQL Server.
        if (w.Is("USE")) { i += 2; return null; }
        // GO is skipped here, though SQL Server itself does not accept GO; only client tools treat
        // it as a batch separator.
        if (w.Is("GO")) { i++; return null; }
        // SET options are consumed and never applied, unlike SQL Server.
        if (w.Is("SET")) { i = End(i, "SET"); return null; }
        if (w.Is("IF"))
        {
            int e = End(i + 1, "IF");
            var node = new IfNode { Cond = t.GetRange(i + 1, e - i - 1) };
            i = e;
            if (Skip()) node.Then = One();
            if (Skip() && t[i].Is("ELSE")) { i++; if (Skip()) node.Else = One(); }
            return node;
        }
        if (w.Is("BEGIN"))
        {
            if (NextIs("TRAN", "TRANSACTION")) { i += 2; return new TranNode { Op = "BEGIN" }; }
            i++;
            var block = new BlockNode();
            while (Skip() && !t[i].Is("END"))
            {
                var node = One();
                if (node != null) block.Body.Add(node);
            }
            i++;
            return block;
        }
        if (w.Is("COMMIT") || w.Is("ROLLBACK"))
        {
            if (NextIs("TRAN", "TRANSACTION", "WORK")) i++;
            i++;
            return new TranNode { Op = w.V.ToUpperInvariant() };
        }
        if (w.Is("EXEC") || w.Is("EXECUTE"))
        {
            string proc = i + 1 < t.Count ? t[i + 1].V : "";
            i = End(i, "EXEC");
            return new ExecNode { Proc = proc };
        }
        if (w.Is("BACKUP") || w.Is("RESTORE"))
        {
            i = End(i, "BACKUP");
            // BACKUP and RESTORE always fail with error 3021 here, even outside a transaction,
            // where SQL Server would run them.
            return new FailNode { Number = 3021, Message = "Cannot perform a backup or restore operation within a transaction." };
        }
        if (w.Is("ELSE") || w.Is("END") || w.Is("DECLARE") || w.Is("WHILE") || w.Is("PRINT") || w.Is("RETURN") || w.Is("SAVE"))
        {
            i++;
            return new FailNode { Number = 156, Message = $"Incorrect syntax near the keyword '{w.V}'." };
        }
        int end = End(i, w.V.ToUpperInvariant());
        var sql = new SqlNode { Toks = t.GetRange(i, end - i) };
        i = end;
        return sql;
    }

    /// <summary>Where the statement of the given kind that starts at (or, for IF, whose condition starts at) index i ends.</summary>
    int End(int start, string kind)
    {
        int j = kind == "IF" ? start : start + 1, depth = 0, cases = 0;
        bool sawSet = false, sawSelect = false, sawValues = false;
        for (; j < t.Count; j++)
        {
            var x = t[j];
            if (x.K == T.Op)
            {
                if (x.V == "(") depth++;
                else if (x.V == ")") depth--;
                else if (x.V == ";" && depth == 0) break;
                continue;
            }
            if (x.K != T.Word || depth > 0) continue;
            if (x.Is("CASE")) { cases++; continue; }
            if (cases > 0) { if (x.Is("END")) cases--; continue; }
            if (x.Is("VALUES")) sawValues = true;
            if (!Starters.Contains(x.V)) continue;
            var prev = t[j - 1];
            if (x.Is("SELECT") && ((kind == "INSERT" && !sawSelect && !sawValues) || prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")))
            {
                sawSelect = true; continue;
            }
            if (x.Is("SET") && kind == "UPDATE" && !sawSet) { sawSet = true; continue; }
            if ((x.Is("ALTER") || x.Is("DROP")) && kind == "ALTER" && j + 1 < t.Count && (t[j + 1].Is("COLUMN") || t[j + 1].Is("CONSTRAINT"))) continue;
            break;
        }
        return j;
    }
}
