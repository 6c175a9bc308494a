/*
 * Handles a user's client packets for guide requests, respect, effects, moodlight, room events,
 * recycling, room entry, ticket login, room icons and catalogue buying. Each handler reads the raw
 * message in currentPacket, usually decoding VL64 or B64-length fields that start after the
 * two-character header. It then reads or writes the database through a short-lived client from
 * Eucalypt.dbManager and answers with sendData or broadcasts through Room.sendData. Handlers share
 * per-user state: ProcessPacketD_ or ProcessPacketFD sets _roomID, _inPublicroom, Room and the
 * ROOMACCESS flags, and ProcessPacketFF adds the user to Room only once those are set. Login fills
 * userID and the profile fields, registers the logged-in packets with Handler and only then sets
 * _isLoggedIn.
 */
namespace Holo.Virtual.Users
{
    using Holo.Virtual.Rooms;
    using Ion.Storage;
    using System;
    using System.Data;
    using StringBuilder = System.Text.StringBuilder;

    public partial class virtualUser
    {
        /// <summary>
        /// Starts a guide search for the current private room and alerts every guide through
        /// userManager.sendToGuides, with the user id and name each ended by char 2, then
        /// acknowledges with "Fe". It reads Room.roomID, so Room must be set when not in a public
        /// room.
        /// </summary>
        internal void ProcessPacketEd()
        {
            if (!this._inPublicroom)
            {
                // An open search is counter 0, this room remembered and _guideSearch true with
                // _guideFinish 0; ProcessPacketEg writes the closing values (-1, room 0, false).
                this._guideCount = 0;
                this._guideRoom = this.Room.roomID;
                this._guideSearch = true;
                this._guideFinish = 0;
                Managers.userManager.sendToGuides(this.userID, this.Room.roomID, "Ec" + this.userID + Convert.ToChar(2) + this._Username + Convert.ToChar(2));
                this.sendData("Fe");
            }
        }
        /// <summary>
        /// Resolves a pending guide request: if the user held in _guideRequest is online and logged
        /// in and a guide room is remembered, this user earns one guide point, the other user gets
        /// "Fg" with this user's id, and this user gets "D^H" with the room id to go to.
        /// </summary>
        internal void ProcessPacketEe()
        {
            this._guideCount = 0;
            virtualUser user = Managers.userManager.getUser(this._guideRequest);
            // _guideRoom is 0 after ProcessPacketEg, so a cancelled search gives no point and
            // sends nothing.
            if ((user != null) && (user._isLoggedIn && (this._guideRoom > 0)))
            {
                using (DatabaseClient client = Eucalypt.dbManager.GetClient())
                {
                    client.runQuery("UPDATE users SET guide_points = guide_points + 1 WHERE id = " + this.userID);
                }
                user.sendData("Fg" + Encoding.encodeVL64(this.userID));
                this.sendData("D^H" + Encoding.encodeVL64(this._guideRoom) + Convert.ToChar(2));
            }
        }
        /// <summary>
        /// Cancels this user's guide search and tells the guides with "Eh" and the user id; room 0
        /// is passed instead of the room used when the search began.
        /// </summary>
        internal void ProcessPacketEg()
        {
            if (!this._inPublicroom)
            {
                this._guideFinish = -1;
                this._guideCount = 0;
                this._guideRoom = 0;
                this._guideSearch = false;
                Managers.userManager.sendToGuides(this.userID, 0, "Eh" + this.userID + Convert.ToChar(2));
            }
        }
        /// <summary>
        /// ProcessPacketEj and ProcessPacketEk only store the marker values 0 and -1 in
        /// _guideRequest, which ProcessPacketEe later looks up as a user id.
        /// </summary>
        internal void ProcessPacketEj()
        {
            this._guideRequest = 0;
        }
        internal void ProcessPacketEk()
        {
            this._guideRequest = -1;
        }
        /// <summary>
        /// Ends the event hosted in this room; only the owner who is hosting, inside a private
        /// room, can do so. The room is told with "Er-1", the same header that carries event
        /// details in ProcessPacketEZ.
        /// </summary>
        internal void ProcessPacketEndEvent()
        {
            if (((this._hostsEvent && this._isOwner) && (!this._inPublicroom && (this.roomUser != null))))
            {
                this._hostsEvent = false;
                Managers.eventManager.removeEvent(this._roomID);
                this.Room.sendData("Er-1");
            }
        }
        internal void ProcessPacketEr()
        {
            this.refreshEffect();
        }
        /// <summary>
        /// Gives one respect to another user in the same room. Respect is the count left for today,
        /// reset to 3 at login when the day changes.
        /// </summary>
        internal void ProcessPacketEs()
        {
            if (this.Respect != 0)
            {
                int userid = Encoding.decodeVL64(this.currentPacket.Substring(2));
                virtualUser user = Managers.userManager.getUser(userid);
                // If this user has no roomUser, roomUser?.roomID is null and the equality is false
                // for any target, so nothing happens.
                if ((user != null) && (user.roomUser != null) && (user.roomUser.roomID == this.roomUser?.roomID))
                {
                    using (DatabaseClient client = Eucalypt.dbManager.GetClient())
                    {
                        // The pair table records who has respected whom; the received and given
                        // counters rise only when the lookup does not return this user's id, so a
                        // repeat on the same target skips them but still costs one respect.
                        if (client.getInt("SELECT userid FROM users_respected WHERE userid = " + this.userID + " AND respectedid = " + user.userID + " LIMIT 1") != this.userID)
                        {
                            client.runQuery("INSERT INTO users_respected (userid,respectedid) VALUES ('" + this.userID + "','" + user.userID + "')");
                            client.runQuery("UPDATE users SET respect_received = respect_received + 1 WHERE id = " + userid + " LIMIT 1");
                            client.runQuery("UPDATE users SET respect_given = respect_given + 1 WHERE id = " + this.userID + " LIMIT 1");
                        }
                        client.AddParamWithValue("userid", this.userID);
                        client.runQuery("UPDATE users SET respect_left = respect_left - 1 WHERE id = @userid");
                    }
                    // The broadcast carries Respect before the decrement: with 3 left the room
                    // sees 3 and the field becomes 2.
                    this.Room.sendData("Fx" + Encoding.encodeVL64(userid) + Encoding.encodeVL64(this.Respect));
                    this.Respect--;
                }
            }
        }
        /// <summary>
        /// Edits the event of the current room; the packet is laid out as for ProcessPacketEZ.
        /// </summary>
        internal void ProcessPacketEditEvent()
        {
            if (((this._hostsEvent && this._isOwner) && (!this._inPublicroom && (this.roomUser != null))))
            {
                int categoryid = Encoding.decodeVL64(this.currentPacket.Substring(2));
                if (Managers.eventManager.categoryOK(categoryid))
                {
                    // The category's width in the packet is taken as the length of its value
                    // re-encoded. Example with a one-character category and a name of length 5:
                    // the length sits at 3-4, the name at 5-9, characters 10-11 are skipped and
                    // the description runs from 12 to the end.
                    int categoryLength = Encoding.encodeVL64(categoryid).Length;
                    int length = Encoding.decodeB64(this.currentPacket.Substring(categoryLength + 2, 2));
                    string name = this.currentPacket.Substring(categoryLength + 4, length);
                    string description = this.currentPacket.Substring((categoryLength + length) + 6);
                    Managers.eventManager.editEvent(categoryid, this._roomID, name, description);
                    this.Room.sendData("Er" + Managers.eventManager.getEvent(this._roomID));
                }
            }
        }
        /// <summary>
        /// Broadcasts a numeric status for this user's avatar under "Ge". The value is decoded
        /// before the room check, and both statusID and statusCount stay on the user after the
        /// broadcast.
        /// </summary>
        internal void ProcessPacketEt()
        {
            int statusID = Encoding.decodeVL64(this.currentPacket.Substring(2));
            if ((this.Room != null) && (this.roomUser != null))
            {
                this.statusID = "Ge";
                this.statusCount = statusID;
                this.Room.sendData(this.statusID + Encoding.encodeVL64(this.roomUser.roomUID) + Encoding.encodeVL64(this.statusCount));
            }
        }
        /// <summary>
        /// Activates an effect the user owns. It goes on only if the first query, on an inactive
        /// copy, yields at least 1 and the second, on an active copy of the same effect, yields no
        /// positive value.
        /// </summary>
        internal void ProcessPacketEu()
        {
            int effectId = Encoding.decodeVL64(this.currentPacket.Substring(2));
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                if (client.getInt("SELECT effect_timemax FROM users_effects WHERE userid = '" + this.userID + "' AND effect_id = '" + effectId + "' AND effect_activated = '0' LIMIT 1") < 1)
                {
                    return;
                }
                if (client.getInt("SELECT effect_timemax FROM users_effects WHERE userid = '" + this.userID + "' AND effect_id = '" + effectId + "' AND effect_activated = '1' LIMIT 1") > 0)
                {
                    return;
                }
                client.AddParamWithValue("userid", this.userID);
                // This delete is not limited to effectId: it removes one row of any of the user's
                // effects whose time left is 0.
                client.runQuery("DELETE FROM users_effects WHERE userid = @userid AND effect_timeleft = '0' LIMIT 1");
                client.runQuery("UPDATE users_effects SET effect_activated = '1' WHERE userid = '" + this.userID + "' AND effect_id = " + effectId + " LIMIT 1");
                // The reply "GN" carries the effect id and the effect_timemax read back from the
                // row just marked active.
                this.sendData("GN" + Encoding.encodeVL64(effectId) + Encoding.encodeVL64(client.getInt("SELECT effect_timemax FROM users_effects WHERE userid = '" + this.userID + "' AND effect_id = '" + effectId + "' AND effect_activated = '1' LIMIT 1")));
            }
        }
        /// <summary>
        /// Sends the saved moodlight settings to the owner or a user with rights; if getSettings
        /// gives null, no reply is sent.
        /// </summary>
        internal void ProcessPacketEU()
        {
            if (this._isOwner || this._hasRights)
            {
                string settingsset = Managers.roomManager.moodlight.getSettings(this._roomID);
                if (settingsset != null)
                {
                    this.sendData("Em" + settingsset);
                }
            }
        }
        /// <summary>
        /// Lists the events of a category under "Eq", echoing the category id; an unknown category
        /// gets no reply.
        /// </summary>
        internal void ProcessPacketListEvents()
        {
            int categoryid = Encoding.decodeVL64(this.currentPacket.Substring(2));
            if (Managers.eventManager.categoryOK(categoryid))
            {
                this.sendData("Eq" + Encoding.encodeVL64(categoryid) + Managers.eventManager.getEvents(categoryid));
            }
        }
        internal void ProcessPacketEv()
        {
            this._activateBuy = true;
            this.Handler.ProcessPacket("Ad" + this.currentPacket.Substring(2) + "@@H");
        }
        /// <summary>
        /// Saves and turns on moodlight settings for the owner or a user with rights. The layout is
        /// one VL64 character for the emission mode at 2, one for the brightness mode at 3, a
        /// two-character B64 length at 4-5, the colour, then the brightness as VL64.
        /// </summary>
        internal void ProcessPacketEV()
        {
            if (this._isOwner || this._hasRights)
            {
                int colorEmissionMode = Encoding.decodeVL64(this.currentPacket.Substring(2, 1));
                int brightnessMode = Encoding.decodeVL64(this.currentPacket.Substring(3, 1));
                int length = Encoding.decodeB64(this.currentPacket.Substring(4, 2));
                string color = this.currentPacket.Substring(6, length);
                int realBrightness = Encoding.decodeVL64(this.currentPacket.Substring(length + 6));
                // Brightness is clamped to 0x55..0xff (85..255): 40 becomes 85 and 300 becomes
                // 255.
                if (realBrightness > 0xff)
                {
                    realBrightness = 0xff;
                }
                if (realBrightness < 0x55)
                {
                    realBrightness = 0x55;
                }
                // Modes must be 1-3 and 1-2 and the colour must be one of the seven listed values;
                // anything else is dropped without a reply.
                if (((colorEmissionMode >= 1) && (colorEmissionMode <= 3)) && ((brightnessMode <= 2) && (brightnessMode >= 1)))
                {
                    if (((((color == "#000000") || (color == "#82F349")) || ((color == "#F2F851") || (color == "#EA4532"))) || (((color == "#E759DE") || (color == "#0053F7")) || (color == "#74F5F5"))))
                    {
                        Managers.roomManager.moodlight.setSettings(this._roomID, true, colorEmissionMode, brightnessMode, color, realBrightness, this.Room);
                    }
                }
            }
        }
        /// <summary>
        /// Turns the moodlight off by passing false with zero modes, null colour and zero
        /// brightness.
        /// </summary>
        internal void ProcessPacketEW()
        {
            if (this._isOwner || this._hasRights)
            {
                Managers.roomManager.moodlight.setSettings(this._roomID, false, 0, 0, null, 0, this.Room);
            }
        }
        /// <summary>
        /// Tells the client whether it may host an event: "EoH" in a public room, outside any room
        /// or when already hosting, otherwise "EoI". Ownership is not checked here, but
        /// ProcessPacketEZ checks it.
        /// </summary>
        internal void ProcessPacketEY()
        {
            if ((this._inPublicroom || (this.roomUser == null)) || this._hostsEvent)
            {
                this.sendData("EoH");
            }
            else
            {
                this.sendData("EoI");
            }
        }
        /// <summary>
        /// Creates an event for the current room: only a room owner who is not hosting yet, in a
        /// private room, can do so. Parsing matches ProcessPacketEditEvent.
        /// </summary>
        internal void ProcessPacketEZ()
        {
            if (((!this._isOwner || this._hostsEvent) || (this._inPublicroom || (this.roomUser == null))))
            {
                return;
            }
            int categoryid = Encoding.decodeVL64(this.currentPacket.Substring(2));
            if (Managers.eventManager.categoryOK(categoryid))
            {
                int categoryLength = Encoding.encodeVL64(categoryid).Length;
                int length = Encoding.decodeB64(this.currentPacket.Substring(categoryLength + 2, 2));
                string name = this.currentPacket.Substring(categoryLength + 4, length);
                string description = this.currentPacket.Substring((categoryLength + length) + 6);
                // _hostsEvent is set before createEvent. ProcessPacketEndEvent and
                // ProcessPacketEditEvent need it, and ProcessPacketEY reads it to refuse a second
                // event.
                this._hostsEvent = true;
                Managers.eventManager.createEvent(categoryid, this.userID, this._roomID, name, description);
                this.Room.sendData("Er" + Managers.eventManager.getEvent(this._roomID));
            }
        }
        /// <summary>
        /// Logs in by ticket. The ticket is read from the fifth character to the end and must match
        /// both ticket_sso and the last IP stored for the user.
        /// </summary>
        internal void ProcessPacketF_()
        {
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                client.AddParamWithValue("sso", this.currentPacket.Substring(4));
                client.AddParamWithValue("ip", this.IP);
                this.userID = client.getInt("SELECT id FROM users WHERE ticket_sso = @sso AND ipaddress_last = @ip LIMIT 1");
            }
            // userID 0 means no row matched. The client gets a "BK" text and stays logged out.
            if (this.userID == 0)
            {
                this.sendData("BKTu SSO no corresponde a ningun usuario..." + Convert.ToChar(2));
            }
            else
            {
                string banReason = Managers.userManager.getBanReason(this.userID);
                // A non-empty ban reason is sent under "@c" and the connection is closed with
                // Disconnect(1000).
                if (banReason.Length > 0)
                {
                    this.sendData("@c" + banReason);
                    Disconnect(1000);
                }
                else
                {
                    DataRow row;
                    using (DatabaseClient client2 = Eucalypt.dbManager.GetClient())
                    {
                        row = client2.getRow("SELECT name,figure,sex,mission,rank,guide,dailyrespect,respect_left,totalpoints FROM users WHERE id = '" + this.userID + "'");
                    }
                    // Columns are read by position, so the indexes follow the order of the SELECT
                    // list; reordering that list shifts every field.
                    this._Username = Convert.ToString(row[0]);
                    this._Figure = Convert.ToString(row[1]);
                    this._Sex = Convert.ToChar(row[2]);
                    this._Mission = Convert.ToString(row[3]);
                    this._Rank = Convert.ToByte(row[4]);
                    // The raw guide value is kept because it is also sent to the client under
                    // "Fi"; only 1 makes _isGuide true.
                    int guideFlag = Convert.ToInt16(row[5]);
                    this._isGuide = guideFlag == 1;
                    string lastRespectDay = Convert.ToString(row[6]);
                    this.Respect = Convert.ToInt16(row[7]);
                    this._TotalGamePoints = Convert.ToString(row[8]);
                    // dailyrespect holds the text of the last reset day, compared with today's
                    // date as text. On a new day the stored and in-memory respect both become 3.
                    string today = DateTime.Today.ToString();
                    if (lastRespectDay != today)
                    {
                        using (DatabaseClient client3 = Eucalypt.dbManager.GetClient())
                        {
                            client3.runQuery("UPDATE users SET dailyrespect = '" + today + "', respect_left = 3 WHERE id = " + this.userID);
                        }
                        this.Respect = 3;
                    }
                    Holo.Source.Managers.User.FuserightManager.GenerateFuseList(this.userID, ref this._fuserights);
                    // The login reply is batched into one send, each message ended by char 1: fuse
                    // rights, guide flag and fixed messages, plus the welcome text when Config
                    // enables it.
                    StringBuilder builder = new StringBuilder();
                    builder.Append("@B" + Managers.rankManager.fuseRights(this._Rank, this._fuserights) + Convert.ToChar(1));
                    builder.Append("Fi" + Encoding.encodeVL64(guideFlag) + Convert.ToChar(1));
                    builder.Append("FdH" + Convert.ToChar(1));
                    builder.Append("DbIH" + Convert.ToChar(1));
                    builder.Append("@C" + Convert.ToChar(1));
                    builder.Append("GGH" + Convert.ToChar(2) + Convert.ToChar(1));
                    int centralId = 0;
                    using (DatabaseClient client4 = Eucalypt.dbManager.GetClient())
                    {
                        centralId = client4.getInt("SELECT centralid FROM users WHERE id = '" + this.userID + "'");
                    }
                    // A saved home room is sent as its own "GG" message before the batch, and the
                    // batch still contains the empty "GGH" form.
                    if (centralId != 0)
                    {
                        this.sendData("GG" + Encoding.encodeVL64(centralId) + "\x0001");
                    }
                    if (Config.enableWelcomeMessage)
                    {
                        builder.Append("BK" + Managers.stringManager.getString("welcomemessage_text") + Convert.ToChar(2));
                    }
                    if (Managers.rankManager.containsRight(ref this._fuserights, this._Rank, "fuse_moderator_access", this.userID))
                    {
                        this.sendData("HS");
                    }
                    // Handler.RegisterLoggedInPackets runs before the batch is sent, the user is
                    // added to userManager under userID and ShockwaveID, and _isLoggedIn is set
                    // last; ProcessPacketEe checks it on the other user.
                    this.Handler.RegisterLoggedInPackets();
                    this.sendData(builder.ToString());
                    Managers.userManager.addUser(this.userID, this.ShockwaveID, this);
                    this._isLoggedIn = true;
                }
            }
        }
        /// <summary>
        /// Toggles the current room as the user's home room. If it already is, "GGH" is sent and
        /// centralid is cleared; otherwise "GG" with the room id is sent and stored.
        /// </summary>
        internal void ProcessPacketDa()
        {
            int centralId;
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                centralId = client.getInt("SELECT centralid FROM users WHERE id = '" + this.userID + "'");
            }
            if (centralId == this._roomID)
            {
                this.sendData("GGH\x0001");
                using (DatabaseClient client2 = Eucalypt.dbManager.GetClient())
                {
                    client2.runQuery("UPDATE users SET centralid = 'NULL' WHERE id = '" + this.userID + "'");
                }
            }
            else
            {
                this.sendData("GG" + Encoding.encodeVL64(this._roomID) + "\x0001");
                using (DatabaseClient client3 = Eucalypt.dbManager.GetClient())
                {
                    client3.runQuery("UPDATE users SET centralid = '" + this._roomID + "' WHERE id = '" + this.userID + "'");
                }
            }
        }
        internal void ProcessPacketRecyclerStatus()
        {
            this.sendData("G{IH");
        }
        /// <summary>
        /// Enters a private room. The room id comes from the characters between the two-character
        /// header and the last three; for a packet of length 10 that is positions 2 to 6.
        /// </summary>
        internal void ProcessPacketD_()
        {
            int roomid = Encoding.decodeVL64(this.currentPacket.Substring(2, this.currentPacket.Length - 5));
            this.sendData("Bf");
            this.sendData("@S");
            if ((this.Room != null) && (this.roomUser != null))
            {
                // The user leaves the current room first, so the same user is never left in two
                // rooms.
                this.Room.removeUser(this.roomUser.roomUID, false, "");
            }
            this._roomID = roomid;
            this._inPublicroom = false;
            this._ROOMACCESS_PRIMARY_OK = true;
            this._ROOMACCESS_SECONDARY_OK = true;
            // Both flags were just set and _inPublicroom is false, so this block always runs.
            if (this._ROOMACCESS_SECONDARY_OK && !this._inPublicroom)
            {
                string ccts;
                using (DatabaseClient client = Eucalypt.dbManager.GetClient())
                {
                    ccts = client.getString("SELECT ccts FROM rooms WHERE id = '" + roomid + "'");
                }
                this.sendData("AE" + ccts + Convert.ToChar(2) + Encoding.encodeVL64(roomid));
                this._ROOMACCESS_SECONDARY_OK = true;
                // A room already loaded in roomManager is reused; otherwise a new virtualRoom is
                // built and registered, so later users share it.
                if (Managers.roomManager.containsRoom(this._roomID))
                {
                    this.Room = Managers.roomManager.getRoom(this._roomID);
                }
                else
                {
                    this.Room = new virtualRoom(this._roomID, this._inPublicroom);
                    Managers.roomManager.addRoom(this._roomID, this.Room);
                }
            }
        }

        /// <summary>
        /// Records a respect pair and echoes "Fx" with the target and the current Respect. Unlike
        /// ProcessPacketEs, it checks no room, updates no counters and leaves Respect unchanged.
        /// </summary>
        internal void processpacketEs()
        {
            int userid = Encoding.decodeVL64(this.currentPacket.Substring(2));
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                client.runQuery("INSERT INTO users_respected (userid, respectedid) VALUES ('" + this.userID + "', '" + userid + "')");
            }
            this.sendData("Fx" + Encoding.encodeVL64(userid) + Encoding.encodeVL64(this.Respect));
        }

        internal void ProcessPacketRecyclerPrizes()
        {
            this.sendData("Gz" + Managers.recyclerManager.rewardString);
        }

        /// <summary>
        /// Recycles five items into a present. The body is the item count then five item ids, all
        /// VL64, with each offset summing the re-encoded widths of the values before it. If every
        /// value took one character, item1 would start at 3 and item2 at 4.
        /// </summary>
        internal void ProcessPacketRecycle()
        {
            int itemCount = Encoding.decodeVL64(this.currentPacket.Substring(2));
            int item1 = Encoding.decodeVL64(this.currentPacket.Substring(2 + Encoding.encodeVL64(itemCount).Length));
            int item2 = Encoding.decodeVL64(this.currentPacket.Substring((2 + Encoding.encodeVL64(item1).Length) + Encoding.encodeVL64(itemCount).Length));
            int item3 = Encoding.decodeVL64(this.currentPacket.Substring(((2 + Encoding.encodeVL64(item1).Length) + Encoding.encodeVL64(item2).Length) + Encoding.encodeVL64(itemCount).Length));
            int item4 = Encoding.decodeVL64(this.currentPacket.Substring(((2 + Encoding.encodeVL64(item1).Length) + Encoding.encodeVL64(item2).Length) + Encoding.encodeVL64(item3).Length + Encoding.encodeVL64(itemCount).Length));
            int item5 = Encoding.decodeVL64(this.currentPacket.Substring(((2 + Encoding.encodeVL64(item1).Length) + Encoding.encodeVL64(item2).Length) + Encoding.encodeVL64(item3).Length + Encoding.encodeVL64(item4).Length + Encoding.encodeVL64(itemCount).Length));
            // Only neighbouring ids are compared here; the COUNT(*) below must also equal 5 for
            // items this user owns.
            if (((((itemCount == 5) && (item1 != item2)) && ((item2 != item3) && (item3 != item4))) && (item4 != item5)))
            {
                using (DatabaseClient client = Eucalypt.dbManager.GetClient())
                {
                    client.AddParamWithValue("userid", this.userID);
                    client.AddParamWithValue("items", string.Join(",", item1, item2, item3, item4, item5));
                    if ((client.getInt("SELECT COUNT(*) FROM furniture WHERE ownerid = @userid AND FIND_IN_SET(id, @items)") == 5) && (client.getInt("SELECT ownerid FROM furniture WHERE id = '" + item1 + "'") == this.userID))
                    {
                        // Each item is handed to owner -1 in turn, and its own ownership is
                        // checked again just before.
                        client.runQuery("UPDATE furniture SET ownerid = '-1' WHERE id = '" + item1 + "' LIMIT 1");
                        if (client.getInt("SELECT ownerid FROM furniture WHERE id = '" + item2 + "'") == this.userID)
                        {
                            client.runQuery("UPDATE furniture SET ownerid = '-1' WHERE id = '" + item2 + "' LIMIT 1");
                            if (client.getInt("SELECT ownerid FROM furniture WHERE id = '" + item3 + "'") == this.userID)
                            {
                                client.runQuery("UPDATE furniture SET ownerid = '-1' WHERE id = '" + item3 + "' LIMIT 1");
                                if (client.getInt("SELECT ownerid FROM furniture WHERE id = '" + item4 + "'") == this.userID)
                                {
                                    client.runQuery("UPDATE furniture SET ownerid = '-1' WHERE id = '" + item4 + "' LIMIT 1");
                                    if (client.getInt("SELECT ownerid FROM furniture WHERE id = '" + item5 + "'") == this.userID)
                                    {
                                        client.runQuery("UPDATE furniture SET ownerid = '-1' WHERE id = '" + item5 + "' LIMIT 1");
                                        // "AC" is sent once all five are taken, then a furniture
                                        // row with tid 1627 is created, dated today in var; its id
                                        // becomes the present.
                                        this.sendData("AC");
                                        client.runQuery("INSERT INTO furniture(tid,ownerid,var) VALUES (1627," + this.userID + ",'" + DateTime.Now.ToString("yyyy-MM-dd") + "')");
                                        int presentId = client.getInt("SELECT LAST_INSERT_ID()");
                                        int chance = 0;
                                        // Random.Next(1, 0x2710) gives 1 to 9999. The thresholds
                                        // are checked from highest down and the first match wins:
                                        // above 9500 gives 200, above 9150 gives 2000, above 7500
                                        // gives 40, above 5500 gives 5, and otherwise chance stays
                                        // 0. Example: 9200 gives 2000 and 3000 gives 0.
                                        int roll = new Random().Next(1, 0x2710);
                                        if ((roll > 0x251c) && (chance == 0))
                                        {
                                            chance = 200;
                                        }
                                        if ((roll > 0x23be) && (chance == 0))
                                        {
                                            chance = 0x7d0;
                                        }
                                        if ((roll > 0x1d4c) && (chance == 0))
                                        {
                                            chance = 40;
                                        }
                                        if ((roll > 0x157c) && (chance == 0))
                                        {
                                            chance = 5;
                                        }
                                        // One reward type is picked at random among
                                        // system_recycler rows with that chance value. It is
                                        // inserted for the user with room -1, and
                                        // furniture_presents links it to the present before the
                                        // hand is refreshed.
                                        int rewardTemplateId = client.getInt("SELECT rclr_reward FROM system_recycler WHERE chance = '" + chance + "' ORDER BY RAND() LIMIT 1");
                                        client.runQuery("INSERT INTO furniture(tid,roomid,ownerid) VALUES (" + rewardTemplateId + ",'-1','" + this.userID + "')");
                                        int rewardItemId = client.getInt("SELECT LAST_INSERT_ID()");
                                        client.runQuery("INSERT INTO furniture_presents(id,itemid) VALUES ('" + presentId + "','" + rewardItemId + "')");
                                        this.refreshHand("last");
                                        this.sendData("G{HH");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the icon of a room whose owner name equals this user's name; for anyone else it
        /// returns before changing anything.
        /// </summary>
        internal void ProcessPacketFB()
        {
            int roomId = Encoding.decodeVL64(this.currentPacket.Substring(2));
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                if (this._Username != client.getString("SELECT owner FROM rooms WHERE id = '" + roomId + "'"))
                {
                    return;
                }
            }
            // The icon is the rest of the packet after the header and the VL64 room id.
            int length = 2 + Encoding.encodeVL64(roomId).Length;
            string icon = this.currentPacket.Substring(length);
            using (DatabaseClient client2 = Eucalypt.dbManager.GetClient())
            {
                client2.AddParamWithValue("icon", icon);
                client2.runQuery("UPDATE rooms SET room_icon = @icon WHERE id = '" + roomId + "'");
                DataRow row = client2.getRow("SELECT name,description,owner,superusers,visitors_now,visitors_max,tag1,tag2,room_icon FROM rooms WHERE id = '" + roomId + "'");
                string mytag = Convert.ToString(row["tag1"]);
                string tag2 = Convert.ToString(row["tag2"]);
                StringBuilder builder = new StringBuilder("");
                // Tags are coded as "H" for none, "I" plus one tag for one, and "J" plus both for
                // two, each tag ended by char 2.
                if ((mytag == "") && (tag2 == ""))
                {
                    builder.Append("H");
                }
                else if ((mytag == "") || (tag2 == ""))
                {
                    if (mytag == "")
                    {
                        builder.Append("I" + tag2 + Convert.ToChar(2));
                    }
                    else
                    {
                        builder.Append("I" + mytag + Convert.ToChar(2));
                    }
                }
                else if (((mytag != "") && (tag2 != "")))
                {
                    builder.Append("J" + mytag + Convert.ToChar(2) + tag2 + Convert.ToChar(2));
                }
                this.sendData("GI" + Encoding.encodeVL64(roomId) + "H");
                virtualRoom room = Managers.roomManager.getRoom(roomId);
                // Only a loaded room gets the "GH" and "GFH" updates; if getRoom returns null,
                // both sends are skipped and only this user gets "GI".
                room?.sendData("GH" + Encoding.encodeVL64(roomId));
                object[] roomParts = new object[] { "GFH", Encoding.encodeVL64(roomId), "H", Convert.ToString(row["name"]), Convert.ToChar(2), Convert.ToString(row["owner"]), Convert.ToChar(2), Encoding.encodeVL64(Convert.ToInt16(row["superusers"])), Encoding.encodeVL64(Convert.ToInt16(row["visitors_now"])), Encoding.encodeVL64(Convert.ToInt16(row["visitors_max"])), Convert.ToString(row["description"]), Convert.ToChar(2), "HHHH", Convert.ToChar(2), builder, Convert.ToString(row["room_icon"]) };
                room?.sendData(string.Concat(roomParts));
            }
        }

        /// <summary>
        /// Reports whether the user may create another room: VL64 0 when below the configured
        /// maximum and 1 otherwise, followed by the maximum. With a limit of 10 and 10 rooms owned,
        /// the reply is 1 then 10.
        /// </summary>
        internal void ProcessPacketFC()
        {
            int maxRooms;
            int roomCount;
            StringBuilder builder = new StringBuilder();
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                maxRooms = client.getInt("SELECT sval FROM system_config WHERE skey = 'navigator_createroom_maxrooms'");
                client.AddParamWithValue("owner", this._Username);
                roomCount = client.getInt("SELECT count(id) FROM rooms WHERE owner = @owner");
            }
            if (roomCount < maxRooms)
            {
                builder.Append(Encoding.encodeVL64(0));
            }
            else
            {
                builder.Append(Encoding.encodeVL64(1));
            }
            builder.Append(Encoding.encodeVL64(maxRooms));
            this.sendData("H@" + builder);
        }

        /// <summary>
        /// Enters a room by id. The room counts as public when the first character after the header
        /// is "I". The model and fixed messages are sent, and "CW" is run through Handler before
        /// the user leaves the old room.
        /// </summary>
        internal void ProcessPacketFD()
        {
            Out.WriteLine(Convert.ToString(this.currentPacket.Length));
            int roomid = Encoding.decodeVL64(this.currentPacket.Substring(2));
            bool publicroom = this.currentPacket.Substring(2, 1) == "I";
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                string model = client.getString("SELECT model FROM rooms WHERE id = '" + roomid + "'");
                this.sendData("GE" + model);
                this.sendData("@S");
                this.sendData("Bf - RalviVik V4!");
                this.sendData("Du");
                this.Handler.ProcessPacket("CW");
            }
            if ((this.Room != null) && (this.roomUser != null))
            {
                this.Room.removeUser(this.roomUser.roomUID, false, "");
            }
            this._roomID = roomid;
            this._inPublicroom = publicroom;
            this._ROOMACCESS_PRIMARY_OK = true;
            // For a non-public room this method sets no secondary access and leaves Room
            // unchanged.
            if (this._inPublicroom)
            {
                string ccts;
                using (DatabaseClient client2 = Eucalypt.dbManager.GetClient())
                {
                    ccts = client2.getString("SELECT ccts FROM rooms WHERE id = '" + roomid + "'");
                }
                this.sendData("AE" + ccts + Convert.ToChar(2) + Encoding.encodeVL64(roomid));
                this._ROOMACCESS_SECONDARY_OK = true;
                if (Managers.roomManager.containsRoom(this._roomID))
                {
                    this.Room = Managers.roomManager.getRoom(this._roomID);
                }
                else
                {
                    this.Room = new virtualRoom(this._roomID, this._inPublicroom);
                    Managers.roomManager.addRoom(this._roomID, this.Room);
                }
            }
        }

        /// <summary>
        /// Places the user in the prepared room, only once access is granted, a Room is set and the
        /// user is not already placed.
        /// </summary>
        internal void ProcessPacketFF()
        {
            if ((this._ROOMACCESS_SECONDARY_OK && (this.Room != null)) && (this.roomUser == null))
            {
                this.Room.addUser(this);
                this.statusManager.dropCarrydItem();
                // These lines read roomUser.roomUID, so they depend on addUser having set
                // roomUser.
                this.Room.refreshActions(this.roomUser.roomUID);
                this.Room.sendData("@b" + this.Room.dynamicStatuses);
                if (this.Room.hasSpecialCasts("cam1"))
                {
                    this.sendData("AGcam1 targetcamera " + this.roomUser.roomUID);
                }
            }
        }

        // Buying: page id and item id (VL64), a string and a flag. The credits come off and the item goes into the hand;
        // too few credits, or no such item on the page: AD.
        internal void ProcessPacketAd()
        {
            int pageId = Encoding.decodeVL64(this.currentPacket.Substring(2));
            int itemId = Encoding.decodeVL64(this.currentPacket.Substring(2 + Encoding.encodeVL64(pageId).Length));
            using (DatabaseClient client = Eucalypt.dbManager.GetClient())
            {
                client.AddParamWithValue("page", pageId);
                client.AddParamWithValue("item", itemId);
                client.AddParamWithValue("userid", this.userID);
                // The item must belong to the given page; a missing row or too few credits gives
                // "AD" and charges nothing.
                DataRow row = client.getRow("SELECT tid,price FROM catalogue_items WHERE id = @item AND page_id = @page");
                int credits = client.getInt("SELECT credits FROM users WHERE id = @userid");
                if ((row == null) || (credits < Convert.ToInt32(row["price"])))
                {
                    this.sendData("AD");
                    return;
                }
                // The parameters stay on the same client, so the update, insert and balance query
                // all reuse @userid, @tid and @price. Only the two ids are read from the packet.
                client.AddParamWithValue("tid", row["tid"]);
                client.AddParamWithValue("price", row["price"]);
                client.runQuery("UPDATE users SET credits = credits - @price WHERE id = @userid");
                client.runQuery("INSERT INTO furniture(tid,ownerid) VALUES (@tid,@userid)");
                // "@F" carries the balance read back after the charge; the hand refresh runs after
                // the client is disposed.
                this.sendData("@F" + client.getInt("SELECT credits FROM users WHERE id = @userid"));
            }
            this.refreshHand("last");
        }
    }
}
