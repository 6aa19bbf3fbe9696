/*
 * Runs the in-game screen for a session. On entry it lays out the controller prompts and resumes
 * sound. Then, depending on ScreenBase.TheReason, it either announces that the local player is
 * leaving or starts the game. On leave it drops the Steam lobby and reloads the scenario when the
 * game has ended, or pauses sound. Each Update picks the music track, pumps network events for
 * IsBoxLeader gamers, switches the prompts to the postgame layout, and decides the X prompt for
 * bridge, tunnel or nails blueprints. GameStartPreamble is static and always marks Singelton as
 * Playing, whichever instance runs.
 */
using static Detour.Graphics.DetourModel;
using Detour.Screens.Elements;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Detour;
using Detour.Communicators;
using Detour.Tutorial;
using Detour.NetFacade;
using Detour.Sfx;

namespace Detour.Screens
{
    public class GameWrapperClient : GameWrapper
    {
        /// <summary>
        /// Shared instance built with no parent; GameStartPreamble sets SubState on this object,
        /// not on the instance that calls it.
        /// </summary>
        public static GameWrapperClient Singelton = new GameWrapperClient(null);
        public GameWrapperClient(ScreenComponent parent) : base(parent)
        {
            ScreenName = "GameWrapperClient";
        }

        public override void SetupMenuItems()
        {
            // Base setup runs first, then viewports, then the in-game menus; OnEnter rebuilds the
            // menus again after each entry that is not a leave.
            base.SetupMenuItems();
            SetupViewportsForPlayers();
            SetupInGameMenusForPlayers();
        }

        /// <summary>
        /// Screen position of the first row in DrawPlayersTalking; each player index moves its row
        /// down by GamerTalkingVertSpace pixels, so index 2 draws at y = 280 + 2 * 38 = 356.
        /// </summary>
        public Point GamerTalkingLocation = new Point(200, 280);
        public int GamerTalkingVertSpace = 38;

        public override void OnEnter()
        {
            HideTooltip();
            DetourBase.Gm.ForceAllPlayersToWaitForClearControllerButtons();
            SetButtonState(null, global::Detour.Properties.Resources.ingame_b_bulldoze,
                global::Detour.Properties.Resources.editor_x_button_prompt, global::Detour.Properties.Resources.editor_y_button_promp, null, null,
                global::Detour.Properties.Resources.rb_minimap);

            // RIGHT SIDE BUTTON
            Y.ShowBackgroundBar = true;
            // Y sits 256 pixels in from the right edge and RB 25 pixels further left; B and X
            // share the left column at x = 256.
            Y.Position = new Vector2(DetourBase.ScreenWidth - 256, 780);

            // B
            B.ShowBackgroundBar = true;
            B.Position = new Vector2(256, 750);
            B.IconToTheRightOfTheText = false;

            // X
            X.ShowBackgroundBar = true;
            // X starts hidden; Update decides later whether a blueprint or the tutorial postgame
            // shows it.
            X.Visible = false;
            X.Position = new Vector2(256, 790);
            X.IconToTheRightOfTheText = false;

            // RB
            RightBumper.ShowBackgroundBar = true;
            RightBumper.Position = new Vector2(DetourBase.ScreenWidth - 256 - 25, 822);

            // Resumes the effects that OnLeave paused when the screen was left without the game
            // ending.
            UnPauseSounds();

            // Turret defense hides Y, B and RB; X stays under Update's control.
            if (DetourBase.Gm.IsTurretDefense)
            {
                Y.Visible = false;
                B.Visible = false;
                RightBumper.Visible = false;
            }
            // base.OnEnter runs after the prompts are laid out and before the reason checks below.
            base.OnEnter();

            // Leaving: the host broadcasts PlayerLeft to everyone, while a client tells only the
            // host. The early return skips the game-start steps and the menu rebuild.
            if (ScreenBase.TheReason == ReasonType.LeaveGameNow)
            {
                if (DetourBase.Gm.TheNetworkSession.IsHost)
                {
                    Communicator.Communicators[(int)Communicators.PlayerLeft.Id].Broadcast(ThePlayer);
                }
                else
                {
                    // PRIVATE COMMUNICATION to host that WE ARE LEAVING
                    Communicator.Communicators[(int)Communicators.PlayerLeft.Id].TellHost(ThePlayer);
                }
                
                return;
            }


            if (ScreenBase.TheReason == ReasonType.GameStart)
            {
                // StartGame runs only if the game is not already playing, but the preamble runs on
                // every GameStart entry.
                if (!DetourBase.Gm.IsPlaying)
                {
                    DetourBase.Gm.StartGame();
                }
                GameStartPreamble();
            }
            SetupInGameMenusForPlayers();
        }

