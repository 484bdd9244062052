// Stands in for SQL Server (part 1 of 2): a TDS 7.x listener on 127.0.0.1 that System.Data.SqlClient and EF6 connect to
// without encryption. It answers every batch and RPC as an empty database would (TSql.cs), handles transactions and
// attention, and writes each statement with its parameters to its log, one line each.
// Usage: mono SqlServerStandIn.exe [--port 14330] [--log file]   (no --log: stdout)
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        public const string Version = "Microsoft SQL Server 2012 - 11.0.3000.0 (stand-in)";
        /// <summary>Chinese_PRC_CI_AS: the server collation; varchar values are code page 936.</summary>
        public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
        public static readonly Encoding Ansi = Encoding.GetEncoding(936);
        public static long Identities, Transactions;
        static TextWriter log;
        static int connections;

        static void Main(string[] args)
        {
            int port = 14330;
            string file = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--log") file = args[i + 1];
            log = file == null ? Console.Out : new StreamWriter(file, true, new UTF8Encoding(false)) { AutoFlush = true };
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                var s = new Session(listener.AcceptTcpClient(), Interlocked.Increment(ref connections));
                new Thread(s.Run) { IsBackground = true }.Start();
            }
        }

        public static void Log(int id, string text)
        {
            lock (log) { log.WriteLine("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, id, text); log.Flush(); }
        }

        public static object ServerProperty(string name)
        {
            switch ((name ?? "").ToUpperInvariant())
            {
                case "ENGINEEDITION": return 3;
                case "PRODUCTVERSION": return "11.0.3000.0";
                case "EDITION": return "Developer Edition";
            }
            return null;
        }
    }

    /// <summary>One client connection, served on its own thread.</summary>
    class Session
    {
        static readonly string[] Procs = { "", "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec", "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare", "sp_execute", "sp_prepexec", "sp_prepexecrpc", "sp_unprepare" };
        readonly TcpClient client;
        readonly Stream net;
        readonly int id;
        int packetSize = 4096;
        byte[] tx = new byte[8];
        public string Database = "master";
        public bool NoCount;
        public int LastCount = -1;
        public decimal? Identity;
        /// <summary>The values of the RPC's parameters, by name, while its statements are answered.</summary>
        public readonly Dictionary<string, object> Params = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The column names of the #temp tables this connection created, by name.</summary>
        public readonly Dictionary<string, List<string>> Temps = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public Session(TcpClient client, int id) { this.client = client; net = client.GetStream(); this.id = id; }

        public void Run()
        {
            try
            {
                byte[] m;
                while ((m = Read(out byte type, out byte status)) != null)
                {
                    var o = new MemoryStream();
                    var w = new BinaryWriter(o);
                    try
                    {
                        if ((status & 0x18) != 0) { w.Write((byte)0xE3); w.Write((ushort)3); w.Write((byte)18); w.Write((ushort)0); NoCount = false; }
                        switch (type)
                        {
                            case 0x12: PreLogin(w); break;
                            case 0x10: Login(m, w); break;
                            case 0x01: Run(Encoding.Unicode.GetString(m, BitConverter.ToInt32(m, 0), m.Length - BitConverter.ToInt32(m, 0)), new List<string[]>(), w, 0xFD); break;
                            case 0x03: Rpc(m, w); break;
                            case 0x0E: Transaction(m, w); break;
                            case 0x06: Program.Log(id, "ATTENTION"); Done(w, 0xFD, 0x20, 0, 0); break;
                            default: throw new NotSupportedException("TDS packet type " + type);
                        }
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        Program.Log(id, "ERROR " + e.Message);
                        o.SetLength(0);
                        Error(w, e.Message);
                        Done(w, 0xFD, 0x02, 0, 0);
                    }
                    w.Flush();
                    Send(o.ToArray());
                }
            }
            catch (IOException) { }
            finally { client.Close(); }
        }

        byte[] Read(out byte type, out byte status)
        {
            var msg = new MemoryStream();
            var h = new byte[8];
            type = status = 0;
            do
            {
                if (!Fill(h)) return null;
                type = h[0];
                status |= h[1];
                var body = new byte[(h[2] << 8 | h[3]) - 8];
                if (!Fill(body)) return null;
                msg.Write(body, 0, body.Length);
            } while ((h[1] & 1) == 0);
            return msg.ToArray();
        }

        bool Fill(byte[] b)
        {
            for (int n = 0, r; n < b.Length; n += r)
                if ((r = net.Read(b, n, b.Length - n)) <= 0) return false;
            return true;
        }

        void Send(byte[] p)
        {
            int n = 0;
            byte no = 1;
            do
            {
                int len = Math.Min(packetSize - 8, p.Length - n);
                var packet = new byte[len + 8];
                packet[0] = 4;
                packet[1] = (byte)(n + len == p.Length ? 1 : 0);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)(len + 8);
                packet[6] = no++;
                Array.Copy(p, n, packet, 8, len);
                net.Write(packet, 0, packet.Length);
                n += len;
            } while (n < p.Length);
        }

        static void PreLogin(BinaryWriter w)
        {
            // VERSION 11.0.3000, ENCRYPTION 2 (not supported), INSTOPT, MARS off; offsets and lengths big-endian
            byte[][] data = { new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] options = { 0, 1, 2, 4 };
            int off = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(new[] { options[i], (byte)(off >> 8), (byte)off, (byte)(data[i].Length >> 8), (byte)data[i].Length });
                off += data[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (var d in data) w.Write(d);
        }

        void Login(byte[] m, BinaryWriter w)
        {
            uint tds = BitConverter.ToUInt32(m, 4);
            int size = BitConverter.ToInt32(m, 8);
            string Str(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            if (Str(68) != "") Database = Str(68);
            Program.Log(id, $"LOGIN tds={tds:X8} user={Str(40)} database={Database} app={Str(48)}");
            EnvChange(w, 1, Database, "master");
            w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Program.Collation); w.Write((byte)0);
            const string prog = "Microsoft SQL Server";
            w.Write((byte)0xAD); w.Write((ushort)(10 + prog.Length * 2)); w.Write((byte)1);
            w.Write(new[] { (byte)(tds >> 24), (byte)(tds >> 16), (byte)(tds >> 8), (byte)tds });
            BVarChar(w, prog);
            w.Write(new byte[] { 11, 0, 0x0B, 0xB8 });
            EnvChange(w, 4, (size >= 512 ? size : 4096).ToString(), "4096");
            Done(w, 0xFD, 0, 0, 0);
            if (size >= 512) packetSize = size;
        }

        /// <summary>Answers each statement of a batch; params: name and logged value of each parameter.</summary>
        void Run(string sql, List<string[]> ps, BinaryWriter w, byte token)
        {
            var statements = TSql.Split(TSql.Lex(sql));
            if (statements.Count == 0) Done(w, token, (ushort)(token == 0xFD ? 0 : 1), 0, 0);
            for (int i = 0; i < statements.Count; i++)
            {
                var st = statements[i];
                var used = ps.Where(p => st.Any(t => string.Equals(t.T, p[0], StringComparison.OrdinalIgnoreCase))).Select(p => p[0] + "=" + p[1]).ToList();
                var text = Regex.Replace(sql.Substring(st[0].Pos, st[st.Count - 1].End - st[0].Pos), @"\s+", " ");
                Program.Log(id, text + (used.Count > 0 ? "  -- " + string.Join(", ", used) : ""));
                var a = TSql.Answer(st, this);
                if (a.Names != null) Result(w, a);
                bool more = token != 0xFD || i < statements.Count - 1;
                Done(w, token, (ushort)((more ? 1 : 0) | (a.Count >= 0 && !NoCount ? 0x10 : 0)), a.CurCmd, Math.Max(a.Count, 0));
            }
        }

        void Rpc(byte[] m, BinaryWriter w)
        {
            var r = new Reader(m, BitConverter.ToInt32(m, 0));
            while (r.More)
            {
                int n = r.U16();
                string proc = n == 0xFFFF ? Procs[r.U16()] : r.Chars(n);
                r.U16();   // option flags
                var ps = new List<string[]>();
                object first = null;
                while (r.More && !r.Separator)
                {
                    string name = r.Chars(r.U8());
                    r.U8();   // status: output parameter
                    var v = r.Value();
                    if (ps.Count == 0) first = v;
                    ps.Add(new[] { name, Format(v) });
                    Params[name] = v;
                }
                if (r.More) r.U8();   // batch separator
                if (string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase) && first is string sql)
                    Run(sql, ps.Skip(2).ToList(), w, 0xFF);
                else
                    Program.Log(id, "EXEC " + proc + " " + string.Join(", ", ps.Select(p => (p[0] == "" ? "" : p[0] + "=") + p[1])));
                Params.Clear();
                w.Write((byte)0x79); w.Write(0);   // return status 0
                Done(w, 0xFE, (ushort)(r.More ? 1 : 0), 0, 0);
            }
        }

        void Transaction(byte[] m, BinaryWriter w)
        {
            var r = new Reader(m, BitConverter.ToInt32(m, 0));
            int type = r.U16();
            string what;
            switch (type)
            {
                case 5:
                    r.U8();   // isolation level
                    what = "BEGIN TRANSACTION " + r.Chars(r.U8());
                    tx = BitConverter.GetBytes(Interlocked.Increment(ref Program.Transactions));
                    EnvChange(w, 8, tx, new byte[0]);
                    break;
                case 7:
                    what = "COMMIT TRANSACTION " + r.Chars(r.U8());
                    EnvChange(w, 9, new byte[0], tx);
                    break;
                case 8:
                    string name = r.Chars(r.U8());
                    what = "ROLLBACK TRANSACTION " + name;
                    if (name == "") EnvChange(w, 10, new byte[0], tx);
                    break;
                case 9: what = "SAVE TRANSACTION " + r.Chars(r.U8()); break;
                default: what = "TRANSACTION MANAGER REQUEST " + type; break;
            }
            Program.Log(id, what.TrimEnd());
            Done(w, 0xFD, 0, 0, 0);
        }

        static void Result(BinaryWriter w, Answer a)
        {
            w.Write((byte)0x81);
            w.Write((ushort)a.Names.Count);
            for (int i = 0; i < a.Names.Count; i++)
            {
                object v = a.Row?[i];
                w.Write(0); w.Write((ushort)1);   // user type; flags: nullable
                if (v is int || v is long) w.Write(new byte[] { 0x26, (byte)(v is int ? 4 : 8) });
                else if (v is bool) w.Write(new byte[] { 0x68, 1 });
                else if (v is decimal d) w.Write(new byte[] { 0x6A, 17, 38, (byte)(decimal.GetBits(d)[3] >> 16) });
                else if (v is DateTime) w.Write(new byte[] { 0x6F, 8 });
                else if (v is byte[]) { w.Write((byte)0xA5); w.Write((ushort)8000); }
                else if (v == TSql.NullNumber) w.Write(new byte[] { 0x6A, 17, 38, 0 });
                else { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Program.Collation); }
                BVarChar(w, a.Names[i]);
            }
            if (a.Row == null) return;
            w.Write((byte)0xD1);
            foreach (var v in a.Row)
                if (v is int iv) { w.Write((byte)4); w.Write(iv); }
                else if (v is long lv) { w.Write((byte)8); w.Write(lv); }
                else if (v is bool b) { w.Write((byte)1); w.Write(b); }
                else if (v is decimal d) { var bits = decimal.GetBits(d); w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0); }
                else if (v is DateTime t) { w.Write((byte)8); w.Write((t - new DateTime(1900, 1, 1)).Days); w.Write((int)(t.TimeOfDay.Ticks * 3 / 100000)); }
                else if (v is byte[] bv) { w.Write((ushort)bv.Length); w.Write(bv); }
                else if (v == TSql.NullNumber) w.Write((byte)0);
                else if (v == null) w.Write(ushort.MaxValue);
                else { var s = Encoding.Unicode.GetBytes(v.ToString()); w.Write((ushort)s.Length); w.Write(s); }
        }

        static void Done(BinaryWriter w, byte token, ushort status, ushort cmd, long count)
        {
            w.Write(token); w.Write(status); w.Write(cmd); w.Write(count);
        }

        static void EnvChange(BinaryWriter w, byte type, string now, string old)
        {
            w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * (now.Length + old.Length))); w.Write(type);
            BVarChar(w, now);
            BVarChar(w, old);
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] now, byte[] old)
        {
            w.Write((byte)0xE3); w.Write((ushort)(3 + now.Length + old.Length)); w.Write(type);
            w.Write((byte)now.Length); w.Write(now); w.Write((byte)old.Length); w.Write(old);
        }

        static void Error(BinaryWriter w, string text)
        {
            if (text.Length > 2000) text = text.Substring(0, 2000);
            const string server = "SqlServerStandIn";
            w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(50000); w.Write((byte)1); w.Write((byte)16);
            w.Write((ushort)text.Length); w.Write(Encoding.Unicode.GetBytes(text));
            BVarChar(w, server); BVarChar(w, ""); w.Write(0);
        }

        static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        static string Format(object v)
        {
            switch (v)
            {
                case null: return "NULL";
                case string s: return "N'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "1" : "0";
                case DateTime d: return d.ToString("\\'yyyy-MM-dd HH:mm:ss.fff\\'", CultureInfo.InvariantCulture);
                case byte[] b: return "0x" + BitConverter.ToString(b).Replace("-", "");
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
            }
            return v.ToString();
        }
    }

    /// <summary>Reads an RPC request: the TDS type and value of each parameter.</summary>
    class Reader
    {
        readonly byte[] m;
        int p;

        public Reader(byte[] m, int p) { this.m = m; this.p = p; }
        public bool More => p < m.Length;
        public bool Separator => m[p] == 0x80 || m[p] == 0xFF;
        public byte U8() => m[p++];
        public int U16() { p += 2; return BitConverter.ToUInt16(m, p - 2); }
        public int I32() { p += 4; return BitConverter.ToInt32(m, p - 4); }
        public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));

        public byte[] Bytes(int n)
        {
            var b = new byte[n];
            Array.Copy(m, p, b, 0, n);
            p += n;
            return b;
        }

        public object Value()
        {
            byte t = U8();
            int prec = 38, scale = 0, len;
            bool plp = false;
            int fixedLen = Array.IndexOf(new byte[] { 0x1F, 0x30, 0x32, 0x34, 0x38, 0x3A, 0x3B, 0x3C, 0x3D, 0x3E, 0x7A, 0x7F }, t);
            if (fixedLen >= 0) return Decode(t, Bytes(new[] { 0, 1, 1, 2, 4, 4, 4, 8, 8, 8, 4, 8 }[fixedLen]), prec, scale);
            switch (t)
            {
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: U8(); break;   // GUID, INTN, BITN, FLTN, MONEYN, DATETIMN: max length
                case 0x6A: case 0x6C: U8(); prec = U8(); scale = U8(); break;                     // DECIMALN, NUMERICN
                case 0x29: case 0x2A: case 0x2B: scale = U8(); break;                             // TIME, DATETIME2, DATETIMEOFFSET
                case 0x28: break;                                                                 // DATE
                case 0xA5: case 0xAD: plp = U16() == 0xFFFF; break;                               // VARBINARY, BINARY
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: plp = U16() == 0xFFFF; p += 5; break; // VARCHAR, CHAR, NVARCHAR, NCHAR + collation
                case 0x22: I32(); break;                                                          // IMAGE
                case 0x23: case 0x63: I32(); p += 5; break;                                       // TEXT, NTEXT
                case 0x62: I32(); break;                                                          // SQL_VARIANT
                case 0xF1: if (U8() != 0) { Chars(U8()); Chars(U8()); Chars(U16()); } plp = true; break;   // XML
                default: throw new NotSupportedException("TDS parameter type 0x" + t.ToString("X2"));
            }
            byte[] v;
            if (plp) v = Plp();
            else if (t >= 0xA5) { len = U16(); v = len == 0xFFFF ? null : Bytes(len); }
            else if (t == 0x22 || t == 0x23 || t == 0x63 || t == 0x62) { len = I32(); v = len < 0 ? null : Bytes(len); }
            else { len = U8(); v = len == 0 ? null : Bytes(len); }
            return v == null ? null : Decode(t, v, prec, scale);
        }

        byte[] Plp()
        {
            p += 8;
            if (BitConverter.ToUInt64(m, p - 8) == ulong.MaxValue) return null;
            var o = new MemoryStream();
            for (int n; (n = I32()) != 0;) o.Write(Bytes(n), 0, n);
            return o.ToArray();
        }

        static object Decode(byte t, byte[] v, int prec, int scale)
        {
            var day0 = new DateTime(1900, 1, 1);
            switch (t)
            {
                case 0x1F: return null;
                case 0x30: return v[0];
                case 0x32: case 0x68: return v[0] != 0;
                case 0x34: return BitConverter.ToInt16(v, 0);
                case 0x38: return BitConverter.ToInt32(v, 0);
                case 0x7F: return BitConverter.ToInt64(v, 0);
                case 0x26: return v.Length == 1 ? v[0] : v.Length == 2 ? BitConverter.ToInt16(v, 0) : v.Length == 4 ? BitConverter.ToInt32(v, 0) : (object)BitConverter.ToInt64(v, 0);
                case 0x3B: return BitConverter.ToSingle(v, 0);
                case 0x3E: return BitConverter.ToDouble(v, 0);
                case 0x6D: return v.Length == 4 ? BitConverter.ToSingle(v, 0) : (object)BitConverter.ToDouble(v, 0);
                case 0x3C: case 0x7A: case 0x6E: return (v.Length == 4 ? BitConverter.ToInt32(v, 0) : (long)BitConverter.ToInt32(v, 0) << 32 | BitConverter.ToUInt32(v, 4)) / 10000m;
                case 0x3A: return day0.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2));
                case 0x3D: case 0x6F:
                    return v.Length == 4 ? day0.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                        : day0.AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(BitConverter.ToUInt32(v, 4) / 0.3);
                case 0x6A: case 0x6C:
                    var data = new int[4];
                    Buffer.BlockCopy(v, 1, data, 0, v.Length - 1);
                    return new SqlDecimal((byte)prec, (byte)scale, v[0] == 1, data);
                case 0x24: return new Guid(v);
                case 0x28: return Date(v, 0);
                case 0x29: return Time(v, v.Length, scale);
                case 0x2A: return Date(v, v.Length - 3) + Time(v, v.Length - 3, scale);
                case 0x2B:
                    int off = BitConverter.ToInt16(v, v.Length - 2);
                    return new DateTimeOffset((Date(v, v.Length - 5) + Time(v, v.Length - 5, scale)).AddMinutes(off), TimeSpan.FromMinutes(off));
                case 0xE7: case 0xEF: case 0x63: case 0xF1: return Encoding.Unicode.GetString(v).TrimStart('\uFEFF');
                case 0xA7: case 0xAF: case 0x23: return Program.Ansi.GetString(v);
            }
            return v;   // binary and sql_variant: logged as hex
        }

        static DateTime Date(byte[] v, int at) => new DateTime(1, 1, 1).AddDays(v[at] | v[at + 1] << 8 | v[at + 2] << 16);

        static TimeSpan Time(byte[] v, int n, int scale)
        {
            long x = 0;
            for (int i = n - 1; i >= 0; i--) x = x << 8 | v[i];
            for (; scale < 7; scale++) x *= 10;
            return TimeSpan.FromTicks(x);
        }
    }
}
