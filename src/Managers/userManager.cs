namespace Holo.Managers
{
    using Holo.Virtual.Users;
    using Ion.Storage;
    using System.Collections.Generic;

    // The players who are logged in, by user id.
    public static class userManager
    {
        private static Dictionary<int, virtualUser> users = new Dictionary<int, virtualUser>();

        public static virtualUser getUser(int userID)
        {
            virtualUser user;
            users.TryGetValue(userID, out user);
            return user;
        }

        public static void addUser(int userID, int ShockwaveID, virtualUser user)
        {
            users[userID] = user;
        }

        public static void removeUser(int userID, virtualUser user)
        {
            if (getUser(userID) == user)
            {
                users.Remove(userID);
            }
        }

        // The reason the user is banned for, or "" for a user who isn't.
        public static string getBanReason(int userID)
        {
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                client.AddParamWithValue("userid", userID);
                return client.getString("SELECT reason FROM users_bans WHERE userid = @userid LIMIT 1");
            }
        }

        // Gives every guide online the asker and the asker's room (0: the asker gave up), and the data.
        public static void sendToGuides(int userID, int roomID, string data)
        {
            foreach (virtualUser user in users.Values)
            {
                if (user._isGuide)
                {
                    user._guideRequest = userID;
                    user._guideRoom = roomID;
                    user.sendData(data);
                }
            }
        }
    }
}