        /// <summary>
        /// Clears both winner tags, marks Singelton as Playing and prepares each player. The tile
        /// in front of a player's factory, if it is passable roadway, is given to that player and
        /// passed to ProcessRoadChange. Local human players outside single-player-only, segment and
        /// turret-defense maps get this scenario's name and source stored as their last scenario
        /// and saved through StoreGamerPrefs.
        /// </summary>
        private static void GameStartPreamble()
        {
            DetourBase.Gm.WinnerGamertag = null;
            DetourBase.Gm.WinnerGamertagHost = null;
            Singelton.SubState = GamesSubStateType.Playing;

            foreach (Player p in DetourBase.Gm.Players)
            {
                var t = p.FactoryInFrontTile;
                if (t != null && t.IsPassableRoadway())
                {
                    t.Owner = p.PlayerPosition;
                    DetourBase.Sc.ProcessRoadChange(p, t.BoardX, t.BoardY);
                }

                if (!p.IsAI && p.IsLocal && !DetourBase.Sc.SingleplayerOnly && !DetourBase.Sc.IsSegmentMode && !DetourBase.Sc.IsTurretDefenseMap)
                {
                    p.LastScenarioLocation = DetourBase.Sc.SourceLocation;
                    p.LastScenarioName = DetourBase.Sc.Name;
                    p.StoreGamerPrefs();
                }
            }
        }

        /// <summary>
        /// Only local non-AI players get their in-game GUI items set up; remote and AI players are
        /// skipped.
        /// </summary>
        public override void SetupInGameMenusForPlayers()
        {
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                if (!p.IsAI && p.IsLocal)
                    p.SetupInGameGuiItems(false);
            }
        }

        /// <summary>
        /// Two separate reason lists apply. The lobby is left on GameOver, LeaveGameNow, KillGame
        /// or AbortGame, while the scenario is reloaded on AbortGame, LeaveGameNow, GameOver,
        /// KickedOut or SessionAbandoned. Any other reason, KillGame included, pauses sound
        /// instead.
        /// </summary>
        public override bool OnLeave()
        {
            if (SteamLinkHook.SteamLobbyID != 0)
            {
                if (ScreenBase.TheReason == ReasonType.GameOver ||
                    ScreenBase.TheReason == ScreenBase.ReasonType.LeaveGameNow ||
                    ScreenBase.TheReason == ScreenBase.ReasonType.KillGame ||
                    ScreenBase.TheReason == ScreenBase.ReasonType.AbortGame)
                {
                    // LEAVE OUR LOBBY
                    SteamLinkHook.SteamLink_Matchmaking_LeaveLobby(SteamLinkHook.SteamLobbyID);
                    // Zeroing the ID keeps Update and later leaves from leaving the same lobby
                    // again.
                    SteamLinkHook.SteamLobbyID = 0;
                }
            }
                
            // X and every player's win/lose popup are hidden whatever the reason.
            X.Visible = false;
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                p.ShowWinLosePopup = false;
            }

            if (ReasonType.AbortGame == TheReason ||
                ReasonType.LeaveGameNow == TheReason ||
                ReasonType.GameOver == TheReason ||
                ReasonType.KickedOut == TheReason ||
                ReasonType.SessionAbandoned == TheReason)
            {
                // Reloads the scenario that was just played from its own name and source location.
                DetourBase.Sc.LoadFromFile(DetourBase.Sc.Name, DetourBase.Sc.SourceLocation, true, false);
            }
            else
            {
                PauseSounds();
            }
   
