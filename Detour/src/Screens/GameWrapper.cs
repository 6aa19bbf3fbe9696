using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.ScreenComponents;

namespace Detour.Screens
{
    /// <summary>
    /// The in-game screen, shared by GameWrapperClient (a game being played) and GameWrapperEditor
    /// (the map editor). It owns the players' view areas, draws each local player's board and
    /// HUD, runs the start countdown, and turns the screen-level keys into popups: pause,
    /// scoreboard and post-game in a game; save menu, board options and tile settings in the
    /// editor. Hot keys select the matching in-game menu item and fire it, as a click would.
    /// </summary>
    public abstract class GameWrapper : ScreenBase
    {
        public enum GamesSubStateType { Playing, ShowingWinner, PostGame }

        public GamesSubStateType SubState = GamesSubStateType.Playing;

        /// <summary>
        /// The menus and HUD are laid out on a 1920 by 1080 area, scaled to fit the screen.
        /// </summary>
        public static int VirtualWidth = 1920;
        public static int VirtualHeight = 1080;

        /// <summary>
        /// Seconds since the game started. Below 4 the start countdown is running
        /// (Detour.IsInStartupCountdown); countdownLastSecond is the last whole second reached.
        /// </summary>
        public static float countdownTimer = 0;
        public static int countdownLastSecond = 0;

        /// <summary>
        /// Set by the -h1 -h2 -q1..-q4 switches: a single local player is drawn in that half or
        /// quarter of the screen, as a split-screen player would be.
        /// </summary>
        public static bool ForceSubScreenRect;
        public static bool ForceHalf1;
        public static bool ForceHalf2;
        public static bool ForceQuarter1;
        public static bool ForceQuarter2;
        public static bool ForceQuarter3;
        public static bool ForceQuarter4;

        public GameWrapper(ScreenComponent parent)
            : base(parent, "GameWrapper")
        {
            // The board is drawn by the players, so the menu background stays off.
            Use3DBackground = false;
        }

        /// <summary>
        /// Pixels per layout unit for a screen area: the largest scale at which the whole 1920 by
        /// 1080 layout fits. For example a 1280 by 720 screen gives 0.667.
        /// </summary>
        public static float ComputeScale(Rectangle r)
        {
            return Math.Min(r.Width / (float)VirtualWidth, r.Height / (float)VirtualHeight);
        }

        /// <summary>
        /// The layout area in layout units: 1920 by 1080 at most, so on a wider or taller screen
        /// the menus stay together and ScreenBase centres them.
        /// </summary>
        public static Point ComputeEffectiveSize(Rectangle r)
        {
            float scale = ComputeScale(r);
            return new Point((int)Math.Min(r.Width / scale, VirtualWidth), (int)Math.Min(r.Height / scale, VirtualHeight));
        }

        /// <summary>
        /// The part of the screen drawn for the index-th of count local players: the whole screen
        /// for one (or the forced half or quarter), top and bottom halves for two, quarters for
        /// three or four.
        /// </summary>
        public static Rectangle SubScreenRect(Rectangle full, int index, int count)
        {
            int halfW = full.Width / 2;
            int halfH = full.Height / 2;
            if (count == 1 && ForceSubScreenRect)
            {
                if (ForceHalf2) index = 1;
                else if (ForceQuarter2) index = 1;
                else if (ForceQuarter3) index = 2;
                else if (ForceQuarter4) index = 3;
                count = (ForceHalf1 || ForceHalf2) ? 2 : 4;
            }
            if (count == 2)
                return new Rectangle(full.X, full.Y + index * halfH, full.Width, halfH);
            if (count > 2)
                return new Rectangle(full.X + (index % 2) * halfW, full.Y + (index / 2) * halfH, halfW, halfH);
            return full;
        }

        private static List<Player> LocalHumanPlayers()
        {
            List<Player> locals = new List<Player>();
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                if (!p.IsAI && p.IsLocal)
                    locals.Add(p);
            }
            return locals;
        }

        /// <summary>
        /// Gives each local player a draw context for its part of the screen and a new view area
        /// on this screen; the old view areas are disposed with the other children.
        /// </summary>
        public void SetupViewportsForPlayers()
        {
            DisposeAllChildern();
            List<Player> locals = LocalHumanPlayers();
            for (int i = 0; i < locals.Count; i++)
            {
                Player p = locals[i];
                Rectangle r = SubScreenRect(DetourBase.Gm.ScreenRect, i, locals.Count);
                p.DrawContext = new ScreenDrawContext(r, ComputeScale(r));
                p.CreateViewArea(this);
                p.SetupCamera();
            }
        }

