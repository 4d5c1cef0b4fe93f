// Stand-in for tbkey's SQL Server: speaks the part of TDS 7.4 that SqlClient uses for tbkey's
// calls (pre-login, login, sp_executesql) and runs the SQL in SQLite, made from src/garbedex.sql.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public class TdsServer
    {
        // Chinese_PRC_CI_AS: varchar travels in code page 936
        static readonly byte[] Collation = { 4, 8, 0xD0, 0, 0 };
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        readonly SqliteConnection db;

        public TdsServer(string file)
        {
            db = new SqliteConnection("Data Source=" + file);
            db.Open();
            new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "garbedex.sql")), db).ExecuteNonQuery();
        }

        public static void Main(string[] args)
        {
            new TdsServer(args.Length > 0 ? args[0] : "garbedex.db").Start(7533);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    NetworkStream stream = listener.AcceptTcpClient().GetStream();
                    new Thread(() => Serve(stream)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(NetworkStream stream)
        {
            try
            {
                while (true)
                {
                    MemoryStream message = new MemoryStream();
                    byte[] header = new byte[8];
                    do
                    {
                        Fill(stream, header);
                        byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                        Fill(stream, data);
                        message.Write(data, 0, data.Length);
                    } while ((header[1] & 1) == 0);
                    BinaryWriter w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    if (header[0] == 0x12)
                        w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2 });
                    else if (header[0] == 0x10)
                    {
                        // A login packet gets this reply without being read, so this stub accepts
                        // any user name and password, unlike SQL Server, which checks them.
                        w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                        w.Write(Collation);
                        w.Write(new byte[] { 0, 0xAD, 22, 0, 1, 0x74, 0, 0, 4, 6 });
                        w.Write("SQLite".ToCharArray());
                        w.Write(new byte[] { 15, 0, 7, 0xD0 });
                        Done(w, 0);
                    }
                    else
                        Execute(new BinaryReader(message, Encoding.Unicode), w);
                    byte[] reply = ((MemoryStream)w.BaseStream).ToArray();
                    for (int i = 0, n; i < reply.Length; i += n)
                    {
                        n = Math.Min(4088, reply.Length - i);
                        stream.Write(new byte[] { 4, (byte)(i + n == reply.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 0, 0 }, 0, 8);
                        stream.Write(reply, i, n);
                    }
                }
            }
            catch (IOException)
            {
                stream.Close();
            }
        }

        // ALL_HEADERS, sp_executesql, @stmt, @params, then the named parameters
        void Execute(BinaryReader r, BinaryWriter w)
        {
            r.BaseStream.Position = 0;
            r.ReadBytes(r.ReadInt32() + 2);
            SqliteCommand command = new SqliteCommand(db);
            for (int i = 0; r.BaseStream.Position < r.BaseStream.Length; i++)
            {
                string name = new string(r.ReadChars(r.ReadByte()));
                r.ReadByte();
                object value;
                byte type = r.ReadByte();
                if (type == 0x6F)
                    value = r.ReadBytes(2)[1] == 0 ? (object)DBNull.Value : Epoch.AddDays(r.ReadInt32()).AddMilliseconds(r.ReadUInt32() / 0.3);
                else
                {
                    r.ReadBytes(7);
                    int length = r.ReadUInt16();
                    value = length == 0xFFFF ? (object)DBNull.Value : Encoding.GetEncoding(type == 0xE7 ? 1200 : 936).GetString(r.ReadBytes(length));
                }
                if (i == 0)
                    command.CommandText = (string)value;
                else if (i > 1)
                    command.Parameters.AddWithValue(name, value);
            }
            // A statement SQLite rejects throws out of Serve, which catches only IOException, so
            // the client gets no reply; SQL Server sends an error back instead.
            lock (db)
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    int rows = 0, count = reader.FieldCount;
                    if (count > 0)
                    {
                        w.Write((byte)0x81);
                        w.Write((ushort)count);
                        for (int i = 0; i < count; i++)
                        {
                            w.Write(0);
                            w.Write((ushort)1);
                            // Each column is described as either a date or UTF-16 text whatever
                            // its SQLite type, unlike SQL Server, which sends each column's
                            // declared type.
                            if (reader.GetFieldType(i) == typeof(DateTime))
                                w.Write((ushort)0x086F);
                            else
                            {
                                w.Write(new byte[] { 0xE7, 0x40, 0x1F });
                                w.Write(Collation);
                            }
                            w.Write((byte)reader.GetName(i).Length);
                            w.Write(reader.GetName(i).ToCharArray());
                        }
                    }
                    for (; reader.Read(); rows++)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < count; i++)
                        {
                            object value = reader.GetValue(i);
                            if (value is DateTime)
                            {
                                DateTime date = (DateTime)value;
                                w.Write((byte)8);
                                w.Write((date.Date - Epoch).Days);
                                w.Write((uint)(date.TimeOfDay.TotalMilliseconds * 0.3));
                            }
                            else if (reader.GetFieldType(i) == typeof(DateTime))
                                w.Write((byte)0);
                            else if (value is DBNull)
                                w.Write((ushort)0xFFFF);
                            else
                            {
                                w.Write((ushort)(2 * value.ToString().Length));
                                w.Write(value.ToString().ToCharArray());
                            }
                        }
                    }
                    Done(w, count > 0 ? rows : reader.RecordsAffected);
                }
        }

        static void Done(BinaryWriter w, long rows)
        {
            w.Write(new byte[] { 0xFD, 0x10, 0, 0, 0 });
            w.Write(rows);
        }

        static void Fill(Stream stream, byte[] buffer)
        {
            for (int n = 0, k; n < buffer.Length; n += k)
                if ((k = stream.Read(buffer, n, buffer.Length - n)) == 0)
                    throw new EndOfStreamException();
        }
    }
}
