// Stands in for SQL Server: a small TDS 7.4 server on 127.0.0.1 that hands each statement to SQLite.
// Usage: dotnet SqlServer.dll <port> <sqlite-database-file>
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

class SqlServer
{
    // SQL_Latin1_General_CP1_CI_AS: LCID 0x409, CI/kana/width flags, sort id 52 (code page 1252).
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static Encoding Ansi;

    static void Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Ansi = Encoding.GetEncoding(1252);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SqlServer listening on 127.0.0.1:" + args[0] + ", data in " + args[1]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client, args[1])).Start();
        }
    }

    static void Serve(TcpClient client, string file)
    {
        using (client)
        using (var db = new SqliteConnection("Data Source=" + file))
        {
            db.Open();
            NetworkStream stream = client.GetStream();
            try
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(stream, out type)) != null)
                {
                    var w = new BinaryWriter(new MemoryStream());
                    if (type == 0x12)
                    {
                        PreLogin(w);
                    }
                    else if (type == 0x10)
                    {
                        // Any login is answered with success without looking at the user name or
                        // password. SQL Server, by contrast, checks them and fails the login on
                        // bad credentials.
                        Login(w, msg);
                    }
                    else if (type == 0x01)
                    {
                        int skip = BitConverter.ToInt32(msg, 0);
                        Execute(w, db, Encoding.Unicode.GetString(msg, skip, msg.Length - skip), new List<SqliteParameter>());
                    }
                    else if (type == 0x03)
                    {
                        Rpc(w, db, msg);
                    }
                    else if (type == 0x06)
                    {
                        Done(w, 0x20, 0, 0);
                    }
                    Send(stream, ((MemoryStream)w.BaseStream).ToArray());
                }
            }
            catch (Exception)
            {
                // client gone or unreadable message: drop this connection only
            }
        }
    }

    // A TDS message: packets of an 8-byte header and data, the last one flagged end-of-message.
    static byte[] ReadMessage(Stream s, out byte type)
    {
        var body = new MemoryStream();
        byte[] h = new byte[8];
        type = 0;
        do
        {
            if (!ReadFull(s, h))
            {
                return null;
            }
            type = h[0];
            byte[] data = new byte[(h[2] << 8 | h[3]) - 8];
            if (!ReadFull(s, data))
            {
                return null;
            }
            body.Write(data);
        }
        while ((h[1] & 1) == 0);
        return body.ToArray();
    }

    static bool ReadFull(Stream s, byte[] b)
    {
        for (int got = 0, n; got < b.Length; got += n)
        {
            if ((n = s.Read(b, got, b.Length - got)) == 0)
            {
                return false;
            }
        }
        return true;
    }

    // Packets of at most 4096 bytes, all written at once.
    static void Send(Stream s, byte[] data)
    {
        var output = new MemoryStream();
        byte id = 1;
        int pos = 0;
        do
        {
            int n = Math.Min(4088, data.Length - pos);
            bool last = pos + n >= data.Length;
            output.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
            output.Write(data, pos, n);
            pos += n;
        }
        while (pos < data.Length);
        s.Write(output.ToArray());
    }

    static void PreLogin(BinaryWriter w)
    {
        // Options VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS; offsets and lengths are big-endian.
        byte[][] opts = { new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] ids = { 0, 1, 2, 4 };
        int off = opts.Length * 5 + 1;
        for (int i = 0; i < opts.Length; i++)
        {
            w.Write(new byte[] { ids[i], (byte)(off >> 8), (byte)off, 0, (byte)opts[i].Length });
            off += opts[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (byte[] o in opts)
        {
            w.Write(o);
        }
    }

    static void Login(BinaryWriter w, byte[] msg)
    {
        string prog = "SQLite stand-in";
        w.Write((byte)0xAD);
        w.Write((ushort)(10 + prog.Length * 2));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
        BVarChar(w, prog);
        w.Write(new byte[] { 12, 0, 0x07, 0xD0 });
        string database = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70) * 2);
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + database.Length * 2));
        w.Write((byte)1);
        BVarChar(w, database);
        w.Write((byte)0);
        w.Write((byte)0xE3);
        w.Write((ushort)8);
        w.Write(new byte[] { 7, 5 });
        w.Write(Collation);
        w.Write((byte)0);
        Done(w, 0, 0, 0);
    }

    // RPC: only sp_executesql (proc id 10): @stmt, @params, then the values by name.
    static void Rpc(BinaryWriter w, SqliteConnection db, byte[] msg)
    {
        var r = new BinaryReader(new MemoryStream(msg));
        r.ReadBytes(r.ReadInt32() - 4);
        int len = r.ReadUInt16();
        string proc = len == 0xFFFF ? "id " + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(len * 2));
        r.ReadUInt16();
        var values = new List<SqliteParameter>();
        string sql = null;
        try
        {
            if (proc != "id 10" && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                // Any other procedure fails here with an error. SQL Server, by contrast, runs
                // whatever stored procedure the RPC names or numbers.
                throw new NotSupportedException("Only sp_executesql is supported, not " + proc);
            }
            for (int i = 0; r.BaseStream.Position < msg.Length; i++)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                object value = ReadValue(r);
                if (i == 0)
                {
                    sql = (string)value;
                }
                else if (i > 1)
                {
                    values.Add(new SqliteParameter(name, value));
                }
            }
        }
        catch (Exception e)
        {
            Error(w, e.Message);
            return;
        }
        Execute(w, db, sql, values);
    }

    static object ReadValue(BinaryReader r)
    {
        byte t = r.ReadByte();
        if (t == 0x26 || t == 0x68)
        {
            r.ReadByte();
            byte[] b = r.ReadBytes(r.ReadByte());
            if (b.Length == 0)
            {
                return DBNull.Value;
            }
            if (t == 0x68)
            {
                return b[0] != 0;
            }
            return b.Length == 8 ? BitConverter.ToInt64(b) : b.Length == 4 ? BitConverter.ToInt32(b) : b.Length == 2 ? BitConverter.ToInt16(b) : b[0];
        }
        bool binary = t == 0xA5 || t == 0xAD;
        if (!binary && t != 0xA7 && t != 0xAF && t != 0xE7 && t != 0xEF)
        {
            throw new NotSupportedException("Unsupported parameter type 0x" + t.ToString("X2"));
        }
        int max = r.ReadUInt16();
        if (!binary)
        {
            r.ReadBytes(5);
        }
        byte[] data;
        if (max == 0xFFFF)
        {
            // PLP: 8-byte total length (all ones = NULL), then chunks ending with a zero-length one.
            if (r.ReadUInt64() == ulong.MaxValue)
            {
                return DBNull.Value;
            }
            var ms = new MemoryStream();
            for (int n; (n = r.ReadInt32()) > 0; )
            {
                ms.Write(r.ReadBytes(n));
            }
            data = ms.ToArray();
        }
        else
        {
            int n = r.ReadUInt16();
            if (n == 0xFFFF)
            {
                return DBNull.Value;
            }
            data = r.ReadBytes(n);
        }
        return binary ? data : (t == 0xE7 || t == 0xEF ? Encoding.Unicode : Ansi).GetString(data);
    }

    // Only what SQLite can't read: dbo., IDENTITY, (MAX), and the INFORMATION_SCHEMA table check.
    static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"IF\s+EXISTS\s*\(\s*SELECT\s+\*\s+FROM\s+INFORMATION_SCHEMA\.TABLES\s+WHERE\s+TABLE_NAME\s*=\s*'(\w+)'\s*\)\s*SELECT\s+1\s+ELSE\s+SELECT\s+0",
            "SELECT EXISTS(SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = '$1' COLLATE NOCASE)", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bINT(\s+NOT\s+NULL)?\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER$1", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);
    }

    static void Execute(BinaryWriter w, SqliteConnection db, string sql, List<SqliteParameter> values)
    {
        try
        {
            using (SqliteCommand cmd = db.CreateCommand())
            {
                // The statement runs on SQLite after only the rewrites in Translate. T-SQL that
                // SQLite does not accept therefore fails with SQLite's message, where SQL Server
                // would run it.
                cmd.CommandText = Translate(sql);
                cmd.Parameters.AddRange(values);
                SqliteDataReader r = cmd.ExecuteReader();
                do
                {
                    if (r.FieldCount > 0)
                    {
                        Done(w, 0x11, 0xC1, Rows(w, r));
                    }
                }
                while (r.NextResult());
                int affected = r.RecordsAffected;
                r.Dispose();
                Done(w, affected >= 0 ? 0x10 : 0, 0, affected);
            }
        }
        catch (Exception e)
        {
            Error(w, e.Message);
        }
    }

    // COLMETADATA from the declared column types, then one ROW token per row; returns the row count.
    static int Rows(BinaryWriter w, SqliteDataReader r)
    {
        char[] kinds = new char[r.FieldCount];
        w.Write((byte)0x81);
        w.Write((ushort)kinds.Length);
        for (int i = 0; i < kinds.Length; i++)
        {
            string type = r.GetDataTypeName(i).ToUpperInvariant();
            w.Write(0);
            w.Write((ushort)1);
            if (type.Contains("INT"))
            {
                // Every integer column, BIGINT included, is described as a 4-byte int. SQL Server
                // sends BIGINT as 8 bytes.
                kinds[i] = 'i';
                w.Write(new byte[] { 0x26, 4 });
            }
            else if (type == "BIT")
            {
                kinds[i] = 'b';
                w.Write(new byte[] { 0x68, 1 });
            }
            else if (type.Contains("BINARY") || type == "BLOB")
            {
                kinds[i] = 'x';
                w.Write((byte)0xA5);
                w.Write((ushort)0xFFFF);
            }
            else
            {
                // Columns other than integer, BIT and binary ones are described as ANSI varchar.
                // Dates, decimals and Unicode text therefore come back as code page 1252 strings,
                // whereas SQL Server sends each column's real type.
                Match size = Regex.Match(type, @"\((\d+)\)");
                int max = size.Success && int.Parse(size.Groups[1].Value) <= 8000 ? int.Parse(size.Groups[1].Value) : 0xFFFF;
                kinds[i] = max == 0xFFFF ? 'x' : 's';
                w.Write((byte)0xA7);
                w.Write((ushort)max);
                w.Write(Collation);
            }
            BVarChar(w, r.GetName(i));
        }
        int count = 0;
        for (; r.Read(); count++)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < kinds.Length; i++)
            {
                object v = r.GetValue(i);
                bool isNull = v is DBNull;
                if (kinds[i] == 'i' || kinds[i] == 'b')
                {
                    w.Write((byte)(isNull ? 0 : kinds[i] == 'i' ? 4 : 1));
                    if (!isNull && kinds[i] == 'i')
                    {
                        w.Write(Convert.ToInt32(v));
                    }
                    else if (!isNull)
                    {
                        w.Write((byte)(Convert.ToInt64(v) != 0 ? 1 : 0));
                    }
                    continue;
                }
                byte[] data = isNull ? null : v as byte[] ?? Ansi.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                if (kinds[i] == 's')
                {
                    w.Write((ushort)(isNull ? 0xFFFF : data.Length));
                    w.Write(data ?? new byte[0]);
                }
                else if (isNull)
                {
                    w.Write(ulong.MaxValue);
                }
                else
                {
                    // PLP: total length, one chunk (if any), zero-length terminator.
                    w.Write((ulong)data.Length);
                    if (data.Length > 0)
                    {
                        w.Write(data.Length);
                        w.Write(data);
                    }
                    w.Write(0);
                }
            }
        }
        return count;
    }

    static void Done(BinaryWriter w, int status, int command, long rows)
    {
        w.Write((byte)0xFD);
        w.Write((ushort)status);
        w.Write((ushort)command);
        w.Write(Math.Max(rows, 0));
    }

    static void Error(BinaryWriter w, string message)
    {
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4));
        // Every error gets number 50000, state 1 and class 16. SQL Server instead sends the number
        // and severity of the actual error.
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        w.Write((ushort)0); // empty server and procedure names
        w.Write(1);
        Done(w, 0x02, 0, 0);
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }
}
