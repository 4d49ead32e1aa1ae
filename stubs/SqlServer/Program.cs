// Stand-in for SQL Server, for development and tests only; it is not SQL Server. A small TDS 7.4
// server on 127.0.0.1 that speaks as much of the protocol as Mono's SqlClient needs (pre-login
// without encryption, login, SQL batches, sp_executesql RPCs, result sets, row counts, errors) and
// hands the storage and SQL work on to SQLite, rewriting only the SQL Server syntax SQLite lacks.
// Usage: mono SqlServerStub.exe <port> <sqlite file>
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

namespace SqlServerStub
{
    public static class Program
    {
        const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        // A bracketed name, or a string literal ('...' or N'...') whose text is group 1.
        static readonly Regex literal = new Regex(@"\[[^\]]*\]|(?:(?<!\w)N)?'((?:[^']|'')*)'", options);
        static readonly Regex merge = new Regex(@"^MERGE INTO (?<t>\S+) AS (?<ta>\w+) USING \(VALUES (?<values>.*)\) AS (?<s>\w+) (?<columns>\([^)]*\)) ON (?<on>.*) WHEN MATCHED THEN UPDATE SET (?<set>.*) WHEN NOT MATCHED BY TARGET THEN INSERT (?<ic>\([^)]*\)) VALUES \((?<iv>[^)]*)\) WHEN NOT MATCHED BY SOURCE AND (?<delete>.*) THEN DELETE;?$", options);
        static readonly Regex ifNotExists = new Regex(@"^IF NOT EXISTS (?<query>\(.*\)) (?<insert>INSERT INTO \S+ \([^)]*\)) VALUES \((?<values>[^)]*)\);?$", options);
        static readonly Regex top = new Regex(@"^SELECT TOP (?<n>\d+) (?<rest>.*?);?$", options);
        static readonly Regex maxLength = new Regex(@"\(MAX\)", options);
        static readonly Regex caseSensitive = new Regex(@"COLLATE \w+_CS_AS\b", options);
        static readonly Regex caseInsensitive = new Regex(@"COLLATE \w+_CI_AS\b", options);
        static readonly Regex informationSchemaTables = new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", options);
        const string sqliteTables = "(SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')";

        // Latin1_General, code page 1252, as sent in the login reply and the column metadata.
        static readonly byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        static SqliteConnection database;

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SqlServerStub.exe <port> <sqlite file>");
                Environment.Exit(2);
            }

