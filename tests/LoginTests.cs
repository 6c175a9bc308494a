/*
 * Checks the VL64 and B64 encoders against fixed values, then the log-in flow: the rights and
 * welcome for a valid user, a single message for an SSO value that matches no user, and a reason
 * followed by a closed connection for a banned user.
 */
namespace Holo.Tests
{
    using System;
    using Xunit;
    using static Client;

    public class LoginTests
    {
        [Fact]
        public void VL64AndB64FollowTheClientsFormat()
        {
            // Values 0, 1 and -1 take one character, while 4, 10 and 200 take two.
            Assert.Equal(new[] { "H", "I", "M", "PA", "RB", "Pr" }, Array.ConvertAll(new[] { 0, 1, -1, 4, 10, 200 }, VL));
            Assert.Equal(new[] { 0, 1, -1, 4, 10, 200, -70000 }, Array.ConvertAll(new[] { "H", "I", "M", "PA", "RB", "Pr", VL(-70000) }, Encoding.decodeVL64));
            // Decoding reads only as many characters as the first number's length, so the trailing
            // IH is ignored.
            Assert.Equal(4, Encoding.decodeVL64("PAIH"));
            // B64 pads to the given width, so 0 in two characters is @@.
            Assert.Equal("@@", Encoding.encodeB64(0, 2));
            Assert.Equal(4161, Encoding.decodeB64(Encoding.encodeB64(4161, 3)));
        }

        [Fact]
        public void LogInSendsRightsAndTheWelcomeAndOpensTheOtherPackets()
        {
            // The user starts with 0 respect left and a dailyrespect that is not a recent day.
            // After F\\ the stored respect_left must be 3.
            Client player = Player("rank = 1, respect_left = 0, dailyrespect = 'long ago'", "fuse_own");
            Client moderator = Player("rank = 5");
            // The first packet lists the rights: fuse_login plus the fuse_own passed to Player.
            Assert.Equal("@Bfuse_login\u0002fuse_own\u0002", player.Next());
            Assert.Equal("FiH", player.Expect("Fi"));
            Assert.Equal("BKWelcome to the hotel!\u0002", player.Expect("BK"));
            player.Send("F\\");
            player.Expect("G{IH");
            Assert.Equal("3", Db("SELECT respect_left FROM users WHERE id = @p0", player.userID));
            // A rank 5 user gets HS first, then a rights list that includes moderator access.
            Assert.Equal("HS", moderator.Next());
            Assert.Contains("fuse_moderator_access\u0002", moderator.Next());
        }

        [Fact]
        public void ATicketOfNoUserGetsBKAndNothingElse()
        {
            Client client = new Client();
            client.Send("F_" + Str("no such ticket"));
            Assert.Equal("BKTu SSO no corresponde a ningun usuario...\u0002", client.Next());
            client.Send("F\\");
            // No log-in happened, so F\\ is not answered and reading fails with IOException rather
            // than returning a packet.
            Assert.Throws<System.IO.IOException>(() => client.Next());
        }

        [Fact]
        public void ABannedUserGetsTheReasonAndIsDisconnected()
        {
            Client client = new Client();
            // The user and ban rows are made directly, linked by the SSO value the client sends.
            Db("INSERT INTO users (name,ticket_sso,ipaddress_last) VALUES ('banned',@p0,'127.0.0.1')", "ban-ticket");
            Db("INSERT INTO users_bans (userid,reason) SELECT id,'cheating' FROM users WHERE ticket_sso = @p0", "ban-ticket");
            client.Send("F_" + Str("ban-ticket"));
            Assert.Equal("@ccheating", client.Next());
            // Next returns null once the server has closed the connection after the reason.
            Assert.Null(client.Next());
        }
    }
}
