using System;
using Detour.NetFacade;
using Detour.GamePlay;
using GameTypeType = Detour.Detour.GameTypeType;

namespace Detour.Communicators
{
    /// <summary>
    /// Host has counted a truck win. This communicator updates 
    /// a stats field on each player. This is informational.
    /// </summary>
    public class TruckWinCount : Communicator
    {
        public override string ToString()
        {
            return "TruckWinCount:Communicator";
        }

        /// <summary>
        /// Numeric identifier must be unique.
        /// </summary>
        public static ushort Id
        {
            get { return 35; }
        }

        /// <summary>
        /// An integer value that will go into the first part
        /// of a data packet to be sent to the Host.
        /// </summary>
        /// <returns></returns>
        public override ushort GetClientToServerId()
        {
            return Id;
        }

        /// <summary>
        /// Host
        /// </summary>
        /// <param name="p"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public override bool ValidateTellHost(Player p, params object[] args)
        {
            throw new Exception("Win Count is a host only event.");
        }

        /// <summary>
        /// Host
        /// </summary>
        /// <param name="p"></param>
        /// <param name="args"></param>
        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new Exception("Win Count is a host only event.");
        }

        /// <summary>
        /// Host
        /// </summary>
        public override void ProcessTellHostImpl()
        {
            throw new Exception("Win Count is a host only event.");
        }

        /// <summary>
        /// Host initiated broadcast.
        /// </summary>
        /// <param name="p"></param>
        public override void BroadcastImpl(Player p, params object[] args)
        {
           
            // args[0] must be a boxed Int32 truck reference; any other type throws before the try
            // block.
            Int32 truckReference = (Int32) args[0];

            try
            {
                // Only the host writes a body; on other machines the packet stays empty.
                if (Gm.TheNetworkSession.IsHost)
                {
                    WriteGamerTag(p);
                    ThePacketWriter.Write(p.Stats.TruckWinCount);
                    ThePacketWriter.Write(truckReference);
                }
            }
            catch (System.Exception)
            {
                // A failed write is only logged; the broadcast is not retried.
                Gm.LogMessage("TruckWinCount broadcast failed");
            }

        }


        /// <summary>
        /// ReceiveImpl ignores the sender.
        /// </summary>
        /// <param name="n"></param>
        public override void ReceiveImpl(IGamer n)
        {
            string gamerTag = ThePacketReader.ReadString();
            int winCount = ThePacketReader.ReadInt32();
            int truckReference = ThePacketReader.ReadInt32();
            Truck truckRef = null;

            // The truck may already be gone on this machine; achievements that need it are then
            // skipped.
            Vehicle v = Gm.FindVehicle( truckReference );
            if ( v != null && v is Truck )
            {
                truckRef = (Truck) v;
            }

            Player player = Gm.FindPlayerByGamerTag(gamerTag);
            if ( player == null )
            {
                return;
            }

            // only set win count on player field,
            // as this is a client side test.
            if (!Gm.IsLeaderBox)
            {
                // Outside free-for-all the count is a team score, so every player on the same team gets
                // it.
                if (Gm.GameType != GameTypeType.FreeForAll)
                {
                    for (int i = 0; i < Gm.Players.Count; ++i)
                    {
                        if (player.PlayerTeam == Gm.Players[i].PlayerTeam)
                        {
                            Gm.Players[i].Stats.TruckWinCount =
                                winCount;
                            Gm.Players[i].Stats.Score =
                                winCount;
                        }
                    }
                }
                else
                {
                    player.Stats.TruckWinCount = winCount;
                    player.Stats.Score = winCount;
                }
            }
            // Counted on every machine, including the host, for each received win while the engine
            // is at level 3.
            if (player.Stats.TruckEngineLevel == 3)
            {
                player.Stats.TruckWinsAtMaxSpeed++;
            }

            // Achievements are only checked for a local player in multiplayer with no AI players
            // and a known truck.
            if (Achievements.AchievementMgr.Enabled &&
                AMgr.IsNoAIPlayers &&
                AMgr.IsMultiplayer &&
                player.IsLocal &&
                truckRef != null )
            {
                if ( truckRef.WasMissedInAnEnemyScan )
                {
                    AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_15");
                    AMgr.UnlockTruck(Player.PlayerThemeType.Aquarium);
                }

                if (!truckRef.HasBeenHiddenFromEnemy && 
                    Gm.TeamCount == 2 )
                {
                    AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_18");
                }

                TimeSpan tsp = Detour.Gt.TotalGameTime;

                // Example: win at 125.0 s for a truck launched at 118.0 s gives 7 s, under 10, so
                // the achievement is awarded.
                if (tsp.TotalSeconds -
                    truckRef.LaunchGameTime.TotalGameTime.TotalSeconds < 10)
                {
                    AMgr.AchievementAchieved("NEW_ACHIEVEMENT_2_3");
                }
            }


            // Example: with 5 trucks to win, a count of 4 announces the next-to-last win with the
            // last-win floating text.
            if ( player.Stats.TruckWinCount == Sc.TrucksToWin - 1 )
            {
                Gm.Announce( "sub_win",
                    player.VirtualName,
                    ref Player.PlayerColorValues[(int)player.PositionColor]);
                Gm.AnnounceFloatingText( "sub_win_last",
                    player.VirtualName,
                    ref Player.PlayerColorValues[(int)player.PositionColor]);

            }
            else
            if ( Sc.TrucksToWin == -1 || player.Stats.TruckWinCount < Sc.TrucksToWin)
            {
                Gm.Announce( "sub_win",
                    Detour.SanitizeGamerTag( player.VirtualName ),
                        ref Player.PlayerColorValues[(int)player.PositionColor]);
                Gm.AnnounceFloatingText("sub_win",
                    Detour.SanitizeGamerTag(player.VirtualName),
                    ref Player.PlayerColorValues[(int)player.PositionColor]);
            }
            
            Gm.PlayGlobalSfx("action_truckwin");
        }
    }
}
