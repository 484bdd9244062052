// Stands in for SQL Server (part 2 of 2): reads T-SQL text far enough to split a batch into statements and to answer
// each statement as an empty database would (SELECT: no rows, except where an empty database still gives one row,
// such as COUNT(*) or SELECT GETDATE(), whose values it computes: COUNT 0, SUM/AVG/MIN/MAX NULL, ISNULL/COALESCE
// their fallback, + and -; INSERT: its rows; UPDATE, DELETE: 0). A '*' or 'alias.*' gives the columns of what it selects
// from where the statement or connection defines them: a derived table, a CTE (WITH), a #temp table (CREATE/DROP TABLE).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>A token of T-SQL text. Kind: w word, q [quoted] name, s 'string', n number, p punctuation.</summary>
    class Tok
    {
        public char Kind;
        public string T, V;
        public int Depth, Pos, End;
        public string U => Kind == 'w' ? T.ToUpperInvariant() : T;
    }

    /// <summary>What an empty database answers to one statement: a result set (Names, Row null when no row) and/or a row count.</summary>
    class Answer
    {
        public List<string> Names;
        public object[] Row;
        public int Count = -1;
        public byte CurCmd;
    }

    static class TSql
    {
        static readonly HashSet<string> Starters = Words("SELECT INSERT UPDATE DELETE MERGE SET DECLARE EXEC EXECUTE IF WHILE BEGIN COMMIT ROLLBACK SAVE WITH CREATE ALTER DROP TRUNCATE PRINT RETURN USE RAISERROR THROW WAITFOR OPEN CLOSE FETCH DEALLOCATE");
        static readonly HashSet<string> Clauses = Words("FROM INTO WHERE GROUP HAVING ORDER UNION EXCEPT INTERSECT OPTION FOR");
        static readonly HashSet<string> Aggregates = Words("COUNT COUNT_BIG SUM AVG MIN MAX STDEV STDEVP VAR VARP");
        static readonly HashSet<string> Main = Words("SELECT INSERT UPDATE DELETE MERGE");

        /// <summary>The NULL that SUM, AVG, MIN, MAX give over no rows: numeric, so ISNULL(SUM(x), 0) is a decimal as in SQL Server.</summary>
        public static readonly object NullNumber = new object();

        static HashSet<string> Words(string s) => new HashSet<string>(s.Split(' '));

        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, d = 0;
            while (i < s.Length)
            {
                char c = s[i], n = i + 1 < s.Length ? s[i + 1] : '\0', k;
                int st = i;
                string v = null;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && n == '-') { i = s.IndexOf('\n', i); if (i < 0) i = s.Length; continue; }
                if (c == '/' && n == '*')
                {
                    for (int nest = 0; i < s.Length;)
                        if (string.CompareOrdinal(s, i, "/*", 0, 2) == 0) { nest++; i += 2; }
                        else if (string.CompareOrdinal(s, i, "*/", 0, 2) == 0) { i += 2; if (--nest == 0) break; }
                        else i++;
                    continue;
                }
                if (c == '\'' || (c == 'N' || c == 'n') && n == '\'') { k = 's'; if (c != '\'') i++; v = Quoted(s, ref i, '\''); }
                else if (c == '[') { k = 'q'; v = Quoted(s, ref i, ']'); }
                else if (c == '"') { k = 'q'; v = Quoted(s, ref i, '"'); }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    k = 'w';
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || "_@#$".IndexOf(s[i]) >= 0)) i++;
                }
                else if (char.IsDigit(c) || c == '.' && char.IsDigit(n))
                {
                    k = 'n';
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                }
                else { k = 'p'; i += (c == '<' || c == '>' || c == '!') && (n == '=' || n == '>') ? 2 : 1; }
                if (c == ')' && d > 0) d--;
                var t = s.Substring(st, i - st);
                r.Add(new Tok { Kind = k, T = t, V = v ?? t, Depth = d, Pos = st, End = i });
                if (c == '(') d++;
            }
            return r;
        }

        static string Quoted(string s, ref int i, char close)
        {
            var b = new StringBuilder();
            for (i++; i < s.Length; i++)
            {
                if (s[i] != close) { b.Append(s[i]); continue; }
                if (i + 1 < s.Length && s[i + 1] == close) { b.Append(close); i++; continue; }
                i++;
                break;
            }
            return b.ToString();
        }

        /// <summary>Splits a batch at ';' and where a new statement begins without one (T-SQL needs no ';').</summary>
        public static List<List<Tok>> Split(List<Tok> t)
        {
            var all = new List<List<Tok>>();
            var cur = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                bool top = k.Depth == 0;
                if (top && k.T == ";") { if (cur.Count > 0) all.Add(cur); cur = new List<Tok>(); continue; }
                if (top && cur.Count > 0 && k.Kind == 'w' && Starters.Contains(k.U) && !Continues(cur, k, i + 1 < t.Count ? t[i + 1] : null))
                {
                    all.Add(cur);
                    cur = new List<Tok>();
                }
                cur.Add(k);
            }
            if (cur.Count > 0) all.Add(cur);
            return all;
        }

        static bool Continues(List<Tok> cur, Tok k, Tok next)
        {
            string first = cur[0].U, prev = cur[cur.Count - 1].U, u = k.U;
            bool Has(params string[] w) => cur.Any(x => x.Depth == 0 && x.Kind == 'w' && w.Contains(x.U));
            if (u == "WITH" && next != null && next.T == "(") return true;                     // table hint: WITH (NOLOCK)
            if (prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT" || prev == "FOR") return true;
            if (first == "MERGE" || (first == "CREATE" || first == "ALTER") && cur.Count > 1 && Words("PROC PROCEDURE FUNCTION TRIGGER VIEW").Contains(cur[1].U)) return true;
            if (first == "WITH") return Main.Contains(u) && !Has("SELECT", "INSERT", "UPDATE", "DELETE", "MERGE");
            if (first == "INSERT") return (u == "SELECT" || u == "EXEC" || u == "EXECUTE") && !Has("VALUES", "SELECT", "EXEC", "EXECUTE");
            return first == "UPDATE" && u == "SET" && !Has("SET");
        }

        public static Answer Answer(List<Tok> st, Session s)
        {
            var a = new Answer();
            int m = st[0].U == "WITH" ? st.FindIndex(x => x.Depth == 0 && x.Kind == 'w' && Main.Contains(x.U)) : 0;
            // the tables whose columns this statement knows: the connection's #temp tables and the CTEs, name [(cols)] AS (SELECT ...)
            var known = new Dictionary<string, List<string>>(s.Temps, StringComparer.OrdinalIgnoreCase);
            for (int k = 1; m > 0 && k + 3 < m; k = Close(st, k + 1) + 2)
            {
                string name = st[k].V;
                List<string> cols = null;
                if (st[++k].T == "(") { cols = st.GetRange(k + 1, Close(st, k) - k - 1).Where(x => x.T != ",").Select(x => x.V).ToList(); k = Close(st, k) + 1; }
                if (st[k].U != "AS" || st[k + 2].U != "SELECT") break;
                known[name] = cols ?? Select(st, k + 2, s, known).Names;
            }
            switch (m < 0 ? "" : st[m].U)
            {
                case "SELECT":
                    a = Select(st, m, s, known);
                    break;
                case "INSERT":
                    a.CurCmd = 0xC3;
                    int values = Find(st, m, st.Count, 0, "VALUES"), select = Find(st, m, st.Count, 0, "SELECT");
                    a.Count = values >= 0 ? Math.Max(1, st.Skip(values).Count(x => x.Depth == 0 && x.T == "(")) : select >= 0 ? Select(st, select, s, known).Count : 0;
                    if (a.Count > 0) s.Identity = Interlocked.Increment(ref Program.Identities);
                    break;
                case "UPDATE": a.CurCmd = 0xC5; a.Count = 0; break;
                case "DELETE": a.CurCmd = 0xC4; a.Count = 0; break;
                case "MERGE": a.Count = 0; break;
                case "SET":
                    if (st.Count > 2 && st[1].U == "NOCOUNT") s.NoCount = st[2].U == "ON";
                    break;
                case "CREATE":   // CREATE TABLE #name (col type, ..., [CONSTRAINT | PRIMARY KEY ...])
                    if (st.Count > 3 && st[1].U == "TABLE" && st[2].T.StartsWith("#") && st[3].T == "(")
                    {
                        var cols = new List<string>();
                        for (int k = 4; k < st.Count; k++)
                            if (st[k].Depth == 1 && (k == 4 || st[k - 1].T == "," && st[k - 1].Depth == 1) && !Words("CONSTRAINT PRIMARY UNIQUE INDEX CHECK FOREIGN").Contains(st[k].U)) cols.Add(st[k].V);
                        s.Temps[st[2].T] = cols;
                    }
                    break;
                case "DROP":
                    if (st.Count > 2 && st[1].U == "TABLE") foreach (var x in st.Skip(2)) s.Temps.Remove(x.T);
                    break;
            }
            s.LastCount = a.Count;
            return a;
        }

        /// <summary>The SELECT at t[i], down to the end of its own parentheses.</summary>
        static Answer Select(List<Tok> t, int i, Session s, Dictionary<string, List<string>> known)
        {
            int d = t[i].Depth, j = i + 1, end = j;
            while (end < t.Count && t[end].Depth >= d) end++;
            string U(int x) => x < end ? t[x].U : "";
            if (U(j) == "DISTINCT" || U(j) == "ALL") j++;
            if (U(j) == "TOP")
            {
                if (t[++j].T == "(") j = Close(t, j);
                if (U(++j) == "PERCENT") j++;
                if (U(j) == "WITH") j += 2;
            }
            var items = new List<List<Tok>> { new List<Tok>() };
            for (; j < end && !(t[j].Depth == d && t[j].Kind == 'w' && Clauses.Contains(t[j].U)); j++)
                if (t[j].Depth == d && t[j].T == ",") items.Add(new List<Tok>());
                else items[items.Count - 1].Add(t[j]);

            var env = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            int from = Find(t, j, end, d, "FROM"), where = Find(t, j, end, d, "WHERE");
            bool one = false;
            if (from < 0) one = true;
            var sources = Sources(t, from, end, d, s, known);
            if (from >= 0 && U(from + 1) == "(" && U(from + 2) == "SELECT")
            {
                // a derived table: as many rows as it has, unless joined to a table
                var sub = sources[0].Value;
                int k = Close(t, from + 1) + 1;
                if (U(k) == "AS") k++;
                if (k < end && (t[k].Kind == 'q' || t[k].Kind == 'w' && !Clauses.Contains(t[k].U) && !Words("LEFT INNER JOIN CROSS RIGHT FULL OUTER").Contains(t[k].U))) k++;
                one = sub.Row != null && !Words(", INNER JOIN CROSS RIGHT FULL").Contains(U(k));
                for (int x = 0; one && x < sub.Names.Count; x++) env[sub.Names[x]] = sub.Row[x];
            }
            bool aggregate = Find(t, j, end, d, "GROUP") < 0 && items.Any(HasAggregate);
            if (from >= 0 && !one) one = aggregate;   // an aggregate without GROUP BY gives one row, whatever it reads
            // the row read back right after an INSERT: ... WHERE @@ROWCOUNT > 0 AND [id] = scope_identity()
            bool readBack = where >= 0 && s.LastCount > 0 && t.Skip(where).Take(end - where).Any(x => x.U == "@@ROWCOUNT" || x.U == "SCOPE_IDENTITY");
            if (readBack)
            {
                one = true;
                for (int x = where; x + 2 < end; x++)
                    if (t[x + 1].T == "=" && t[x + 2].U == "SCOPE_IDENTITY") env[t[x].V] = s.Identity;
            }

            // EF's empty set: ... FROM ( SELECT 1 AS X ) AS [SingleRowTable1] WHERE 1 = 0
            if (!aggregate && where >= 0 && where + 3 < end && U(where + 1) == "1" && t[where + 2].T == "=" && U(where + 3) == "0") one = false;
            var a = new Answer { CurCmd = 0xC1, Names = new List<string>(), Count = one ? 1 : 0 };
            var exprs = new List<List<Tok>>();
            foreach (var it in items)
            {
                var name = Item(it, out var expr);
                if (name == null)   // '*' or 'alias.*': the columns of the sources this stand-in knows
                {
                    foreach (var src in sources.Where(x => x.Value != null && (it.Count < 3 || string.Equals(x.Key, it[it.Count - 3].V, StringComparison.OrdinalIgnoreCase))))
                        foreach (var col in src.Value.Names)
                        {
                            a.Names.Add(col);
                            exprs.Add(new List<Tok> { new Tok { Kind = 'q', T = col, V = col } });
                        }
                    continue;
                }
                a.Names.Add(name);
                exprs.Add(expr);
            }
            if (one) a.Row = exprs.Select(e => Eval(e, env, s)).ToArray();
            // the other store-generated columns read back: a rowversion (timestamp) the server stamps on the row
            if (readBack) for (int x = 0; x < a.Row.Length; x++) if (a.Row[x] == null) a.Row[x] = BitConverter.GetBytes(Interlocked.Increment(ref Program.Identities)).Reverse().ToArray();
            // EF's read-back of a key it had the INSERT write to a table variable: OUTPUT inserted.[id] INTO @generated_keys
            if (one && from >= 0 && U(from + 1).StartsWith("@") && s.LastCount > 0) a.Row = exprs.Select(e => (object)s.Identity).ToArray();
            // SELECT ... INTO and SELECT @var = ... give no result set
            if (Find(t, j, end, d, "INTO") >= 0 || items[0].Count > 1 && items[0][0].T.StartsWith("@") && items[0][1].T == "=") a.Names = null;
            return a;
        }

        /// <summary>What FROM reads, by alias: a derived table's answer, a known table's columns, or null for a table this stand-in doesn't know.</summary>
        static List<KeyValuePair<string, Answer>> Sources(List<Tok> t, int from, int end, int d, Session s, Dictionary<string, List<string>> known)
        {
            var r = new List<KeyValuePair<string, Answer>>();
            for (int k = from + 1; from >= 0 && k < end && !(t[k].Depth == d && t[k].Kind == 'w' && Clauses.Contains(t[k].U)); k++)
            {
                if (k > from + 1 && !(t[k - 1].Depth == d && (t[k - 1].T == "," || t[k - 1].U == "JOIN" || t[k - 1].U == "APPLY"))) continue;
                Answer a = null;
                if (t[k].T == "(") { if (t[k + 1].U == "SELECT") a = Select(t, k + 1, s, known); k = Close(t, k); }
                else
                {
                    while (k + 2 < end && t[k + 1].T == ".") k += 2;
                    if (known.TryGetValue(t[k].V, out var cols)) a = new Answer { Names = cols };
                }
                string alias = t[k].V;
                if (k + 1 < end && t[k + 1].U == "AS") k++;
                if (k + 1 < end && (t[k + 1].Kind == 'q' || t[k + 1].Kind == 'w' && !Clauses.Contains(t[k + 1].U) && !Words("LEFT INNER JOIN CROSS OUTER RIGHT FULL ON WITH").Contains(t[k + 1].U))) alias = t[++k].V;
                r.Add(new KeyValuePair<string, Answer>(alias, a));
            }
            return r;
        }

        /// <summary>The column name of a select item, and its expression; null for '*'.</summary>
        static string Item(List<Tok> it, out List<Tok> expr)
        {
            int n = it.Count;
            expr = it;
            if (n == 0 || it[n - 1].T == "*") return null;
            if (n > 2 && it[1].T == "=" && (it[0].Kind == 'q' || it[0].Kind == 'w' && !it[0].T.StartsWith("@"))) { expr = it.GetRange(2, n - 2); return it[0].V; }
            if (n > 2 && it[n - 2].U == "AS") { expr = it.GetRange(0, n - 2); return it[n - 1].V; }
            var last = it[n - 1];
            bool name = last.Kind == 'q' || last.Kind == 'w' && !last.T.StartsWith("@") && last.U != "END" && last.U != "NULL";
            if (n == 1 || n > 2 && it[n - 2].T == ".") return name ? last.V : "";
            if (name && (it[n - 2].Kind != 'p' || it[n - 2].T == ")")) { expr = it.GetRange(0, n - 1); return last.V; }
            return "";
        }

        static bool HasAggregate(List<Tok> it)
        {
            for (int k = 0; k + 1 < it.Count && it[k].U != "SELECT"; k++)
                if (Aggregates.Contains(it[k].U) && it[k + 1].T == "(")
                {
                    int c = Close(it, k + 1);
                    if (c + 1 >= it.Count || it[c + 1].U != "OVER") return true;
                }
            return false;
        }

        /// <summary>The value of an expression in the one row an empty database gives.</summary>
        static object Eval(List<Tok> e, Dictionary<string, object> env, Session s)
        {
            while (e.Count > 1 && e[0].T == "(" && Close(e, 0) == e.Count - 1) e = e.GetRange(1, e.Count - 2);
            int n = e.Count;
            if (n == 0) return null;
            var f = e[0];
            // + and -, left to right: the last one at the top level (outside CASE ... END) that follows an operand
            for (int k = n - 1, cases = 0; k > 0; k--)
            {
                if (e[k].Depth != f.Depth) continue;
                if (e[k].U == "END") cases++;
                else if (e[k].U == "CASE") cases--;
                else if (cases == 0 && (e[k].T == "+" || e[k].T == "-") && (e[k - 1].Kind != 'p' || e[k - 1].T == ")"))
                    return Arith(Eval(e.GetRange(0, k), env, s), e[k].T, Eval(e.GetRange(k + 1, n - k - 1), env, s));
            }
            if (n > 1 && (f.T == "-" || f.T == "+")) return Arith(0, f.T, Eval(e.GetRange(1, n - 1), env, s));
            if (n == 1 && f.Kind == 'n')
                return int.TryParse(f.T, out int iv) ? iv : decimal.TryParse(f.T, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal dv) ? (object)dv : null;
            if (n == 1 && f.Kind == 's') return f.V;
            switch (f.U)
            {
                case "@@IDENTITY": return s.Identity;
                case "@@VERSION": return Program.Version;
                case "CURRENT_TIMESTAMP": return DateTime.Now;
                case "CASE":   // no row exists, so EXISTS and the tests on columns are false: the ELSE branch
                    int el = e.FindLastIndex(x => x.Depth == f.Depth && x.U == "ELSE");
                    return el < 0 ? null : Eval(e.GetRange(el + 1, n - el - 2), env, s);
            }
            // the program's own scalar function dbo.f_get_zjm (EVMETOR.ESHOP5.Application/src/Common/f_get_zjm.sql): the pinyin initials of a text
            if (n > 4 && f.U == "DBO" && e[2].U == "F_GET_ZJM" && e[3].T == "(" && Close(e, 3) == n - 1)
            {
                var arg = e.GetRange(4, n - 5);
                return Zjm((arg.Count == 1 && s.Params.TryGetValue(arg[0].T, out object text) ? text : Eval(arg, env, s)) as string);
            }
            if (n > 2 && e[1].T == "(" && Close(e, 1) == n - 1)
            {
                var args = new List<List<Tok>> { new List<Tok>() };
                foreach (var x in e.GetRange(2, n - 3))
                    if (x.T == "," && x.Depth == e[1].Depth + 1) args.Add(new List<Tok>());
                    else args[args.Count - 1].Add(x);
                switch (f.U)
                {
                    case "COUNT": return 0;
                    case "COUNT_BIG": return 0L;
                    case "ISNULL": case "COALESCE":
                        var vs = args.Select(x => Eval(x, env, s)).ToList();
                        var v1 = vs.FirstOrDefault(v => v != null && v != NullNumber);
                        return vs[0] == NullNumber && v1 != null ? Convert.ToDecimal(v1, CultureInfo.InvariantCulture) : v1 ?? vs[0];
                    case "CAST":
                        int at = args[0].FindLastIndex(x => x.U == "AS" && x.Depth == e[1].Depth + 1);
                        return Conv(Eval(args[0].GetRange(0, at), env, s), args[0][at + 1].U);
                    case "CONVERT": return Conv(Eval(args[1], env, s), args[0][0].U);
                    case "SCOPE_IDENTITY": case "IDENT_CURRENT": return s.Identity;
                    case "SERVERPROPERTY": return Program.ServerProperty(Eval(args[0], env, s) as string);
                    case "DB_NAME": return s.Database;
                    case "GETDATE": case "SYSDATETIME": return DateTime.Now;
                    case "GETUTCDATE": case "SYSUTCDATETIME": return DateTime.UtcNow;
                }
                return Aggregates.Contains(f.U) ? NullNumber : null;   // SUM, AVG, MIN, MAX over no rows; other functions
            }
            var last = e[n - 1];
            return (last.Kind == 'w' || last.Kind == 'q') && env.TryGetValue(last.V, out object v2) ? v2 : null;
        }

        /// <summary>a + b or a - b as SQL Server computes them: NULL in, NULL out; numbers widen to decimal; '+' joins strings; a date moves by days.</summary>
        static object Arith(object a, string op, object b)
        {
            int sign = op == "+" ? 1 : -1;
            if (a is string x && b is string y) return sign > 0 ? x + y : null;
            if (a == null || b == null) return null;
            if (a == NullNumber || b == NullNumber) return NullNumber;
            bool Number(object v) => v is int || v is long || v is decimal;
            var c = CultureInfo.InvariantCulture;
            if (a is DateTime d && Number(b)) return d.AddDays(sign * Convert.ToDouble(b, c));
            if (!Number(a) || !Number(b)) return null;
            if (a is decimal || b is decimal) return Convert.ToDecimal(a, c) + sign * Convert.ToDecimal(b, c);
            if (a is long || b is long) return Convert.ToInt64(a, c) + sign * Convert.ToInt64(b, c);
            return (int)a + sign * (int)b;
        }

        static readonly int[] ZjmStarts = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8,
            0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1 };

        /// <summary>What dbo.f_get_zjm gives: each hanzi of GB2312's first level (ordered by pinyin) as the initial of its
        /// range, any other character as it is.</summary>
        static string Zjm(string text)
        {
            if (text == null) return null;
            var gb = Encoding.GetEncoding(936);
            var r = new StringBuilder();
            foreach (char c in text)
            {
                byte[] b = gb.GetBytes(c.ToString());
                int code = b.Length == 2 ? b[0] << 8 | b[1] : 0;
                r.Append(code >= 0xB0A1 && code <= 0xD7F9 ? "ABCDEFGHJKLMNOPQRSTWXYZ"[Array.FindLastIndex(ZjmStarts, x => x <= code)] : c);
            }
            return r.ToString();
        }

        static object Conv(object v, string type)
        {
            if (v == null || v == NullNumber) return null;
            var c = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "INT": case "SMALLINT": case "TINYINT": return Convert.ToInt32(v, c);
                case "BIGINT": return Convert.ToInt64(v, c);
                case "BIT": return Convert.ToInt32(v, c) != 0;
                case "DECIMAL": case "NUMERIC": case "MONEY": case "FLOAT": case "REAL": return Convert.ToDecimal(v, c);
                case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR": return Convert.ToString(v, c);
                case "DATETIME": case "DATETIME2": case "DATE": case "SMALLDATETIME": return Convert.ToDateTime(v, c);
            }
            return v;
        }

        static int Close(List<Tok> t, int open)
        {
            for (int k = open + 1; k < t.Count; k++)
                if (t[k].T == ")" && t[k].Depth == t[open].Depth) return k;
            return t.Count - 1;
        }

        static int Find(List<Tok> t, int from, int end, int depth, string word)
        {
            for (int k = from; k < end; k++)
                if (t[k].Depth == depth && t[k].Kind == 'w' && t[k].U == word) return k;
            return -1;
        }
    }
}
