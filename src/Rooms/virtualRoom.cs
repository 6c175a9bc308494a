/*
 * Holds the players in one room under room-local numbers that addUser hands out from a counter,
 * plus one status line per player that refreshActions writes and dynamicStatuses joins. The owner
 * and the cast list are read from the rooms row once, when the room is built.
 */
namespace Holo.Virtual.Rooms
{
    using Holo.Virtual.Users;
    using Ion.Storage;
    using System;
    using System.Collections.Generic;

    // A room with players in it: gives each a room user, keeps their statuses and sends data to all of them.
    public class virtualRoom
    {
        internal int roomID;
        internal bool isPublicroom;
        /// <summary>
        /// Both are "" when the rooms row is missing, because getString gives "" for no row.
        /// </summary>
        private string owner, casts;
        /// <summary>
        /// Only counts up, so a number isn't reused after its player leaves; the first player gets
        /// 1.
        /// </summary>
        private int lastRoomUID;
        private Dictionary<int, virtualUser> users = new Dictionary<int, virtualUser>();
        private Dictionary<int, string> statuses = new Dictionary<int, string>();

        public virtualRoom(int roomID, bool isPublicroom)
        {
            this.roomID = roomID;
            this.isPublicroom = isPublicroom;
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                client.AddParamWithValue("roomid", roomID);
                this.owner = client.getString("SELECT owner FROM rooms WHERE id = @roomid");
                this.casts = client.getString("SELECT ccts FROM rooms WHERE id = @roomid");
            }
        }

        // The status of each player in the room, as refreshActions last wrote it.
        internal string dynamicStatuses
        {
            // Joined with no separator, because each entry already ends in char 13.
            get { return string.Concat(this.statuses.Values); }
        }

        internal void sendData(string data)
        {
            foreach (virtualUser user in this.users.Values)
            {
                user.sendData(data);
            }
        }

        internal void addUser(virtualUser user)
        {
            // Gives the player a room user and enters it in this room's map; the owner test
            // compares the username with the stored owner exactly.
            user.roomUser = new virtualRoomUser(++this.lastRoomUID, this.roomID);
            this.users[user.roomUser.roomUID] = user;
            user._isOwner = user._Username == this.owner;
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                client.AddParamWithValue("roomid", this.roomID);
                client.AddParamWithValue("userid", user.userID);
                // The owner has rights without a room_rights row; any other player needs at least
                // one row.
                user._hasRights = user._isOwner || (client.getInt("SELECT COUNT(*) FROM room_rights WHERE roomid = @roomid AND userid = @userid") > 0);
            }
        }

        internal void removeUser(int roomUID, bool sendKick, string message)
        {
            // Throws for a roomUID that isn't in the room. The status entry is removed too, so the
            // player drops out of dynamicStatuses.
            this.users[roomUID].roomUser = null;
            this.users.Remove(roomUID);
            this.statuses.Remove(roomUID);
        }

        internal void refreshActions(int roomUID)
        {
            // Player 2 with no statuses gives "2 /" followed by char 13.
            this.statuses[roomUID] = roomUID + " " + this.users[roomUID].statusManager + Convert.ToChar(13);
        }

        internal bool hasSpecialCasts(string cast)
        {
            // A substring test on the stored cast list; an empty list matches only an empty cast.
            return this.casts.Contains(cast);
        }
    }
}
