// Stand-in for SQL Server, which cannot be had here: a small TDS server on 127.0.0.1 that hands each
// SQL batch, stored procedure call and transaction request of System.Data.SqlClient on to MariaDB
// through MySqlConnector, one MariaDB connection for each client connection, and sends back what
// MariaDB answered. Every column and output value travels as nvarchar(max) text.
// Usage: SqlServer [port, default 14330] [MariaDB connection string, default DM_MARIADB or dm@127.0.0.1]
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

// Serves SQL Server clients on its own port by accepting connections in an endless loop and giving
// each one a Session on a thread-pool task. A Session reads each request, serves it against its
// own MariaDB connection and writes back one Reply per request. Any exception becomes an error
// reply, and the connection stays open for the next request.
int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
string mariaDb = args.Length > 1 ? args[1]
    : Environment.GetEnvironmentVariable("DM_MARIADB") ?? "Server=127.0.0.1;Database=dm;User ID=dm;Password=dm;AllowUserVariables=true";
// Listens on the loopback address only, so unlike SQL Server it cannot be reached from another
// machine.
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SqlServer stand-in listening on 127.0.0.1," + port);
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, mariaDb).Run());
}

/// <summary>One client connection and the MariaDB connection that serves it.</summary>
class Session(TcpClient client, string mariaDb)
{
    const ushort More = 0x01, Error = 0x02, Count = 0x10;
    static readonly byte[] PreloginReply = [0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x10, 0x00, 0x03, 0xE8, 0x00, 0x00, 0x02];

    readonly NetworkStream net = client.GetStream();
    readonly MySqlConnection db = new(mariaDb);
    MySqlTransaction? tx;
    long txId;
    byte[] msg = [];
    int pos;

    public void Run()
    {
        using (client)
        using (db)
        {
            while (ReadMessage(out byte type))
            {
                var reply = new Reply();
                try { Handle(type, reply); }
                catch (Exception e)
                {
                    reply = new Reply();
                    // Every failure, whatever MariaDB reported, is sent with one fixed error
                    // number and class, unlike SQL Server, whose errors carry their own numbers
                    // and severities.
                    reply.Error(e.Message);
                }
                reply.Send(net);
            }
        }
    }

    /// <summary>Reads one message, packet by packet; the reset bit of its first packet drops the session's state.</summary>
    bool ReadMessage(out byte type)
    {
        var body = new MemoryStream();
        var header = new byte[8];
        type = 0;
        bool first = true;
        while (true)
        {
            try
            {
                if (net.ReadAtLeast(header, 8, throwOnEndOfStream: false) < 8) return false;
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                net.ReadExactly(payload);
                body.Write(payload);
            }
            catch (IOException) { return false; }
            if (first && (header[1] & 0x08) != 0) Reset();
            first = false;
            type = header[0];
            if ((header[1] & 0x01) != 0) break;
        }
        msg = body.ToArray();
        pos = 0;
        return true;
    }

    void Reset()
    {
        tx?.Dispose();
        tx = null;
        db.Close();
        db.Open();
    }

    void Handle(byte type, Reply reply)
    {
        switch (type)
        {
            case 0x12:
                reply.Bytes(PreloginReply);
                return;
            case 0x10:
                // The login request's contents are never read and no credentials are checked,
                // unlike SQL Server, which authenticates every login; each session reaches MariaDB
                // only through the connection string given at startup.
                db.Open();
                reply.Bytes([0xE3, 0x08, 0x00, 0x07, 0x05, .. Reply.Collation, 0x00]);
                reply.LoginAck("SqlServer stand-in");
                reply.Done(0xFD, 0, 0, 0);
                return;
            case 0x01:
                pos = (int)U32();
                string text = Encoding.Unicode.GetString(msg, pos, msg.Length - pos);
                Execute(new MySqlCommand(text, db, tx), reply, false, []);
                return;
            case 0x03:
                Call(reply);
                return;
            case 0x0E:
                Transaction(reply);
                return;
            default:
                // Only a few request kinds are served here; any other kind that SQL Server would
                // accept comes back as an error reply.
                throw new NotSupportedException("TDS message type 0x" + type.ToString("X2") + " is not served.");
        }
    }

