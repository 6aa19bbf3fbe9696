/*
 * Shows a paged list of matchmaking lobbies read through SteamLinkHook and lets local players pick
 * one and join it. Update turns input into Gm.SelectedSessionIndex and StartOffset. Draw reads
 * both to render that page with the selected row blinking, so the mouse hit test must match Draw's
 * row top and row step. Once a join starts, JoiningLobby is set and Update only waits for
 * SteamLinkHook.SteamGameHostID to become non-zero before it switches to the system-link lobby
 * screen. OnEnter fills caches that OnLeave disposes, then lays out the hints and builds the frame
 * and buttons.
 */
using Detour.NetFacade;
using Detour.Properties;
using Detour.ScreenComponents;
using Detour.Screens.Elements;
namespace Detour.Screens
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;
    using PalmEngine;
    using System.Windows.Forms;

    public class AvailableSessions : ScreenBase
    {
        private TextButtonComponent LeaveButton;
        /// <summary>
        /// While set, Update skips input and base updating and only polls for the host id; OnEnter
        /// clears it.
        /// </summary>
        public bool JoiningLobby = false;
        /// <summary>
        /// Index of the first lobby on the visible page; Draw starts its rows here and the mouse
        /// row is added to it.
        /// </summary>
        public int StartOffset = 0;
        public int OffsetJump = 10;
        /// <summary>
        /// Rows per page: Draw stops at StartOffset + MaxRows, and a hovered row at or past that
        /// bound clears the selection.
        /// </summary>
        public int MaxRows = 14;
        /// <summary>
        /// Gap from the header line to the first data row. Draw and the mouse hit test in Update
        /// both add it, so the two must change together.
        /// </summary>
        private int RowGap = 50;
        private TextButtonComponent RefreshButton;
        /// <summary>
        /// Shared instance with no parent; the X-button refresh in Update switches to this same
        /// instance.
        /// </summary>
        public static AvailableSessions Singelton = new AvailableSessions(null);
        public float LastRefresh = 0;

        /// <summary>
        /// Centres the background on a fixed point and sends both back and B to the main menu with
        /// a cancel reason.
        /// </summary>
        public AvailableSessions(ScreenBase parent) : base(parent, "AvailableSessions")
        {
            base.SetBackground("", "GUI\\serverlist", null);
            this.TheMenuBackgroundElement.Position = new Vector2(970f, 525f);
            base.BackButtonReason = ScreenBase.ReasonType.Cancel;
            base.BackButtonTarget = MainMenu.Singelton;
            base.BOrBackButtonTarget = MainMenu.Singelton;
        }

        /// <summary>
        /// Reads the lobby count straight from the hook on each call, with no caching here.
        /// </summary>
        public int AvailableSessionsCount()
        {
            return SteamLinkHook.SteamLink_Matchmaking_GetLobbyListCount();
        }

        /// <summary>
        /// Always true, so the conditions that test it rest only on their other terms.
        /// </summary>
        public bool AvailableSessionsIsNotNull()
        {
            return true;
        }

        /// <summary>
        /// Resolves the selected list index to a lobby id, asks the hook to join it, then installs
        /// a new system-link session at once. Moving on is left to Update, which waits for the host
        /// id. The caller must ensure the selection is not -1.
        /// </summary>
        public void JoinSelectedLobby()
        {
            ulong CSteamID = SteamLinkHook.SteamLink_Matchmaking_GetLobbyIDByIndex(Gm.SelectedSessionIndex);
            SteamLinkHook.SteamLink_Matchmaking_JoinLobby(CSteamID);
            Gm.TheNetworkSession = new SteamNetworkSession(NetworkSessionType.SystemLink);
        }

        /// <summary>
        /// Starts a new session search with the host/join screen's session style at the Beginner
        /// skill level.
        /// </summary>
        private void RefreshButtonCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            Gm.StartInitAvailableNetworkSessions(HostOrJoin.Singelton.NetworkSessionStyle, Detour.SkillLevel.Beginner);
        }



    
        public override void OnEnter()
        {
            JoiningLobby = false;
            // Zeroing the host id here means a value left from an earlier join is not taken as the
            // reply to the next one.
            SteamLinkHook.SteamGameHostID = 0;
            base.OnEnter();
            base.SetButtonState(Resources.available_sessions_a, "", Resources.available_sessions_x, "", null, null, null);
            LastRefresh = (float)Detour.Gt.TotalGameTime.TotalSeconds;
            // Fills the caches that Draw's map column relies on. OnLeave disposes them, so
            // entering and leaving must pair up.
            Sc.UpdateUidAndFileNameCaches();
            ScreenBase.X.ShowBackgroundBar = true;
            ScreenBase.X.IconToTheRightOfTheText = false;
            // X and A sit 705 px left of centre with a background bar and the icon before the
            // text. X is one vertical step below ScreenHeight - 312 and A is two, so A is the
            // lower line.
            ScreenBase.X.Position = new Vector2((float)(DetourBase.ScreenCenter.X - 705),
                (float)(DetourBase.ScreenHeight - 312 + ScreenBase.DEFAULT_CONTROLLER_BUTTON_VERT_SPACE));
            ScreenBase.A.ShowBackgroundBar = true;
            ScreenBase.A.IconToTheRightOfTheText = false;
            ScreenBase.A.Position = new Vector2((float)(DetourBase.ScreenCenter.X - 705),
                (float)(DetourBase.ScreenHeight - 312 + ScreenBase.DEFAULT_CONTROLLER_BUTTON_VERT_SPACE * 2));
            // B and Y mirror them at the right edge. B is on the lower line beside A, and Y is on
            // the upper line beside X.
            ScreenBase.B.Position = new Vector2((float)(DetourBase.ScreenWidth - ScreenBase.DEFAULT_CONTROLLER_BUTTON_A_XPOS_FROM_RIGHT),
                (float)(DetourBase.ScreenHeight - 312 + ScreenBase.DEFAULT_CONTROLLER_BUTTON_VERT_SPACE * 2));
            ScreenBase.Y.Position = new Vector2((float)(DetourBase.ScreenWidth - ScreenBase.DEFAULT_CONTROLLER_BUTTON_A_XPOS_FROM_RIGHT),
                (float)(DetourBase.ScreenHeight - 312 + ScreenBase.DEFAULT_CONTROLLER_BUTTON_VERT_SPACE));
            this.SetupMenuItems();
        }

        /// <summary>
        /// Rebuilds the list frame on each call as a centred 1480 by 823 texture. Both buttons are
        /// its children, so their X and Y are offsets from its lower corners.
        /// </summary>
        public override void SetupMenuItems()
        {
            base.SetupMenuItems();
            this.MainMenuBackground = new TextureComponent(this, "GUI\\serverlist", 1480, 823)
            {
                LocationMethod = ScreenComponent.LocationMethodEnum.Centered
            };
            // The leave button sits at offset (10, 70) from the frame's lower left and switches to
            // the back target, the main menu.
            this.LeaveButton = new TextButtonComponent(this.MainMenuBackground, "back_to_previous_menu_short", true, new ScreenComponent.ClickHandler(this.SwitchScreenButtonCallback), base.BOrBackButtonTarget);
            this.LeaveButton.SetMinWidth(200);
            this.LeaveButton.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
            this.LeaveButton.InvertTextColor = true;
            this.LeaveButton.LocationMethod = ScreenComponent.LocationMethodEnum.LowerLeft;
            this.LeaveButton.SetupDefaultFocusTexture();
            this.LeaveButton.X = 10;
            this.LeaveButton.Y = 70;
            this.LeaveButton.Id = "LeaveButton";
            this.LeaveButton.IsVisible = true;
            // The refresh button mirrors it at (-10, 70) from the lower right and runs
            // RefreshButtonCallback instead of switching screens.
            this.RefreshButton = new TextButtonComponent(this.MainMenuBackground, "available_sessions_x", true, new ScreenComponent.ClickHandler(this.RefreshButtonCallback));
            this.RefreshButton.SetMinWidth(200);
            this.RefreshButton.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
            this.RefreshButton.InvertTextColor = true;
            this.RefreshButton.LocationMethod = ScreenComponent.LocationMethodEnum.LowerRight;
            this.RefreshButton.SetupDefaultFocusTexture();
            this.RefreshButton.X = -10;
            this.RefreshButton.Y = 70;
            this.RefreshButton.Id = "LeaveButton";
            this.RefreshButton.IsVisible = true;
        }

        public override bool OnLeave()
        {
            Sc.DisposeUidAndFileNameCaches();
            return base.OnLeave();
        }

        public override void Update(bool idle)
        {
            Gm.IfExpectedMusicPlay("menu", "splash");

            // While a join is pending, the switch happens on the first frame the hook reports a
            // non-zero host id, for the first local gamer.
            if (this.JoiningLobby)
            {
                if (SteamLinkHook.SteamGameHostID != 0)
                {
                    SwitchTo(LobbySystemLink.Singelton, ReasonType.Join, Gm.ALocalGamer);
                }
            }
            else
            {
                base.Update(idle);
                if (!idle)
                {
                    for (int i = 0; i < Gm.Players.Count; i++)
                    {
                        Player p = Gm.Players[i];
                        // An AI player is removed and the whole update returns. At most one AI
                        // player goes per frame, and no input is read on that frame.
                        if (p.IsAI)
                        {
                            Gm.Players.RemoveAt(i);
                            i--;
                            return;
                        }
                        else if (p.IsLocal && this.AvailableSessionsIsNotNull())
                        {
                            // With the mouse active, the hovered row replaces the selection on
                            // every frame, before the next/prev keys adjust it.
                            if (base.UseMouse)
                            {
                                // Maps the mouse Y to a row: subtract the list top (the same
                                // AbsoluteY + 25 + RowGap the first data row in Draw uses), divide
                                // by 0x23 (35), the step Draw advances rows by. Example: a mouse 175
                                // virtual pixels below AbsoluteY gives (175 - 75) / 35 = 2, so row 2
                                // of the visible page.
                                int index = (Gm.DrawContext.PixelsToVirtualY(Gm.CurrentMouseState.Y) - (this.MainMenuBackground.AbsoluteY + 25 + this.RowGap)) / 0x23;
                                // Turns the page row into a list index; for example, row 2 with
                                // StartOffset 14 gives 16.
                                index += this.StartOffset;
                                Gm.SelectedSessionIndex = index;
                                // A hovered row above the page or past its last slot sets the
                                // selection to -1, so the action key then does nothing.
                                if (index < this.StartOffset)
                                {
                                    Gm.SelectedSessionIndex = -1;
                                }
                                else
                                {
                                    if (index >= (this.StartOffset + this.MaxRows))
                                    {
                                        Gm.SelectedSessionIndex = -1;
                                    }
                                }
                                // Hovering below the last lobby also clears the selection; for
                                // example, 5 lobbies and row 7 give -1.
                                if (index >= SteamLinkHook.SteamLink_Matchmaking_GetLobbyListCount())
                                {
                                    index = SteamLinkHook.SteamLink_Matchmaking_GetLobbyListCount() - 1;
                                    Gm.SelectedSessionIndex = -1;
                                }
                            }
                            // Next moves down only while another lobby exists, so from -1 it goes
                            // to 0, and on the last lobby it stays put.
                            if (p.IsPressedMenuNextOrMetaNext())
                            {
                                Gm.PlayMenuClick();
                                if ((Gm.SelectedSessionIndex + 1) < this.AvailableSessionsCount())
                                {
                                    Gm.SelectedSessionIndex++;
                                    // Leaving the page at the bottom makes the new selection the
                                    // top of the page. For example, with MaxRows 14 and
                                    // StartOffset 0, moving from 13 to 14 sets StartOffset to 14,
                                    // and Draw shows lobbies 14 to 27.
                                    if (Gm.SelectedSessionIndex >= (this.StartOffset + this.MaxRows))
                                    {
                                        this.StartOffset = Gm.SelectedSessionIndex;
                                    }
                                }
                            }
                            else if (p.IsPressedMenuPrevOrMetaPrev())
                            {
                                Gm.PlayMenuClick();
                                // Prev never goes below 0, and from -1 it does nothing.
                                if (Gm.SelectedSessionIndex > 0)
                                {
                                    Gm.SelectedSessionIndex--;
                                    // Moving above the page scrolls back one row. For example,
                                    // with StartOffset 14, moving from 14 to 13 sets StartOffset
                                    // to 13.
                                    if (Gm.SelectedSessionIndex < this.StartOffset)
                                    {
                                        this.StartOffset = Gm.SelectedSessionIndex;
                                    }
                                }
                            }
                            else
                            {
                                // Joining needs the action key, at least one lobby and a selection
                                // other than -1.
                                if (p.IsPressed(KeyBinding.BindingCode.MenuAction) && this.AvailableSessionsIsNotNull() &&
                                    (AvailableSessionsCount() > 0) && (Gm.SelectedSessionIndex != -1))
                                {
                                    TheMenuBackgroundElement.SpriteAnimation = Sprite.Animation.Sideslip;
                                    Gm.PlayMenuClick();
                                    this.JoiningLobby = true;
                                    // JoiningLobby is set before the join call, so from the next
                                    // frame Update only polls for the host id.
                                    this.JoinSelectedLobby();
                                    return;
                                }
                                // X re-enters this same screen with a refresh reason, but only
                                // while a session search is in progress.
                                if (Gm.AvailableSessionInProgress && p.IsButtonPressed(Buttons.X))
                                {
                                    Gm.PlayMenuClick();
                                    this.SwitchTo(Singelton, ReasonType.RefreshSessionList, p);
                                }
                            }
                        }
                    }
                }
            }
        }

     
        /// <summary>
        /// Draws the header and one page of lobby rows, or a status line when the list is empty.
        /// The final catch swallows any exception, so a failure mid-page keeps the rows drawn so
        /// far.
        /// </summary>
        public override void Draw(bool idle)
        {
            base.Draw(idle);
            // Nothing of the list is drawn when VerifySignedIn returns true.
            if (VerifySignedIn()) return;

            // Column origin is 100 plus the background's centre X minus half its texture width.
            // For example, a 1480 px texture at X 970 gives 100 + 970 - 740 = 330.
            int columnOffsetX = 100 + ((int)this.TheMenuBackgroundElement.Position.X) - (this.TheMenuBackgroundElement.Texture.Width / 2);
            int absoluteY = this.MainMenuBackground.AbsoluteY + 25;
            int absoluteX = this.MainMenuBackground.AbsoluteX + 10;
            int statusY = this.MainMenuBackground.AbsoluteY + 750;
            int leaderColumnX = absoluteX + columnOffsetX;
            // The mode, players, map and ping columns start 380, 660, 940 and 0x4fc (1276) px
            // right of the leader column.
            int modeColumnX = (absoluteX + 380) + columnOffsetX;
            int playersColumnX = (absoluteX + 660) + columnOffsetX;
            int mapColumnX = (absoluteX + 940) + columnOffsetX;
            int pingColumnX = (absoluteX + 0x4fc) + columnOffsetX;
            Color rowColor = Color.White;
            // The header is drawn 2 px lower, and the shift is undone before RowGap is added. Data
            // rows therefore start at AbsoluteY + 25 + RowGap, the top the mouse mapping uses.
            absoluteY += 2;
            // Each text is drawn twice: a black copy 1 px right and down first, then the coloured
            // one, giving a drop shadow.
            Gm.DrawStringInCurrentBatch(Gm.Font22, leaderColumnX + 1, absoluteY + 1, Color.Black, Resources.avail_sessions_partyleader, new object[0]);
            Gm.DrawStringInCurrentBatch(Gm.Font22, leaderColumnX, absoluteY, rowColor, Resources.avail_sessions_partyleader, new object[0]);
            Gm.DrawStringInCurrentBatch(Gm.Font22, modeColumnX + 1, absoluteY + 1, Color.Black, Resources.avail_sessions_mode, new object[0]);
            Gm.DrawStringInCurrentBatch(Gm.Font22, modeColumnX, absoluteY, rowColor, Resources.avail_sessions_mode, new object[0]);
            Gm.DrawStringInCurrentBatch(Gm.Font22, playersColumnX + 1, absoluteY + 1, Color.Black, Resources.avail_sessions_players, new object[0]);
            Gm.DrawStringInCurrentBatch(Gm.Font22, playersColumnX, absoluteY, rowColor, Resources.avail_sessions_players, new object[0]);
            Gm.DrawStringInCurrentBatch(Gm.Font22, mapColumnX + 1, absoluteY + 1, Color.Black, Resources.avail_sessions_map, new object[0]);
            Gm.DrawStringInCurrentBatch(Gm.Font22, mapColumnX, absoluteY, rowColor, Resources.avail_sessions_map, new object[0]);
            Gm.DrawStringInCurrentBatch(Gm.Font22, pingColumnX + 1, absoluteY + 1, Color.Black, Resources.avail_sessions_ping, new object[0]);
            Gm.DrawStringInCurrentBatch(Gm.Font22, pingColumnX, absoluteY, rowColor, Resources.avail_sessions_ping, new object[0]);
            absoluteY -= 2;
            absoluteY += this.RowGap;

            int count;
            int index;
            ulong steamID;
            string name;

            try
            {
                count = SteamLinkHook.SteamLink_Matchmaking_GetLobbyListCount();

                if (count > 0)
                {
                    // Draws from StartOffset up to the list end or StartOffset + MaxRows,
                    // whichever comes first. For example, 20 lobbies with StartOffset 14 draw
                    // lobbies 14 to 19.
                    for (index = this.StartOffset; (index < count) && (index < (this.StartOffset + this.MaxRows)); index++)
                    {
                        steamID = SteamLinkHook.SteamLink_Matchmaking_GetLobbyIDByIndex(index);
                        rowColor = Color.White;
                        // Only the row matching the selection blinks, so a selection of -1 or one
                        // off the page highlights nothing.
                        if (index == Detour.Gm.SelectedSessionIndex)
                        {
                            rowColor = ScreenComponent.AddInBlinking(rowColor, false);
                        }

                        // The name read has no try of its own, so a failure here ends the page
                        // through the outer catch. Mode, players and map each fall back to
                        // "(unavailable)".
                        name = Detour.SanitizeGamerTag(Detour.StringFromIntPtr(SteamLinkHook.SteamLink_Matchmaking_GetLobbyData(steamID, "name")));

                        Gm.DrawStringInCurrentBatch(Gm.Font18, leaderColumnX + 1, absoluteY + 1, Color.Black, name, new object[0]);
                        Gm.DrawStringInCurrentBatch(Gm.Font18, leaderColumnX, absoluteY, rowColor, name, new object[0]);
                        string mode = "(unavailable)";
                        try { mode = Detour.StringFromIntPtr(SteamLinkHook.SteamLink_Matchmaking_GetLobbyData(steamID, "mode")); }
                        catch { }

                        string players = "(unavailable)";
                        try { players = Detour.StringFromIntPtr(SteamLinkHook.SteamLink_Matchmaking_GetLobbyData(steamID, "players")); }
                        catch { }

                        string map = "(unavailable)";
                        try
                        {
                            map = Detour.StringFromIntPtr(SteamLinkHook.SteamLink_Matchmaking_GetLobbyData(steamID, "map"));
                            // A custom map's uid (UidForCustomMaps) is shown as "(unknown)".
                            if (map == Scenario.UidForCustomMaps.ToString()) map = "(unknown)";
                            // A default map's uid is shown by its name, from the cache OnEnter fills.
                            int uid;
                            if (int.TryParse(map, out uid) && Scenario.MapUidToName.ContainsKey(uid)) map = Scenario.MapUidToName[uid];
                        }
                        catch { }

                        Gm.DrawStringInCurrentBatch(Gm.Font18, modeColumnX + 1, absoluteY + 1, Color.Black, mode, new object[0]);
                        Gm.DrawStringInCurrentBatch(Gm.Font18, modeColumnX, absoluteY, rowColor, mode, new object[0]);
                        Gm.DrawStringInCurrentBatch(Gm.Font18, playersColumnX + 1, absoluteY + 1, Color.Black, players, new object[0]);
                        Gm.DrawStringInCurrentBatch(Gm.Font18, playersColumnX, absoluteY, rowColor, players, new object[0]);
                        Gm.DrawStringInCurrentBatch(Gm.Font18, mapColumnX + 1, absoluteY + 1, Color.Black, map, new object[0]);
                        Gm.DrawStringInCurrentBatch(Gm.Font18, mapColumnX, absoluteY, rowColor, map, new object[0]);

                        // Steps 0x23 (35) px per row, the divisor Update uses. For example, with
                        // RowGap 50, rows sit at 75, 110 and 145 px below AbsoluteY.
                        absoluteY += 0x23;
                    }
                }
                else if (Gm.AvailableSessionInProgress)
                {
                    // With no lobbies, a loading line shows while a search runs and a failure line
                    // shows otherwise. Both sit 80 px in from the frame and 750 px below its top.
                    string text = Resources.available_session_loading;
                    Detour.MeasureStringSafe(Gm.Font22, text);
                    int statusX = this.MainMenuBackground.AbsoluteX + 80;
                    Gm.DrawStringInCurrentBatch(Gm.Font22, statusX + 1, statusY + 1, Color.Black, text, new object[0]);
                    Gm.DrawStringInCurrentBatch(Gm.Font22, statusX, statusY, Color.White, text, new object[0]);
                }
                else
                {
                    string text = Resources.available_sessions_failed;
                    Detour.MeasureStringSafe(Gm.Font22, text);
                    int statusX = this.MainMenuBackground.AbsoluteX + 80;
                    Gm.DrawStringInCurrentBatch(Gm.Font22, statusX + 1, statusY + 1, Color.Black, text, new object[0]);
                    Gm.DrawStringInCurrentBatch(Gm.Font22, statusX, statusY, Color.White, text, new object[0]);
                }
            }

            catch
            {
            }



        }

        public float BlinkTimerSeconds = 0f;
    }
}
