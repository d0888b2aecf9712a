// Stand-in for SQL Server for this project's tests and local runs (SQL Server cannot run here).
// This file runs a batch for one client connection on its own PostgreSQL connection: statements,
// IF / BEGIN..END control flow, transactions, @@IDENTITY and @@ROWCOUNT, and writes the results as TDS tokens.
using System.Globalization;
using Npgsql;

namespace SqlServerStandIn;

sealed class Session : IContext, IDisposable
{
    const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;

    readonly NpgsqlConnection pg;
    NpgsqlTransaction? tx;
    long txId;

    public Dictionary<string, Param> Params { get; private set; } = new(StringComparer.OrdinalIgnoreCase);
    public object? LastIdentity { get; private set; }
    public long RowCount { get; private set; }
    public int TranCount { get; private set; }
    public string HostName { get; set; } = "";
    public Schema Schema { get; }
    public string? LastError { get; private set; }

    public Session(string pgConnectionString, Schema schema)
    {
        Schema = schema;
        pg = new NpgsqlConnection(pgConnectionString);
        pg.Open();
        using var cmd = new NpgsqlCommand("SET DateStyle = 'ISO, MDY'", pg);
        cmd.ExecuteNonQuery();
    }

    public void Dispose() { tx?.Dispose(); pg.Dispose(); }

    /// <summary>The client reuses a pooled connection: its session starts afresh.</summary>
    public void Reset()
    {
        if (tx != null) { tx.Rollback(); tx = null; TranCount = 0; }
        LastIdentity = null;
        RowCount = 0;
    }

    /// <summary>Runs a batch; writes result sets and a DONE per statement. False when it stopped on an error (written too).</summary>
    public bool Run(string sql, Dictionary<string, Param> prms, TokenWriter w, bool inProc)
    {
        Params = prms;
        LastError = null;
        try
        {
            foreach (var node in Parser.Parse(Lexer.Lex(sql))) Exec(node, w, inProc);
            return true;
        }
        catch (SqlError e) { Fail(w, e.Number, e.Message); }
        catch (PostgresException e) { Fail(w, ErrorNumber(e), e.MessageText); }
        catch (Exception e) when (e is not IOException)
        {
            Console.Error.WriteLine("statement failed: " + e);
            Fail(w, 50000, e.Message);
        }
        return false;
    }

    void Fail(TokenWriter w, int number, string message)
    {
        LastError = message;
        w.Error(number, message);
    }

    static int ErrorNumber(PostgresException e) => e.SqlState switch
    {
        "42P01" => 208,   // invalid object name
        "42703" => 207,   // invalid column name
        "42601" => 102,   // incorrect syntax
        "23505" => 2627,  // duplicate key
        "23502" => 515,   // NULL into a NOT NULL column
        "22P02" or "22007" => 245, // conversion failed
        "22008" => 242,   // datetime out of range
        _ => 50000
    };

