/*
 * Relays that a player's truck has lost a challenge. A broadcast writes the sender's gamer tag,
 * the truck id and a lost flag, and every receiver reads them back in that order. The receiver
 * marks the player as lost and flags the truck for removal, with a cloud and an explosion sound.
 * The leader box then counts the remaining players to decide whether to broadcast the Winner
 * communicator. Both host-side tell methods throw, so this message is only ever sent through
 * Broadcast.
 */
using System;
using Detour.NetFacade;
using GameTypeType = Detour.Detour.GameTypeType;

namespace Detour.Communicators
{
    public class ChallengeTruckLost : Communicator
    {
        public override string ToString() { return "ChallengeTruckLost:Communicator"; }

        public static ushort Id { get { return 49; } }
        public override ushort GetClientToServerId() { return Id; }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return true;
        }

        public override void TellHostImpl(Player p, params object[] args) { throw new Exception("ChallengeTruckLost: Server side only."); }
        public override void ProcessTellHostImpl() { throw new Exception("ChallengeTruckLost: Server side only."); }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            // args must be an int truck id followed by a bool, or these casts throw.
            int truckId = (int)args[0];
            bool challengeLost = (bool)args[1];

            WriteGamerTag(p);
            ThePacketWriter.Write(truckId);
            ThePacketWriter.Write(challengeLost);
        }

        public override void ReceiveImpl(IGamer n)
        {
            // The read order must match BroadcastImpl: the gamer tag from WriteGamerTag, then the
            // truck id, then the flag.
            string sender = ThePacketReader.ReadString();
            int truckIdWhoLost = ThePacketReader.ReadInt32();
            bool challengeLost = ThePacketReader.ReadBoolean();
            System.Diagnostics.Debug.Assert(challengeLost, "if !challengeLost missing feature.");

            Player playerMatch = DetourBase.Gm.FindPlayerByGamerTag(sender);
            // For an unknown sender nothing happens at all, not even the sound or the winner
            // check.
            if (playerMatch == null) return;
            GamePlay.Truck t = playerMatch.FindTruckById(truckIdWhoLost);
            // This is set even when the truck is not found, so the player still counts as lost in
            // the survivor tally below.
            playerMatch.isLostChallenge = true;

            if (t != null)
            {
                t.NeedsRemoval = true;
                DetourBase.Sc.PlaceCloud(playerMatch, new Microsoft.Xna.Framework.Vector3( DetourBase.BoardToWorld(t.BoardX), Tile.DefaultSurfaceHeight, DetourBase.BoardToWorld(t.BoardY)));

                if (playerMatch.IsBoxLeader)
                {
                    DetourBase.Gm.Announce("announce_challenge_lost", playerMatch.GamerTagSanitized, ref Player.PlayerColorValues[(int)playerMatch.PositionColor], ref t.LocationWorld);
                }
            }
            DetourBase.Gm.PlayGlobalSfx("action_smallexplode");

            // Extraordinary: "You Lose".
            int survivors = 0;
            // For example, 3 players with 2 lost give survivors 1, which ends SurvivalCompete but
            // not SurvivalEndless.
            foreach (Player p in DetourBase.Gm.Players)
                if (!p.isLostChallenge) ++survivors;
            // Only the leader box broadcasts Winner, so it is sent once, and in SurvivalEndless
            // only after every player has lost.
            if (survivors <= 0 && DetourBase.Gm.IsLeaderBox && DetourBase.Gm.GameType == GameTypeType.SurvivalEndless)
            {
                // There can be no winner now.
                Communicator.Communicators[Winner.Id].Broadcast(playerMatch, sender, truckIdWhoLost);
            }
            else if (survivors <= 1 && DetourBase.Gm.IsLeaderBox && DetourBase.Gm.GameType == GameTypeType.SurvivalCompete)
            {
                Communicator.Communicators[Winner.Id].Broadcast(playerMatch, sender, truckIdWhoLost);
            }
        }
    }
}
