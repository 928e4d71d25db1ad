// Stand-in for SQL Server, which can't run here. It speaks the part of TDS that System.Data.SqlClient
// uses on 127.0.0.1:1433 (no encryption, any login) and runs every statement on an in-memory SQLite
// database through Microsoft.Data.Sqlite, each database attached as "dbo".
// Start: dotnet run --project stubs/SqlServer -- Name=file.sql ... (each file runs into database Name).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Server
    {
        static readonly Dictionary<string, SqliteConnection> Databases = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        // dbo.f_split(list, separator), the database's own split function, as a SQLite subquery whose rows have the column val.
        static readonly Regex FSplit = new Regex(@"dbo\.f_split\(([^,()]+),([^()]+)\)", RegexOptions.IgnoreCase);
        const string FSplitQuery = "(WITH RECURSIVE f_split(val, rest) AS (SELECT NULL, $1 || $2 UNION ALL "
            + "SELECT substr(rest, 1, instr(rest, $2) - 1), substr(rest, instr(rest, $2) + length($2)) FROM f_split WHERE rest <> '') "
            + "SELECT val FROM f_split WHERE val IS NOT NULL)";

        public static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                string[] pair = arg.Split('=', 2);
                if (!Databases.TryGetValue(pair[0], out SqliteConnection database))
                {
                    database = new SqliteConnection("Data Source=:memory:");
                    database.Open();
                    new SqliteCommand("ATTACH DATABASE ':memory:' AS dbo", database).ExecuteNonQuery();
                    Databases[pair[0]] = database;
                }
                new SqliteCommand(File.ReadAllText(pair[1]), database).ExecuteNonQuery();
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            SqliteConnection database = null;
            try
            {
                while (true)
                {
                    byte[] payload = ReadMessage(stream, out int type);
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(reply);
                    try
                    {
                        if (type == 0x12)
                        {
                            Prelogin(writer);
                        }
                        else if (type == 0x10)
                        {
                            database = Login(payload, writer);
                        }
                        else if (type == 0x01)
                        {
                            int start = BitConverter.ToInt32(payload, 0);
                            Run(database, Encoding.Unicode.GetString(payload, start, payload.Length - start), new List<SqliteParameter>(), writer);
                        }
                        else if (type == 0x03)
                        {
                            Rpc(database, payload, writer);
                        }
                        else
                        {
                            // Attention (cancel) requests and any other message type get an error
                            // reply here, where SQL Server would handle them.
                            throw new NotSupportedException("TDS message type 0x" + type.ToString("X2"));
                        }
                    }
                    catch (Exception ex) when (!(ex is IOException))
                    {
                        reply.SetLength(0);
                        // Every failure, SQLite's own included, comes back as error 50000,
                        // severity 16, with the exception's text, instead of SQL Server's own
                        // error number.
                        Error(writer, 50000, ex.Message);
                        Done(writer, 0x02, 0);
                    }
                    Send(stream, reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        static byte[] ReadMessage(Stream stream, out int type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            }
            while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        static void Send(Stream stream, byte[] reply)
        {
            byte id = 1;
            for (int offset = 0; offset < reply.Length; offset += 4088)
            {
                int length = Math.Min(4088, reply.Length - offset);
                byte status = (byte)(offset + length == reply.Length ? 0x01 : 0x00);
                stream.Write(new byte[] { 0x04, status, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 });
                stream.Write(reply, offset, length);
            }
        }

        static void Prelogin(BinaryWriter writer)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                writer.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            writer.Write((byte)0xFF);
            foreach (byte[] option in options)
            {
                writer.Write(option);
            }
        }

        static SqliteConnection Login(byte[] login, BinaryWriter writer)
        {
            // Only the database name is read from the login, and credentials are never checked; a
            // login naming no database fails here, while SQL Server would open the login's default
            // database.
            string name = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            if (!Databases.TryGetValue(name, out SqliteConnection database))
            {
                Error(writer, 4060, "Cannot open database \"" + name + "\" requested by the login. The login failed.");
                Done(writer, 0x02, 0);
                return null;
            }
            MemoryStream body = new MemoryStream();
            body.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
            BVarchar(new BinaryWriter(body), "SQL Server stand-in");
            body.Write(new byte[] { 15, 0, 0, 0 });
            Token(writer, 0xAD, body.ToArray());

            body = new MemoryStream();
            body.Write(new byte[] { 7, (byte)Collation.Length });
            body.Write(Collation);
            body.WriteByte(0);
            Token(writer, 0xE3, body.ToArray());

            body = new MemoryStream();
            body.WriteByte(4);
            // Packet size is reported as 4096 whatever the client asked for, and Send cuts replies
            // to match, where SQL Server grants the requested size.
            BVarchar(new BinaryWriter(body), "4096");
            BVarchar(new BinaryWriter(body), "4096");
            Token(writer, 0xE3, body.ToArray());
            Done(writer, 0x00, 0);
            return database;
        }

        // sp_executesql: the statement, the parameters' declarations, then the parameters' values.
        static void Rpc(SqliteConnection database, byte[] payload, BinaryWriter writer)
        {
            int p = BitConverter.ToInt32(payload, 0);
            int procedureName = BitConverter.ToUInt16(payload, p);
            // The procedure's name or id is skipped: the first value is always run as the
            // statement and the second, the declarations, is dropped, so any other procedure call
            // behaves like sp_executesql.
            p += 2 + (procedureName == 0xFFFF ? 2 : procedureName * 2) + 2;
            List<object> values = new List<object>();
            List<SqliteParameter> parameters = new List<SqliteParameter>();
            while (p < payload.Length)
            {
                string name = Encoding.Unicode.GetString(payload, p + 1, payload[p] * 2);
                p += 1 + payload[p] * 2 + 1;
                byte type = payload[p++];
                object value;
                if (type == 0x26 || type == 0x68)
                {
                    int length = payload[p + 1];
                    p += 2;
                    value = length == 0 ? DBNull.Value : length == 1 ? payload[p] : length == 2 ? BitConverter.ToInt16(payload, p) : length == 4 ? BitConverter.ToInt32(payload, p) : (object)BitConverter.ToInt64(payload, p);
                    p += length;
                }
                else if (type == 0xE7)
                {
                    int length = BitConverter.ToUInt16(payload, p + 7);
                    p += 9;
                    value = length == 0xFFFF ? DBNull.Value : (object)Encoding.Unicode.GetString(payload, p, length);
                    p += length == 0xFFFF ? 0 : length;
                }
                else
                {
                    // Only integer, bit and nvarchar parameters are read; datetime, decimal and
                    // any other type give an error, unlike SQL Server.
                    throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2"));
                }
                values.Add(value);
                if (values.Count > 2)
                {
                    parameters.Add(new SqliteParameter(name, value));
                }
            }
            Run(database, (string)values[0], parameters, writer);
        }

        static void Run(SqliteConnection database, string sql, List<SqliteParameter> parameters, BinaryWriter writer)
        {
            lock (database)
            {
                using (SqliteCommand command = new SqliteCommand(FSplit.Replace(sql, FSplitQuery), database))
                {
                    command.Parameters.AddRange(parameters);
                    // At most one result set is sent per request, unlike SQL Server, which returns
                    // every result set of a batch.
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                        {
                            Done(writer, 0x10, reader.RecordsAffected);
                            return;
                        }
                        List<object[]> rows = new List<object[]>();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                        int[] sizes = new int[reader.FieldCount];
                        writer.Write((byte)0x81);
                        writer.Write((ushort)reader.FieldCount);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Column types come from the returned values, not the declared schema:
                            // only integers keep a numeric type, while reals, dates, blobs, and
                            // columns that are empty or all NULL, go out as nvarchar text.
                            sizes[i] = IntegerSize(rows, i);
                            writer.Write(0);
                            writer.Write((ushort)0x0001);
                            if (sizes[i] > 0)
                            {
                                writer.Write(new byte[] { 0x26, (byte)sizes[i] });
                            }
                            else
                            {
                                writer.Write((byte)0xE7);
                                writer.Write((ushort)8000);
                                writer.Write(Collation);
                            }
                            BVarchar(writer, reader.GetName(i));
                        }
                        foreach (object[] row in rows)
                        {
                            writer.Write((byte)0xD1);
                            for (int i = 0; i < row.Length; i++)
                            {
                                if (sizes[i] > 0)
                                {
                                    writer.Write((byte)(row[i] is DBNull ? 0 : sizes[i]));
                                    if (row[i] is long value)
                                    {
                                        writer.Write(sizes[i] == 4 ? BitConverter.GetBytes((int)value) : BitConverter.GetBytes(value));
                                    }
                                }
                                else if (row[i] is DBNull)
                                {
                                    writer.Write((ushort)0xFFFF);
                                }
                                else
                                {
                                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                                    writer.Write((ushort)text.Length);
                                    writer.Write(text);
                                }
                            }
                        }
                        Done(writer, 0x10, rows.Count);
                    }
                }
            }
        }

        // 4 or 8 for a column of integers (and NULLs), 0 for any other column, sent as text.
        static int IntegerSize(List<object[]> rows, int column)
        {
            int size = 0;
            foreach (object[] row in rows)
            {
                if (row[column] is long value)
                {
                    size = Math.Max(size, value == (int)value ? 4 : 8);
                }
                else if (!(row[column] is DBNull))
                {
                    return 0;
                }
            }
            return size;
        }

        static void Error(BinaryWriter writer, int number, string message)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter bodyWriter = new BinaryWriter(body);
            bodyWriter.Write(number);
            bodyWriter.Write(new byte[] { 1, 16 });
            bodyWriter.Write((ushort)message.Length);
            bodyWriter.Write(Encoding.Unicode.GetBytes(message));
            BVarchar(bodyWriter, "127.0.0.1");
            BVarchar(bodyWriter, "");
            bodyWriter.Write(1);
            Token(writer, 0xAA, body.ToArray());
        }

        static void Done(BinaryWriter writer, ushort status, long rowCount)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(rowCount);
        }

        static void Token(BinaryWriter writer, byte token, byte[] body)
        {
            writer.Write(token);
            writer.Write((ushort)body.Length);
            writer.Write(body);
        }

        static void BVarchar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