    void Exec(Node node, TokenWriter w, bool inProc)
    {
        switch (node)
        {
            case SqlNode s:
                RunSql(s.Toks, w, inProc);
                break;
            case IfNode f:
                var next = Condition(f.Cond) ? f.Then : f.Else;
                if (next != null) Exec(next, w, inProc);
                break;
            case BlockNode b:
                foreach (var n in b.Body) Exec(n, w, inProc);
                break;
            case TranNode tn:
                if (tn.Op == "BEGIN") { if (TranCount == 0) Begin(w); else TranCount++; }
                else if (TranCount == 0)
                    throw new SqlError(tn.Op == "COMMIT" ? 3902 : 3903, $"The {tn.Op} TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                else if (tn.Op == "COMMIT" && TranCount > 1) TranCount--;
                else End(w, tn.Op == "COMMIT");
                w.Done(inProc, TokenWriter.DoneMore, 0, 0);
                break;
            case ExecNode e:
                if (!e.Proc.Equals("sp_updatestats", StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(2812, $"Could not find stored procedure '{e.Proc}'.");
                using (var cmd = new NpgsqlCommand("ANALYZE", pg, tx)) cmd.ExecuteNonQuery();
                w.Done(inProc, TokenWriter.DoneMore, 0, 0);
                break;
            case FailNode f:
                if (f.Number == 3021 && TranCount == 0) throw new SqlError(3013, "BACKUP/RESTORE is not available on this server: the operation is terminating abnormally.");
                throw new SqlError(f.Number, f.Message);
        }
    }

    bool Condition(List<Tok> cond)
    {
        var q = new List<Tok> { new(T.Word, "SELECT"), new(T.Word, "CASE"), new(T.Word, "WHEN") };
        q.AddRange(cond);
        q.AddRange(new[] { new Tok(T.Word, "THEN"), new Tok(T.Num, "1"), new Tok(T.Word, "ELSE"), new Tok(T.Num, "0"), new Tok(T.Word, "END") });
        var tr = Translator.Translate(q, this);
        using var cmd = new NpgsqlCommand(tr.Sql, pg, tx);
        return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) == 1;
    }

    void RunSql(List<Tok> toks, TokenWriter w, bool inProc)
    {
        var tr = Translator.Translate(toks, this);
        long count = 0;
        using (var cmd = new NpgsqlCommand(tr.Sql, pg, tx))
        using (var r = cmd.ExecuteReader())
        {
            if (tr.Kind == "INSERT" && tr.IdentityColumn != null)
            {
                object? last = null;
                while (r.Read()) { count++; last = r.GetValue(0); }
                if (count > 0) LastIdentity = last;
            }
            else if (r.FieldCount > 0)
            {
                RowCount = WriteResult(r, tr, w);
                w.Done(inProc, TokenWriter.DoneMore | TokenWriter.DoneCount, CmdSelect, RowCount);
                return;
            }
            else count = Math.Max(r.RecordsAffected, 0);
        }
        if (tr.IdentityGiven)
            Execute($"SELECT setval(pg_get_serial_sequence('{Translator.Ident(tr.Table!)}', '{tr.IdentityColumn!.ToLowerInvariant()}'), " +
                    $"(SELECT max({Translator.Ident(tr.IdentityColumn)}) FROM {Translator.Ident(tr.Table!)}))");
        foreach (var a in tr.After) Execute(a);
        if (tr.Kind is "CREATE" or "ALTER" or "DROP") Schema.Load(pg);
        RowCount = count;
        ushort cmdId = tr.Kind switch { "INSERT" => CmdInsert, "UPDATE" => CmdUpdate, "DELETE" => CmdDelete, _ => 0 };
        w.Done(inProc, (ushort)(TokenWriter.DoneMore | (cmdId != 0 ? TokenWriter.DoneCount : 0)), cmdId, count);
    }

    void Execute(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, pg, tx);
        cmd.ExecuteNonQuery();
    }

    long WriteResult(NpgsqlDataReader r, Translated tr, TokenWriter w)
    {
        int n = r.FieldCount;
        var cols = new OutCol[n];
        for (int i = 0; i < n; i++)
        {
            string name = r.GetName(i);
            name = tr.Names.TryGetValue(name, out var s) ? s : Schema.Spelling(name) ?? (name == "?column?" ? "" : name);
            cols[i] = new OutCol(name, TokenWriter.Classify(r.GetFieldType(i)));
        }
        var rows = new List<object?[]>();
        while (r.Read())
        {
            var row = new object?[n];
            for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(row);
        }
        w.Result(cols, rows);
        return rows.Count;
    }

    // ---- transactions ----

    void Begin(TokenWriter w)
    {
        tx = pg.BeginTransaction();
        TranCount = 1;
        w.EnvChange(8, BitConverter.GetBytes(++txId), Array.Empty<byte>());
    }

    void End(TokenWriter w, bool commit)
    {
        if (commit) tx!.Commit(); else tx!.Rollback();
        tx = null;
        TranCount = 0;
        w.EnvChange((byte)(commit ? 9 : 10), Array.Empty<byte>(), BitConverter.GetBytes(txId));
    }

    /// <summary>Transaction manager request from the client (SqlConnection.BeginTransaction, Commit, Rollback).</summary>
    public bool Transaction(int request, TokenWriter w)
    {
        try
        {
            switch (request)
            {
                case 5: if (TranCount == 0) Begin(w); else TranCount++; return true;
                case 7:
                case 8:
                    if (TranCount == 0) throw new SqlError(3902, "The transaction request has no corresponding BEGIN TRANSACTION.");
                    End(w, request == 7);
                    return true;
                default: throw new SqlError(50000, $"Transaction manager request {request} is not supported.");
            }
        }
        catch (SqlError e) { Fail(w, e.Number, e.Message); }
        catch (PostgresException e) { tx = null; TranCount = 0; Fail(w, ErrorNumber(e), e.MessageText); }
        return false;
    }
}
