/*
 * Runs room events, the room light, effects, the recycler and buying against the server through
 * Client connections. Each test sends raw packets, reads the replies that the acting client or a
 * second client in the room receives, and checks stored rows with Db. Tests seed database rows
 * before sending the packet that reads them, so the order of inserts and sends matters.
 */
namespace Holo.Tests
{
    using System;
    using Xunit;
    using static Client;

    public class EventTests
    {
        [Fact]
        public void TheOwnerHostsEditsAndEndsAnEvent()
        {
            Client owner = Player(), guest = Player();
            int room = owner.EnterNewRoom();
            guest.Enter(room);
            owner.Send("EY");
            // Before any event exists the owner's query gets I, the VL64 for 1. After hosting it
            // gets H, the VL64 for 0.
            Assert.Equal("EoI", owner.Expect("Eo"));
            guest.Send("EZ" + VL(2) + Str("Quiz") + Str("Fun"));
            // The guest doesn't own the room, so its create request must not broadcast an Er.
            guest.ExpectNone("Er");
            owner.Send("EZ" + VL(2) + Str("Quiz") + Str("Fun"));
            Assert.Equal("Er" + room + "\u0002" + owner.userID + "\u00022\u0002Quiz\u0002Fun\u0002", guest.Expect("Er"));
            owner.Send("EY");
            Assert.Equal("EoH", owner.Expect("Eo"));
            // The edit keeps the same room and owner and replaces only the category, name and
            // description.
            owner.Send("E\\" + VL(3) + Str("Party") + Str("Music"));
            string edited = room + "\u0002" + owner.userID + "\u00023\u0002Party\u0002Music\u0002";
            Assert.Equal("Er" + edited, guest.Expect("Er"));
            guest.Send("E^" + VL(3));
            // Listing category 3 returns the category, a count of 1 and the edited event's fields.
            Assert.Equal("Eq" + VL(3) + VL(1) + edited, guest.Expect("Eq"));
            owner.Send("E[");
            // Ending the event broadcasts Er-1, after which the same category lists a count of
            // zero.
            Assert.Equal("Er-1", guest.Expect("Er"));
            guest.Send("E^" + VL(3));
            Assert.Equal("Eq" + VL(3) + VL(0), guest.Expect("Eq"));
        }

        [Fact]
        public void TheOwnerSetsTheRoomLightToAListedColour()
        {
            Client owner = Player(), guest = Player();
            int room = owner.EnterNewRoom();
            owner.Send("EU");
            // The room has no room_moodlight row yet, so the owner's request gets no Em.
            owner.ExpectNone("Em");
            // The row is inserted straight into the database with only the room id, and the next
            // Em shows the values the light then starts with.
            Db("INSERT INTO room_moodlight (roomid) VALUES (@p0)", room);
            guest.Enter(room);
            owner.Send("EU");
            Assert.Equal("EmHII#000000\u0002" + VL(255), owner.Expect("Em"));
            owner.Send("EVJJ" + Str("#82F349") + VL(200));
            Assert.Equal("EmIJJ#82F349\u0002" + VL(200), guest.Expect("Em"));
            // #123456 is not a listed colour. The final Em still shows #82F349, so this save must
            // change nothing.
            owner.Send("EVKI" + Str("#123456") + VL(200));
            guest.Send("EW");
            // A guest's toggle produces no Em for anyone.
            guest.ExpectNone("Em");
            owner.Send("EW");
            // The owner's toggle broadcasts the stored colour and 200, with the leading field now
            // H instead of I.
            Assert.Equal("EmHJJ#82F349\u0002" + VL(200), guest.Expect("Em"));
        }

