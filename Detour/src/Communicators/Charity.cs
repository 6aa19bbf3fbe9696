/*
 * Synchronises a charity donation. A client's TellHost sends only its gamer tag. The host looks up
 * that player, deducts CharityCost and broadcasts the new coin total. Every receiver then
 * overwrites that player's coins with the host's value and applies the effects: the stat count,
 * the screen effect, the tutorial trigger, the sound, the announcement and the lifetime donation
 * total.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.NetFacade;
using Detour.Screens;
using Detour.GamePlay;
using Detour.Achievements;

namespace Detour.Communicators
{
    /// <summary>
    /// Server --> Client
    /// to sync a donation to charity
    /// </summary>
    public class Charity : Communicator
    {

        public override String ToString()
        {
            return "Charity:Communicator";
        }

        public static ushort Id
        {
            get
            {
                // The same id is returned by GetClientToServerId, so the tell packet and the
                // broadcast packet share one id.
                const ushort CommId = 17;
                return CommId;
            }
        }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override bool ValidateTellHost(Player p, params object[] args) 
        {
            // The client-side check accepts coins equal to the cost. The host below deducts only
            // when coins are strictly greater than the cost.
            return (p.Coins >= p.BuildCostCalc.CharityCost(p)) ;
        }

        #region Implementations

        public override void TellHostImpl(Player p, params object[] args)
        {
            WriteGamerTag(p);
        }
        public override void ProcessTellHostImpl()
        {
            // The packet holds only the gamer tag, written by TellHostImpl through WriteGamerTag.
            // An unknown tag drops the request without charging anyone.
            String GamerTag = ThePacketReader.ReadString();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(GamerTag);
            if (null == p) return;

            if (p.Coins > p.BuildCostCalc.CharityCost(p))
            {
                p.Coins -= p.BuildCostCalc.CharityCost(p);
                Broadcast(p, new object[] {  });
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            WriteGamerTag(p);
            // The coins are written after the deduction, so receivers get the host's final total.
            ThePacketWriter.Write(p.Coins);
        }

        
        public override void ReceiveImpl(IGamer n)
        {
            String GamerTag = ThePacketReader.ReadString();
            float Coins = ThePacketReader.ReadSingle();

            Player p = DetourBase.Gm.FindPlayerByGamerTag(GamerTag);
            if (null == p) return;

            // Receivers take the host's coin total rather than subtracting the cost themselves, so
            // all machines end with the same balance.
            p.Coins = Coins;
            // The donation is counted in the ProtestorsUsed stat.
            p.Stats.ProtestorsUsed++;

            DetourBase.Sc.CharityOn(GamerTag);
            if (!p.IsAI)
            {
                Tutorial.Script.FireTrigger(Tutorial.Script.TriggerId.PlayerDonatesToCharity);
            }
            DetourBase.Gm.PlayGlobalSfx("action_donate");
            // Only the machine whose receiving gamer is the box leader plays the announcement, so
            // it appears once per box.
            if ((n.Tag as Player).IsBoxLeader)       
            {
                DetourBase.Gm.Announce("announce_charity", p.GamerTagSanitized, ref Player.PlayerColorValues[(int)p.PositionColor]);
            }

            
            if (Achievements.AchievementMgr.Enabled)
            {
                // Lifetime donations grow only for local players, in multiplayer games with no AI
                // players, and the total is saved straight away.
                if (p.IsLocal && DetourBase.AMgr.IsNoAIPlayers && DetourBase.AMgr.IsMultiplayer)
                {
                    p.TotalDonationsForever++;
                    p.StoreGamerPrefs();
                }
            }
        }
        #endregion
    }
}
