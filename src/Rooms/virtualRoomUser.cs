namespace Holo.Virtual.Rooms
{
    using System.Collections.Generic;

    // A player's place in a room: the number the room gave it.
    public class virtualRoomUser
    {
        internal int roomUID, roomID;

        public virtualRoomUser(int roomUID, int roomID)
        {
            this.roomUID = roomUID;
            this.roomID = roomID;
        }
    }

    // A player's statuses in a room, by name, written as the room shows them: /name value/...
    public class virtualRoomUserStatusManager
    {
        private Dictionary<string, string> statuses = new Dictionary<string, string>();

        // The player no longer carries an item.
        internal void dropCarrydItem()
        {
            this.statuses.Remove("carryd");
        }

        public override string ToString()
        {
            string text = "/";
            foreach (KeyValuePair<string, string> status in this.statuses)
            {
                text += status.Key + " " + status.Value + "/";
            }
            return text;
        }
    }
}
