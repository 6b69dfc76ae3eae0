// A stand-in for SQL Server, not SQL Server: it answers, over TDS on a loopback port, the requests that
// Mono's SqlClient sends for LINQ to SQL, and runs their T-SQL on SQLite, with the database file attached as dbo.
// Usage: mono SqlServer.exe port database-file schema-script (the script runs when the database file is new).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public static class Program
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static string _database;

        public static void Main(string[] args)
        {
            _database = args[1];
            var isNew = !File.Exists(_database);
            using (var sqlite = Open())
            {
                if (isNew)
                    new SqliteCommand(File.ReadAllText(args[2]), sqlite).ExecuteNonQuery();
            }
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)).Start();
            }
        }

        private static SqliteConnection Open()
        {
            var sqlite = new SqliteConnection("Data Source=:memory:");
            sqlite.Open();
            var attach = new SqliteCommand("ATTACH DATABASE @file AS dbo", sqlite);
            attach.Parameters.AddWithValue("@file", _database);
            attach.ExecuteNonQuery();
            return sqlite;
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var sqlite = Open())
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        var message = Receive(stream, out type);
                        var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        var position = type == 0x01 || type == 0x03 || type == 0x0E ? BitConverter.ToInt32(message, 0) : 0;
                        switch (type)
                        {
                            case 0x12: // PRELOGIN: VERSION, then ENCRYPTION not supported
                                reply.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 10, 0, 0, 0, 0, 0, 2 });
                                break;
                            case 0x10: // LOGIN7: any login is taken
                                reply.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                                reply.Write(Collation);
                                reply.Write((byte)0);
                                reply.Write((byte)0xAD);
                                reply.Write((short)(1 + 4 + 1 + 2 * 9 + 4));
                                reply.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                                WriteName(reply, "SqlServer");
                                reply.Write(new byte[] { 10, 0, 0, 0 });
                                WriteDone(reply, 0xFD, 0, 0);
                                break;
                            case 0x01: // SQL batch
                                Execute(reply, sqlite, Encoding.Unicode.GetString(message, position, message.Length - position), new List<SqliteParameter>(), 0xFD);
                                break;
                            case 0x03: // RPC: sp_executesql with @stmt, @params and the values, all NVARCHAR
                                position += 6;
                                var values = new List<SqliteParameter>();
                                while (position < message.Length)
                                {
                                    var name = Encoding.Unicode.GetString(message, position + 1, 2 * message[position]);
                                    position += 1 + 2 * message[position] + 1 + 1 + 2 + 5;
                                    var length = BitConverter.ToUInt16(message, position);
                                    position += 2;
                                    values.Add(new SqliteParameter(name, length == 0xFFFF ? null : Encoding.Unicode.GetString(message, position, length)));
                                    position += length == 0xFFFF ? 0 : length;
                                }
                                var statement = (string)values[0].Value;
                                values.RemoveRange(0, 2);
                                Execute(reply, sqlite, statement, values, 0xFF);
                                reply.Write((byte)0x79);
                                reply.Write(0);
                                WriteDone(reply, 0xFE, 0, 0);
                                break;
                            case 0x0E: // transaction manager request: BEGIN, COMMIT or ROLLBACK
                                var request = BitConverter.ToUInt16(message, position);
                                // Each client has its own SQLite connection to the one attached
                                // file. A transaction here is therefore SQLite's, which locks the
                                // whole file for writes, rather than SQL Server's row and page
                                // locks.
                                new SqliteCommand(request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK", sqlite).ExecuteNonQuery();
                                reply.Write(new byte[] { 0xE3, 11, 0, (byte)(request == 5 ? 8 : request + 2) });
                                if (request != 5)
                                    reply.Write((byte)0);
                                reply.Write((byte)8);
                                reply.Write(1L);
                                if (request == 5)
                                    reply.Write((byte)0);
                                WriteDone(reply, 0xFD, 0, 0);
                                break;
                        }
                        Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (EndOfStreamException)
                {
                }
            }
        }

        private static void Execute(BinaryWriter reply, SqliteConnection sqlite, string sql, List<SqliteParameter> values, byte done)
        {
            // SQL Server runs T-SQL itself, but here the text reaches SQLite after one change
            // only: the first "TOP (n) " is cut out and LIMIT n is appended at the end. Any other
            // T-SQL that SQLite rejects comes back as an error.
            var top = Regex.Match(sql, @"TOP \((\d+)\) ");
            if (top.Success)
                sql = sql.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;
            long count = 0;
            try
            {
                var command = new SqliteCommand(sql, sqlite);
                command.Parameters.AddRange(values.ToArray());
                using (var reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                        count = reader.RecordsAffected;
                    else
                    {
                        reply.Write((byte)0x81);
                        reply.Write((short)reader.FieldCount);
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            reply.Write(0);
                            reply.Write(new byte[] { 1, 0, 0xE7, 0x40, 0x1F });
                            reply.Write(Collation);
                            WriteName(reply, reader.GetName(i));
                        }
                        for (; reader.Read(); count++)
                        {
                            reply.Write((byte)0xD1);
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                // Every value goes out as text from Convert.ToString, whatever its
                                // SQLite type, whereas SQL Server sends each column in its own
                                // type.
                                var value = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i));
                                reply.Write((ushort)(value == null ? 0xFFFF : 2 * value.Length));
                                reply.Write((value ?? "").ToCharArray());
                            }
                        }
                    }
                }
                WriteDone(reply, done, 0x10, count);
            }
            catch (SqliteException e)
            {
                // Every SQLite failure is reported under error number 50000 with SQLite's own
                // message, unlike SQL Server, which gives each kind of error its own number.
                reply.Write((byte)0xAA);
                reply.Write((short)(4 + 1 + 1 + 2 + 2 * e.Message.Length + 1 + 1 + 4));
                reply.Write(50000);
                reply.Write(new byte[] { 1, 16 });
                reply.Write((short)e.Message.Length);
                reply.Write(e.Message.ToCharArray());
                reply.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
                WriteDone(reply, done, 0x02, 0);
            }
        }

        private static void WriteName(BinaryWriter reply, string name)
        {
            reply.Write((byte)name.Length);
            reply.Write(name.ToCharArray());
        }

        private static void WriteDone(BinaryWriter reply, byte token, short status, long count)
        {
            reply.Write(token);
            reply.Write(status);
            reply.Write((short)0);
            reply.Write(count);
        }

        private static byte[] Receive(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                ReadFully(stream, header);
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                ReadFully(stream, body);
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 1) == 0);
            type = header[0];
            return message.ToArray();
        }

        private static void ReadFully(Stream stream, byte[] buffer)
        {
            for (var read = 0; read < buffer.Length; )
            {
                var got = stream.Read(buffer, read, buffer.Length - read);
                if (got == 0)
                    throw new EndOfStreamException();
                read += got;
            }
        }

        private static void Send(Stream stream, byte[] data)
        {
            for (var offset = 0; ; offset += 4088)
            {
                var size = Math.Min(4088, data.Length - offset);
                var last = offset + size == data.Length;
                stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0 }, 0, 8);
                stream.Write(data, offset, size);
                if (last)
                    return;
            }
        }
    }
}
