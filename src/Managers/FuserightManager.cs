/*
 * Reads the fuserights stored for one user and hands them back through the ref list.
 */
namespace Holo.Source.Managers.User
{
    using Ion.Storage;
    using System;
    using System.Collections.Generic;
    using System.Data;

    // The rights given to one user beside those of the user's rank.
    public static class FuserightManager
    {
        public static void GenerateFuseList(int userID, ref List<string> fuserights)
        {
            // The list passed in is replaced, not added to, so rights from an earlier call don't
            // carry over; a failed query leaves it empty.
            fuserights = new List<string>();
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                client.AddParamWithValue("userid", userID);
                foreach (DataRow row in client.getTable("SELECT fuseright FROM users_fuserights WHERE userid = @userid").Rows)
                {
                    fuserights.Add(Convert.ToString(row[0]));
                }
            }
        }
    }
}
