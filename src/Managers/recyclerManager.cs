namespace Holo.Managers
{
    using Ion.Storage;
    using System.Data;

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
            rewardString = Encoding.encodeVL64Rows(rewards);
        }
    }
}
