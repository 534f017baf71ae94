// Stand-in for SQL Server (no SQL Server runs on this machine): listens on 127.0.0.1, speaks TDS 7.4
// (MS-TDS) to the programs' own SqlClient and runs every statement on PostgreSQL through Npgsql.
// Settings (environment): SQLSERVER_PORT (default 1433) and PG_CONNECTION, the Npgsql connection string
// without a database (the login's database names the PostgreSQL database).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

int port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433");
string pg = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Port=5432;Username=pos;Password=pos";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, pg).Run());
}

class Param
{
    public string Name;
    public bool Output, Default;
    public object Value;
}

class Column
{
    public string Name;
    public byte Type;
}

class TdsSession
{
    readonly NetworkStream net;
    readonly TcpClient client;
    readonly string pgBase;
    NpgsqlConnection pg;
    byte[] req;
    int pos;
    readonly MemoryStream outBuf = new MemoryStream();
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    const int PacketSize = 4096;

    public TdsSession(TcpClient c, string pgConnection)
    {
        client = c;
        net = c.GetStream();
        pgBase = pgConnection;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                byte type = ReadMessage();
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(); break;
                    case 0x01: Batch(); break;
                    case 0x03: Rpc(); break;
                    // Only the acknowledgement is sent here: requests run to completion before the
                    // next message is read, so there is no running statement left to stop.
                    case 0x06: Done(0xFD, 0x0020, 0); Flush(); break;
                    default: Error("Unsupported TDS request " + type); Done(0xFD, 0x0002, 0); Flush(); break;
                }
            }
        }
        catch (Exception ex) when (ex is IOException || ex is SocketException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    // ---- packets ----
    byte ReadMessage()
    {
        var msg = new MemoryStream();
        byte type = 0;
        byte[] head = new byte[8];
        while (true)
        {
            net.ReadExactly(head);
            type = head[0];
            int len = (head[2] << 8) | head[3];
            byte[] body = new byte[len - 8];
            net.ReadExactly(body);
            msg.Write(body);
            if ((head[1] & 0x01) != 0) break;
        }
        req = msg.ToArray();
        pos = 0;
        return type;
    }

    void Flush()
    {
        byte[] data = outBuf.ToArray();
        outBuf.SetLength(0);
        int off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(PacketSize - 8, data.Length - off);
            bool last = off + n >= data.Length;
            byte[] p = new byte[n + 8];
            p[0] = 0x04;
            p[1] = (byte)(last ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8);
            p[3] = (byte)(n + 8);
            p[5] = 0x34;
            p[6] = id++;
            Array.Copy(data, off, p, 8, n);
            net.Write(p);
            off += n;
        } while (off < data.Length);
    }

    // ---- writing ----
    void W(byte b) => outBuf.WriteByte(b);
    void W(byte[] b) => outBuf.Write(b);
    void W16(int v) => W(BitConverter.GetBytes((ushort)v));
    void W32(int v) => W(BitConverter.GetBytes(v));
    void W64(long v) => W(BitConverter.GetBytes(v));
    void BVarChar(string s) { W((byte)s.Length); W(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { W16(s.Length); W(Encoding.Unicode.GetBytes(s)); }

    void Token(byte token, Action body)
    {
        var saved = outBuf.Position;
        W(token); W16(0);
        body();
        long end = outBuf.Position;
        outBuf.Position = saved + 1;
        W16((int)(end - saved - 3));
        outBuf.Position = end;
    }

    void Done(byte token, int status, long count)
    {
        W(token); W16(status); W16(0xC1); W64(count);
    }

    void Error(string message)
    {
        Token(0xAA, () =>
        {
            // In this stub every error carries number 50000, state 1 and class 16, whatever the
            // PostgreSQL error was; SQL Server reports each error's own number, state and
            // severity.
            W32(50000); W(1); W(16);
            UsVarChar(message);
            BVarChar("stand-in"); BVarChar(""); W32(1);
        });
    }

    // ---- reading ----
    byte R8() => req[pos++];
    int R16() { int v = BitConverter.ToUInt16(req, pos); pos += 2; return v; }
    int R32() { int v = BitConverter.ToInt32(req, pos); pos += 4; return v; }
    long R64() { long v = BitConverter.ToInt64(req, pos); pos += 8; return v; }
    byte[] RBytes(int n) { byte[] b = new byte[n]; Array.Copy(req, pos, b, 0, n); pos += n; return b; }
    string RUni(int chars) { string s = Encoding.Unicode.GetString(req, pos, chars * 2); pos += chars * 2; return s; }
    string RBVarChar() => RUni(R8());

    // ---- handshake ----
    void PreLogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS
        byte[][] data = { new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int off = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            W((byte)i); W((byte)(off >> 8)); W((byte)off); W((byte)(data[i].Length >> 8)); W((byte)data[i].Length);
            off += data[i].Length;
        }
        W(0xFF);
        foreach (var d in data) W(d);
        Flush();
    }

    void Login()
    {
        // Only the database name is taken from the login record's offset table. The user name and
        // password are never read, so in this stub any login succeeds when PostgreSQL accepts the
        // database, unlike SQL Server, which checks the credentials.
        int dbOff = BitConverter.ToUInt16(req, 68), dbLen = BitConverter.ToUInt16(req, 70);
        string database = Encoding.Unicode.GetString(req, dbOff, dbLen * 2);
        try
        {
            var csb = new NpgsqlConnectionStringBuilder(pgBase) { Database = database };
            pg = new NpgsqlConnection(csb.ConnectionString);
            pg.Open();
        }
        catch (Exception ex)
        {
            Error(ex.Message);
            Done(0xFD, 0x0002, 0);
            Flush();
            return;
        }
        Token(0xE3, () => { W(1); BVarChar(database); BVarChar("master"); });
        Token(0xE3, () => { W(7); W(5); W(Collation); W(0); });
        // The packet size reported back is always 4096, whatever the client requested, where SQL
        // Server answers with the size the client asked for.
        Token(0xE3, () => { W(4); BVarChar(PacketSize.ToString()); BVarChar(PacketSize.ToString()); });
        Token(0xAD, () => { W(1); W(new byte[] { 0x74, 0, 0, 4 }); BVarChar("Microsoft SQL Server"); W(new byte[] { 16, 0, 0x03, 0xE8 }); });
        Done(0xFD, 0, 0);
        Flush();
    }

    void SkipAllHeaders()
    {
        int total = BitConverter.ToInt32(req, pos);
        pos += total;
    }

    // ---- requests ----
    void Batch()
    {
        SkipAllHeaders();
        // The batch text goes to PostgreSQL unchanged, so in this stub it must already be
        // PostgreSQL SQL; SQL Server would parse it as T-SQL.
        string sql = Encoding.Unicode.GetString(req, pos, req.Length - pos);
        using var cmd = new NpgsqlCommand(sql, pg);
        Execute(cmd, false, null);
        Flush();
    }

    void Rpc()
    {
        SkipAllHeaders();
        int nameLen = R16();
        // Of the numbered system procedures only id 10, sp_executesql, is recognised; any other id
        // becomes "?" and produces a PostgreSQL error, where SQL Server would run that procedure.
        string proc = nameLen == 0xFFFF ? (R16() == 10 ? "sp_executesql" : "?") : RUni(nameLen);
        R16(); // option flags
        var ps = new List<Param>();
        while (pos < req.Length && req[pos] != 0x80 && req[pos] != 0xFF)
        {
            var p = new Param { Name = RBVarChar() };
            byte status = R8();
            p.Output = (status & 1) != 0;
            p.Default = (status & 2) != 0;
            p.Value = ReadTypedValue();
            ps.Add(p);
        }
        using var cmd = new NpgsqlCommand { Connection = pg };
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            cmd.CommandText = (string)ps[0].Value;
            // The first parameter is the statement text and the second, the parameter declaration
            // list, is skipped. The values go to PostgreSQL as untyped text, so in this stub the
            // declared SQL Server types are never applied.
            foreach (var p in ps.Skip(2)) cmd.Parameters.Add(Untyped(p.Name, p.Value));
            Execute(cmd, true, null);
        }
        else
        {
            var args = new List<string>();
            foreach (var p in ps.Where(p => !p.Output && !p.Default))
            {
                string name = p.Name.TrimStart('@').ToLowerInvariant();
                args.Add(name + " => @" + name);
                cmd.Parameters.Add(Untyped("@" + name, p.Value));
            }
            // In this stub a named procedure runs as a PostgreSQL function with named arguments,
            // for example @Qty becomes qty => @qty, and output and defaulted parameters are not
            // passed at all; SQL Server would execute a stored procedure.
            cmd.CommandText = "select * from " + proc + "(" + string.Join(", ", args) + ")";
            Execute(cmd, true, ps);
        }
        Flush();
    }

    static NpgsqlParameter Untyped(string name, object value) =>
        new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = (object)Text(value) ?? DBNull.Value };

    // A value as PostgreSQL reads it from text.
    static string Text(object value) => value switch
    {
        null => null,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    };

    // Runs the command; for a procedure call with output parameters their values come from the first
    // row's columns of the same name and no result set is sent.
    void Execute(NpgsqlCommand cmd, bool rpc, List<Param> proc)
    {
        byte doneToken = rpc ? (byte)0xFF : (byte)0xFD;
        var outputs = proc?.Where(p => p.Output).ToList();
        try
        {
            var outValues = new Dictionary<string, object>();
            int affected;
            using (var reader = cmd.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    if (outputs != null && outputs.Count > 0)
                    {
                        if (reader.Read())
                            for (int i = 0; i < reader.FieldCount; i++)
                                outValues[reader.GetName(i).ToLowerInvariant()] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        while (reader.Read()) { }
                        continue;
                    }
                    var cols = new List<Column>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        cols.Add(new Column { Name = reader.GetName(i), Type = TdsType(reader.GetFieldType(i)) });
                    W(0x81); W16(cols.Count);
                    foreach (var c in cols)
                    {
                        W32(0); W16(0x0001); WriteTypeInfo(c.Type);
                        BVarChar(c.Name);
                    }
                    long rows = 0;
                    while (reader.Read())
                    {
                        W(0xD1);
                        for (int i = 0; i < cols.Count; i++)
                            WriteValue(cols[i].Type, reader.IsDBNull(i) ? null : reader.GetValue(i));
                        rows++;
                    }
                    Done(doneToken, 0x0011, rows);
                } while (reader.NextResult());
                affected = reader.RecordsAffected;
            }
            if (rpc)
            {
                if (affected >= 0) Done(0xFF, 0x0011, affected);
                W(0x79); W32(0);
                if (proc != null)
                    for (int i = 0; i < proc.Count; i++)
                    {
                        if (!proc[i].Output) continue;
                        outValues.TryGetValue(proc[i].Name.TrimStart('@').ToLowerInvariant(), out object v);
                        W(0xAC); W16(i); BVarChar(proc[i].Name); W(1); W32(0); W16(0x0001);
                        WriteTypeInfo(0xE7);
                        WriteValue(0xE7, v);
                    }
                Done(0xFE, 0, 0);
            }
            else Done(0xFD, affected >= 0 ? 0x0010 : 0, Math.Max(affected, 0));
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException || ex is FormatException)
        {
            Error(ex is PostgresException pe ? pe.MessageText : ex.Message);
            if (rpc) { W(0x79); W32(1); Done(0xFE, 0x0002, 0); }
            else Done(0xFD, 0x0002, 0);
        }
    }

    static byte TdsType(Type t)
    {
        if (t == typeof(int) || t == typeof(short) || t == typeof(long)) return 0x26;
        // Result columns are narrowed in this stub: int, short and long share one 8-byte integer
        // type, and decimal shares the 8-byte floating type with double, so a decimal column
        // reaches the client as a double; SQL Server sends each column's declared type.
        if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) return 0x6D;
        if (t == typeof(bool)) return 0x68;
        if (t == typeof(DateTime) || t == typeof(DateOnly)) return 0x6F;
        return 0xE7;
    }

    void WriteTypeInfo(byte type)
    {
        W(type);
        switch (type)
        {
            case 0x26: W(8); break;
            case 0x6D: W(8); break;
            case 0x68: W(1); break;
            case 0x6F: W(8); break;
            default: W16(0xFFFF); W(Collation); break;
        }
    }

    void WriteValue(byte type, object v)
    {
        if (type == 0xE7)
        {
            if (v == null) { W64(-1); return; }
            byte[] b = Encoding.Unicode.GetBytes(Text(v));
            W64(b.Length);
            if (b.Length > 0) { W32(b.Length); W(b); }
            W32(0);
            return;
        }
        if (v == null) { W(0); return; }
        switch (type)
        {
            case 0x26: W(8); W64(Convert.ToInt64(v)); break;
            case 0x6D: W(8); W(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case 0x68: W(1); W((byte)((bool)v ? 1 : 0)); break;
            case 0x6F:
                DateTime d = v is DateOnly o ? o.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
                W(8);
                W32((d.Date - new DateTime(1900, 1, 1)).Days);
                W32((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                break;
        }
    }

    // ---- parameter values ----
    object ReadTypedValue()
    {
        var (type, max, scale) = ReadTypeInfo();
        return type == 0xF3 ? ReadTvp() : ReadValue(type, max, scale);
    }

    // TYPE_INFO: the type byte, then its maximum length, precision and scale, or collation, as the type has them.
    (byte type, int max, int scale) ReadTypeInfo()
    {
        byte type = R8();
        int max = 0, scale = 0;
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: R8(); break;
            case 0x6A: case 0x6C: R8(); R8(); scale = R8(); break;
            case 0x29: case 0x2A: case 0x2B: scale = R8(); break;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: max = R16(); pos += 5; break;
            case 0xA5: case 0xAD: max = R16(); break;
            case 0x28: case 0xF3: break;
            default: throw new InvalidOperationException("Unsupported parameter type 0x" + type.ToString("X2"));
        }
        return (type, max, scale);
    }

    object ReadValue(byte type, int max, int scale)
    {
        if (type is 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD)
        {
            byte[] b;
            if (max == 0xFFFF)
            {
                long total = R64();
                if (total == -1) return null;
                var ms = new MemoryStream();
                int chunk;
                while ((chunk = R32()) != 0) ms.Write(RBytes(chunk));
                b = ms.ToArray();
            }
            else
            {
                int len = R16();
                if (len == 0xFFFF) return null;
                b = RBytes(len);
            }
            if (type is 0xA5 or 0xAD) return b;
            return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
        }
        int n = R8();
        if (n == 0) return null;
        switch (type)
        {
            case 0x26: return n switch { 1 => (long)R8(), 2 => (long)(short)R16(), 4 => (long)R32(), _ => R64() };
            case 0x68: return R8() != 0;
            case 0x6D: return n == 4 ? BitConverter.ToSingle(RBytes(4)) : BitConverter.ToDouble(RBytes(8));
            case 0x6E:
                {
                    long m = n == 4 ? R32() : ((long)R32() << 32) | (uint)R32();
                    return m / 10000m;
                }
            case 0x6F:
                if (n == 4) { int days = R16(), mins = R16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); }
                { int days = R32(); uint ticks = (uint)R32(); return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3)); }
            case 0x6A: case 0x6C:
                {
                    bool positive = R8() == 1;
                    byte[] mag = RBytes(n - 1);
                    var big = new System.Numerics.BigInteger(mag.Concat(new byte[] { 0 }).ToArray());
                    decimal d = (decimal)big / (decimal)Math.Pow(10, scale);
                    return positive ? d : -d;
                }
            case 0x28: return ReadDate(RBytes(3));
            case 0x2A:
                {
                    byte[] t = RBytes(n - 3);
                    return ReadDate(RBytes(3)).AddTicks(ReadTime(t, scale));
                }
            default: return RBytes(n);
        }
    }

    static DateTime ReadDate(byte[] b) => new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16));

    static long ReadTime(byte[] b, int scale)
    {
        long v = 0;
        for (int i = b.Length - 1; i >= 0; i--) v = (v << 8) | b[i];
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }

    // A table-valued parameter becomes a JSON array of rows, each an array of its column values.
    string ReadTvp()
    {
        RBVarChar(); RBVarChar(); RBVarChar();
        int count = R16();
        var cols = new List<(byte type, int max, int scale)>();
        if (count != 0xFFFF)
            for (int i = 0; i < count; i++)
            {
                R32(); R16();
                cols.Add(ReadTypeInfo());
                RBVarChar();
            }
        byte token;
        while ((token = R8()) != 0)
        {
            int n = R16();
            pos += token == 0x10 ? n * 3 : n * 2;
        }
        var sb = new StringBuilder("[");
        while (R8() == 0x01)
        {
            if (sb.Length > 1) sb.Append(',');
            sb.Append('[');
            for (int i = 0; i < cols.Count; i++)
            {
                if (i > 0) sb.Append(',');
                object v = ReadValue(cols[i].type, cols[i].max, cols[i].scale);
                // Numbers and booleans stand bare, everything else as a JSON string.
                bool bare = v is bool || (v is IFormattable && v is not DateTime);
                sb.Append(v == null ? "null" : bare ? Text(v) : System.Text.Json.JsonSerializer.Serialize(Text(v)));
            }
            sb.Append(']');
        }
        return sb.Append(']').ToString();
    }
}
