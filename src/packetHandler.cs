/*
 * Keeps a table from two-character packet headers to methods of one virtualUser. Before login only
 * F_ is registered; RegisterLoggedInPackets adds the rest, so any other packet sent before that
 * call finds no handler and is dropped. ProcessPacket stores the whole packet on the user first,
 * so the handler reads its arguments from currentPacket.
 */
namespace Holo.Virtual.Users
{
    using System;
    using System.Collections.Generic;

    // Hands each packet of a player to the handler registered under its first two characters; a header with none is ignored.
    public class packetHandler
    {
        private virtualUser user;
        /// <summary>
        /// Keys are case-sensitive: EU and Eu go to different handlers.
        /// </summary>
        private Dictionary<string, Action> packets = new Dictionary<string, Action>();

        public packetHandler(virtualUser user)
        {
            this.user = user;
            this.packets["F_"] = user.ProcessPacketF_;
        }

        public void ProcessPacket(string packet)
        {
            Action handler;
            this.user.currentPacket = packet;
            // A packet shorter than two characters makes Substring throw; run logs the failure and
            // reads on.
            if (this.packets.TryGetValue(packet.Substring(0, 2), out handler))
            {
                handler();
            }
        }

        /// <summary>
        /// Calling this again only overwrites the same entries. "E\\" is the header E followed by a
        /// backslash.
        /// </summary>
        public void RegisterLoggedInPackets()
        {
            virtualUser user = this.user;
            this.packets["Ed"] = user.ProcessPacketEd;
            this.packets["Ee"] = user.ProcessPacketEe;
            this.packets["Eg"] = user.ProcessPacketEg;
            this.packets["Ej"] = user.ProcessPacketEj;
            this.packets["Ek"] = user.ProcessPacketEk;
            this.packets["E["] = user.ProcessPacketEndEvent;
            this.packets["Er"] = user.ProcessPacketEr;
            this.packets["Es"] = user.ProcessPacketEs;
            this.packets["E\\"] = user.ProcessPacketEditEvent;
            this.packets["Et"] = user.ProcessPacketEt;
            this.packets["Eu"] = user.ProcessPacketEu;
            this.packets["EU"] = user.ProcessPacketEU;
            this.packets["E^"] = user.ProcessPacketListEvents;
            this.packets["Ev"] = user.ProcessPacketEv;
            this.packets["EV"] = user.ProcessPacketEV;
            this.packets["EW"] = user.ProcessPacketEW;
            this.packets["EY"] = user.ProcessPacketEY;
            this.packets["EZ"] = user.ProcessPacketEZ;
            this.packets["Da"] = user.ProcessPacketDa;
            this.packets["F\\"] = user.ProcessPacketRecyclerStatus;
            this.packets["D_"] = user.ProcessPacketD_;
            this.packets["F]"] = user.ProcessPacketRecyclerPrizes;
            this.packets["F^"] = user.ProcessPacketRecycle;
            this.packets["FB"] = user.ProcessPacketFB;
            this.packets["FC"] = user.ProcessPacketFC;
            this.packets["FD"] = user.ProcessPacketFD;
            this.packets["FF"] = user.ProcessPacketFF;
            this.packets["Ad"] = user.ProcessPacketAd;
        }
    }
}