    /// <summary>An RPC: the MariaDB procedure of that name, each parameter passed as a parameter.</summary>
    void Call(Reply reply)
    {
        pos = (int)U32();
        int nameLength = U16();
        if (nameLength == 0xFFFF) throw new NotSupportedException("Procedure ids are not served.");
        var command = new MySqlCommand(Text(nameLength), db, tx) { CommandType = CommandType.StoredProcedure };
        U16();
        var outputs = new List<(int Ordinal, string Name, MySqlParameter Parameter)>();
        while (pos < msg.Length)
        {
            string name = Text(U8());
            byte status = U8();
            MySqlParameter parameter = command.Parameters.AddWithValue(name.TrimStart('@'), Value());
            if ((status & 0x01) == 0) continue;
            parameter.Direction = ParameterDirection.InputOutput;
            outputs.Add((command.Parameters.Count - 1, name, parameter));
        }
        Execute(command, reply, true, outputs);
    }

    void Execute(MySqlCommand command, Reply reply, bool procedure, List<(int Ordinal, string Name, MySqlParameter Parameter)> outputs)
    {
        int affected;
        using (MySqlDataReader reader = command.ExecuteReader())
        {
            do
            {
                if (reader.FieldCount == 0) continue;
                reply.Columns(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName));
                long rows = 0;
                for (; reader.Read(); rows++)
                    reply.Row(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : Show(reader.GetValue(i))));
                reply.Done(procedure ? (byte)0xFF : (byte)0xFD, More | Count, 0xC1, rows);
            }
            while (reader.NextResult());
            affected = reader.RecordsAffected;
        }
        ushort status = affected < 0 ? (ushort)0 : Count;
        if (!procedure)
        {
            reply.Done(0xFD, status, 0, Math.Max(affected, 0));
            return;
        }
        reply.Bytes([0x79, 0, 0, 0, 0]);
        foreach (var (ordinal, name, parameter) in outputs)
            reply.ReturnValue(ordinal, name, parameter.Value is null or DBNull ? null : Show(parameter.Value));
        reply.Done(0xFE, status, 0xE0, Math.Max(affected, 0));
    }

    /// <summary>A transaction manager request: begin, commit or rollback become MariaDB's.</summary>
    void Transaction(Reply reply)
    {
        pos = (int)U32();
        int request = U16();
        byte[] descriptor = BitConverter.GetBytes(request == 5 ? ++txId : txId);
        if (request == 5)
        {
            tx = db.BeginTransaction();
            reply.Bytes([0xE3, 0x0B, 0x00, 0x08, 0x08, .. descriptor, 0x00]);
        }
        else if (request == 7 || request == 8)
        {
            if (request == 7) tx?.Commit(); else tx?.Rollback();
            tx = null;
            reply.Bytes([0xE3, 0x0B, 0x00, (byte)(request == 7 ? 0x09 : 0x0A), 0x00, 0x08, .. descriptor]);
        }
        else throw new NotSupportedException("Transaction request " + request + " is not served.");
        reply.Done(0xFD, 0, 0, 0);
    }

    /// <summary>Decodes one RPC parameter value from its TYPE_INFO.</summary>
    object Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0xE7:
            {
                int max = U16();
                pos += 5;
                byte[]? bytes = max == 0xFFFF ? Plp() : Bytes(U16(), 0xFFFF);
                return bytes is null ? DBNull.Value : Encoding.Unicode.GetString(bytes);
            }
            case 0xA5:
            {
                int max = U16();
                return (max == 0xFFFF ? Plp() : Bytes(U16(), 0xFFFF)) ?? (object)DBNull.Value;
            }
            case 0x23:
            {
                U32();
                pos += 5;
                byte[]? bytes = Bytes(U32(), 0xFFFFFFFF);
                return bytes is null ? DBNull.Value : Encoding.UTF8.GetString(bytes);
            }
            case 0x26:
            {
                U8();
                byte length = U8();
                if (length != 4) return length == 0 ? DBNull.Value : throw new NotSupportedException("int of " + length + " bytes");
                return (int)U32();
            }
            // Only four parameter encodings are decoded, and any other fails the whole call,
            // whereas SQL Server accepts parameters of every type.
            default:
                throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not served.");
        }
    }

    byte[]? Plp()
    {
        if (U64() == ulong.MaxValue) return null;
        var bytes = new MemoryStream();
        for (uint chunk = U32(); chunk != 0; chunk = U32())
        {
            bytes.Write(msg, pos, (int)chunk);
            pos += (int)chunk;
        }
        return bytes.ToArray();
    }

    byte[]? Bytes(uint length, uint nullLength)
    {
        if (length == nullLength) return null;
        pos += (int)length;
        return msg[(pos - (int)length)..pos];
    }

    static string Show(object value) => value is byte[] bytes ? Convert.ToHexString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture)!;

    string Text(int chars) => Encoding.Unicode.GetString(Bytes((uint)chars * 2, uint.MaxValue)!);
    byte U8() => msg[pos++];
    ushort U16() => (ushort)(msg[pos++] | msg[pos++] << 8);
    uint U32() => U16() | (uint)U16() << 16;
    ulong U64() => U32() | (ulong)U32() << 32;
}

