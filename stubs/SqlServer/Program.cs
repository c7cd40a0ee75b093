// Stand-in for Microsoft SQL Server, not its code: a small TDS server on 127.0.0.1 for the real
// System.Data.SqlClient (unencrypted, Encrypt=false). Every SQL batch, sp_executesql call and
// procedure call runs on PostgreSQL through Npgsql, one PostgreSQL connection per client
// connection, in a transaction that follows the client's.
// Settings (environment): SQLSERVER_STANDIN_PORT (default 1433) and SQLSERVER_STANDIN_POSTGRES
// (the Npgsql connection string).
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;

int port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "1433");
string postgres = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_POSTGRES")
    ?? "Host=127.0.0.1;Username=dblib;Password=dblib;Database=dblib";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    TcpClient client = listener.AcceptTcpClient();
    new Thread(() => new Session(client, postgres).Run()) { IsBackground = true }.Start();
}

class Session
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly TcpClient client;
    readonly Stream stream;
    readonly NpgsqlConnection db;
    readonly MemoryStream output = new MemoryStream();
    readonly BinaryWriter w;
    bool inTransaction;
    long transactionId;

    public Session(TcpClient client, string postgres)
    {
        this.client = client;
        stream = client.GetStream();
        db = new NpgsqlConnection(postgres);
        w = new BinaryWriter(output, Encoding.Unicode);
    }

    public void Run()
    {
        using (client)
        using (db)
        {
            try
            {
                db.Open();
                while (true)
                {
                    byte[] header = new byte[8];
                    if (!ReadExactly(header)) return;
                    byte type = header[0], status = header[1];
                    var message = new MemoryStream();
                    while (true)
                    {
                        byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                        if (!ReadExactly(data)) return;
                        message.Write(data);
                        if ((header[1] & 1) != 0) break;
                        if (!ReadExactly(header)) return;
                    }
                    Handle(type, (status & 0x08) != 0, new BinaryReader(new MemoryStream(message.ToArray()), Encoding.Unicode));
                    Send();
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }
    }

    bool ReadExactly(byte[] buffer)
    {
        try { stream.ReadExactly(buffer); return true; }
        catch (EndOfStreamException) { return false; }
    }

    // Sends what was written as tabular-result packets (type 0x04), the last one marked end of message.
    void Send()
    {
        byte[] data = output.ToArray();
        output.SetLength(0);
        int offset = 0, id = 1;
        do
        {
            int size = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + size >= data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, (byte)id++, 0 });
            stream.Write(data, offset, size);
            offset += size;
        } while (offset < data.Length);
    }

    void Handle(byte type, bool reset, BinaryReader r)
    {
        if (reset)
        {
            if (inTransaction) Run("ROLLBACK");
            inTransaction = false;
            // A reset only rolls back the open transaction and the PostgreSQL session keeps its
            // other state, unlike SQL Server, which resets the session's settings and temporary
            // objects.
            w.Write((byte)0xE3); w.Write((ushort)3); w.Write((byte)18); w.Write((byte)0); w.Write((byte)0);
        }
        switch (type)
        {
            case 0x12: // prelogin: version, no encryption, no instance, no MARS
                byte[] options = { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF };
                w.Write(options); w.Write(new byte[] { 15, 0, 0, 0, 0, 0, 2, 0, 0 });
                break;
            case 0x10: // login: database, language, packet size, collation, then the acknowledgement
                // The login packet is never read, so any user and password are accepted and the
                // database is always reported as dblib. SQL Server checks the login and uses the
                // database it names.
                EnvChange(1, "dblib", "master");
                EnvChange(2, "us_english", "");
                EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
                w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
                w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + 2 * 10 + 4));
                w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarChar("SQL Server"); w.Write(new byte[] { 15, 0, 0, 0 });
                Done(0xFD, 0, 0);
                break;
            case 0x01: // SQL batch
                SkipHeaders(r);
                Execute(Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position))), new List<NpgsqlParameter>(), false, null);
                break;
            case 0x03: // RPC: sp_executesql or a named procedure
                SkipHeaders(r);
                ushort nameLength = r.ReadUInt16();
                string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? null : throw new NotSupportedException("procedure id"))
                    : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
                r.ReadUInt16();
                var parameters = new List<NpgsqlParameter>();
                // Parameters follow until the end, or a batch separator (0xFF, 0x80) before another call.
                for (int next; (next = r.BaseStream.ReadByte()) >= 0 && next != 0xFF && next != 0x80;)
                {
                    r.BaseStream.Position--;
                    string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    // The status byte is skipped and no parameter values are written back, so
                    // output parameters get no value, whereas SQL Server returns them after the
                    // call.
                    r.ReadByte();
                    parameters.Add(new NpgsqlParameter(name, ReadValue(r) ?? DBNull.Value));
                }
                if (procedure == null)
                {
                    // sp_executesql: the statement, the declarations, then the values
                    string sql = (string)parameters[0].Value;
                    Execute(sql, parameters.Skip(2).ToList(), true, null);
                }
                else
                    Execute("SELECT " + procedure + "(" + string.Join(", ", parameters.Select(p => p.ParameterName)) + ")", parameters, true, procedure);
                break;
            case 0x0E: // transaction manager: begin, commit, rollback
                SkipHeaders(r);
                ushort request = r.ReadUInt16();
                // Every request other than begin and commit is run as ROLLBACK, where SQL Server
                // has further requests, such as saving a transaction point.
                byte[] descriptor = BitConverter.GetBytes(request == 5 ? ++transactionId : transactionId);
                Run(request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK");
                inTransaction = request == 5;
                w.Write((byte)0xE3); w.Write((ushort)11); w.Write((byte)(request == 5 ? 8 : request == 7 ? 9 : 10));
                if (request == 5) { w.Write((byte)8); w.Write(descriptor); w.Write((byte)0); }
                else { w.Write((byte)0); w.Write((byte)8); w.Write(descriptor); }
                Done(0xFD, 0, 0);
                break;
            case 0x06: // attention
                // Attention is only acknowledged. Each request runs to its end before the next
                // packet is read, so nothing is cancelled, unlike SQL Server, which stops the
                // running batch.
                Done(0xFD, 0x20, 0);
                break;
            default:
                throw new NotSupportedException("TDS packet type " + type);
        }
    }

    static void SkipHeaders(BinaryReader r) => r.BaseStream.Position = r.ReadUInt32();

    void Run(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, db);
        cmd.ExecuteNonQuery();
    }

    void Execute(string sql, List<NpgsqlParameter> parameters, bool rpc, string procedure)
    {
        int returnStatus = 0;
        try
        {
            using var cmd = new NpgsqlCommand(sql, db);
            cmd.Parameters.AddRange(parameters.ToArray());
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                // A named procedure's rows are not sent; the first column of its first row only
                // sets the return status, whereas SQL Server sends a procedure's result sets.
                if (procedure != null)
                {
                    if (reader.Read() && !reader.IsDBNull(0)) returnStatus = Convert.ToInt32(reader.GetValue(0));
                    continue;
                }
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                WriteResult(reader, rows);
                Done(rpc ? (byte)0xFF : (byte)0xFD, 0x11, rows.Count);
            } while (reader.NextResult());
            // SqlClient counts the rows of a statement done as other than a select (0xC5).
            int affected = procedure != null ? -1 : reader.RecordsAffected;
            if (rpc && affected >= 0) Done(0xFF, 0x11, affected, 0xC5);
            if (rpc) { w.Write((byte)0x79); w.Write(returnStatus); }
            Done(rpc ? (byte)0xFE : (byte)0xFD, (ushort)(affected >= 0 && !rpc ? 0x10 : 0), Math.Max(affected, 0), 0xC5);
        }
        catch (Exception e) when (e is NpgsqlException || e is InvalidCastException || e is OverflowException)
        {
            string message = e is PostgresException pe ? pe.MessageText : e.Message;
            w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 2 * 10 + 1 + 4));
            // Every failure is reported as error 50000, severity 16, state 1, where SQL Server
            // gives each error its own number.
            w.Write(50000); w.Write((byte)1); w.Write((byte)16);
            w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar("SQL Server"); w.Write((byte)0); w.Write(1);
            Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
        }
    }

    // Column types sent for PostgreSQL's values: int, bigint, bit, float, decimal(38, s), datetime,
    // varbinary(max), and nvarchar(max) for everything else as text.
    void WriteResult(NpgsqlDataReader reader, List<object[]> rows)
    {
        int count = reader.FieldCount;
        var types = new Type[count];
        var scales = new byte[count];
        w.Write((byte)0x81); w.Write((ushort)count);
        for (int i = 0; i < count; i++)
        {
            Type t = reader.GetFieldType(i);
            // smallint and real columns reach the client as int and float, where SQL Server keeps
            // them as smallint and real. A timestamp with time zone becomes a datetime in local
            // time and loses its offset.
            types[i] = t == typeof(short) ? typeof(int) : t == typeof(float) ? typeof(double) : t == typeof(DateTimeOffset) ? typeof(DateTime) : t;
            w.Write(0); w.Write((ushort)1);
            if (types[i] == typeof(int) || types[i] == typeof(long)) { w.Write((byte)0x26); w.Write((byte)(types[i] == typeof(int) ? 4 : 8)); }
            else if (types[i] == typeof(bool)) { w.Write((byte)0x68); w.Write((byte)1); }
            else if (types[i] == typeof(double)) { w.Write((byte)0x6D); w.Write((byte)8); }
            else if (types[i] == typeof(decimal))
            {
                // Decimals are always declared with precision 38 and the largest scale found in
                // the column's rows, not with a declared precision and scale as SQL Server gives
                // them.
                scales[i] = (byte)rows.Select(row => row[i] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max();
                w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write(scales[i]);
            }
            else if (types[i] == typeof(DateTime)) { w.Write((byte)0x6F); w.Write((byte)8); }
            else if (types[i] == typeof(byte[])) { w.Write((byte)0xA5); w.Write((ushort)0xFFFF); }
            else { types[i] = typeof(string); w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); }
            BVarChar(reader.GetName(i));
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < count; i++)
            {
                object v = row[i] is DBNull ? null : row[i];
                if (types[i] == typeof(string) || types[i] == typeof(byte[]))
                {
                    byte[] bytes = v == null ? null : v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    if (bytes == null) { w.Write(ulong.MaxValue); continue; }
                    w.Write((ulong)bytes.Length);
                    if (bytes.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
                    w.Write(0);
                }
                else if (v == null) w.Write((byte)0);
                else if (types[i] == typeof(int)) { w.Write((byte)4); w.Write(Convert.ToInt32(v)); }
                else if (types[i] == typeof(long)) { w.Write((byte)8); w.Write((long)v); }
                else if (types[i] == typeof(bool)) { w.Write((byte)1); w.Write((bool)v); }
                else if (types[i] == typeof(double)) { w.Write((byte)8); w.Write(Convert.ToDouble(v)); }
                else if (types[i] == typeof(DateTime))
                {
                    DateTime d = v is DateTimeOffset o ? o.LocalDateTime : (DateTime)v;
                    w.Write((byte)8); w.Write((d.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                }
                else
                {
                    decimal d = (decimal)v;
                    int[] bits = decimal.GetBits(d);
                    BigInteger unscaled = ((BigInteger)(uint)bits[2] << 64 | (BigInteger)(uint)bits[1] << 32 | (uint)bits[0])
                        * BigInteger.Pow(10, scales[i] - ((bits[3] >> 16) & 0xFF));
                    byte[] digits = new byte[16];
                    unscaled.ToByteArray(true).CopyTo(digits, 0);
                    w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(digits);
                }
            }
        }
    }

    // Reads a parameter's TYPE_INFO and value for the types the library binds: int, bigint, float,
    // decimal, datetime, nvarchar, varbinary; null values come back as null.
    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: case 0x6D: case 0x6F:
                r.ReadByte();
                byte length = r.ReadByte();
                if (length == 0) return null;
                byte[] b = r.ReadBytes(length);
                if (type == 0x6D) return BitConverter.ToDouble(b);
                if (type == 0x6F)
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b))
                        .AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (double)TimeSpan.TicksPerSecond / 300));
                return length == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
            case 0x6A: case 0x6C:
                r.ReadByte(); r.ReadByte();
                byte scale = r.ReadByte(), size = r.ReadByte();
                if (size == 0) return null;
                bool positive = r.ReadByte() == 1;
                decimal value = (decimal)new BigInteger(r.ReadBytes(size - 1), true) / (decimal)BigInteger.Pow(10, scale);
                return positive ? value : -value;
            case 0xE7: case 0xA5:
                ushort max = r.ReadUInt16();
                bool text = type == 0xE7;
                if (text) r.ReadBytes(5);
                byte[] data;
                if (max == 0xFFFF)
                {
                    if (r.ReadUInt64() == ulong.MaxValue) return null;
                    var plp = new MemoryStream();
                    for (int chunk; (chunk = r.ReadInt32()) > 0;) plp.Write(r.ReadBytes(chunk));
                    data = plp.ToArray();
                }
                else
                {
                    ushort n = r.ReadUInt16();
                    if (n == 0xFFFF) return null;
                    data = r.ReadBytes(n);
                }
                return text ? Encoding.Unicode.GetString(data) : data;
            default:
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }

    void EnvChange(byte type, string newValue, string oldValue)
    {
        w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length))); w.Write(type);
        BVarChar(newValue); BVarChar(oldValue);
    }

    void BVarChar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    void Done(byte token, ushort status, long count, ushort command = 0xC1)
    {
        w.Write(token); w.Write(status); w.Write(command); w.Write(count);
    }
}
