/*
 * Drives the real server over TCP for the tests. The static constructor starts Main on a
 * background thread and polls port 30001 until it accepts, so a server is running before any
 * Client connects. Each instance buffers the server's bytes and splits them into char 1 terminated
 * messages. The helpers build packets, create users and rooms directly in the database, and wait
 * for replies by header.
 */
namespace Holo.Tests
{
    using Ion.Storage;
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;
    using System.Threading;
    using Xunit;

    // The tests' own client of the wire format, on the server started once in this process (tests/settings.ini).
    public class Client
    {
        private static readonly System.Text.Encoding latin1 = System.Text.Encoding.Latin1;
        private TcpClient tcp = new TcpClient();
        /// <summary>
        /// Bytes read past the end of the last message are kept here for the next call.
        /// </summary>
        private string buffer = "";
        public int userID;
        public string name;

        static Client()
        {
            new Thread(() => Eucalypt.Main(new string[0])) { IsBackground = true }.Start();
            // Tries up to 150 times, 200 ms apart, which is about 30 seconds. If the port never
            // opens, the loop simply ends and the first Connect fails.
            for (int i = 0; i < 150; i++)
            {
                try
                {
                    // A throwaway connection used only to test the port; the server still gives it
                    // a user and a thread.
                    new TcpClient("127.0.0.1", 30001).Dispose();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public Client()
        {
            this.tcp.Connect("127.0.0.1", 30001);
            // A read that waits more than five seconds throws, so a missing reply fails the test
            // instead of hanging it.
            this.tcp.ReceiveTimeout = 5000;
            // The first message the server sends on each connection.
            Assert.Equal("@@", this.Next());
        }

        public static string VL(int value) => Encoding.encodeVL64(value);

        public static string Str(string text) => Encoding.encodeB64(text.Length, 2) + text;

        // Runs a query with @p0, @p1 ... and gives its first value.
        public static string Db(string query, params object[] values)
        {
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Parameters are named by position: values[0] binds @p0.
                    client.AddParamWithValue("p" + i, values[i]);
                }
                return client.getString(query);
            }
        }

        /// <summary>
        /// Throws when the query failed or found no row, because Db then gives "".
        /// </summary>
        public static int DbInt(string query, params object[] values) => int.Parse(Db(query, values));

        // A new user, the columns set as given and the fuseright added, who sends F_ with the ticket.
        public static Client Player(string set = "rank = 1", string fuseright = null)
        {
            // The random 12-hex-digit name keeps users apart across runs, and it also serves as
            // the SSO ticket sent with F_.
            Client client = new Client { name = "u" + Guid.NewGuid().ToString("N").Substring(0, 12) };
            Db("INSERT INTO users (name,ticket_sso,ipaddress_last) VALUES (@p0,@p0,'127.0.0.1')", client.name);
            client.userID = DbInt("SELECT id FROM users WHERE name = @p0", client.name);
            // set is SQL assignment text placed into the UPDATE, such as the default rank = 1.
            Db("UPDATE users SET " + set + " WHERE id = @p0", client.userID);
            if (fuseright != null)
            {
                Db("INSERT INTO users_fuserights (userid,fuseright) VALUES (@p0,@p1)", client.userID, fuseright);
            }
            // Returns without waiting for any reply.
            client.Send("F_" + Str(client.name));
            return client;
        }

        // A private room of the player's, entered.
        public int EnterNewRoom()
        {
            Db("INSERT INTO rooms (name,owner) VALUES ('Room',@p0)", this.name);
            // Picks the row just inserted, on the basis that new ids are larger than older ones.
            int roomID = DbInt("SELECT MAX(id) FROM rooms WHERE owner = @p0", this.name);
            this.Enter(roomID);
            return roomID;
        }

        public void Enter(int roomID)
        {
            // Returns only after a message starting with @b arrives, and skips anything that comes
            // before it.
            this.Send("D_" + VL(roomID) + "@@H");
            this.Send("FF");
            this.Expect("@b");
        }

        public void Send(string packet)
        {
            // The length prefix is the packet's char count as three B64 digits, which run reads
            // back; Latin1 keeps one byte per char.
            this.tcp.GetStream().Write(latin1.GetBytes(Encoding.encodeB64(packet.Length, 3) + packet));
        }

        // The next message, or null when the server has closed the connection.
        public string Next()
        {
            while (!this.buffer.Contains('\u0001'))
            {
                byte[] data = new byte[4096];
                // Read returns 0 only when the server has closed the connection; a timeout throws
                // instead.
                int count = this.tcp.GetStream().Read(data);
                if (count == 0)
                {
                    return null;
                }
                this.buffer += latin1.GetString(data, 0, count);
            }
            string message = this.buffer.Substring(0, this.buffer.IndexOf('\u0001'));
            // Drops the message together with its char 1.
            this.buffer = this.buffer.Substring(message.Length + 1);
            return message;
        }

        public string Expect(string header)
        {
            string message;
            // Next gives null after a close, and StartsWith then throws; a header that never
            // arrives fails at the five-second read timeout.
            while (!(message = this.Next()).StartsWith(header))
            {
            }
            return message;
        }

        // Sends F\, which G{IH answers, and asserts that nothing before the answer starts with the header.
        public void ExpectNone(string header)
        {
            // The server handles a connection's packets in order, so the answer to F\ comes after
            // every reply to the earlier packets.
            this.Send("F\\");
            string message;
            while ((message = this.Next()) != "G{IH")
            {
                Assert.False(message.StartsWith(header), message);
            }
        }
    }
}
