namespace Holo.Managers
{
    using Holo.Virtual.Rooms;
    using Ion.Storage;
    using System;
    using System.Collections.Generic;
    using System.Data;

    // The rooms that have been entered since the start, by id.
    public static class roomManager
    {
        private static Dictionary<int, virtualRoom> rooms = new Dictionary<int, virtualRoom>();

        public static bool containsRoom(int roomID)
        {
            return rooms.ContainsKey(roomID);
        }

        // Null for a room that nobody has entered.
        public static virtualRoom getRoom(int roomID)
        {
            return rooms.GetValueOrDefault(roomID);
        }

        public static void addRoom(int roomID, virtualRoom room)
        {
            rooms[roomID] = room;
        }

        // The rooms' lights: a row in room_moodlight for each room that has one.
        public static class moodlight
        {
            // Whether it is on, the preset, the background, the colour and the brightness; null for a room with no light.
            public static string getSettings(int roomID)
            {
                DataRow row;
                using (DatabaseClient client = Eucalypt.dbManager.GetClient())
                {
                    client.AddParamWithValue("roomid", roomID);
                    row = client.getRow("SELECT enabled,preset,background,color,brightness FROM room_moodlight WHERE roomid = @roomid");
                }
                if (row == null)
                {
                    return null;
                }
                return Encoding.encodeVL64(Convert.ToInt32(row[0])) + Encoding.encodeVL64(Convert.ToInt32(row[1])) + Encoding.encodeVL64(Convert.ToInt32(row[2])) + row[3] + Convert.ToChar(2) + Encoding.encodeVL64(Convert.ToInt32(row[4]));
            }

            // Switched off, the light keeps its settings for the next time; the room is told the new state in Em.
            public static void setSettings(int roomID, bool enabled, int preset, int background, string color, int brightness, virtualRoom room)
            {
                using (DatabaseClient client = Eucalypt.dbManager.GetClient())
                {
                    client.AddParamWithValue("roomid", roomID);
                    client.AddParamWithValue("preset", preset);
                    client.AddParamWithValue("background", background);
                    client.AddParamWithValue("color", color);
                    client.AddParamWithValue("brightness", brightness);
                    client.runQuery(enabled ? "UPDATE room_moodlight SET enabled = 1, preset = @preset, background = @background, color = @color, brightness = @brightness WHERE roomid = @roomid" : "UPDATE room_moodlight SET enabled = 0 WHERE roomid = @roomid");
                }
                string settings = getSettings(roomID);
                if ((settings != null) && (room != null))
                {
                    room.sendData("Em" + settings);
                }
            }
        }
    }
}
