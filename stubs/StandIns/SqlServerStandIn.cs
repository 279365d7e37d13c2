// Stand-in for SQL Server: speaks enough TDS 7.4 for Microsoft.Data.SqlClient to log in and call
// stored procedures, and answers each call from the SQLite view of the procedure's name.
using Microsoft.Data.Sqlite;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>
    /// Keeps one in-memory SQLite database filled from a script; a call of "name" or
    /// "schema.name" returns the rows of the view "name" as NVARCHAR columns.
    /// </summary>
    public class SqlServerStandIn : IDisposable
    {
        /// <summary>
        /// Replies are always cut into packets of 4096 bytes with header, the TDS default, whatever
        /// size the client asks for at login, unlike SQL Server, which switches to the packet size
        /// the client requested.
        /// </summary>
        private const int MaxPacketBody = 4088;
        private readonly SqliteConnection _database = new SqliteConnection("Data Source=:memory:");
        private readonly TcpListener _listener;

        public SqlServerStandIn(int port, string script)
        {
            _database.Open();
            using (var command = new SqliteCommand(script, _database))
            {
                command.ExecuteNonQuery();
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(Serve);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Talk(client));
            }
        }

        private void Talk(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] message = ReadMessage(stream, out byte type);
                        byte[] reply = type switch
                        {
                            0x12 => PreLoginReply(),
                            0x10 => LoginReply(),
                            0x03 => CallReply(message),
                            _ => Reply(writer => WriteDone(writer, 0xFD, 0, 0)),
                        };
                        WriteMessage(stream, reply);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Joins the packets of one message; a packet's status bit 0 marks the last one.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var body = new byte[(header[2] << 8 | header[3]) - header.Length];
                stream.ReadExactly(body);
                message.Write(body);
            }
            while ((header[1] & 1) == 0);
            type = header[0];
            return message.ToArray();
        }

        private static void WriteMessage(Stream stream, byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(MaxPacketBody, message.Length - offset);
                int length = size + 8;
                byte status = (byte)(offset + size == message.Length ? 1 : 0);
                stream.Write(new byte[] { 4, status, (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 });
                stream.Write(message, offset, size);
                offset += size;
            }
            while (offset < message.Length);
        }

        /// <summary>
        /// Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty) and MARS (off).
        /// </summary>
        private static byte[] PreLoginReply()
        {
            (byte Token, byte Length)[] options = { (0, 6), (1, 1), (2, 1), (3, 0), (4, 1) };
            byte[] data = { 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 };
            var reply = new MemoryStream();
            int offset = options.Length * 5 + 1;
            foreach (var option in options)
            {
                reply.Write(new byte[] { option.Token, (byte)(offset >> 8), (byte)offset, 0, option.Length });
                offset += option.Length;
            }
            reply.WriteByte(0xFF);
            reply.Write(data);
            return reply.ToArray();
        }

        /// <summary>
        /// Any user name and password are accepted, unlike SQL Server, which refuses an unknown
        /// login.
        /// </summary>
        private static byte[] LoginReply()
        {
            return Reply(writer =>
            {
                const string program = "SQL Server stand-in";
                writer.Write((byte)0xAD);
                writer.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
                writer.Write((byte)1);
                writer.Write(new byte[] { 0x74, 0, 0, 4 });
                WriteText(writer, program, false);
                writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                WriteDone(writer, 0xFD, 0, 0);
            });
        }

        /// <summary>
        /// Skips ALL_HEADERS, reads the procedure name and answers with the rows of its view.
        /// </summary>
        private byte[] CallReply(byte[] message)
        {
            // The RPC parameters after the name are never read, so a procedure returns the same
            // rows whatever arguments the client passes, unlike SQL Server.
            var reader = new BinaryReader(new MemoryStream(message));
            reader.BaseStream.Position = reader.ReadInt32();
            int nameLength = reader.ReadUInt16();
            string name = nameLength == 0xFFFF ? string.Empty : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
            // Only the part after the last dot is kept, so every schema prefix reaches the same
            // view, unlike SQL Server, which looks the procedure up within its schema.
            string view = name.Substring(name.LastIndexOf('.') + 1);
            Console.WriteLine($"call: {name}");
            lock (_database)
            {
                using (var exists = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'view' AND name = $name", _database))
                {
                    exists.Parameters.AddWithValue("$name", view);
                    if ((long)exists.ExecuteScalar()! == 0)
                    {
                        return Reply(writer => WriteError(writer, $"Could not find stored procedure '{name}'."));
                    }
                }
                using (var command = new SqliteCommand($"SELECT * FROM \"{view.Replace("\"", "\"\"")}\"", _database))
                using (SqliteDataReader rows = command.ExecuteReader())
                {
                    return Reply(writer => WriteRows(writer, rows));
                }
            }
        }

        /// <summary>
        /// COLMETADATA with every column as NVARCHAR(4000), a ROW per row, then DONEINPROC,
        /// RETURNSTATUS 0 and DONEPROC.
        /// </summary>
        private static void WriteRows(BinaryWriter writer, SqliteDataReader rows)
        {
            writer.Write((byte)0x81);
            writer.Write((ushort)rows.FieldCount);
            // Every column is announced as NVARCHAR and each value sent as invariant-culture text,
            // so numbers arrive as strings, unlike SQL Server, which sends each column in its own
            // type.
            for (int column = 0; column < rows.FieldCount; column++)
            {
                writer.Write(0);
                writer.Write((ushort)1);
                writer.Write((byte)0xE7);
                writer.Write((ushort)8000);
                writer.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                WriteText(writer, rows.GetName(column), false);
            }
            long count = 0;
            while (rows.Read())
            {
                writer.Write((byte)0xD1);
                for (int column = 0; column < rows.FieldCount; column++)
                {
                    if (rows.IsDBNull(column))
                    {
                        writer.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        byte[] value = Encoding.Unicode.GetBytes(Convert.ToString(rows.GetValue(column), CultureInfo.InvariantCulture)!);
                        writer.Write((ushort)value.Length);
                        writer.Write(value);
                    }
                }
                count++;
            }
            WriteDone(writer, 0xFF, 0x10, count);
            writer.Write((byte)0x79);
            writer.Write(0);
            WriteDone(writer, 0xFE, 0, 0);
        }

        /// <summary>
        /// ERROR 2812 of class 16, then DONEPROC with the error bit.
        /// </summary>
        private static void WriteError(BinaryWriter writer, string text)
        {
            const string server = "localhost";
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            writer.Write(2812);
            writer.Write((byte)62);
            writer.Write((byte)16);
            WriteText(writer, text, true);
            WriteText(writer, server, false);
            WriteText(writer, string.Empty, false);
            writer.Write(1);
            WriteDone(writer, 0xFE, 2, 0);
        }

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, long count)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)(token == 0xFF ? 0xC1 : 0));
            writer.Write(count);
        }

        /// <summary>
        /// UTF-16 text after its length in characters: two bytes when wide, else one.
        /// </summary>
        private static void WriteText(BinaryWriter writer, string text, bool wide)
        {
            if (wide)
            {
                writer.Write((ushort)text.Length);
            }
            else
            {
                writer.Write((byte)text.Length);
            }
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        private static byte[] Reply(Action<BinaryWriter> write)
        {
            var reply = new MemoryStream();
            using (var writer = new BinaryWriter(reply))
            {
                write(writer);
            }
            return reply.ToArray();
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_database)
            {
                _database.Dispose();
            }
        }
    }
}
