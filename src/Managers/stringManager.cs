/*
 * Loads every text from system_strings into a dictionary at start and looks texts up by id.
 */
namespace Holo.Managers
{
    using Ion.Storage;
    using System;
    using System.Collections.Generic;
    using System.Data;

    // The game's texts, loaded at start; a text that isn't there is given as its name.
    public static class stringManager
    {
        private static Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void Init()
        {
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                foreach (DataRow row in client.getTable("SELECT stringid,var FROM system_strings").Rows)
                {
                    // A repeated stringid keeps the last value read.
                    strings[Convert.ToString(row[0])] = Convert.ToString(row[1]);
                }
            }
        }

        public static string getString(string stringID)
        {
            string text;
            // An id with no row comes back unchanged, so a missing text shows its id instead of
            // failing.
            return strings.TryGetValue(stringID, out text) ? text : stringID;
        }
    }
}
