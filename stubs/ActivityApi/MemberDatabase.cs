// Stand-in for the member portal's SQL Server member database: speaks just enough TDS 7.4 on a
// loopback port to answer MemberService.GetMember's query (select <columns> from HS_MemberProfile
// where memberid = @memberid), which SqlClient sends as an sp_executesql RPC, from the
// HS_MemberProfile rows ("Profile") of members.json. A member without a Profile has no row.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Listens on loopback and hands each accepted connection to its own task. Each task reads TDS
/// messages one at a time, builds the whole reply in memory and then sends it in packets.
/// Pre-login, login and RPC messages get their own answers. Every connection reads the same member
/// list.
/// </summary>
static class MemberDatabase
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly Regex Query = new(@"^\s*select\s+(.+?)\s+from\s+HS_MemberProfile\s+where\s+memberid\s*=\s*@memberid\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);

    public static void Start(List<SeedMember> members, int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client, members));
            }
        });
    }

    static void Serve(TcpClient client, List<SeedMember> members)
    {
        using var _ = client;
        using var stream = client.GetStream();
        try
        {
            while (true)
            {
                var (type, request) = ReadMessage(stream);
                var reply = new BinaryWriter(new MemoryStream());
                // Any login is acknowledged without looking at its user or password. Any message
                // other than pre-login, login or RPC gets an error. SQL Server, by contrast,
                // authenticates logins and runs SQL batches.
                if (type == 0x12)
                    Prelogin(reply);
                else if (type == 0x10)
                    LoginAck(reply);
                else if (type == 0x03)
                    Answer(new BinaryReader(new MemoryStream(request)), members, reply);
                else
                    Error(reply, "Only sp_executesql queries are served here.");
                Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
            }
        }
        catch (IOException)
        {
            // The client closed the connection.
        }
    }

    // A message is one or more packets of an 8-byte header (type, status, big-endian length, ...);
    // status bit 0x01 marks the last packet.
    static (byte, byte[]) ReadMessage(Stream stream)
    {
        var data = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            data.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (header[0], data.ToArray());
    }

    static void Send(Stream stream, byte[] reply)
    {
        for (int offset = 0, packet = 1; offset < reply.Length; offset += 4088, packet++)
        {
            int length = Math.Min(4088, reply.Length - offset);
            bool last = offset + length == reply.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)packet, 0 });
            stream.Write(reply, offset, length);
        }
    }

    // Options VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID, MARS, then their data.
    static void Prelogin(BinaryWriter w)
    {
        byte[][] options = { new byte[] { 10, 50, 0x06, 0x40, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
            offset += options[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (var option in options)
            w.Write(option);
    }

    // ENVCHANGE of the SQL collation, LOGINACK (TDS 7.4, server 10.50), DONE.
    static void LoginAck(BinaryWriter w)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)8);
        w.Write(new byte[] { 7, 5 });
        w.Write(Collation);
        w.Write((byte)0);
        var name = Encoding.Unicode.GetBytes("MemberDatabase");
        w.Write((byte)0xAD);
        w.Write((ushort)(10 + name.Length));
        w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) });
        w.Write(name);
        w.Write(new byte[] { 10, 50, 0x06, 0x40 });
        Done(w, 0, 0);
    }

    // RPC: ALL_HEADERS, procedure (sp_executesql), option flags, then the parameters:
    // @stmt, @params and the statement's own, of which NVARCHAR and INTN are read.
    static void Answer(BinaryReader r, List<SeedMember> members, BinaryWriter w)
    {
        r.BaseStream.Position = r.ReadUInt32();
        if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10)
        {
            Error(w, "Only sp_executesql is served here.");
            return;
        }
        r.ReadUInt16();
        var parameters = new List<(string Name, object Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            byte type = r.ReadByte();
            if (type == 0x26)
            {
                r.ReadByte();
                int length = r.ReadByte();
                parameters.Add((name, length == 0 ? null : length == 4 ? r.ReadInt32() : r.ReadInt64()));
            }
            else if (type == 0xE7)
            {
                ushort max = r.ReadUInt16();
                r.ReadBytes(5);
                parameters.Add((name, max == 0xFFFF ? ReadPlp(r) : ReadText(r, r.ReadUInt16())));
            }
            else
            {
                Error(w, $"Parameter type 0x{type:X2} is not served here.");
                return;
            }
        }

        // Only the one statement shape that the pattern matches is answered, and any other text
        // gets an error, whereas SQL Server would run any valid statement.
        var match = Query.Match(parameters[0].Value as string ?? "");
        var memberId = parameters.Find(p => p.Name.Equals("@memberid", StringComparison.OrdinalIgnoreCase)).Value;
        if (!match.Success || memberId == null)
        {
            Error(w, "Only the HS_MemberProfile query by @memberid is served here.");
            return;
        }
        var columns = match.Groups[1].Value.Split(',').Select(c => c.Trim()).ToArray();
        var rows = members.Where(m => m.Profile != null && m.MemberID == Convert.ToInt32(memberId)).ToList();

        w.Write((byte)0x81);
        w.Write((ushort)columns.Length);
        // Every column except MemberID is described as nvarchar(4000) with the fixed collation,
        // whatever type the real table declares for it; SQL Server reports each column's declared
        // type.
        foreach (var column in columns)
        {
            w.Write(0u);
            w.Write((ushort)0x0001);
            if (IsMemberId(column))
                w.Write(new byte[] { 0x26, 4 });
            else
            {
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(Collation);
            }
            w.Write((byte)column.Length);
            w.Write(Encoding.Unicode.GetBytes(column));
        }
        foreach (var member in rows)
        {
            w.Write((byte)0xD1);
            foreach (var column in columns)
            {
                if (IsMemberId(column))
                {
                    w.Write((byte)4);
                    w.Write(member.MemberID);
                    continue;
                }
                var value = member.Profile.FirstOrDefault(p => p.Key.Equals(column, StringComparison.OrdinalIgnoreCase)).Value;
                var bytes = value == null ? null : Encoding.Unicode.GetBytes(value);
                w.Write((ushort)(bytes?.Length ?? 0xFFFF));
                w.Write(bytes ?? Array.Empty<byte>());
            }
        }
        Done(w, 0x10, rows.Count);
    }

    static bool IsMemberId(string column) => column.Equals("MemberID", StringComparison.OrdinalIgnoreCase);

    static string ReadText(BinaryReader r, int length) => length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));

    // PLP: 8-byte total length, then chunks of a 4-byte length and data, ending with a chunk of 0.
    static string ReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue)
            return null;
        var text = new MemoryStream();
        for (uint chunk = r.ReadUInt32(); chunk > 0; chunk = r.ReadUInt32())
            text.Write(r.ReadBytes((int)chunk));
        return Encoding.Unicode.GetString(text.ToArray());
    }

    static void Error(BinaryWriter w, string message)
    {
        var text = Encoding.Unicode.GetBytes(message);
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
        w.Write(50000);
        w.Write(new byte[] { 1, 16 });
        w.Write((ushort)message.Length);
        w.Write(text);
        w.Write(new byte[] { 0, 0 });
        w.Write(1);
        Done(w, 0x02, 0);
    }

    static void Done(BinaryWriter w, ushort status, long rows)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write((ushort)0xC1);
        w.Write(rows);
    }
}