/// <summary>A reply message, built token by token, then sent in packets of type 0x04.</summary>
class Reply
{
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x04, 0x00];
    readonly MemoryStream body = new();
    readonly BinaryWriter w;

    public Reply() => w = new BinaryWriter(body, Encoding.Unicode);

    public void Bytes(byte[] bytes) => w.Write(bytes);

    public void LoginAck(string program)
    {
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + 2 * program.Length + 4));
        Bytes([0x01, 0x74, 0x00, 0x00, 0x04]);
        BVarChar(program);
        Bytes([0x10, 0x00, 0x03, 0xE8]);
    }

    public void Columns(IEnumerable<string> names)
    {
        var list = names.ToList();
        w.Write((byte)0x81);
        w.Write((ushort)list.Count);
        foreach (string name in list)
        {
            w.Write(0u);
            w.Write((ushort)0x0001);
            MaxNVarChar();
            BVarChar(name);
        }
    }

    public void Row(IEnumerable<string?> values)
    {
        w.Write((byte)0xD1);
        foreach (string? value in values) Plp(value);
    }

    public void ReturnValue(int ordinal, string name, string? value)
    {
        w.Write((byte)0xAC);
        w.Write((ushort)ordinal);
        BVarChar(name);
        w.Write((byte)0x01);
        w.Write(0u);
        w.Write((ushort)0x0001);
        MaxNVarChar();
        Plp(value);
    }

    public void Done(byte token, ushort status, ushort command, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }

    /// <summary>An ERROR token of class 16 and the final DONE, so that the client throws SqlException.</summary>
    public void Error(string message)
    {
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 1 + 4));
        w.Write(50000);
        Bytes([0x01, 16]);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        Bytes([0, 0]);
        w.Write(0);
        Done(0xFD, 0x02, 0, 0);
    }

    public void Send(Stream net)
    {
        byte[] all = body.ToArray();
        byte packetId = 1;
        int offset = 0;
        do
        {
            int length = Math.Min(4096 - 8, all.Length - offset);
            bool last = offset + length == all.Length;
            net.Write([0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0]);
            net.Write(all, offset, length);
            offset += length;
        }
        while (offset < all.Length);
    }

    void MaxNVarChar()
    {
        Bytes([0xE7, 0xFF, 0xFF]);
        Bytes(Collation);
    }

    void BVarChar(string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }

    void Plp(string? value)
    {
        if (value is null)
        {
            w.Write(ulong.MaxValue);
            return;
        }
        byte[] bytes = Encoding.Unicode.GetBytes(value);
        w.Write((ulong)bytes.Length);
        if (bytes.Length > 0)
        {
            w.Write(bytes.Length);
            w.Write(bytes);
        }
        w.Write(0);
    }
}