        public virtual void SetupInGameMenusForPlayers()
        {
        }

        /// <summary>
        /// Called when the game ends; the next game starts its countdown from zero with the
        /// scoreboards closed.
        /// </summary>
        public virtual void GameEnded()
        {
            countdownTimer = 0;
            countdownLastSecond = 0;
            foreach (Player p in DetourBase.Gm.Players)
                p.ScoreBoardFlag = false;
        }

        public override void OnEnter()
        {
            // Coming back from a popup keeps the views and menus; any other entry rebuilds them,
            // since the players' view areas may belong to the other game wrapper.
            if (!FirstOnEnter && !(DetourBase.Gm.PreviousScreen != null && DetourBase.Gm.PreviousScreen.IsPopupScreen))
                SetupMenuItems();

            if (TheReason == ReasonType.GameStart)
            {
                countdownTimer = 0;
                countdownLastSecond = 0;
            }
            base.OnEnter();
        }

        public override void Update(bool idle)
        {
            base.Update(idle);

            if (DetourBase.Gm.IsPlaying)
                UpdateCountdown();

            // The editor updates its base as idle, so the keys are taken whenever this screen is
            // the current one.
            if (DetourBase.Gm.CurrentScreen != this)
                return;

            List<Player> locals = LocalHumanPlayers();
            for (int i = 0; i < locals.Count; i++)
            {
                Player p = locals[i];
                if (DetourBase.Gm.IsEditing)
                {
                    if (UpdateEditorKeys(p)) return;
                }
                else if (Detour.IsPostGame)
                {
                    if (UpdatePostGameKeys(p)) return;
                }
                else
                {
                    if (UpdateGameKeys(p)) return;
                }
            }
        }

        /// <summary>
        /// A low beep as each of the first three seconds passes and a high one on the fourth, when
        /// the countdown ends.
        /// </summary>
        private void UpdateCountdown()
        {
            countdownTimer += DetourBase.DeltaT;
            int second = (int)countdownTimer;
            if (second > countdownLastSecond)
            {
                countdownLastSecond = second;
                if (second < 4)
                    DetourBase.Gm.PlayGlobalSfx("menu_countdownlow");
                else if (second == 4)
                    DetourBase.Gm.PlayGlobalSfx("menu_countdownhigh");
            }
        }

        /// <summary>
        /// Returns true when the press switched to another screen.
        /// </summary>
        private bool UpdateEditorKeys(Player p)
        {
            if (!p.IsEditorOwner)
                return false;

            if (p.IsPressed(KeyBinding.BindingCode.SaveGameMenu))
            {
                DetourBase.Gm.PlayMenuClick();
                SwitchTo(EditorSaveOptions.Singelton, ReasonType.PoppingUp, p);
                return true;
            }
            if (p.IsPressed(KeyBinding.BindingCode.MapOptions))
            {
                DetourBase.Gm.PlayMenuClick();
                SwitchTo(EditorBoardOptions.Singleton, ReasonType.PoppingUp, p);
                return true;
            }
            if (p.IsPressed(KeyBinding.BindingCode.TileSettings))
            {
                DetourBase.Gm.PlayMenuClick();
                EditorTileOptions.Popup(p);
                return true;
            }
            return DispatchHotKeys(p);
        }

        private bool UpdateGameKeys(Player p)
        {
            if (p.IsPressed(KeyBinding.BindingCode.Pause))
            {
                DetourBase.Gm.PlayMenuClick();
                SwitchTo(PausedGame.Singelton, ReasonType.PoppingUp, p);
                return true;
            }

            if (p.IsPressed(KeyBinding.BindingCode.Scoreboard))
            {
                DetourBase.Gm.PlayMenuClick();
                p.ScoreBoardFlag = !p.ScoreBoardFlag;
                if (p.SelectedPlayerScoreLine == null && DetourBase.Gm.Players.Count > 0)
                    p.SelectedPlayerScoreLine = DetourBase.Gm.Players[0];
                return false;
            }

            if (p.ScoreBoardFlag)
            {
                // While the scoreboard is up, up and down pick a row and the menu action opens
                // that player's options.
                int count = DetourBase.Gm.Players.Count;
                if (p.IsPressed(KeyBinding.BindingCode.ItemMenuDown))
                {
                    p.SelectedPlayerIdx = (p.SelectedPlayerIdx + 1) % count;
                    p.SelectedPlayerScoreLine = DetourBase.Gm.Players[p.SelectedPlayerIdx];
                }
                else if (p.IsPressed(KeyBinding.BindingCode.ItemMenuUp))
                {
                    p.SelectedPlayerIdx = (p.SelectedPlayerIdx + count - 1) % count;
                    p.SelectedPlayerScoreLine = DetourBase.Gm.Players[p.SelectedPlayerIdx];
                }
                else if (p.IsPressed(KeyBinding.BindingCode.MenuAction) && p.SelectedPlayerScoreLine != null)
                {
                    DetourBase.Gm.PlayMenuClick();
                    ScoreBoard.Singelton.Popup(this, p, p.SelectedPlayerScoreLine);
                    return true;
                }
                return false;
            }

            if (DetourBase.Gm.HasWinner)
                return false;
            return DispatchHotKeys(p);
        }

