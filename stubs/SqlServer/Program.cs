// Stand-in for Microsoft SQL Server: a TDS 7.1 server on 127.0.0.1 for FreeTDS's ODBC driver,
// holding one in-memory database seeded from a SQL script (Database.cs runs the SQL).
// Usage: mono SqlServer.exe <port> <user> <password> <script.sql>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    class Program
    {
        static Database db = new Database();
        static string user, password;

        static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: SqlServer.exe <port> <user> <password> <script.sql>");
                Environment.Exit(2);
            }
            user = args[1];
            password = args[2];
            db.Execute(new Session(), File.ReadAllText(args[3]), null);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}", args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            Session session = new Session();
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    byte type;
                    byte[] request;
                    while ((request = ReadMessage(stream, out type)) != null)
                    {
                        BinaryWriter w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        // Requests from all connections are handled one at a time under this one
                        // lock, whereas SQL Server runs its sessions concurrently.
                        lock (db)
                        {
                            if (type == 0x12)
                                w.Write(new byte[] { 0, 0, 0x1a, 0, 6, 1, 0, 0x20, 0, 1, 2, 0, 0x21, 0, 1, 3, 0, 0x22, 0, 0, 4, 0, 0x22, 0, 1, 0xff, 0x0f, 0, 0x07, 0xd0, 0, 0, 2, 0, 0 });
                            else if (type == 0x10)
                                Login(request, w);
                            else if (type == 0x01)
                                Run(w, session, Encoding.Unicode.GetString(request), null, null);
                            else if (type == 0x03)
                                Rpc(request, w, session);
                            else
                                Done(w, type == 0x06 ? 0x20 : 0, 0);
                        }
                        Send(stream, ((MemoryStream)w.BaseStream).ToArray());
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                lock (db)
                {
                    if (session.TranCount > 0)
                        db.Rollback(session);
                }
            }
        }

        /// <summary>
        /// The payload of one request, which may come in several packets; null at the end of the stream
        /// </summary>
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, payload, payload.Length))
                    return null;
                message.Write(payload, 0, payload.Length);
            }
            while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int done = 0, n; done < count; done += n)
            {
                n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                    return false;
            }
            return true;
        }

        static void Send(Stream stream, byte[] reply)
        {
            const int size = 4096 - 8;
            byte id = 1;
            for (int offset = 0; offset == 0 || offset < reply.Length; offset += size, id++)
            {
                int length = Math.Min(size, reply.Length - offset);
                bool last = offset + length >= reply.Length;
                stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id, 0 }, 0, 8);
                stream.Write(reply, offset, length);
            }
        }

        static string ReadString(byte[] data, int offsetPosition)
        {
            int offset = BitConverter.ToUInt16(data, offsetPosition);
            int length = BitConverter.ToUInt16(data, offsetPosition + 2);
            return Encoding.Unicode.GetString(data, offset, length * 2);
        }

        static void Login(byte[] login, BinaryWriter w)
        {
            string name = ReadString(login, 40);
            byte[] secret = new byte[BitConverter.ToUInt16(login, 46) * 2];
            for (int i = 0; i < secret.Length; i++)
            {
                int b = login[BitConverter.ToUInt16(login, 44) + i] ^ 0xA5;
                secret[i] = (byte)((b << 4 | b >> 4) & 0xFF);
            }
            if (name != user || Encoding.Unicode.GetString(secret) != password)
            {
                Error(w, new SqlError(18456, "Login failed for user '{0}'.", name), 14);
                return;
            }
            string server = "Microsoft SQL Server";
            w.Write((byte)0xad);
            w.Write((ushort)(10 + server.Length * 2));
            w.Write(new byte[] { 1, 0x71, 0, 0, 1, (byte)server.Length });
            w.Write(server.ToCharArray());
            w.Write(new byte[] { 0x0f, 0, 0x07, 0xd0 });
            Done(w, 0, 0);
        }

        /// <summary>
        /// An RPC: a procedure by name, or sp_executesql with the statement, its declarations and the values
        /// </summary>
        static void Rpc(byte[] rpc, BinaryWriter w, Session session)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(rpc), Encoding.Unicode);
            int nameLength = r.ReadUInt16();
            // Of the procedures called by number, only the one numbered 10 is recognised. Any
            // other number gives an empty name, whereas SQL Server runs whichever procedure the
            // number selects.
            string proc = nameLength == 0xffff ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : new string(r.ReadChars(nameLength));
            r.ReadUInt16();
            List<string> values = new List<string>();
            while (r.BaseStream.Position < rpc.Length)
            {
                r.ReadChars(r.ReadByte());
                r.ReadByte();
                byte type = r.ReadByte();
                string value = null;
                if (type == 0x26)
                {
                    // INTN: max length, length, value
                    r.ReadByte();
                    value = r.ReadByte() == 0 ? null : r.ReadInt32().ToString();
                }
                else
                {
                    // NTEXT (0x63): 4-byte max length and length; NVARCHAR (0xe7): 2-byte; both with a collation
                    bool large = type == 0x63;
                    r.ReadBytes(large ? 9 : 7);
                    long length = large ? r.ReadUInt32() : r.ReadUInt16();
                    if (length != (large ? 0xffffffffL : 0xffff))
                        value = Encoding.Unicode.GetString(r.ReadBytes((int)length));
                }
                values.Add(value);
            }
            if (proc == "sp_executesql")
            {
                Dictionary<string, string> bound = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 2; i < values.Count; i++)
                    bound["@P" + (i - 1)] = values[i];
                Run(w, session, values[0], bound, null);
            }
            else
                Run(w, session, null, null, () => new List<Result> { db.Call(session, proc, values) });
        }

        /// <summary>
        /// Runs a batch (or a procedure call) and writes its results, ending with a DONE or an error
        /// </summary>
        static void Run(BinaryWriter w, Session session, string sql, Dictionary<string, string> bound, Func<List<Result>> call)
        {
            List<Result> results;
            SqlError error = null;
            try
            {
                results = call != null ? call() : db.Execute(session, sql, bound);
            }
            catch (SqlError e)
            {
                error = e;
                results = (List<Result>)e.Data["results"] ?? new List<Result>();
            }
            for (int i = 0; i < results.Count; i++)
            {
                Result result = results[i];
                if (result.Names != null)
                {
                    w.Write((byte)0x81);
                    w.Write((ushort)result.Names.Count);
                    foreach (string name in result.Names)
                    {
                        // Every column is announced with the same fixed description, and every
                        // value goes out as UTF-16 text. SQL Server describes each column and
                        // sends each value in that column's own type.
                        w.Write(new byte[] { 0, 0, 9, 0, 0xe7, 0x40, 0x1f, 9, 4, 0xd0, 0, 0x34, (byte)name.Length });
                        w.Write(name.ToCharArray());
                    }
                    foreach (List<string> row in result.Rows)
                    {
                        w.Write((byte)0xd1);
                        foreach (string value in row)
                        {
                            w.Write((ushort)(value == null ? 0xffff : value.Length * 2));
                            if (value != null)
                                w.Write(value.ToCharArray());
                        }
                    }
                }
                bool more = error != null || i < results.Count - 1;
                Done(w, (more ? 1 : 0) | (result.Count >= 0 ? 0x10 : 0), Math.Max(result.Count, 0));
            }
            if (error != null)
                Error(w, error, 16);
            else if (results.Count == 0)
                Done(w, 0, 0);
        }

        static void Error(BinaryWriter w, SqlError e, byte severity)
        {
            string server = "standin";
            w.Write((byte)0xaa);
            w.Write((ushort)(12 + e.Message.Length * 2 + server.Length * 2));
            w.Write(e.Number);
            w.Write((byte)1);
            w.Write(severity);
            w.Write((ushort)e.Message.Length);
            w.Write(e.Message.ToCharArray());
            w.Write((byte)server.Length);
            w.Write(server.ToCharArray());
            w.Write((byte)0);
            w.Write((ushort)1);
            Done(w, 2, 0);
        }

        static void Done(BinaryWriter w, int status, int count)
        {
            w.Write((byte)0xfd);
            w.Write((ushort)status);
            w.Write((ushort)0);
            w.Write(count);
        }
    }
}