            return base.OnLeave();
        }

        private void PauseSounds()
        {
            SfxItem.PauseAllSfx();
        }

        private void UnPauseSounds()
        {
            SfxItem.UnPauseAllSfx();
        }


        /// <summary>
        /// Ends the game; in a tutorial it also loads the default lobby map from the default maps
        /// source.
        /// </summary>
        private void LeaveGame()
        {
            DetourBase.Gm.EndGame();
            if (DetourBase.Gm.IsTutorial)
            {
                DetourBase.Sc.LoadFromFile(global::Detour.Properties.Resources.default_lobby_map, Scenario.ScenarioSource.DefaultMaps, false, false);
            }
        }

        public override void Update(bool idle)
        {
            // Once the screen has run more than ten seconds, any Steam lobby still held is left
            // and its ID cleared, so this fires at most once per lobby.
            if (ElapsedTime > 10.0f && SteamLinkHook.SteamLobbyID != 0)
            {
                // LEAVE OUR LOBBY
                SteamLinkHook.SteamLink_Matchmaking_LeaveLobby(SteamLinkHook.SteamLobbyID);
                SteamLinkHook.SteamLobbyID = 0;
            }


            // Music is chosen only while there is no winner and the update is not idle. Otherwise,
            // on this screen outside the postgame, Y, B and RB are hidden, which also happens on
            // idle updates with no winner.
            if (!DetourBase.Gm.HasWinner && !idle)
            {
                // Endless survival modes always use the survival track. Other modes switch to it
                // when under 66 seconds remain: a 300-second limit at 240 seconds played leaves
                // 60, so survival plays.
                var isEndlessSurvival = DetourBase.Gm.GameType == Detour.GameTypeType.SurvivalCompete ||
                        DetourBase.Gm.GameType == Detour.GameTypeType.SurvivalEndless;

                // Play music according to the progress of the level
                if (DetourBase.Sc.TimeLimitSeconds - DetourBase.Sc.TotalScenarioSeconds < 66.0f || isEndlessSurvival)
                    DetourBase.Gm.IfExpectedMusicPlay("survival");
                else
                    DetourBase.Gm.IfExpectedMusicPlay("bgm");
            }
            else if (DetourBase.Gm.CurrentScreen == this && !Detour.IsPostGame)
            {
                // disable buttons if there is a winner
                Y.Visible = B.Visible = RightBumper.Visible = false;
            }
            

            // The base update runs after the music and button choices and before the won timer and
            // network events.
            base.Update(idle);
            DetourBase.Gm.UpdateWonTimer();

            // Incoming network traffic is handled on every update, idle or not.
            ReceiveEventsForAllLocalGamers();

            // Postgame: the whole board is revealed and A, B and X become the postgame prompts,
            // stacked at x = 1590 and 45 pixels apart (A at 875, B at 830, X at 785).
            if (Detour.IsPostGame)
            {
                DetourBase.Sc.SetAllTilesToVisibleNow();
                SetButtonState(global::Detour.Properties.Resources.postgame_a_button,
                    global::Detour.Properties.Resources.postgame_b_button, global::Detour.Properties.Resources.postgame_x_button,
                    null, null, null, null);

                A.IconToTheRightOfTheText =
                B.IconToTheRightOfTheText = true; // misc PostGame adjustments for A and B buttons
                A.position = new Vector2(1590, 875);
                B.position = new Vector2(1590, 830);
                A.CurrentState = Element.State.Visible;
                B.CurrentState = Element.State.Visible;

                if (DetourBase.Gm.IsTutorial)
                {
                    X.IconToTheRightOfTheText = true;
                    X.position = new Vector2(1590, 785);
                    X.CurrentState = Element.State.Visible;
                    X.Visible = true;
                }
                else
                {
                    X.Visible = false;
                }

                // Both branches come before the blueprint check below, which leaves X.Visible as
                // set here during the postgame.
                ScreenBase.SetDefaultButtonPositionsEtc();
            }
            else if (DetourBase.Gm.IsTurretDefense)
            {
                // Turret defense also keeps every tile visible.
                DetourBase.Sc.SetAllTilesToVisibleNow();
            }

            // Show X button only for a bridge or tunnel blueprint outside the postgame
            if (Detour.IsPostGame)
            {
                // The postgame branch above has already set X.Visible.
            }
            else if (DetourBase.Gm.ALocalGamer.TheBlueprint == null ||
                (!(DetourBase.Gm.ALocalGamer.TheBlueprint is global::Detour.Screens.Blueprints.BridgeBlueprint) &&
                 !(DetourBase.Gm.ALocalGamer.TheBlueprint is global::Detour.Screens.Blueprints.TunnelBlueprint)))
            {
                X.Visible = false;
            }
            else
            {
                X.Visible = true;
            }

            // Label pass: the first local human with a tunnel or bridge blueprint gets the
            // blueprint X label, and Update ends there. A nails blueprint shows the raise-nails
            // label only when the focus tile is under a bridge; otherwise the loop stops and X
            // keeps the visibility set above. Players with other blueprints or none are skipped.
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                if (p.IsAI || !p.IsLocal || p.TheBlueprint == null) continue;
                if (p.TheBlueprint.ModelId == TunnelModel.ModelId || p.TheBlueprint.ModelId == BridgeModel.ModelId ||
                    p.TheBlueprint.ModelId == NailsModel.ModelId)
                {
                    if (p.TheBlueprint.ModelId == NailsModel.ModelId)
                    {
                        if (p.FocusTile.IsUnderABridge)
                        {
                            // raise nails
                            X.Label = global::Detour.Properties.Resources.ingame_x_button_raisenails;
                            X.Visible = true;

                            return;
                        }
                        break;
                    }
                    else
                    {
                        X.Label = global::Detour.Properties.Resources.ingame_x_button_blueprint;
                        X.Visible = true;

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without an active network session; otherwise each local gamer goes through
        /// ReceiveEvents.
        /// </summary>
        private void ReceiveEventsForAllLocalGamers()
        {
            if (DetourBase.Gm.IsNetworkSessionActive)
            {
                var localGamers = DetourBase.Gm.TheNetworkSession.GetLocalGamers();
                foreach (var z in localGamers)
                {
                    ReceiveEvents(z);
                }
            }
        }

        /// <summary>
        /// Processes traffic only for gamers whose Tag is a Player with IsBoxLeader set; a null
        /// gamer, a Tag that is not a Player and other players are ignored.
        /// </summary>
        public void ReceiveEvents(IGamer n)
        {
            if (n == null)
                return;

            Player p = n.Tag as Player;
            if (p == null || !p.IsBoxLeader)
                return;

            Communicator.ProcessNetworkTraffic(n);
        }

        /// <summary>
        /// Rebroadcasts the host's winner tag and winning truck ID while WinnerGamertagHost is set.
        /// Each call adds DeltaT to the timer, and a send happens once the timer passes 1.0, up to
        /// 60 sends in all. At DeltaT 0.25 the fifth call sends (1.25 &gt; 1.0) and the timer
        /// restarts at 0. A null or abandoned player sends nothing and does not advance the timer.
        /// </summary>
        public void AnnounceWinnerIf(Player p)
        {
            if (p == null || p.isAbandoned)
                return;

            if (DetourBase.Gm.WinnerGamertagHost != null)
            {
                //  Only transmit winner a bounded amount of times
                DetourBase.Gm.TimeSinceLastWinTransmit += DetourBase.DeltaT;
                if (DetourBase.Gm.TimeSinceLastWinTransmit > 1.0f && DetourBase.Gm.WinTransmitCount < 60)
                {
                    DetourBase.Gm.TimeSinceLastWinTransmit = 0;
                    DetourBase.Gm.WinTransmitCount++;
                    Communicator.Communicators[(int)Communicators.Winner.Id].Broadcast(p,
                        DetourBase.Gm.WinnerGamertagHost, DetourBase.Gm.WinningTruckId);
                }
            }
        }

        /// <summary>
        /// Draws a flickering icon and the gamertag for each human player who is talking. Rows are
        /// placed by player index, so a silent player leaves an empty row.
        /// </summary>
        public void DrawPlayersTalking()
        {
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                if (!p.IsAI)
                {
                    if (p.TheGamer.IsTalking)
                    {
                        // Talking Icon
                        float val = p.flickerValue + (0.5f - (float)Detour.Rand.NextDouble()) * 0.5f;
                        // The flicker is a random walk: each call shifts the stored value by up to
                        // 0.25 either way and clamps it to 0.5–1.0, and the result becomes the
                        // icon's alpha.
                        if (val < 0.5f)
                            val = 0.5f;
                        else if (val > 1.0f)
                            val = 1.0f;

                        p.flickerValue = val;

                        Color tintColor = new Color(1f, 1f, 1f, val);
                        int ypos = GamerTalkingLocation.Y + (i * GamerTalkingVertSpace);
                        // The icon is 30 by 30 at the row start; the gamertag sits 35 pixels to
                        // its right, with a black copy one pixel down and right as its shadow.
                        DetourBase.Sd.Draw(Dc, LobbyBase.LobbyTalking, new Rectangle(GamerTalkingLocation.X, ypos, 30, 30), tintColor);

                        // Gamertag Shadow
                        DetourBase.Sd.DrawString(Dc, DetourBase.Gm.Font18, p.GamerTag,
                      new Vector2(GamerTalkingLocation.X + 35 + 1, ypos + 1), Color.Black);

                        // Gamertag Text
                        DetourBase.Sd.DrawString(Dc, DetourBase.Gm.Font18, p.GamerTag,
                            new Vector2(GamerTalkingLocation.X + 35, ypos), Color.White);

                    }
                }
            }
        }

        /// <summary>
        /// Restarts the current scenario in place and zeroes the countdown fields shared on
        /// GameWrapper. The preamble runs after PostLoadPlayerSetup, so its factory-tile claims and
        /// stored scenario name act on the reloaded board.
        /// </summary>
        internal void RestartChallenge()
        {
            DetourBase.Sc.LoadFromFile(DetourBase.Sc.Name, DetourBase.Sc.SourceLocation, false, true);
            DetourBase.Sc.PostLoadPlayerSetup();
            global::Detour.Tutorial.Script.SetupTutorial();
            GameStartPreamble();

            DetourBase.Gm.GameStarted();
            GameWrapper.countdownTimer = 0;
            GameWrapper.countdownLastSecond = 0;
        }
    }
}
