// Stand-in for Microsoft SQL Server: listens on 127.0.0.1 and speaks the part of TDS 7.4 that
// SqlClient uses through DBManager (PRELOGIN without encryption, LOGIN7 with a SQL login, SQL
// batches, RPC sp_executesql, transaction manager requests). Statements run in SqlEngine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MSSQLServer
{
    /// <summary>
    /// Each accepted connection gets its own thread and its own SqlEngine over the shared data
    /// folder. The session loop answers each whole request message with one reply message, which
    /// may be split into several packets.
    /// </summary>
    public class TdsServer : IDisposable
    {
        private readonly string dataFolder;
        private readonly bool ownFolder;
        private readonly string login;
        private readonly string password;
        private readonly int port;
        private TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private int nextSpid = 51;

        /// <summary>
        /// dataFolder null keeps the databases in a fresh temporary folder removed on Dispose
        /// (Mono.Data.Sqlite cannot share an in-memory database between connections). Port 0 picks
        /// a free port.
        /// </summary>
        public TdsServer(string dataFolder, string login, string password, int port = 0)
        {
            ownFolder = dataFolder == null;
            this.dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "mssql-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.dataFolder);
            this.login = login;
            this.password = password;
            this.port = port;
        }

        public int Port { get; private set; }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "TDS accept" }.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                var session = new Session(this, client, Interlocked.Increment(ref nextSpid));
                new Thread(session.Run) { IsBackground = true, Name = "TDS session" }.Start();
            }
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Stop();
            }
            lock (clients)
            {
                foreach (TcpClient c in clients)
                {
                    c.Close();
                }
                clients.Clear();
            }
            if (ownFolder)
            {
                try
                {
                    Directory.Delete(dataFolder, true);
                }
                catch (IOException) { }
            }
        }

        private class Session
        {
            private const byte PacketSqlBatch = 1, PacketRpc = 3, PacketReply = 4, PacketTransaction = 14, PacketLogin7 = 16, PacketPrelogin = 18;

            private readonly TdsServer server;
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            private readonly int spid;
            private int packetSize = 4096;
            private SqlEngine engine;

            public Session(TdsServer server, TcpClient client, int spid)
            {
                this.server = server;
                this.client = client;
                this.spid = spid;
                stream = client.GetStream();
            }

            public void Run()
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(out type);
                        if (message == null)
                        {
                            break;
                        }
                        var w = new TokenWriter();
                        switch (type)
                        {
                            case PacketPrelogin:
                                Send(Prelogin());
                                continue;
                            case PacketLogin7:
                                if (!Login(message, w))
                                {
                                    Send(w.ToArray());
                                    return;
                                }
                                break;
                            case PacketSqlBatch:
                                engine.Execute(Encoding.Unicode.GetString(message, SkipHeaders(message), message.Length - SkipHeaders(message)), null, w, false);
                                break;
                            case PacketRpc:
                                Rpc(message, w);
                                break;
                            case PacketTransaction:
                                Transaction(message, w);
                                break;
                            default:
                                w.Error(4002, 16, "The incoming tabular data stream (TDS) protocol stream is incorrect.");
                                w.Done(TokenWriter.DONE, 2, 0, 0);
                                break;
                        }
                        Send(w.ToArray());
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                finally
                {
                    if (engine != null)
                    {
                        engine.Dispose();
                    }
                    client.Close();
                    lock (server.clients)
                    {
                        server.clients.Remove(client);
                    }
                }
            }

            private byte[] ReadMessage(out byte type)
            {
                var message = new MemoryStream();
                var header = new byte[8];
                type = 0;
                while (true)
                {
                    if (!ReadFully(header, 8))
                    {
                        return null;
                    }
                    type = header[0];
                    int length = (header[2] << 8) | header[3];
                    var body = new byte[length - 8];
                    if (!ReadFully(body, body.Length))
                    {
                        return null;
                    }
                    message.Write(body, 0, body.Length);
                    // Only the end-of-message status bit is read. SQL Server also honours the
                    // reset-connection bits, which this stub ignores, so a pooled connection keeps
                    // its session state, such as the current database or an open transaction, when
                    // it is reused.
                    if ((header[1] & 1) != 0)
                    {
                        return message.ToArray();
                    }
                }
            }

            private bool ReadFully(byte[] buffer, int count)
            {
                int read = 0;
                while (read < count)
                {
                    int n = stream.Read(buffer, read, count - read);
                    if (n <= 0)
                    {
                        return false;
                    }
                    read += n;
                }
                return true;
            }

            private void Send(byte[] payload)
            {
                int chunk = packetSize - 8;
                int offset = 0;
                byte packetId = 1;
                do
                {
                    int n = Math.Min(chunk, payload.Length - offset);
                    bool last = offset + n >= payload.Length;
                    var packet = new byte[n + 8];
                    packet[0] = PacketReply;
                    packet[1] = (byte)(last ? 1 : 0);
                    packet[2] = (byte)((n + 8) >> 8);
                    packet[3] = (byte)(n + 8);
                    packet[4] = (byte)(spid >> 8);
                    packet[5] = (byte)spid;
                    packet[6] = packetId++;
                    Buffer.BlockCopy(payload, offset, packet, 8, n);
                    stream.Write(packet, 0, packet.Length);
                    offset += n;
                }
                while (offset < payload.Length);
            }

            // Options VERSION 11.0, ENCRYPTION not supported, INSTOPT accepted, MARS off.
            private static byte[] Prelogin()
            {
                byte[][] data = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
                byte[] tokens = { 0, 1, 2, 4 };
                var m = new MemoryStream();
                int offset = tokens.Length * 5 + 1;
                for (int i = 0; i < tokens.Length; i++)
                {
                    m.WriteByte(tokens[i]);
                    m.WriteByte((byte)(offset >> 8));
                    m.WriteByte((byte)offset);
                    m.WriteByte(0);
                    m.WriteByte((byte)data[i].Length);
                    offset += data[i].Length;
                }
                m.WriteByte(0xFF);
                foreach (byte[] d in data)
                {
                    m.Write(d, 0, d.Length);
                }
                return m.ToArray();
            }

            private bool Login(byte[] p, TokenWriter w)
            {
                int requested = BitConverter.ToInt32(p, 8);
                if (requested >= 512 && requested <= 32767)
                {
                    packetSize = requested;
                }
                string user = LoginString(p, 40, false);
                string pass = LoginString(p, 44, true);
                string database = LoginString(p, 68, false);
                if (user != server.login || pass != server.password)
                {
                    w.Error(18456, 14, "Login failed for user '" + user + "'.");
                    w.Done(TokenWriter.DONE, 2, 0, 0);
                    return false;
                }
                // An empty database name in LOGIN7 opens master here, where SQL Server would open
                // the login's default database.
                if (database == "")
                {
                    database = "master";
                }
                engine = new SqlEngine(server.dataFolder);
                if (!engine.Use(database))
                {
                    w.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                    w.Done(TokenWriter.DONE, 2, 0, 0);
                    return false;
                }
                w.EnvChange(1, database, "master");
                w.EnvChangeCollation();
                w.EnvChange(2, "us_english", "");
                w.LoginAck();
                w.EnvChange(4, packetSize.ToString(), packetSize.ToString());
                w.Done(TokenWriter.DONE, 0, 0, 0);
                return true;
            }

            // Offset/length pair at pos; the password is decoded (XOR 0xA5, then nibbles swapped).
            private static string LoginString(byte[] p, int pos, bool password)
            {
                int offset = BitConverter.ToUInt16(p, pos);
                int length = BitConverter.ToUInt16(p, pos + 2) * 2;
                var bytes = new byte[length];
                Buffer.BlockCopy(p, offset, bytes, 0, length);
                if (password)
                {
                    for (int i = 0; i < length; i++)
                    {
                        int b = bytes[i] ^ 0xA5;
                        bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
                    }
                }
                return Encoding.Unicode.GetString(bytes);
            }

            private static int SkipHeaders(byte[] message)
            {
                return BitConverter.ToInt32(message, 0);
            }

            private void Rpc(byte[] message, TokenWriter w)
            {
                var r = new BinaryReader(new MemoryStream(message));
                r.BaseStream.Position = SkipHeaders(message);
                int nameLength = r.ReadUInt16();
                // Of the procedure ids that SQL Server accepts in place of a name, only 10
                // (sp_executesql) is known here. Any other id becomes an empty name and gets the
                // could-not-find error, as does any procedure named by text other than
                // sp_executesql.
                string proc = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
                r.ReadUInt16();
                if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    w.Error(2812, 16, "Could not find stored procedure '" + proc + "'.");
                    w.Done(TokenWriter.DONEPROC, 2, 0, 0);
                    return;
                }
                string statement = null;
                var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                int index = 0;
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                    r.ReadByte();
                    object value = TypeReader.ReadValue(r, engine.CodePage);
                    if (index == 0)
                    {
                        statement = (string)value;
                    }
                    else if (index > 1)
                    {
                        parameters[name] = value;
                    }
                    index++;
                }
                engine.Execute(statement, parameters, w, true);
            }

            private void Transaction(byte[] message, TokenWriter w)
            {
                int request = BitConverter.ToUInt16(message, SkipHeaders(message));
                try
                {
                    long id;
                    switch (request)
                    {
                        case 5:
                            w.EnvChangeTransaction(8, engine.Begin(), 0);
                            break;
                        case 7:
                            id = engine.Commit();
                            w.EnvChangeTransaction(9, 0, id);
                            break;
                        case 8:
                            id = engine.Rollback();
                            w.EnvChangeTransaction(10, 0, id);
                            break;
                        default:
                            // Only begin (5), commit (7) and rollback (8) are served. SQL Server
                            // also handles other transaction manager requests, such as save points
                            // and distributed transactions, which fail here with error 3902.
                            throw new NotSupportedException("Transaction request " + request + " is not supported.");
                    }
                    w.Done(TokenWriter.DONE, 0, 0, 0);
                }
                catch (Exception e)
                {
                    w.Error(3902, 16, e.Message);
                    w.Done(TokenWriter.DONE, 2, 0, 0);
                }
            }
        }
    }
}