        [Fact]
        public void AnOwnedEffectIsActivatedOnce()
        {
            Client player = Player();
            // Seeds effect 5 for the player with 60 of 60 seconds left and not activated.
            Db("INSERT INTO users_effects (userid,effect_id,effect_timemax,effect_timeleft) VALUES (@p0,5,60,60)", player.userID);
            player.Send("Er");
            Assert.Equal("GLI" + VL(5) + VL(60) + "H", player.Expect("GL"));
            player.Send("Eu" + VL(9));
            // The player owns no effect 9, so activating it sends nothing.
            player.ExpectNone("GN");
            // Both rows for effect 7 are already active, one for this player and one for user 0.
            // After activating effect 5, only user 0's row may remain.
            Db("INSERT INTO users_effects (userid,effect_id,effect_timemax,effect_activated) VALUES (@p0,7,60,1),(0,7,60,1)", player.userID);
            player.Send("Eu" + VL(5));
            Assert.Equal("GN" + VL(5) + VL(60), player.Expect("GN"));
            Assert.Equal("0", Db("SELECT GROUP_CONCAT(userid) FROM users_effects WHERE effect_id = 7"));
            player.Send("Eu" + VL(5));
            // Effect 5 is now active, so a second activation must send no GN.
            player.ExpectNone("GN");
        }

        /// <summary>
        /// Inserts count items of type 900 for the player, using seq_1_to_N to make N rows. It
        /// returns every item id that player owns, not only the new ones, as concatenated VL64
        /// values, which is the form the recycler packet takes.
        /// </summary>
        private static string Items(Client player, int count)
        {
            Db("INSERT INTO furniture (tid,ownerid) SELECT 900,@p0 FROM seq_1_to_" + count, player.userID);
            return string.Concat(Array.ConvertAll(Db("SELECT GROUP_CONCAT(id) FROM furniture WHERE ownerid = @p0", player.userID).Split(','), id => VL(int.Parse(id))));
        }

        [Fact]
        public void TheRecyclerTakesFiveItemsForAPresent()
        {
            Client player = Player();
            player.Send("F]");
            Assert.Equal("Gz" + VL(5) + VL(0) + VL(700) + VL(5) + VL(700) + VL(40) + VL(700) + VL(200) + VL(700) + VL(2000) + VL(700), player.Expect("Gz"));
            // Hands in the player's five items. The replies come in order: AC, then the present in
            // the hand as BL, then G{HH.
            player.Send("F^" + VL(5) + Items(player, 5));
            player.Expect("AC");
            string hand = player.Expect("BL");
            int present = DbInt("SELECT id FROM furniture WHERE ownerid = @p0 AND tid = 1627", player.userID);
            Assert.Equal("BLI" + VL(present) + VL(1627), hand);
            player.Expect("G{HH");
            // The present row points at a furniture item of type 700 with room -1, and none of the
            // 900 items remain.
            Assert.Equal("700 -1", Db("SELECT CONCAT(f.tid,' ',f.roomid) FROM furniture_presents p JOIN furniture f ON f.id = p.itemid WHERE p.id = @p0", present));
            Assert.Equal("0", Db("SELECT COUNT(*) FROM furniture WHERE ownerid = @p0 AND tid = 900", player.userID));
        }

        [Fact]
        public void TheRecyclerTakesNothingWhenAnItemIsAnothers()
        {
            Client player = Player(), other = Player();
            // Four items are the player's and one belongs to the other user, so the whole request
            // is refused.
            player.Send("F^" + VL(5) + Items(player, 4) + Items(other, 1));
            player.ExpectNone("AC");
            // All five items still belong to the two users.
            Assert.Equal("5", Db("SELECT COUNT(*) FROM furniture WHERE ownerid IN (@p0,@p1)", player.userID, other.userID));
        }

        [Fact]
        public void BuyingTakesTheCreditsAndRefusesWhenTooFew()
        {
            Client player = Player("credits = 50");
            player.Send("Ev" + VL(2) + VL(1));
            // Buying leaves 20 of the starting 50 credits, so the price is 30, and a type 800 item
            // goes to the hand.
            Assert.Equal("@F20", player.Expect("@F"));
            Assert.Equal("BLI" + VL(DbInt("SELECT id FROM furniture WHERE ownerid = @p0 AND tid = 800", player.userID)) + VL(800), player.Expect("BL"));
            player.Send("Ev" + VL(2) + VL(1));
            // With only 20 credits left, the repeat costing 30 gets AD. Credits stay 20 and the
            // player still owns one item.
            Assert.Equal("AD", player.Expect("AD"));
            Assert.Equal("20 1", Db("SELECT CONCAT(credits,' ',(SELECT COUNT(*) FROM furniture WHERE ownerid = @p0)) FROM users WHERE id = @p0", player.userID));
        }
    }
}
