/*
 * Serves one player's connection on its own thread. run sends @@, then reads length-prefixed
 * packets and passes each to Handler while holding a lock that every user shares. When reading
 * fails or the stream ends, run takes the player out of its room and out of userManager under the
 * same lock. sendData writes straight to the socket and ends each message with char 1.
 */
namespace Holo.Virtual.Users
{
    using Holo.Virtual.Rooms;
    using Ion.Storage;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    // One connected player: reads the client's packets, hands each to Handler, and writes what sendData gives.
    public partial class virtualUser
    {
        // One packet at a time across the server, since the managers and rooms are shared.
        private static readonly object packetLock = new object();
        private Socket socket;
        internal int userID, ShockwaveID, Respect, _roomID, statusCount;
        internal int _guideCount, _guideRoom, _guideFinish, _guideRequest;
        internal string _Username, _Figure, _Mission, _TotalGamePoints, statusID, currentPacket, IP;
        internal char _Sex;
        internal byte _Rank;
        internal bool _isGuide, _isLoggedIn, _inPublicroom, _isOwner, _hasRights, _hostsEvent, _guideSearch, _activateBuy;
        internal bool _ROOMACCESS_PRIMARY_OK, _ROOMACCESS_SECONDARY_OK;
        internal List<string> _fuserights = new List<string>();
        internal virtualRoom Room;
        internal virtualRoomUser roomUser;
        internal virtualRoomUserStatusManager statusManager = new virtualRoomUserStatusManager();
        internal packetHandler Handler;

        public virtualUser(int ShockwaveID, Socket socket)
        {
            this.ShockwaveID = ShockwaveID;
            this.socket = socket;
            this.IP = ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
            this.Handler = new packetHandler(this);
        }

        // Each packet comes behind its length in three B64 characters.
        internal void run()
        {
            // Created with ownership of the socket, so disposing the stream closes the socket too.
            NetworkStream stream = new NetworkStream(this.socket, true);
            try
            {
                this.sendData("@@");
                byte[] length = new byte[3];
                while (true)
                {
                    // ReadExactly throws when the stream ends, which leaves the loop through the
                    // outer catch.
                    stream.ReadExactly(length);
                    // Latin1 maps each byte to one char, so the B64 digits arrive unchanged: @AB
                    // gives 0*4096 + 1*64 + 2 = 66 bytes of packet.
                    byte[] packet = new byte[Encoding.decodeB64(System.Text.Encoding.Latin1.GetString(length))];
                    stream.ReadExactly(packet);
                    // Packets from all players run one at a time, and any sendData call inside a
                    // handler writes while the lock is held.
                    lock (packetLock)
                    {
                        // A failing handler is logged and the loop reads on; only read errors end
                        // the connection.
                        try
                        {
                            this.Handler.ProcessPacket(System.Text.Encoding.Latin1.GetString(packet));
                        }
                        catch (Exception e)
                        {
                            Out.WriteLine("Packet " + this.currentPacket + " of user " + this.userID + " failed: " + e);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Cleanup takes the lock so it can't interleave with another player's packet.
            // userManager removes the entry only if it is still this object, so a newer login
            // under the same userID stays registered.
            lock (packetLock)
            {
                if ((this.Room != null) && (this.roomUser != null))
                {
                    this.Room.removeUser(this.roomUser.roomUID, false, "");
                }
                Managers.userManager.removeUser(this.userID, this);
            }
            stream.Dispose();
        }

        internal void sendData(string data)
        {
            // Every message ends with char 1, which the client splits on.
            this.socket.Send(System.Text.Encoding.Latin1.GetBytes(data + Convert.ToChar(1)));
        }

        internal void Disconnect(int milliseconds)
        {
            // Returns at once. The shutdown runs on a pool thread after the delay and ends the
            // read loop in run.
            Task.Delay(milliseconds).ContinueWith(task => this.socket.Shutdown(SocketShutdown.Both));
        }

        // The player's items that stand in no room: the count, then each item's id and furniture template.
        internal void refreshHand(string mode)
        {
            this.sendData("BL" + this.listRows("SELECT id,tid FROM furniture WHERE ownerid = @userid AND roomid = 0 ORDER BY id"));
        }

        // The player's effects: the count, then each effect's id, time and whether it is activated.
        internal void refreshEffect()
        {
            this.sendData("GL" + this.listRows("SELECT effect_id,effect_timemax,effect_activated FROM users_effects WHERE userid = @userid"));
        }

        private string listRows(string query)
        {
            DataTable table;
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                client.AddParamWithValue("userid", this.userID);
                table = client.getTable(query);
            }
            return Encoding.encodeVL64Rows(table);
        }
    }
}
