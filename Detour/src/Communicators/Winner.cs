/*
 * Host-to-client message that announces the winning truck, as a gamer tag followed by a truck id.
 * A receiver ignores it if a winner is already set or the game is under 5 seconds old. Otherwise
 * it records the winner, calculates final stats, runs the achievement manager's game-end pass,
 * switches to the ShowingWinner substate and plays win or lose music. It also updates local
 * players' win streaks, and then either shows the win/lose popups or zooms every camera onto the
 * winning truck.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.NetFacade;
using Detour.Screens;
using Detour.GamePlay;
using Detour.Achievements;
using Detour.Properties;


namespace Detour.Communicators
{
    /// <summary>
    /// Server --> Client
    /// Broadcast that this vehicle did the winning, now we should respond accordinly based 
    /// on whether it was us or not
    /// </summary>
    public class Winner : Communicator
    {

        public override String ToString()
        {
            return "Winner:Communicator";
        }

        public static ushort Id
        {
            get
            {
                const ushort CommId = 4;
                return CommId;
            }
        }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        #region Implementations
        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new NotSupportedException();
        }
        public override void ProcessTellHostImpl()
        {
            throw new NotSupportedException();
        }
        public override void BroadcastImpl(Player p, params object[] args)
        {
            // args[0] must be the gamer tag string and args[1] the truck id, in the order
            // ReceiveImpl reads them.
            ThePacketWriter.Write((string)args[0]);
            ThePacketWriter.Write((int)args[1]);
        }

        public override void ReceiveImpl(IGamer n)
        {
            String GamerTag = ThePacketReader.ReadString();
            // The truck id is stored before the early-exit check, so it changes even when the
            // announcement is ignored.
            DetourBase.Gm.WinningTruckId = ThePacketReader.ReadInt32();

            /// under 5 seconds, nobody wins
            if (DetourBase.Gm.HasWinner || Detour.TotalSecondsSinceGameStart < 5.0f)
            {
                return;
            }

            DetourBase.Gm.WinnerGamertag = GamerTag;
            // Final stats are computed before the achievement manager's game-end pass. Both run
            // before the streak counters below are updated.
            DetourBase.Gm.WonTimer = 3.0f;
            CalcFinalStats();
            DetourBase.AMgr.GameEnded();

            GameWrapperClient.Singelton.SubState = GameWrapper.GamesSubStateType.ShowingWinner;
            AIRules.AIRule.LogAIStatusMessage(null, "Winner is " + DetourBase.Gm.WinnerGamertag);

            bool IsLocalWinner = false;
            Player Winner = DetourBase.Gm.FindPlayerByGamerTag(DetourBase.Gm.WinnerGamertag);
            if (Winner != null)
            {
                DetourBase.Gm.PlayGlobalSfx("action_truckwin");

                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    Player p = DetourBase.Gm.Players[i];
                    // Win music plays only for a local human whose position matches the winner.
                    // Survival modes use their own music.
                    if (p.IsLocal && !p.IsAI)
                    {
                        if (p.VirtualPosition == Winner.VirtualPosition)
                        {
                            IsLocalWinner = true;
                            if (DetourBase.Gm.GameType == Detour.GameTypeType.SurvivalEndless || DetourBase.Gm.GameType == Detour.GameTypeType.SurvivalCompete)
                            {
                                DetourBase.Gm.PlayMusic("survival_win");
                            }
                            else
                            {
                                DetourBase.Gm.PlayMusic("win");                                
                            }

                        }
                    }


                    if (Achievements.AchievementMgr.Enabled)
                    {
                        // Streaks are tracked only when achievements are enabled, for local
                        // players in four-human free-for-all games.
                        if (p.IsLocal && DetourBase.AMgr.IsFourHumanPlayers && DetourBase.Gm.IsFreeForAll)
                        {
                            if (p.VirtualPosition == Winner.VirtualPosition)
                            {
                                p.GamesWonInARow++;
                                // The team-size test uses the local gamer, not the loop player. A
                                // 2-player team also advances the conglomerate or merger streak
                                // matching the current mode.
                                if (DetourBase.Gm.TeamSize(DetourBase.Gm.ALocalGamer) == 2 && DetourBase.AMgr.IsFourHumanPlayers)
                                {
                                    if (DetourBase.Gm.IsConglomerate)
                                    {
                                        p.TwoVTwoConglomerateGamesWonInARow++;
                                    }

                                    if (DetourBase.Gm.IsMerge)
                                    {
                                        p.TwoVTwoMergerGamesWonInARow++;
                                    }
                                }

                                p.StoreGamerPrefs();
                                // The achievement is granted directly when the streak reaches
                                // exactly 5. For example, a streak of 4 plus this win gives 5 and
                                // grants it, while a sixth straight win does not grant it again.
                                if (p.GamesWonInARow == 5)
                                {
                                    DetourBase.AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_24");
                                }
                            }
                            else
                            {
                                // Any loss resets all three streak counters and saves them.
                                p.GamesWonInARow = 0;
                                p.TwoVTwoConglomerateGamesWonInARow = 0;
                                p.TwoVTwoMergerGamesWonInARow = 0;

                                p.StoreGamerPrefs();
                            }
                        }
                    }
                }
                
            }

            if (!IsLocalWinner)
            {
                DetourBase.Gm.PlayMusic("lose");
            }

            // A real winner, or any turret-defense game, shows the popups for local humans and
            // stops here. The camera zoom below runs only when the tag equals Resources.no_winner
            // outside turret defense.
            if (DetourBase.Gm.WinnerGamertag != Resources.no_winner || DetourBase.Gm.IsTurretDefense)
            {
                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    Player p = DetourBase.Gm.Players[i];
                    if (p.IsLocal && !p.IsAI)
                    {
                        p.ShowWinLosePopup = true;
                        p.ShowPostGameStats = true;
                    }
                }
                return;
            }

            Player WinnerPlayer = DetourBase.Gm.FindPlayerByGamerTag(DetourBase.Gm.WinnerGamertag);
            if (WinnerPlayer != null)
            {
                // If the winning truck is no longer live, it is looked up among the player's
                // defunct trucks.
                Truck TheWinner = WinnerPlayer.FindTruckById(DetourBase.Gm.WinningTruckId);

                if (TheWinner == null)
                {
                    TheWinner = WinnerPlayer.FindDefunctTruckById(DetourBase.Gm.WinningTruckId);
                }

                if (TheWinner != null)
                {
                    for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                    {
                        Player p = DetourBase.Gm.Players[i];
                        
                        // Every player's camera moves from its current look-at point to the truck
                        // over 1.5, keeping the same view distance.
                        p.StartViewPointZoom(p.LookAtPoint, TheWinner.LocationWorld, p.ViewDistance, p.ViewDistance, 1.5f);
                    }

                    return;
                }
                else
                {
                    throw (new Exception("ERROR - Winning truck announced but not found?"));
                }
            }
        }

        public void CalcFinalStats()
        {
            // Every player calculates final stats, AI players included.
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                p.CalcFinalStats();
            }
        }
        #endregion
    }
}
