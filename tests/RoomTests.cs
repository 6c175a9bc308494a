/*
 * Checks room entry, the home room, room icons, the room-creation limit, signs, respect and guide
 * requests. Each test sends packets from one or more Client connections and reads the replies each
 * one receives, using Db to seed rows and check stored results. Most tests keep a second client in
 * the room so that broadcasts can be seen from outside.
 */
namespace Holo.Tests
{
    using Xunit;
    using static Client;

    public class RoomTests
    {
        [Fact]
        public void EnteringThePublicRoomSendsItsCastsAndTheCamera()
        {
            Client player = Player();
            player.Send("FD" + VL(1));
            Assert.Equal("GElobby_a", player.Expect("GE"));
            // After GE the public room sends exactly these four packets in this order.
            Assert.Equal(new[] { "@S", "Bf - RalviVik V4!", "Du", "AEhh_room_lobby cam1\u0002I" }, new[] { player.Next(), player.Next(), player.Next(), player.Next() });
            player.Send("FF");
            string statuses = player.Expect("@b");
            // The camera's AG packet ends with the room unit id after its fixed text, and the @b
            // statuses must contain that id.
            string roomUID = player.Expect("AG").Substring("AGcam1 targetcamera ".Length);
            Assert.Contains(roomUID + " /\r", statuses);
        }

        [Fact]
        public void EnteringAPrivateRoomLeavesTheRoomBefore()
        {
            Client owner = Player(), guest = Player();
            int room = owner.EnterNewRoom();
            guest.Send("D_" + VL(room) + "@@H");
            Assert.Equal("AE\u0002" + VL(room), guest.Expect("AE"));
            guest.Send("FF");
            // The owner is unit 1 and the guest unit 2.
            Assert.Equal("@b1 /\r2 /\r", guest.Expect("@b"));
            guest.Send("FD" + VL(1));
            guest.Send("FF");
            guest.Expect("AG");
            // The guest goes to the public room and back, so on return it becomes unit 3. The
            // owner sees only 1 and 3, meaning unit 2 was removed when the guest left.
            guest.Enter(room);
            Assert.Equal("@b1 /\r3 /\r", owner.Expect("@b1 /\r3"));
        }

        [Fact]
        public void HomeRoomIsSetClearedAndSentAtLogIn()
        {
            Client player = Player();
            int room = player.EnterNewRoom();
            player.Send("Da");
            Assert.Equal("GG" + VL(room), player.Expect("GG"));
            player.Send("Da");
            // Da toggles the home room: the first call sets it to the room, and the second clears
            // it to H, the VL64 for 0, which is stored as 0.
            Assert.Equal("GGH", player.Expect("GG"));
            player.ExpectNone("GG");
            Assert.Equal("0", Db("SELECT centralid FROM users WHERE id = @p0", player.userID));
            player.Send("Da");
            // The third toggle sets the home room again instead of clearing it, so no GGH arrives.
            player.ExpectNone("GGH");
            Client again = new Client();
            // The player's name serves as the SSO value here, and the home room is the first
            // packet of the new log-in.
            again.Send("F_" + Str(player.name));
            Assert.Equal("GG" + VL(room), again.Next());
        }

        [Fact]
        public void OnlyTheOwnerSetsTheRoomIcon()
        {
            Client owner = Player(), guest = Player();
            int room = owner.EnterNewRoom();
            guest.Enter(room);
            // The owner moves to the public room before setting the icon. Only the guest, still in
            // the room, then sees GH and the GF listing.
            owner.Send("FD" + VL(1));
            owner.Send("FB" + VL(room) + "icon1");
            Assert.Equal("GI" + VL(room) + "H", owner.Expect("GI"));
            Assert.Equal("GH" + VL(room), guest.Expect("GH"));
            Assert.Equal("GFH" + VL(room) + "HRoom\u0002" + owner.name + "\u0002HH" + VL(25) + "\u0002HHHH\u0002Hicon1", guest.Expect("GF"));
            guest.Send("FB" + VL(room) + "icon2");
            guest.ExpectNone("GH");
            // The guest's icon change is ignored, and the stored icon stays icon1.
            Assert.Equal("icon1", Db("SELECT room_icon FROM rooms WHERE id = @p0", room));
        }

        [Fact]
        public void CreatingARoomIsAllowedUpToTheLimit()
        {
            Client player = Player();
            player.Send("FC");
            Assert.Equal("H@H" + VL(10), player.Expect("H@"));
            // Rooms are owned by name, not by id.
            Db("INSERT INTO rooms (owner) SELECT @p0 FROM seq_1_to_10", player.name);
            player.Send("FC");
            Assert.Equal("H@I" + VL(10), player.Expect("H@"));
        }

        [Fact]
        public void ASignGoesToTheRoom()
        {
            Client owner = Player(), guest = Player();
            guest.Enter(owner.EnterNewRoom());
            owner.Send("Et" + VL(3));
            Assert.Equal("GeI" + VL(3), guest.Expect("Ge"));
        }

        [Fact]
        public void RespectIsGivenThreeTimesAndWrittenOncePerPair()
        {
            Client giver = Player(), taker = Player();
            taker.Enter(giver.EnterNewRoom());
            for (int left = 3; left > 0; left--)
            {
                giver.Send("Es" + VL(taker.userID));
                // The Fx value the taker receives must run 3, 2, 1 as the loop counts down.
                Assert.Equal("Fx" + VL(taker.userID) + VL(left), taker.Expect("Fx"));
                giver.Expect("Fx");
            }
            // Respect has run out, so a fourth give sends no Fx to either side.
            giver.Send("Es" + VL(taker.userID));
            giver.ExpectNone("Fx");
            taker.ExpectNone("Fx");
            Assert.Equal("1", Db("SELECT COUNT(*) FROM users_respected WHERE userid = @p0 AND respectedid = @p1", giver.userID, taker.userID));
            // Three gives leave one users_respected row and counts of 1 given and 1 received, with
            // none left.
            Assert.Equal("1 1 0", Db("SELECT CONCAT(g.respect_given,' ',t.respect_received,' ',g.respect_left) FROM users g, users t WHERE g.id = @p0 AND t.id = @p1", giver.userID, taker.userID));
        }

        [Fact]
        public void AGuideTakesARequestUntilTheAskerGivesUp()
        {
            Client guide = Player("guide = 1"), asker = Player();
            // The guide's first packet is its rights list, which is skipped before the request
            // arrives.
            guide.Expect("@B");
            int room = asker.EnterNewRoom();
            asker.Send("Ed");
            Assert.Equal("Ec" + asker.userID + "\u0002" + asker.name + "\u0002", guide.Expect("Ec"));
            asker.Expect("Fe");
            guide.Send("Ee");
            Assert.Equal("Fg" + VL(guide.userID), asker.Expect("Fg"));
            // Accepting sends the asker the guide's id and sends the guide the asker's room.
            Assert.Equal("D^H" + VL(room) + "\u0002", guide.Expect("D^"));
            asker.Send("Ed");
            guide.Expect("Ec");
            // After declining, a later accept must not send the room.
            guide.Send("Ej");
            guide.Send("Ee");
            guide.ExpectNone("D^");
            asker.Send("Ed");
            guide.Expect("Ec");
            // The asker gives up, the guide gets Eh, and a later accept again sends no room.
            asker.Send("Eg");
            guide.Expect("Eh");
            guide.Send("Ee");
            guide.ExpectNone("D^");
            // Only the one accepted request counts toward guide_points.
            Assert.Equal("1", Db("SELECT guide_points FROM users WHERE id = @p0", guide.userID));
        }
    }
}
