/*
 * Loads each right's minimum rank once at start, then answers whether a user holds a right, either
 * as one of the user's own rights or through rank, and lists all of a user's rights for the
 * client.
 */
namespace Holo.Managers
{
    using Ion.Storage;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using StringBuilder = System.Text.StringBuilder;

    // The rights of the ranks, loaded at start: a right belongs to its lowest rank and every rank above it.
    public static class rankManager
    {
        private static Dictionary<string, int> rights = new Dictionary<string, int>();

        public static void Init()
        {
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                foreach (DataRow row in client.getTable("SELECT fuseright,minrank FROM rank_fuserights").Rows)
                {
                    // A fuseright listed twice keeps the minrank of the last row read.
                    rights[Convert.ToString(row[0])] = Convert.ToInt32(row[1]);
                }
            }
        }

        // The rank's rights and the user's own, each followed by Convert.ToChar(2).
        public static string fuseRights(byte rank, List<string> userRights)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, int> right in rights)
            {
                // A right with minrank 3 is sent to ranks 3 and up, not to rank 2.
                if (right.Value <= rank)
                {
                    builder.Append(right.Key + Convert.ToChar(2));
                }
            }
            // User rights are appended as given, so a right the rank already grants appears twice.
            foreach (string right in userRights)
            {
                builder.Append(right + Convert.ToChar(2));
            }
            return builder.ToString();
        }

        public static bool containsRight(ref List<string> userRights, byte rank, string right, int userID)
        {
            int minrank;
            // A right that has no row in rank_fuserights can be held only as a user right.
            return userRights.Contains(right) || (rights.TryGetValue(right, out minrank) && (minrank <= rank));
        }
    }
}