        /// <summary>
        /// After the winner is shown: the post-game stats key toggles the stats table, left and
        /// right page through it, the menu action goes back to the lobby (or the challenge list),
        /// Escape leaves the game, and in a challenge the restart key plays it again.
        /// </summary>
        private bool UpdatePostGameKeys(Player p)
        {
            if (p.IsPressed(KeyBinding.BindingCode.PostGameStats))
            {
                DetourBase.Gm.PlayMenuClick();
                p.ShowPostGameStats = !p.ShowPostGameStats;
                return false;
            }
            if (p.ShowPostGameStats && p.IsPressed(KeyBinding.BindingCode.PostGameStatsLeft))
            {
                p.PostGameCategory = (Player.PostGameCategoryType)(((int)p.PostGameCategory + 2) % 3);
                return false;
            }
            if (p.ShowPostGameStats && p.IsPressed(KeyBinding.BindingCode.PostGameStatsRight))
            {
                p.PostGameCategory = (Player.PostGameCategoryType)(((int)p.PostGameCategory + 1) % 3);
                return false;
            }
            if (DetourBase.Gm.IsTutorial && p.IsPressed(KeyBinding.BindingCode.RestartGame))
            {
                DetourBase.Gm.PlayMenuClick();
                GameWrapperClient.Singelton.RestartChallenge();
                return true;
            }
            if (p.IsPressed(KeyBinding.BindingCode.MenuAction))
            {
                DetourBase.Gm.PlayMenuClick();
                // The leader box ends the game for everyone, and the game-ended handling takes
                // every box back; another box goes back to the lobby it came from.
                if (!DetourBase.Gm.EndGame())
                    SwitchTo(LobbyBase.LobbyToReturnTo != null ? LobbyBase.LobbyToReturnTo : MainMenu.Singelton, ReasonType.GameOver, p);
                return true;
            }
            if (p.IsPressed(KeyBinding.BindingCode.Escape))
            {
                DetourBase.Gm.PlayMenuClick();
                // The same path as Leave in the pause menu.
                SwitchTo(GameWrapperClient.Singelton, ReasonType.LeaveGameNow, p);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A hot key selects its item in the player's in-game menu and fires it, just as a click on
        /// the icon does. Hot key codes are the menu item ids plus 1000.
        /// </summary>
        private bool DispatchHotKeys(Player p)
        {
            foreach (KeyBinding.BindingCode code in Player.AllHotKeyCodes)
            {
                if (!p.IsPressed(code))
                    continue;

                ClickableComponent item = p.SetSelectedIconButtonItemById((Player.MenuItemId)((int)code - 1000)) as ClickableComponent;
                if (item != null && item.Active)
                    item.Fire(p);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Each local player's board is drawn in its own part of the screen, then its HUD; the
        /// menus (the view areas) are drawn last, in a new default batch.
        /// </summary>
        public override void Draw(bool idle)
        {
            DetourBase.Gm.EndDrawDefault();

            List<Player> locals = LocalHumanPlayers();
            for (int i = 0; i < locals.Count; i++)
            {
                Player p = locals[i];
                // The HUD is placed in screen pixels by the player's draw context, so only the
                // board is drawn through the player's viewport.
                DetourBase.Gm.PushViewport(p.DrawContext.PixelRect);
                p.DrawGameBoardPerspectiveView();
                DetourBase.Gm.GraphicsDevice.Viewport = DetourBase.Gm.LastViewport;
                p.DrawHUD();
            }

            // A challenge's talking heads are drawn over the boards, each in its own batch.
            if (DetourBase.Sc.TheCrease != null)
                DetourBase.Sc.TheCrease.Draw();
            if (DetourBase.Sc.TheRightActor != null)
                DetourBase.Sc.TheRightActor.Draw();

            DetourBase.Gm.BeginDrawDefault("GameWrapper");
            base.Draw(idle);
        }
    }
}
