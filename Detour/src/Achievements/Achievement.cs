/*
 * Base class for game achievements. A subclass calls AddMeIf at game start to put itself on the
 * manager's active list, and later calls AchievedIf when its stat condition holds. AchievedIf
 * reports the award to the manager once per game and can also unlock a truck theme. Invariant
 * gates registration, awards and progress reports, and by default it requires the manager to be
 * enabled and the game to have no AI players. Stored values and truck unlocks are passed straight
 * to the manager.
 */
using System;
using System.Linq;
using Detour.GamePlay;
using Microsoft.Xna.Framework;

namespace Detour.Achievements
{
    public class Achievement : DetourBase
    {
        /// <summary>
        /// Subclasses assign this in their constructors, for example "NEW_ACHIEVEMENT_1_0".
        /// </summary>
        public string Id;

        public PostGameStats Stats
        {
            get
            {
                // Every stat check reads the post-game stats of Gm.ALocalGamer.
                return Gm.ALocalGamer.Stats;
            }
        }

        public bool alreadyAchieved = false;

        public void AddMeIf()
        {
            // Clearing the flag here lets the achievement be awarded again in a new game. The
            // Contains check stops repeated calls from adding this instance to the list twice.
            alreadyAchieved = false;
            if ((Invariant()) && !AMgr.ActiveAchievements.Contains(this))
                AMgr.ActiveAchievements.Add(this);
        }

        public bool IWon
        {
            get
            {
                // The winner is found by comparing gamertag strings.
                return (Gm.WinnerGamertag == Gm.ALocalGamer.GamerTag);
            }
        }

        public bool MustWin = false;
        public void AchievedIf()
        {
            // alreadyAchieved stops a second award in the same game until AddMeIf clears it again.
            if ((Invariant()) && !alreadyAchieved)
            {
                // When MustWin is false, the award is given whether or not the local gamer won.
                if ((!MustWin) || (IWon))
                {
                    alreadyAchieved = true;
                    AMgr.AchievementAchieved(this);
                    UnlockTruckIf();
                }
            }
        }

        /// <summary>
        /// Default means no theme is unlocked. Any other value is unlocked together with the award.
        /// </summary>
        public Player.PlayerThemeType TruckThemeIfWin = Player.PlayerThemeType.Default;

        public bool IsFourHumansPlayers
        {
            get
            {
                // When TestFlag is set, this check and the other two player checks below all
                // return true.
                if (AchievementMgr.TestFlag)
                    return true;
                return (Gm.HumanCount == 4);
            }
        }

        public bool IsNoAIPlayers
        {
            get
            {
                if (AchievementMgr.TestFlag)
                    return true;
                return (Gm.AICount == 0);
            }
        }

        public bool IsMultiplayer
        {
            get
            {
                if (AchievementMgr.TestFlag)
                    return true;
                return (Gm.IsMultiplayer);
            }
        }


        public void AchievementProgressedIf(int percent)
        {
            // alreadyAchieved is not checked here, so progress can be reported any number of
            // times.
            if (Invariant())            
                AMgr.AchievementProgressed(this, percent);            
        }

        // called when a game is started
        public virtual void GameStarted()
        {            
        }

        // called every update when the game is running
        public virtual void Update(bool idle)
        {
        }

        // called every frame when the game is running
        public virtual void Draw(bool idle)
        {
        }

        // called when a player is added or removed
        public virtual void PlayersChanged(bool idle)
        {
        }

        // called when a game is stopped
        public virtual void GameEnded()
        {
        }

        // if the following invariant is satisfied the achievement is valid.
        public virtual bool Invariant()
        {
            // If AI players are present, the achievement is blocked unless TestFlag is set.
            return (AchievementMgr.Enabled && IsNoAIPlayers);
        }

        /// <summary>
        /// This check leaves out the no-AI condition, so an override can call it in place of the
        /// default Invariant.
        /// </summary>
        public bool InvariantAllowAI()
        {
            return (AchievementMgr.Enabled);
        }

        // the following exposes the achievement manager values
        public void SetValue(String key, int v)
        {
            AMgr.SetValue(key, v);
        }

        public int GetValue(String key, int def)
        {
            return AMgr.GetValue(key, def);
        }

        public void SetValue(String key, String v)
        {
            AMgr.SetValue(key, v);
        }

        public string GetValue(String key, String def)
        {
            return AMgr.GetValue(key, def);
        }

        public bool NeedsRemovalFromActiveList = false;

        public void FlushDictionary()
        {
            AMgr.FlushDictionary();
        }

        public void UnlockTruckIf()
        {
            // For example, a subclass that sets Valentine unlocks that theme as soon as AchievedIf
            // awards it.
            if (TruckThemeIfWin != Player.PlayerThemeType.Default)
            {
                UnlockTruck(TruckThemeIfWin);
            }
        }

        public void UnlockTruck(Player.PlayerThemeType theme)
        {
            AMgr.UnlockTruck(theme);
        }
    }
} // end namespace Detour.Achievements
