/*
 * Holds every achievement object and relays the game's lifecycle (start, player changes, per-frame
 * update and draw, end) to them, records unlocks through the SteamLinkHook user-stats calls, and
 * keeps a string key/value store with integer helpers. GameStarted is called on all achievements,
 * while PlayersChanged, Update, Draw and GameEnded go only to ActiveAchievements, which
 * GameStarted empties first; so GameStarted must run before the other events of each game. Unlocks
 * only set a pending-store flag, and the next Update does the store. Four properties report facts
 * about the current game and can all be forced true with TestFlag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Detour.NetFacade;
using Detour.Achievements;
using System.Xml.Serialization;


namespace Detour.Achievements
{
    public class AchievementMgr : DetourBase
    {
        /// <summary>
        /// Starts true and is set true again by LoadAchievementsStart; nothing in this class sets
        /// it false, so Update consults AchievementsAreLoaded on every call after the load request.
        /// </summary>
        private bool IsWaitingForAchievementsToLoad = true;
        private bool HasSentLoadRequest = false;			
        /// <summary>
        /// Set by both AchievementAchieved overloads and cleared by Update before StoreStats, so
        /// several unlocks within one frame lead to a single store call on the next Update.
        /// </summary>
        public bool AchievementsNeedStorage = false;

        /// <summary>
        /// Backing store for the SetValue and GetValue overloads; integers are kept as their string
        /// form.
        /// </summary>
        public Dictionary<string, string> KeyValuePairs = new Dictionary<string, string>();
        
        public List<Achievement> AllAchievements = new List<Achievement>();
        public List<Achievement> ActiveAchievements = new List<Achievement>();

        public static AchievementMgr AMgrGlobal;
        /// <summary>
        /// Read on every call, not only here: if false during construction AllAchievements stays
        /// empty, and while false each lifecycle and unlock method returns at once.
        /// </summary>
        public static bool Enabled = true;
        /// <summary>
        /// Forces IsFourHumanPlayers, IsNoAIPlayers, IsTwoPlayersOnATeam and IsMultiplayer to
        /// return true whatever the actual game is.
        /// </summary>
        public static bool TestFlag = false;

        /// <summary>
        /// Registers 43 achievement instances once; the list is never rebuilt, so each instance is
        /// reused across games.
        /// </summary>
        public AchievementMgr()
	    {
            if (!Enabled) return;

            AllAchievements.Add(new BuiltToLastAchievement());
            AllAchievements.Add(new SpeedyDeliveryAchievement());
            AllAchievements.Add(new NewtonsSecondAchievement());
            AllAchievements.Add(new TenaciouDefenderAchievement());
            AllAchievements.Add(new IronwallContructionmanAchievement());
            AllAchievements.Add(new TreadLightlyAchievement());
            AllAchievements.Add(new KeepThemDoggiesRollingAchievement());
            AllAchievements.Add(new StealthySemiAchievement());
            AllAchievements.Add(new ShellShockAchievement());
            AllAchievements.Add(new NoFlyZoneAchievement());

            AllAchievements.Add(new OutOfTheBlueAchievement());
            AllAchievements.Add(new ColdClockedAchievement());
            AllAchievements.Add(new RedRightHandAchievement());
            AllAchievements.Add(new TheCoffeeItBurnsAchievement());
            AllAchievements.Add(new UnderTheRadarAchievement());
            AllAchievements.Add(new MysteryMachineAchievement());
            AllAchievements.Add(new BullMarketAchievement());
            AllAchievements.Add(new BearPawAchievement());
            AllAchievements.Add(new ChessmasterAchievement());
            AllAchievements.Add(new JustToysAchievement());
            AllAchievements.Add(new DoesYourMommaDressYouAchievement());
            AllAchievements.Add(new MineMineMineAchievement());
            AllAchievements.Add(new GoingGoingGreenAchievement());
            AllAchievements.Add(new IAmTheLawAchievement());
            AllAchievements.Add(new DetourIstAchievement());
            AllAchievements.Add(new PowerOfFriendshipAchievement());
            AllAchievements.Add(new DoubleTroubleAchievement());
            AllAchievements.Add(new DontStopNowAchievement());
            AllAchievements.Add(new LikeABrickAchievement());
            AllAchievements.Add(new PassTheCaffienePillsAchievement());
            AllAchievements.Add(new YoDawgIHearYouLikeTrucksAchievement());
            AllAchievements.Add(new FirinMaiLazersAchievement());
            AllAchievements.Add(new PacifistAchievement());
            AllAchievements.Add(new Mph88Achievement());
            AllAchievements.Add(new NeverTellMeTheOddsAchievement());
            AllAchievements.Add(new PardonOurDustAndThenEatItAchievement());
            AllAchievements.Add(new HeadToHeadToHeadToHeadAchievement());
            AllAchievements.Add(new KaChingAchievement());
            AllAchievements.Add(new BootstrappedAchievement());
            AllAchievements.Add(new YouPlayPyroAchievement());
            AllAchievements.Add(new PliableAchievement());
            AllAchievements.Add(new RigorousAchievement());
            AllAchievements.Add(new UnyieldingAchievement());

        }

        public void GameStarted()
        {
            if (!Enabled) return;

            // Cleared before the per-achievement GameStarted calls so entries left from the
            // previous game are dropped.
            ActiveAchievements.Clear();
            foreach (Achievement a in AllAchievements)
            {
                a.GameStarted();
            }
        }

        public void PlayersChanged(bool idle)
        {
            if (!Enabled) return;

            foreach (Achievement a in ActiveAchievements)
            {
                a.PlayersChanged(idle);
            }
        }

        public void Update(bool idle)
        {
            if (!Enabled) return;

            // Pending unlocks are stored first, before the load checks, so a store request is not
            // held back by an early return below.
            if (AchievementsNeedStorage)
            {
                AchievementsNeedStorage = false;
                SteamLinkHook.SteamLink_UserStats_StoreStats();
            }
            if (AchievementsLoadHasFailed())
                return;

            // The first Update that gets this far only sends the load request and returns, so
            // achievements get no Update on that frame.
            if (!HasSentLoadRequest)
            {
                HasSentLoadRequest = true;

                LoadAchievementsStart();
                return;
            }
            else
            {
                // AchievementsAreLoaded returns true unconditionally, so from the second call on
                // this gate passes immediately.
                if (IsWaitingForAchievementsToLoad)
                {
                    if (!AchievementsAreLoaded())
                        return;
                }
            }

            // Finished entries are removed before updating; after RemoveAt the index is stepped
            // back so the element that shifted into slot i is checked too. Example: with entries
            // A, B, C where A and B need removal, i=0 removes A, i goes back to -1 and then 0,
            // which now holds B, removes it, and C is kept.
            for (int i = 0; i < ActiveAchievements.Count(); i++)
            {
                if (ActiveAchievements[i].NeedsRemovalFromActiveList)
                {
                    ActiveAchievements.RemoveAt(i);
                    i--;
                }
            }

            // An achievement's Update must not add to or remove from ActiveAchievements, because
            // changing a List during foreach throws InvalidOperationException; removal is done
            // only through the loop above.
            foreach (Achievement a in ActiveAchievements)
            {
                a.Update(idle);
            }
        }

        public void Draw(bool idle)
        {
            if (!Enabled) return;

            foreach (Achievement a in ActiveAchievements)
            {
                a.Draw(idle);
            }
        }

        public void GameEnded()
        {
            if (!Enabled) return;

            foreach (Achievement a in ActiveAchievements)
            {
                a.GameEnded();
            }
        }

        /// <summary>
        /// Both overloads mark the achievement with SteamLinkHook straight away but defer
        /// StoreStats to the next Update through AchievementsNeedStorage.
        /// </summary>
        public void AchievementAchieved( Achievement a)
        {
            if (!Enabled) return;

            SteamLinkHook.SteamLink_UserStats_SetAchievement(a.Id);
            AchievementsNeedStorage = true;
        }

        public void AchievementAchieved(string Id)
        {
            if (!Enabled) return;

            SteamLinkHook.SteamLink_UserStats_SetAchievement(Id);
            AchievementsNeedStorage = true;
        }

        public void AchievementProgressed(Achievement a, int percent)
        {
            if (!Enabled) return;
        }

        public void LoadAchievementsStart()
        {
            if (!Enabled) return;

            IsWaitingForAchievementsToLoad = true;
        }

        public bool AchievementsAreLoaded()
        {
            return true;
        }

        public bool AchievementsLoadHasFailed()
        {
            return false;
        }

        public bool AchievementIsAchieved(string aId)
        {
            return false;
        }

        /// <summary>
        /// Stores the decimal text of v, e.g. 7 becomes "7", which the integer GetValue parses
        /// back.
        /// </summary>
        public void SetValue(string key, int v)
        {
            SetValue(key, v.ToString());
        }

        /// <summary>
        /// Returns def only when the key is absent; a present value is parsed with int.Parse, which
        /// throws FormatException if the key was set through the string overload with non-numeric
        /// text. Example: after SetValue("k", 7), GetValue("k", 0) gives 7 and GetValue("x", 3)
        /// gives 3.
        /// </summary>
        public int GetValue(string key, int def)
        {
            if (KeyValuePairs.ContainsKey(key))
            {
                return int.Parse(KeyValuePairs[key]);
            }
            return def;
        }

        /// <summary>
        /// Replaces any earlier value for the key, so each key holds exactly one string.
        /// </summary>
        public void SetValue(string key, string v)
        {
            if (KeyValuePairs.ContainsKey(key)) KeyValuePairs.Remove(key);
            KeyValuePairs[key] = v;
        }

        public string GetValue(string key, string def)
        {
            if (KeyValuePairs.ContainsKey(key))
            {
                return KeyValuePairs[key];
            }
            return def;
        }

        private void EnsureDictionary()
        {
            if (KeyValuePairs == null)
            {
                DetourBase.Gm.ALocalGamer.LoadGamerPrefsIf();
            }
        }
        /// <summary>
        /// Persistence goes through the local gamer's prefs rather than through KeyValuePairs
        /// directly.
        /// </summary>
        public void FlushDictionary()
        {
            DetourBase.Gm.ALocalGamer.StoreGamerPrefs();
        }
        internal void UnlockTruck(Player.PlayerThemeType theme)
        {
            DetourBase.Gm.ALocalGamer.UnlockTruckTheme(theme);
        }
        
        /// <summary>
        /// Exactly four humans; three or five gives false.
        /// </summary>
        public bool IsFourHumanPlayers
        {
            get
            {
                if (TestFlag) return true;
                return DetourBase.Gm.HumanCount == 4;
            }
        }
        public bool IsNoAIPlayers
        {
            get
            {
                if (TestFlag) return true;
                return DetourBase.Gm.AICount == 0;
            }
        }
        /// <summary>
        /// Counts the team of the local gamer only, so other teams' sizes do not matter.
        /// </summary>
        public bool IsTwoPlayersOnATeam
        {
            get
            {
                if (TestFlag) return true;
                return DetourBase.Gm.TeamSize(DetourBase.Gm.ALocalGamer) == 2;
            }
        }
        public bool IsMultiplayer
        {
            get
            {
                if (TestFlag) return true;
                return DetourBase.Gm.IsMultiplayer;
            }
        }


    }
}