            database = new SqliteConnection("Data Source=" + args[1]);
            database.Open();
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => serve(client)) { IsBackground = true }.Start();
            }
        }

        static void serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = readMessage(stream, out type)) != null)
                    {
                        var reply = new Reply();
                        try
                        {
                            switch (type)
                            {
                                case 0x12: reply.PreLogin(); break;
                                // The login record is never read, so any user name and password
                                // are accepted and no database is chosen, unlike SQL Server, which
                                // checks the login and refuses a wrong one.
                                case 0x10: reply.LoginAck(); break;
                                case 0x01: execute(reply, Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)), new Dictionary<string, object>()); break;
                                case 0x03: executeRpc(reply, message); break;
                                // Any other message type, an attention (cancel) among them, ends
                                // the connection without a reply, unlike SQL Server, which answers
                                // an attention with a DONE token carrying the attention bit.
                                default: return;
                            }
                        }
                        catch (Exception e)
                        {
                            reply = new Reply();
                            reply.Error(e.Message);
                        }
                        reply.Send(stream);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Joins the payloads of one message's packets, up to the packet with the end-of-message
        /// bit. Returns null when the client has gone.
        /// </summary>
        static byte[] readMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            do
            {
                if (!readFully(stream, header))
                {
                    return null;
                }
                var payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!readFully(stream, payload))
                {
                    return null;
                }
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        static bool readFully(Stream stream, byte[] buffer)
        {
            for (int read = 0, count; read < buffer.Length; read += count)
            {
                if ((count = stream.Read(buffer, read, buffer.Length - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs an sp_executesql call: its first parameter is the statement, its second the
        /// parameter declarations, and the rest are bound to SQLite by name.
        /// </summary>
        static void executeRpc(Reply reply, byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            reader.ReadBytes(reader.ReadInt32() - 4);
            if (reader.ReadUInt16() != 0xFFFF || reader.ReadUInt16() != 10)
            {
                throw new NotSupportedException("This stand-in runs sp_executesql only.");
            }
            reader.ReadUInt16();
            var values = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < message.Length)
            {
                var name = new string(reader.ReadChars(reader.ReadByte()));
                reader.ReadByte();
                values.Add(new KeyValuePair<string, object>(name, readValue(reader)));
            }
            // The second parameter, the declarations, is skipped, so declared types and sizes play
            // no part here, unlike SQL Server, which types each parameter by its declaration.
            execute(reply, (string)values[0].Value, values.Skip(2).ToDictionary(value => value.Key, value => value.Value));
        }

        /// <summary>
        /// Reads a parameter's TYPE_INFO and value: NVARCHAR (PLP when its maximum length is 0xFFFF)
        /// or NTEXT.
        /// </summary>
        static object readValue(BinaryReader reader)
        {
            var type = reader.ReadByte();
            if (type == 0x63)
            {
                reader.ReadBytes(9);
                var textLength = reader.ReadInt32();
                return textLength < 0 ? (object)DBNull.Value : Encoding.Unicode.GetString(reader.ReadBytes(textLength));
            }
            if (type != 0xE7)
            {
                throw new NotSupportedException(string.Format("This stand-in takes no parameters of type 0x{0:X2}.", type));
            }
            var maximumLength = reader.ReadUInt16();
            reader.ReadBytes(collation.Length);
            if (maximumLength != 0xFFFF)
            {
                var length = reader.ReadUInt16();
                return length == 0xFFFF ? (object)DBNull.Value : Encoding.Unicode.GetString(reader.ReadBytes(length));
            }
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return DBNull.Value;
            }
            var value = new MemoryStream();
            for (int chunk; (chunk = reader.ReadInt32()) > 0; )
            {
                value.Write(reader.ReadBytes(chunk), 0, chunk);
            }
            return Encoding.Unicode.GetString(value.ToArray());
        }

        /// <summary>
        /// Runs the translated statements in one transaction and answers with the last result set,
        /// or with the number of rows changed.
        /// </summary>
        static void execute(Reply reply, string sql, IDictionary<string, object> parameters)
        {
            var statements = translate(mask(sql, parameters));
            var selected = false;
            long count = 0;
            // Batches from every connection run one at a time under this lock, each in a
            // transaction of its own, unlike SQL Server, which runs sessions side by side.
            lock (database)
            using (var transaction = database.BeginTransaction())
            {
                foreach (var statement in statements)
                {
                    using (var command = new SqliteCommand(statement, database, transaction))
                    {
                        foreach (var parameter in parameters.Where(parameter => Regex.IsMatch(statement, parameter.Key + @"\b")))
                        {
                            command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                        }
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.FieldCount == 0)
                            {
                                count += Math.Max(reader.RecordsAffected, 0);
                                continue;
                            }
                            var rows = new List<object[]>();
                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                            }
                            reply.Rows(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), rows);
                            selected = true;
                            count = rows.Count;
                        }
                    }
                }
                transaction.Commit();
            }
            reply.Done(0x10, (ushort)(selected ? 0xC1 : 0), count);
        }

        /// <summary>
        /// Moves every string literal into a parameter, so that no rewriting looks inside a value
        /// and SQLite is given no N'...' literals.
        /// </summary>
        static string mask(string sql, IDictionary<string, object> parameters)
        {
            return literal.Replace(sql, match =>
            {
                if (!match.Groups[1].Success)
                {
                    return match.Value;
                }
                var name = "@__literal" + parameters.Count;
                parameters.Add(name, match.Groups[1].Value.Replace("''", "'"));
                return name;
            });
        }

        /// <summary>
        /// Rewrites what SQLite lacks: MERGE (as delete, update and insert), IF NOT EXISTS ...
        /// INSERT, TOP, NVARCHAR(MAX), SQL Server collations and INFORMATION_SCHEMA.TABLES.
        /// </summary>
        static string[] translate(string sql)
        {
            sql = sql.Trim();
            var match = merge.Match(sql);
            if (match.Success)
            {
                var source = string.Format("WITH {0} {1} AS (VALUES {2}) ", match.Groups["s"], match.Groups["columns"], match.Groups["values"]);
                var target = match.Groups["t"] + " AS " + match.Groups["ta"];
                var on = match.Groups["on"].Value;
                return new[]
                {
                    source + "DELETE FROM " + target + " WHERE " + match.Groups["delete"] + " AND NOT EXISTS (SELECT 1 FROM " + match.Groups["s"] + " WHERE " + on + ")",
                    source + "UPDATE " + target + " SET " + Regex.Replace(match.Groups["set"].Value, @"(^|,)\s*" + match.Groups["ta"] + @"\.", "$1") + " FROM " + match.Groups["s"] + " WHERE " + on,
                    source + "INSERT INTO " + match.Groups["t"] + " " + match.Groups["ic"] + " SELECT " + match.Groups["iv"] + " FROM " + match.Groups["s"] + " WHERE NOT EXISTS (SELECT 1 FROM " + target + " WHERE " + on + ")"
                };
            }

            match = ifNotExists.Match(sql);
            if (match.Success)
            {
                sql = string.Format("{0} SELECT {1} WHERE NOT EXISTS {2}", match.Groups["insert"], match.Groups["values"], match.Groups["query"]);
            }
            sql = top.Replace(sql, "SELECT ${rest} LIMIT ${n}");
            sql = maxLength.Replace(sql, string.Empty);
            sql = caseSensitive.Replace(sql, "COLLATE BINARY");
            sql = caseInsensitive.Replace(sql, "COLLATE NOCASE");
            // A statement that matches none of these rewrites goes to SQLite as written, so any
            // other SQL Server syntax fails with SQLite's error rather than running as SQL Server
            // would run it.
            return new[] { informationSchemaTables.Replace(sql, sqliteTables) };
        }

        /// <summary>
        /// The tokens of one reply, sent as packets of type 0x04.
        /// </summary>
        sealed class Reply
        {
            const string serverName = "SqlServerStub";
            readonly MemoryStream buffer = new MemoryStream();
            readonly BinaryWriter writer;

            public Reply()
            {
                writer = new BinaryWriter(buffer, Encoding.Unicode);
            }

            public void PreLogin()
            {
                // VERSION at offset 11 (6 bytes), ENCRYPTION at offset 17 (1 byte: 2, not supported).
                writer.Write(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02 });
            }

            public void LoginAck()
            {
                // ENVCHANGE: the collation, which the client needs for string parameters.
                writer.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 });
                writer.Write(collation);
                writer.Write((byte)0);
                // LOGINACK: SQL interface, TDS 7.4, server name and version.
                writer.Write((byte)0xAD);
                writer.Write((ushort)(10 + 2 * serverName.Length));
                writer.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
                bVarChar(serverName);
                writer.Write(new byte[] { 0x0F, 0x00, 0x00, 0x00 });
                Done(0, 0, 0);
            }

            /// <summary>
            /// Every column goes out as a nullable NVARCHAR(MAX), its values as PLP.
            /// </summary>
            public void Rows(string[] names, List<object[]> rows)
            {
                writer.Write((byte)0x81);
                writer.Write((ushort)names.Length);
                foreach (var name in names)
                {
                    writer.Write(0);
                    writer.Write((ushort)0x0001);
                    writer.Write((byte)0xE7);
                    writer.Write((ushort)0xFFFF);
                    writer.Write(collation);
                    bVarChar(name);
                }
                foreach (var row in rows)
                {
                    writer.Write((byte)0xD1);
                    foreach (var value in row)
                    {
                        if (value is DBNull)
                        {
                            writer.Write(ulong.MaxValue);
                            continue;
                        }
                        var bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        writer.Write((ulong)bytes.Length);
                        if (bytes.Length > 0)
                        {
                            writer.Write(bytes.Length);
                            writer.Write(bytes);
                        }
                        writer.Write(0);
                    }
                }
            }

            /// <summary>
            /// An ERROR of class 16, which the client raises as a SqlException.
            /// </summary>
            public void Error(string message)
            {
                writer.Write((byte)0xAA);
                writer.Write((ushort)(14 + 2 * (message.Length + serverName.Length)));
                writer.Write(50000);
                writer.Write((byte)1);
                writer.Write((byte)16);
                writer.Write((ushort)message.Length);
                writer.Write(message.ToCharArray());
                bVarChar(serverName);
                bVarChar(string.Empty);
                writer.Write(0);
                Done(0x02, 0, 0);
            }

            public void Done(ushort status, ushort command, long count)
            {
                writer.Write((byte)0xFD);
                writer.Write(status);
                writer.Write(command);
                writer.Write(count);
            }

            public void Send(Stream stream)
            {
                var data = buffer.ToArray();
                byte packetId = 1;
                for (var offset = 0; offset < data.Length; offset += 8000 - 8)
                {
                    var length = Math.Min(8000 - 8, data.Length - offset);
                    var packet = new byte[8 + length];
                    packet[0] = 0x04;
                    packet[1] = (byte)(offset + length == data.Length ? 0x01 : 0x00);
                    packet[2] = (byte)((8 + length) >> 8);
                    packet[3] = (byte)(8 + length);
                    packet[6] = packetId++;
                    Buffer.BlockCopy(data, offset, packet, 8, length);
                    stream.Write(packet, 0, packet.Length);
                }
            }

            void bVarChar(string text)
            {
                writer.Write((byte)text.Length);
                writer.Write(text.ToCharArray());
            }
        }
    }
}
