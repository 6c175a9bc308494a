namespace Holo.Managers
{
    using Ion.Storage;
    using System;
    using System.Data;
    using StringBuilder = System.Text.StringBuilder;

    // The recycler's prizes, loaded at start: the count, then each prize's chance and furniture template.
    public static class recyclerManager
    {
        public static string rewardString;

        public static void Init()
        {
            DataTable rewards;
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                rewards = client.getTable("SELECT chance,rclr_reward FROM system_recycler ORDER BY chance");
            }
            StringBuilder builder = new StringBuilder(Encoding.encodeVL64(rewards.Rows.Count));
            foreach (DataRow row in rewards.Rows)
            {
                builder.Append(Encoding.encodeVL64(Convert.ToInt32(row[0])) + Encoding.encodeVL64(Convert.ToInt32(row[1])));
            }
            rewardString = builder.ToString();
        }
    }
}
