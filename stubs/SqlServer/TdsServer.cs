// Stand-in for SQL Server (no SQL Server runs on this machine): a small TDS 7.4 server on 127.0.0.1 that hands
// the SQL to SQLite (Mono.Data.Sqlite). It frames the protocol that SqlClient speaks (PRELOGIN, LOGIN7, SQL
// batches, RPC sp_executesql) and bridges what T-SQL writes otherwise; SQLite does the real work.
// Start: SqlServer.exe PORT DBFILE [SCRIPT.sql ...]   or   SqlServer.exe --run DBFILE SCRIPT.sql (runs a script, exits)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        private readonly TcpListener listener;
        /// <summary>
        /// Every session shares this one SQLite connection under DbLock, so a transaction begun by
        /// one client also covers statements sent by all the others. SQL Server, by contrast, keeps
        /// each connection's transactions separate.
        /// </summary>
        internal readonly SqliteConnection Db;
        internal readonly object DbLock = new object();

        public int Port { get; private set; }

        public TdsServer(int port, string dbFile)
        {
            Db = new SqliteConnection("Data Source=" + dbFile);
            Db.Open();
            if (port < 0) return;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServer.exe PORT DBFILE [SCRIPT.sql ...] | --run DBFILE SCRIPT.sql");
                return 2;
            }
            bool runOnly = args[0] == "--run";
            using (var server = new TdsServer(runOnly ? -1 : int.Parse(args[0]), args[1]))
            {
                foreach (var script in args.Skip(2)) server.RunScript(File.ReadAllText(script));
                if (runOnly) return 0;
                Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port + " (" + args[1] + ")");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        /// <summary>Runs each statement of a script; a failing one (e.g. a table that exists) is reported and skipped.</summary>
        public void RunScript(string sql)
        {
            var session = new Session(this, null);
            foreach (var stmt in Session.Split(sql))
            {
                try { session.Execute(stmt, null, false); }
                catch (SqliteException ex) { Console.Error.WriteLine("skipped: " + stmt.Trim() + ": " + ex.Message); }
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => new Session(this, client).Run()) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            if (listener != null) listener.Stop();
            Db.Dispose();
        }
    }

    /// <summary>A result column as TDS sends it.</summary>
    internal class Column
    {
        public string Name;
        public char Kind; // I int, L bigint, F float, D datetime, B bit, S nvarchar(n), M nvarchar(max)
        public int Size;
        public bool Key;
    }

    internal class Session
    {
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TdsServer server;
        private readonly TcpClient client;
        private NetworkStream stream;
        private bool fmtOnly, browse;
        private readonly MemoryStream output = new MemoryStream();

        public Session(TdsServer server, TcpClient client) { this.server = server; this.client = client; }

        public void Run()
        {
            try
            {
                using (client)
                {
                    stream = client.GetStream();
                    while (true)
                    {
                        byte type;
                        byte[] msg = ReadMessage(out type);
                        if (msg == null) return;
                        output.SetLength(0);
                        switch (type)
                        {
                            case 0x12: PreLogin(); break;
                            case 0x10: Login(); break;
                            case 0x01: Batch(Encoding.Unicode.GetString(msg, HeadersLength(msg), msg.Length - HeadersLength(msg)), null); break;
                            case 0x03: Rpc(msg); break;
                            // Message types other than prelogin, login, SQL batch and RPC get only
                            // a plain DONE token here. Among these is an attention (cancel)
                            // signal. SQL Server acknowledges attention with a DONE that carries
                            // the attention flag and stops the running request.
                            default: Done(0xFD, 0, 0); break;
                        }
                        Send(0x04);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private byte[] ReadMessage(out byte type)
        {
            type = 0;
            var msg = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadFully(header, 8)) return null;
                type = header[0];
                int len = (header[2] << 8) | header[3];
                var body = new byte[len - 8];
                if (!ReadFully(body, body.Length)) return null;
                msg.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return msg.ToArray();
            }
        }

        private bool ReadFully(byte[] buf, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buf, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(byte type)
        {
            byte[] data = output.ToArray();
            int pos = 0, id = 1;
            do
            {
                int n = Math.Min(PacketSize - 8, data.Length - pos);
                bool last = pos + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = type; packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
                packet[6] = (byte)id++;
                Array.Copy(data, pos, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                pos += n;
            } while (pos < data.Length);
        }

        private static int HeadersLength(byte[] msg) { return msg.Length >= 4 ? BitConverter.ToInt32(msg, 0) : 0; }

        #region token writing
        private void B(params byte[] b) { output.Write(b, 0, b.Length); }
        private void U16(int v) { B((byte)v, (byte)(v >> 8)); }
        private void U32(long v) { B(BitConverter.GetBytes((uint)v)); }
        private void BVarChar(string s) { B((byte)s.Length); B(Encoding.Unicode.GetBytes(s)); }
        private void UsVarChar(string s) { U16(s.Length); B(Encoding.Unicode.GetBytes(s)); }

        private void Token(byte token, Action body)
        {
            var saved = output.Position;
            B(token); U16(0);
            body();
            long end = output.Position;
            output.Position = saved + 1;
            U16((int)(end - saved - 3));
            output.Position = end;
        }

        private bool lastWasQuery;

        private void Done(byte token, int status, long count)
        {
            B(token); U16(status); U16(lastWasQuery ? 0xC1 : 0xC3); B(BitConverter.GetBytes(count));
        }

        private void Error(string message)
        {
            Token(0xAA, () => { U32(50000); B(1, 16); UsVarChar(message); BVarChar("SQLSTANDIN"); BVarChar(""); U32(1); });
        }
        #endregion

        private void PreLogin()
        {
            // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS; then their data
            B(0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 4, 0x04, 0, 38, 0, 1, 0xFF);
            B(11, 0, 0x08, 0x34, 0, 0, 0x02, 0x00, 0, 0, 0, 0, 0x00);
        }

        private void Login()
        {
            // The LOGIN7 message is never parsed: any user and password is accepted, and the
            // database change always names the same fixed database whatever the client asked for.
            // SQL Server authenticates the login and switches to the requested database.
            Token(0xE3, () => { B(1); BVarChar("belsavia"); BVarChar("master"); });
            Token(0xE3, () => { B(7, (byte)Collation.Length); B(Collation); B(0); });
            Token(0xE3, () => { B(4); BVarChar(PacketSize.ToString()); BVarChar(PacketSize.ToString()); });
            // The login acknowledgement always reports the same fixed TDS and server version,
            // whatever version the client's LOGIN7 requested. SQL Server negotiates the TDS
            // version with the client.
            Token(0xAD, () => { B(1, 0x74, 0x00, 0x00, 0x04); BVarChar("Microsoft SQL Server"); B(11, 0, 0x08, 0x34); });
            Done(0xFD, 0, 0);
        }

        #region RPC
        private void Rpc(byte[] msg)
        {
            var r = new BinaryReader(new MemoryStream(msg, HeadersLength(msg), msg.Length - HeadersLength(msg)), Encoding.Unicode);
            int nameLen = r.ReadUInt16();
            string proc = nameLen == 0xFFFF ? "#" + r.ReadUInt16() : new string(r.ReadChars(nameLen));
            r.ReadUInt16(); // option flags
            var values = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string name = new string(r.ReadChars(r.ReadByte()));
                r.ReadByte(); // status
                values.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
            }
            // Only sp_executesql, by name or by procedure id 10, is run here; any other procedure
            // name gets an error and a DONEPROC with the error flag. SQL Server executes any
            // stored procedure, and no OUTPUT parameters are ever returned.
            if (proc != "#10" && !proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                Error("Prozedur nicht unterstützt: " + proc);
                Done(0xFE, 2, 0);
                return;
            }
            var parameters = values.Skip(2).ToDictionary(p => p.Key, p => p.Value);
            bool ok = Batch((string)values[0].Value, parameters);
            B(0x79); U32(ok ? 0 : 1);
            Done(0xFE, ok ? 0 : 2, 0);
        }

        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: return (long)r.ReadByte();
                case 0x32: return r.ReadByte() != 0;
                case 0x34: return (long)r.ReadInt16();
                case 0x38: return (long)r.ReadInt32();
                case 0x7F: return r.ReadInt64();
                case 0x3E: return r.ReadDouble();
                case 0x3B: return (double)r.ReadSingle();
                case 0x3D: return ToDateTime(r.ReadInt32(), r.ReadUInt32());
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: case 0x6E:
                    {
                        r.ReadByte();
                        int len = r.ReadByte();
                        if (len == 0) return null;
                        byte[] b = r.ReadBytes(len);
                        if (type == 0x26) return len == 1 ? b[0] : len == 2 ? BitConverter.ToInt16(b, 0) : len == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                        if (type == 0x68) return b[0] != 0;
                        if (type == 0x6D) return len == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                        if (type == 0x6F) return ToDateTime(BitConverter.ToInt32(b, 0), BitConverter.ToUInt32(b, 4));
                        if (type == 0x24) return new Guid(b).ToString();
                        return (double)(((long)BitConverter.ToUInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4))) / 10000.0;
                    }
                case 0x6A: case 0x6C:
                    {
                        r.ReadByte(); r.ReadByte(); byte scale = r.ReadByte();
                        int len = r.ReadByte();
                        if (len == 0) return null;
                        bool positive = r.ReadByte() == 1;
                        byte[] mag = r.ReadBytes(len - 1);
                        decimal v = 0;
                        for (int i = mag.Length - 1; i >= 0; i--) v = v * 256 + mag[i];
                        for (int i = 0; i < scale; i++) v /= 10;
                        return (double)(positive ? v : -v);
                    }
                case 0x28: case 0x29: case 0x2A: case 0x2B:
                    {
                        byte scale = type == 0x28 ? (byte)0 : r.ReadByte();
                        int len = r.ReadByte();
                        if (len == 0) return null;
                        byte[] b = r.ReadBytes(len);
                        int timeLen = type == 0x28 ? 0 : (scale <= 2 ? 3 : scale <= 4 ? 4 : 5);
                        long ticks = 0;
                        for (int i = timeLen - 1; i >= 0; i--) ticks = ticks * 256 + b[i];
                        for (int i = scale; i < 7; i++) ticks *= 10;
                        int days = type == 0x29 ? 0 : b[timeLen] | b[timeLen + 1] << 8 | b[timeLen + 2] << 16;
                        return new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks);
                    }
                case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int max = r.ReadUInt16();
                        bool text = type != 0xA5 && type != 0xAD;
                        if (text) r.ReadBytes(5);
                        byte[] b;
                        if (max == 0xFFFF)
                        {
                            ulong total = r.ReadUInt64();
                            if (total == ulong.MaxValue) return null;
                            var ms = new MemoryStream();
                            for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32()) ms.Write(r.ReadBytes(chunk), 0, chunk);
                            b = ms.ToArray();
                        }
                        else
                        {
                            int len = r.ReadUInt16();
                            if (len == 0xFFFF) return null;
                            b = r.ReadBytes(len);
                        }
                        if (!text) return b;
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);
                    }
                case 0x63: case 0x23: case 0x22:
                    {
                        r.ReadInt32();
                        if (type != 0x22) r.ReadBytes(5);
                        int len = r.ReadInt32();
                        if (len == -1) return null;
                        byte[] b = r.ReadBytes(len);
                        return type == 0x63 ? Encoding.Unicode.GetString(b) : type == 0x23 ? (object)Encoding.GetEncoding(1252).GetString(b) : b;
                    }
                default: throw new IOException("TDS type not supported: 0x" + type.ToString("X2"));
            }
        }

        private static DateTime ToDateTime(int days, uint ticks300)
        {
            return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks300 * 10 / 3.0));
        }
        #endregion

        #region SQL
        /// <summary>Runs the statements of a batch; results go to the output. False after an error.</summary>
        private bool Batch(string sql, Dictionary<string, object> parameters)
        {
            byte done = parameters == null ? (byte)0xFD : (byte)0xFF;
            var statements = Split(sql).ToList();
            for (int i = 0; i < statements.Count; i++)
            {
                int more = i < statements.Count - 1 ? 1 : (done == 0xFF ? 1 : 0);
                try
                {
                    long count = Execute(statements[i], parameters, true);
                    Done(done, more | (count >= 0 ? 0x10 : 0), Math.Max(count, 0));
                }
                catch (Exception ex) when (ex is SqliteException || ex is FormatException || ex is InvalidCastException)
                {
                    // The message passed on is SQLite's own wording with line breaks flattened, so
                    // it differs from the text and numbers SQL Server would give for the same
                    // failure.
                    Error(ex.Message.Replace("\r", " ").Replace("\n", " "));
                    Done(done, (done == 0xFF ? 1 : 0) | 2, 0);
                    return false;
                }
            }
            if (statements.Count == 0) Done(done, done == 0xFF ? 1 : 0, 0);
            return true;
        }

        /// <summary>Splits at ';' outside quotes, and before the SET FMTONLY / NO_BROWSETABLE that SqlClient appends.</summary>
        internal static IEnumerable<string> Split(string sql)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') quoted = !quoted;
                if (!quoted && c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                    while (i + 1 < sql.Length && sql[i + 1] != '\n') i++; // a line comment
                else if (c == ';' && !quoted) { parts.Add(current.ToString()); current.Clear(); }
                else current.Append(c);
            }
            parts.Add(current.ToString());
            return parts.SelectMany(p => Regex.Split(p, @"(?=\bSET\s+(?:FMTONLY|NO_BROWSETABLE)\b)", RegexOptions.IgnoreCase))
                .Where(p => p.Trim().Length > 0);
        }

        /// <summary>Executes one statement; returns the rows affected, or -1 for a statement without a count.</summary>
        internal long Execute(string statement, Dictionary<string, object> parameters, bool send)
        {
            lastWasQuery = false;
            var set = Regex.Match(statement, @"^\s*SET\s+(\w+)\s+(\w+)", RegexOptions.IgnoreCase);
            if (set.Success)
            {
                bool on = set.Groups[2].Value.ToUpper() == "ON";
                if (set.Groups[1].Value.ToUpper() == "FMTONLY") fmtOnly = on;
                if (set.Groups[1].Value.ToUpper() == "NO_BROWSETABLE") browse = on;
                return -1;
            }
            string sql = Translate(statement);
            lock (server.DbLock)
            {
                using (var cmd = new SqliteCommand(sql, server.Db))
                {
                    if (parameters != null)
                        foreach (var p in parameters.Where(p => sql.IndexOf(p.Key, StringComparison.OrdinalIgnoreCase) >= 0))
                            cmd.Parameters.AddWithValue(p.Key, p.Value is DateTime ? ((DateTime)p.Value).ToString("yyyy-MM-dd HH:mm:ss") : p.Value ?? DBNull.Value);
                    bool query = lastWasQuery = Regex.IsMatch(sql, @"^\s*(SELECT|WITH|PRAGMA)\b", RegexOptions.IgnoreCase);
                    if (!query)
                    {
                        if (fmtOnly) return -1;
                        return cmd.ExecuteNonQuery();
                    }
                    using (var reader = cmd.ExecuteReader())
                    {
                        var rows = new List<object[]>();
                        while (!fmtOnly && reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            rows.Add(row);
                        }
                        var columns = Enumerable.Range(0, reader.FieldCount).Select(i => Describe(reader.GetName(i), reader.GetDataTypeName(i), rows.Select(r => r[i]))).ToList();
                        if (send) SendResult(sql, columns, rows);
                        return rows.Count;
                    }
                }
            }
        }

        private static Column Describe(string name, string declared, IEnumerable<object> values)
        {
            var c = new Column { Name = name };
            string d = (declared ?? "").ToUpperInvariant();
            var size = Regex.Match(d, @"\((\d+)");
            if (d.Contains("BIGINT")) c.Kind = 'L';
            else if (d.Contains("INT")) c.Kind = 'I';
            else if (d.Contains("CHAR") && size.Success && int.Parse(size.Groups[1].Value) <= 4000) { c.Kind = 'S'; c.Size = int.Parse(size.Groups[1].Value); }
            else if (d.Contains("CHAR") || d.Contains("TEXT") || d.Contains("CLOB")) c.Kind = 'M';
            else if (d.Contains("REAL") || d.Contains("FLOA") || d.Contains("DOUB") || d.Contains("DEC") || d.Contains("NUM") || d.Contains("MONEY")) c.Kind = 'F';
            else if (d.Contains("DATE") || d.Contains("TIME")) c.Kind = 'D';
            else if (d.Contains("BIT") || d.Contains("BOOL")) c.Kind = 'B';
            else
            {
                var present = values.Where(v => v != null).ToList();
                if (present.Count > 0 && present.All(v => v is long || v is int))
                    c.Kind = present.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? 'I' : 'L';
                else if (present.Count > 0 && present.All(v => v is double || v is long || v is int)) c.Kind = 'F';
                else c.Kind = 'M';
            }
            return c;
        }

        private void SendResult(string sql, List<Column> columns, List<object[]> rows)
        {
            var table = Regex.Match(sql, @"\bFROM\s+\[?(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            if (browse && table.Length > 0)
            {
                using (var info = new SqliteCommand("PRAGMA table_info(" + table + ")", server.Db))
                using (var r = info.ExecuteReader())
                    while (r.Read())
                        foreach (var c in columns.Where(c => string.Equals(c.Name, r["name"].ToString(), StringComparison.OrdinalIgnoreCase)))
                            c.Key = Convert.ToInt64(r["pk"]) > 0;
            }
            B(0x81); U16(columns.Count);
            foreach (var c in columns)
            {
                U32(0); U16(0x0009);
                switch (c.Kind)
                {
                    case 'I': B(0x26, 4); break;
                    case 'L': B(0x26, 8); break;
                    // Decimal, numeric and money columns, like any column whose declared type
                    // matches the float rule, go out as 8-byte FLOAT. Incoming decimal and money
                    // parameters are likewise read as double. SQL Server sends these as exact
                    // decimal or money values, so clients here see a double instead of a decimal.
                    case 'F': B(0x6D, 8); break;
                    case 'D': B(0x6F, 8); break;
                    case 'B': B(0x68, 1); break;
                    case 'S': B(0xE7); U16(c.Size * 2); B(Collation); break;
                    default: B(0xE7); U16(0xFFFF); B(Collation); break;
                }
                BVarChar(c.Name);
            }
            if (browse && table.Length > 0)
            {
                Token(0xA4, () => { B(1); UsVarChar(table); });
                Token(0xA5, () =>
                {
                    for (int i = 0; i < columns.Count; i++) B((byte)(i + 1), 1, (byte)(columns[i].Key ? 0x08 : 0));
                });
            }
            foreach (var row in rows)
            {
                B(0xD1);
                for (int i = 0; i < columns.Count; i++) WriteValue(columns[i], row[i]);
            }
        }

        private void WriteValue(Column c, object v)
        {
            switch (c.Kind)
            {
                case 'I': if (v == null) B(0); else { B(4); B(BitConverter.GetBytes(Convert.ToInt32(v))); } break;
                case 'L': if (v == null) B(0); else { B(8); B(BitConverter.GetBytes(Convert.ToInt64(v))); } break;
                case 'F': if (v == null) B(0); else { B(8); B(BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture))); } break;
                case 'B': if (v == null) B(0); else { B(1, (byte)(Convert.ToBoolean(v is string ? (object)((string)v != "0") : v) ? 1 : 0)); } break;
                case 'D':
                    if (v == null) { B(0); break; }
                    DateTime d = v is DateTime ? (DateTime)v : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
                    B(8); B(BitConverter.GetBytes((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays));
                    U32((long)Math.Round(d.TimeOfDay.TotalMilliseconds * 3 / 10));
                    break;
                case 'S':
                    if (v == null) { U16(0xFFFF); break; }
                    byte[] s = Encoding.Unicode.GetBytes(Text(v));
                    U16(s.Length); B(s);
                    break;
                default:
                    if (v == null) { B(BitConverter.GetBytes(ulong.MaxValue)); break; }
                    byte[] m = Encoding.Unicode.GetBytes(Text(v));
                    B(BitConverter.GetBytes((ulong)m.Length));
                    if (m.Length > 0) { U32(m.Length); B(m); }
                    U32(0);
                    break;
            }
        }

        private static string Text(object v)
        {
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss");
            if (v is double) return ((double)v).ToString(CultureInfo.InvariantCulture);
            if (v is byte[]) return Encoding.UTF8.GetString((byte[])v);
            return v.ToString();
        }

        /// <summary>T-SQL that SQLite writes otherwise.</summary>
        internal static string Translate(string sql)
        {
            // SqlConnection.GetSchema("Indexes") asks the system catalog: answered from SQLite's own index list
            if (Regex.IsMatch(sql, @"\b(sys\.?indexes|sp_indexes_managed)\b", RegexOptions.IgnoreCase))
                return "SELECT 'belsavia' AS constraint_catalog, 'dbo' AS constraint_schema, name AS constraint_name, 'belsavia' AS table_catalog, " +
                       "'dbo' AS table_schema, tbl_name AS table_name, name AS index_name FROM sqlite_master WHERE type = 'index' " +
                       "AND (@Table IS NULL OR tbl_name = @Table) AND (@Name IS NULL OR name = @Name) ORDER BY tbl_name, name";
            // date literals as QueryTools writes them for MSSQL ('yyyy-d-M h:m:s', read year-day-month) become ISO text
            sql = Regex.Replace(sql, @"'(\d{4})-(\d{1,2})-(\d{1,2})(?: (\d{1,2}):(\d{1,2})(?::(\d{1,2}))?)?'", m =>
            {
                int day = int.Parse(m.Groups[2].Value), month = int.Parse(m.Groups[3].Value);
                if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(int.Parse(m.Groups[1].Value), month)) return m.Value;
                var d = new DateTime(int.Parse(m.Groups[1].Value), month, day);
                if (!m.Groups[4].Success) return "'" + d.ToString("yyyy-MM-dd") + " 00:00:00'";
                d = d.AddHours(int.Parse(m.Groups[4].Value)).AddMinutes(int.Parse(m.Groups[5].Value));
                if (m.Groups[6].Success) d = d.AddSeconds(int.Parse(m.Groups[6].Value));
                return "'" + d.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            });
            // GETDATE() becomes local time as text cut to whole seconds, not a datetime value as
            // SQL Server returns, so comparisons rely on the text order of 'yyyy-MM-dd HH:mm:ss'.
            sql = Regex.Replace(sql, @"\bGETDATE\(\)", "strftime('%Y-%m-%d %H:%M:%S','now','localtime')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^\s*DROP\s+INDEX\s+(\w+)\s+ON\s+\w+", "DROP INDEX $1", RegexOptions.IgnoreCase);
            // Only a literal TOP n directly after the opening SELECT or SELECT DISTINCT becomes a
            // trailing LIMIT. TOP (n) in parentheses, TOP in subqueries or with PERCENT, which SQL
            // Server accepts, pass through unchanged and fail in SQLite.
            var top = Regex.Match(sql, @"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success) sql = top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
            return sql;
        }
        #endregion
    }
}
