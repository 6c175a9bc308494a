/*
 * Keeps at most one event per room in a dictionary keyed by room id, and writes events in the
 * client's format: fields ended by char 2, and lists led by a VL64 count. createEvent must come
 * before editEvent or getEvent for a room, because those two index the dictionary and throw for a
 * room with no event.
 */
namespace Holo.Managers
{
    using System;
    using System.Collections.Generic;
    using StringBuilder = System.Text.StringBuilder;

    // The events hosted in rooms, one a room, kept in memory while the server runs.
    public static class eventManager
    {
        private class roomEvent
        {
            internal int categoryID, userID, roomID;
            internal string name, description;
        }

        private static Dictionary<int, roomEvent> events = new Dictionary<int, roomEvent>();

        public static bool categoryOK(int categoryID)
        {
            // Accepts 1 to 11 inclusive; 0 and 12 both fail.
            return (categoryID >= 1) && (categoryID <= 11);
        }

        public static void createEvent(int categoryID, int userID, int roomID, string name, string description)
        {
            // A new event replaces any existing one for the room; editEvent then fills the
            // category, name and description, so both paths set them the same way.
            events[roomID] = new roomEvent { userID = userID, roomID = roomID };
            editEvent(categoryID, roomID, name, description);
        }

        public static void editEvent(int categoryID, int roomID, string name, string description)
        {
            roomEvent roomEvent = events[roomID];
            roomEvent.categoryID = categoryID;
            roomEvent.name = name;
            roomEvent.description = description;
        }

        public static void removeEvent(int roomID)
        {
            // Removing a room with no event does nothing.
            events.Remove(roomID);
        }

        // The room's id, the host's id, the category, the name and the description, each followed by Convert.ToChar(2).
        public static string getEvent(int roomID)
        {
            roomEvent roomEvent = events[roomID];
            return string.Concat(roomEvent.roomID, Convert.ToChar(2), roomEvent.userID, Convert.ToChar(2), roomEvent.categoryID, Convert.ToChar(2), roomEvent.name, Convert.ToChar(2), roomEvent.description, Convert.ToChar(2));
        }

        // The count of the category's events, then each event.
        public static string getEvents(int categoryID)
        {
            StringBuilder builder = new StringBuilder();
            int count = 0;
            // The order is the dictionary's. The count is only known after the loop, so it is put
            // in front at the end: two events in category 3 give VL64(2) followed by both events.
            foreach (roomEvent roomEvent in events.Values)
            {
                if (roomEvent.categoryID == categoryID)
                {
                    builder.Append(getEvent(roomEvent.roomID));
                    count++;
                }
            }
            return Encoding.encodeVL64(count) + builder;
        }
    }
}
