/*
 * Drives the game's online flow end to end: hosting and joining Steam lobbies from the menus,
 * command-line lobby joins, lobby screens, leadership hand-over, chat, kicks and following the
 * host into a game. Each test plays this process's local player against extra SteamClient users
 * created in the same process. The game is never run by its own loop: Until pumps the game's Steam
 * hook and packet handling together with the other users' clients, and collects what those clients
 * receive into one event list that GotMessage searches. The constructor and Dispose put the shared
 * static game, screens and Steam hook back to the main menu with no lobby, so each test starts
 * from that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using WinForms = System.Windows.Forms;
using Detour.Communicators;
using Detour.NetFacade;
using Detour.ScreenComponents;
using Detour.Screens;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SteamLink;
using Xunit;
using GameTypeType = Detour.Detour.GameTypeType;

namespace Detour.Tests
{
    /// <summary>
    /// Online play: this process is one game; the other players are Steam users of the stand-in
    /// living in the same process (as another game on this machine would be).
    /// </summary>
    [Collection("Game")]
    public class OnlineJobsTests : IDisposable
    {
        /// <summary>
        /// The game's local gamer, which every test drives; it is the same shared player object in
        /// every test.
        /// </summary>
        readonly Player me;
        /// <summary>
        /// Folder handed to every SteamClient this class creates, read once per test instance from
        /// the STEAMLINK_DIR environment variable.
        /// </summary>
        readonly string dir = Environment.GetEnvironmentVariable("STEAMLINK_DIR");
        /// <summary>
        /// Every lobby another user created or joined, kept with that user's client so Dispose can
        /// make each of them leave.
        /// </summary>
        readonly List<KeyValuePair<SteamClient, ulong>> othersLobbies = new List<KeyValuePair<SteamClient, ulong>>();
        /// <summary>
        /// Static, so account numbers keep counting up across tests and every user created in this
        /// process gets a Steam id of its own.
        /// </summary>
        static uint nextAccount = 8100;

        /// <summary>
        /// The local player starts as party leader with the default lobby map, not hosting, with no
        /// known game host and on the main menu; the tests assume this state.
        /// </summary>
        public OnlineJobsTests(GameFixture fixture)
        {
            // ALocalGamer is the game's shared local player, so anything a test changes on it is
            // seen by the next test unless it is reset here or in Dispose.
            me = DetourBase.Gm.ALocalGamer;
            me.IsPartyLeader = true;
            // The map a fresh profile names (Player.AIAndProfile.cs), which the lobby loads.
            me.LastScenarioName = "DefaultLobby";
            me.LastScenarioLocation = Scenario.ScenarioSource.DefaultMaps;
            // Cleared here as well as in Dispose, so a test that failed before Dispose reset it
            // cannot make the next test start as host.
            DetourBase.Gm.IsLobbyHost = false;
            SteamLinkHook.SteamGameHostID = 0;
            ScreenBase.TheReason = ScreenBase.ReasonType.None;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            MainMenu.Singelton.OnEnter();
        }

        /// <summary>
        /// Undoes a test in this order: leave the game's lobby and the other users' lobbies, then
        /// drop every remote and computer player, then clear session, host and P2P state and the
        /// buffered client data. The game type, command line, scenario and screen are reset last.
        /// </summary>
        public void Dispose()
        {
            SteamLinkHook.SH.LeaveLobby();
            foreach (KeyValuePair<SteamClient, ulong> o in othersLobbies)
                o.Key.LeaveLobby(o.Value);
            // Keeps only the local human players; remote members and computer players added by a
            // test would otherwise show up in the next test's lobby.
            DetourBase.Gm.Players.RemoveAll(p => !p.IsLocal || p.IsAI);
            DetourBase.Gm.TheNetworkSession = null;
            DetourBase.Gm.IsLobbyHost = false;
            SteamLinkHook.SteamGameHostID = 0;
            SteamLinkHook.IsConnectedP2P = false;
            SteamLinkHook.SH.IncomingClientData.Clear();
            DetourBase.Gm.GameType = GameTypeType.FreeForAll;
            me.IsPartyLeader = true;
            // An empty command line, so a later splash test that expects the main menu does not
            // find a +connect_lobby left from an earlier test.
            GlobalArgs = new string[0];
            // Reloads the default lobby map from the default maps, so changes a test made to the
            // scenario do not carry over.
            DetourBase.Sc.LoadFromFile("DefaultLobby", Scenario.ScenarioSource.DefaultMaps, false, false);
            ScreenBase.TheReason = ScreenBase.ReasonType.None;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
        }

        // Program.GlobalArgs: the command line as Program.Main keeps it.
        static string[] GlobalArgs
        {
            // The field is static, so the reflection get and set take null for the instance.
            get { return (string[])ProgramArgs.GetValue(null); }
            set { ProgramArgs.SetValue(null, value); }
        }
        /// <summary>
        /// Looked up by name in the game's assembly because Program is reached only through
        /// reflection here; if the type or field were renamed this would throw when the class is
        /// first used.
        /// </summary>
        static readonly FieldInfo ProgramArgs = typeof(global::Detour.Detour).Assembly.GetType("Detour.Program").GetField("GlobalArgs");

        /// <summary>
        /// A new Steam user with a fresh account id; the client is not tied to any lobby until the
        /// test makes it create or join one.
        /// </summary>
        SteamClient Other(string name)
        {
            return new SteamClient(SteamClient.IndividualID(nextAccount++), name, dir);
        }

        /// <summary>
        /// Has another user create a lobby with room for max members, then takes the lobby id from
        /// the LobbyCreated event that the client's first callback run returns. The lobby is
        /// recorded so Dispose makes that user leave it.
        /// </summary>
        ulong HostLobby(SteamClient host, int max)
        {
            host.CreateLobby(max);
            ulong lobby = host.RunCallbacks().Find(e => e.Type == SteamEventType.LobbyCreated).Lobby;
            othersLobbies.Add(new KeyValuePair<SteamClient, ulong>(host, lobby));
            return lobby;
        }

        /// <summary>
        /// Fires a button as if the player clicked it; entry is the button's position in the
        /// screen's menu list, counting from 0.
        /// </summary>
        static void Press(ScreenBase screen, int entry, Player p)
        {
            ((ClickableComponent)screen.MainMenuButtonsList.Children[entry]).Fire(p);
        }

        // Runs the game's Steam pump and packet handling (as Detour.Update does) and the other users'
        // clients until the condition holds, for at most 5 seconds.
        bool Until(Func<bool> condition, params SteamClient[] others)
        {
            // 250 rounds with a 20 ms sleep after each failed check give the 5 seconds, not
            // counting the time the pumping itself takes.
            for (int i = 0; i < 250; i++)
            {
                SteamLinkHook.SH.Update();
                // Handles the packets the Steam update just took in, so a condition about players
                // or screens sees their effect in the same round.
                Communicator.ProcessNetworkTraffic(me.TheGamer);
                foreach (SteamClient o in others)
                    received.AddRange(o.RunCallbacks());
                // Checked after every pump, and before the first sleep, so a condition that
                // already holds returns after one round.
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }
        /// <summary>
        /// Every event the other users' clients returned during Until, in the order received.
        /// </summary>
        readonly List<SteamEvent> received = new List<SteamEvent>();

        // The net-wait popup of a lobby screen closes once the P2P session with the host is up.
        void WaitForLobby(params SteamClient[] others)
        {
            // The lobby screens open behind the loading popup; this assertion makes a caller that
            // is on any other screen fail before the wait starts.
            Assert.Same(LoadingPopup.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.True(Until(() => SteamLinkHook.IsConnectedP2P, others));
            // One update lets the popup notice the P2P session and switch to the lobby screen.
            LoadingPopup.Singelton.Update(false);
            Assert.Same(LobbySystemLink.Singelton, DetourBase.Gm.CurrentScreen);
        }

        // A packet another user received that carries the given message id first.
        bool GotMessage(ushort id)
        {
            // Reads the first two bytes of each received P2P packet as an unsigned 16-bit id in
            // little-endian order. For example, data starting 05 00 matches id 5.
            return received.Exists(e => e.Type == SteamEventType.P2PPacket && BitConverter.ToUInt16(e.Data, 0) == id);
        }

        /// <summary>
        /// Main menu entry 1 opens Host or Join, where entry 1 hosts; hosting then waits in the
        /// loading popup until the game's P2P session is up, with no other user pumped.
        /// </summary>
        void HostFromTheMenus()
        {
            Press(MainMenu.Singelton, 1, me);
            Assert.Same(HostOrJoin.Singelton, DetourBase.Gm.CurrentScreen);
            Press(HostOrJoin.Singelton, 1, me);
            WaitForLobby();
        }

        /// <summary>Hosts from the menus; another user joins and shows up in the lobby.</summary>
        SteamClient HostWithAMember(string name)
        {
            // The game must already be hosting, because the member joins the lobby id the Steam
            // hook holds.
            HostFromTheMenus();
            SteamClient member = Other(name);
            member.JoinLobby(SteamLinkHook.SteamLobbyID);
            othersLobbies.Add(new KeyValuePair<SteamClient, ulong>(member, SteamLinkHook.SteamLobbyID));
            // The member counts as arrived once the game has a player under the member's Steam
            // name.
            Assert.True(Until(() => DetourBase.Gm.FindPlayerByGamerTag(name) != null, member));
            return member;
        }

        /// <summary>
        /// Joins another user's lobby the way a user would from the join list: main menu entry 1,
        /// then Host or Join entry 0, then the row whose lobby id matches. The wait covers three
        /// stages: the host is known, the lobby screen opens, and the host's client sees this box
        /// enter.
        /// </summary>
        void JoinFromTheMenus(ulong lobby, SteamClient host)
        {
            Press(MainMenu.Singelton, 1, me);
            Press(HostOrJoin.Singelton, 0, me);
            Assert.Same(AvailableSessions.Singelton, DetourBase.Gm.CurrentScreen);
            // Stays -1 if no listed row carries the lobby, which the assertion below turns into a
            // failure; if a lobby were listed twice, the last row wins.
            int index = -1;
            for (int i = 0; i < AvailableSessions.Singelton.AvailableSessionsCount(); i++)
            {
                if (SteamLinkHook.SteamLink_Matchmaking_GetLobbyIDByIndex(i) == lobby)
                    index = i;
            }
            Assert.NotEqual(-1, index);
            // Enter on the selected row.
            DetourBase.Gm.SelectedSessionIndex = index;
            // Set as the join list would set it before joining the chosen row.
            AvailableSessions.Singelton.JoiningLobby = true;
            AvailableSessions.Singelton.JoinSelectedLobby();
            // The hook records the lobby owner as the game host only after the join completes, and
            // the host's client has to be pumped for that to happen.
            Assert.True(Until(() => SteamLinkHook.SteamGameHostID == host.SteamID, host));
            // With the host known, one update of the join list moves the game on to the loading
            // popup that WaitForLobby expects.
            AvailableSessions.Singelton.Update(false);
            WaitForLobby(host);
            ulong meId = SteamLinkHook.SteamLink_User_GetLocalUserSteamID();
            // Waits until the host's client reports a chat update for this box's user id with
            // result 1; later steps rely on the host already counting this box as a member.
            Assert.True(Until(() => received.Exists(e => e.Type == SteamEventType.LobbyChatUpdate && e.User == meId && e.Result == 1), host));
        }

        // Runs MessageBox.Show's dialog to its end: the boxes opened meanwhile are closed and their texts kept.
        static List<string> ClosingMessageBoxes(Action action)
        {
            // Collects the text of every form the background thread closes while the action runs.
            List<string> texts = new List<string>();
            bool done = false;
            // MessageBox.Show blocks the calling thread until its dialog closes, so a second
            // thread has to close the dialogs while the action runs.
            Thread closer = new Thread(() =>
            {
                // Volatile reads pair with the write in the finally block, so the loop sees the
                // flag change and ends once the action returns or throws.
                while (!Volatile.Read(ref done))
                {
                    // Copies the open forms to a list first, so the loop does not enumerate the
                    // collection while forms open or close.
                    foreach (WinForms.Form f in WinForms.Application.OpenForms.Cast<WinForms.Form>().ToList())
                    {
                        // Reading and closing happen through BeginInvoke on the form's own thread,
                        // since a form may only be touched from the thread that created it.
                        f.BeginInvoke((Action)(() =>
                        {
                            // Mono's message box keeps its text in a field of its own.
                            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                            texts.Add(text == null ? f.Text : (string)text.GetValue(f));
                            f.Close();
                        }));
                    }
                    Thread.Sleep(100);
                }
            });
            // A background thread does not keep the process running if the loop is still sleeping
            // when the tests end.
            closer.IsBackground = true;
            closer.Start();
            try { action(); }
            finally { Volatile.Write(ref done, true); }
            return texts;
        }

        [Fact]
        public void HostOpensTheLobbyScreenAndTheLobbyIsListedForOthers()
        {
            // After hosting, the Steam lobby exists, this game is the lobby host and the local
            // player still leads the party.
            HostFromTheMenus();
            ulong lobby = SteamLinkHook.SteamLobbyID;
            Assert.NotEqual(0UL, lobby);
            Assert.True(DetourBase.Gm.IsLobbyHost);
            Assert.True(me.IsPartyLeader);

            SteamClient bob = Other("Bobby");
            // The user fetches the lobby list before reading it, because the count and the lobby
            // ids come from that request.
            bob.RequestLobbyList(3);
            Assert.Contains(lobby, Enumerable.Range(0, bob.GetLobbyListCount()).Select(i => bob.GetLobbyIDByIndex(i)));
            Assert.Equal(me.GamerTag, bob.GetLobbyData(lobby, "name"));
            Assert.Equal("Free For All", bob.GetLobbyData(lobby, "mode"));
            Assert.Equal("DefaultLobby", bob.GetLobbyData(lobby, "map"));
            // The player count is only the host itself against the room the menus create the lobby
            // with.
            Assert.Equal("1 / 4", bob.GetLobbyData(lobby, "players"));

            // Someone joining shows up in the lobby as a remote player with his Steam name.
            bob.JoinLobby(lobby);
            othersLobbies.Add(new KeyValuePair<SteamClient, ulong>(bob, lobby));
            // The game only learns about the new member while the member's client is pumped too,
            // which is why that client is passed to Until.
            Assert.True(Until(() => DetourBase.Gm.FindPlayerByGamerTag("Bobby") != null, bob));
            Assert.False(DetourBase.Gm.FindPlayerByGamerTag("Bobby").IsLocal);
        }

        [Fact]
        public void JoinListsTheLobbyAndOpensItsScreenOnceTheHostIsKnown()
        {
            SteamClient host = Other("Hostess");
            ulong lobby = HostLobby(host, 4);
            // The host fills in the lobby data that the join list reads; the map is given as a uid
            // rather than a name.
            host.SetLobbyData(lobby, "name", "Hostess");
            host.SetLobbyData(lobby, "mode", "Team");
            host.SetLobbyData(lobby, "players", "1 / 4");
            host.SetLobbyData(lobby, "map", "1");

            JoinFromTheMenus(lobby, host);
            // Joining must leave this game a member, not the host, with the hook holding the
            // joined lobby's id.
            Assert.False(DetourBase.Gm.IsLobbyHost);
            Assert.Equal(lobby, SteamLinkHook.SteamLobbyID);
        }

        [Fact]
        public void TheJoinListNamesADefaultMapByItsUid()
        {
            // A host's lobby gives a default map by uid (Detour.SetSessionMapNumber); the list
            // shows it by the file name the list screen caches on entry.
            AvailableSessions.Singelton.OnEnter();
            // OnEnter fills the uid-to-name cache that the join list uses to show a map given by
            // uid; uid 1 must name the default lobby map.
            Assert.Equal("DefaultLobby", Scenario.MapUidToName[1]);
        }

        [Fact]
        public void ConnectLobbyOnTheCommandLineJoinsAfterTheSplash()
        {
            SteamClient host = Other("Inviter");
            ulong lobby = HostLobby(host, 4);
            // Puts the switch and the lobby id on the command line exactly as the launcher would
            // pass them.
            GlobalArgs = new[] { "+connect_lobby", lobby.ToString() };
            DetourBase.Gm.CurrentScreen = Splash.Singelton;
            // The splash's private step after sign-in is called through reflection, because the
            // test cannot reach it any other way.
            typeof(Splash).GetMethod("SwitchToMainMenuIfSignedIn", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Splash.Singelton, null);
            Assert.Same(SteamConnectWaiting.Singelton, DetourBase.Gm.CurrentScreen);
            // The switch is consumed from the command line, so a later return to the splash does
            // not join the lobby again.
            Assert.Empty(GlobalArgs);

            Assert.True(Until(() => SteamLinkHook.SteamGameHostID == host.SteamID, host));
            // Once the host is known, one update of the waiting screen hands over to the loading
            // popup.
            SteamConnectWaiting.Singelton.Update(false);
            WaitForLobby(host);

            // Without the switch the splash leads to the main menu.
            DetourBase.Gm.CurrentScreen = Splash.Singelton;
            typeof(Splash).GetMethod("SwitchToMainMenuIfSignedIn", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Splash.Singelton, null);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);
        }

        [Fact]
        public void ConnectLobbyFollowedByOtherArgumentsStillJoins()
        {
            SteamClient host = Other("Inviter");
            ulong lobby = HostLobby(host, 4);
            // A flag after the lobby id must not stop the id from being read.
            GlobalArgs = new[] { "+connect_lobby", lobby.ToString(), "-windowed" };
            // Entering the waiting screen directly reads the command line, just as the splash path
            // does.
            DetourBase.Gm.CurrentScreen.SwitchTo(SteamConnectWaiting.Singelton, me);
            Assert.True(Until(() => SteamLinkHook.SteamGameHostID == host.SteamID, host));
            SteamConnectWaiting.Singelton.Update(false);
            WaitForLobby(host);
        }

        [Fact]
        public void TheMouseOverARowOfTheJoinListSelectsThatLobby()
        {
            // Five lobbies give the list at least four rows, so the fourth row exists to point at.
            for (int i = 0; i < 5; i++)
                HostLobby(Other("Row" + i), 4);
            Press(MainMenu.Singelton, 1, me);
            Press(HostOrJoin.Singelton, 0, me);
            Assert.Same(AvailableSessions.Singelton, DetourBase.Gm.CurrentScreen);
            // Scrolls the list to the top, so row index 3 on screen is session index 3.
            AvailableSessions.Singelton.StartOffset = 0;

            // The pointer halfway down the fourth row: the rows start 75 below the list's top
            // and are drawn 35 apart.
            int y = AvailableSessions.Singelton.MainMenuBackground.AbsoluteY + 75 + 3 * 35 + 17;
            // Setting the last and current mouse states to the same unpressed state means the
            // update sees only hovering, not a click.
            DetourBase.Gm.LastMouseState = DetourBase.Gm.CurrentMouseState = GameFixture.MouseAt(new Microsoft.Xna.Framework.Point(DetourBase.ScreenCenter.X, y), false);
            AvailableSessions.Singelton.Update(false);
            // The mouse state goes back to the default after the one update, so no later update is
            // affected by the pointer.
            DetourBase.Gm.LastMouseState = DetourBase.Gm.CurrentMouseState = new MouseState();
            Assert.Equal(3, DetourBase.Gm.SelectedSessionIndex);
        }

        [Fact]
        public void AHostNameWithABraceDoesNotStopTheJoinListDrawing()
        {
            // The brace is only in the user's Steam name; the lobby's name data starts without it,
            // so the first drawing gives the reference end point.
            SteamClient bob = Other("Bob{1}");
            ulong lobby = HostLobby(bob, 4);
            bob.SetLobbyData(lobby, "name", "Bob");
            SteamClient ann = Other("Ann");
            ann.SetLobbyData(HostLobby(ann, 4), "name", "Ann");
            Press(MainMenu.Singelton, 1, me);
            Press(HostOrJoin.Singelton, 0, me);
            AvailableSessions.Singelton.Draw(false);
            // The drawer's position after Draw is where the last text of the list ended.
            Microsoft.Xna.Framework.Vector2 end = DetourBase.Gm.TheStringDrawer.TheOriginalScreenLocation;

            // With a brace in the name the list still draws down to the same last text.
            bob.SetLobbyData(lobby, "name", "Bob{1}");
            // Reads the session list again so the list sees the changed lobby name; until then it
            // would show the data it fetched when it opened.
            DetourBase.Gm.StartInitAvailableNetworkSessions(HostOrJoin.Singelton.NetworkSessionStyle, global::Detour.Detour.SkillLevel.Beginner);
            AvailableSessions.Singelton.Draw(false);
            Assert.Equal(end, DetourBase.Gm.TheStringDrawer.TheOriginalScreenLocation);
        }

        [Fact]
        public void ConnectLobbyGivesUpAfterTenSecondsOrOnAnInvalidId()
        {
            // An id that names no lobby; entering the waiting screen reports it in a message box
            // that ClosingMessageBoxes closes and whose text it keeps.
            GlobalArgs = new[] { "+connect_lobby", "5" };
            List<string> texts = ClosingMessageBoxes(() => DetourBase.Gm.CurrentScreen.SwitchTo(SteamConnectWaiting.Singelton, me));
            Assert.Contains(texts, t => t.Contains("Invalid Lobby ID"));
            // No network session is made for the rejected id.
            Assert.Null(DetourBase.Gm.TheNetworkSession);

            // No host is known after 10 seconds: the failure popup is shown.
            SteamConnectWaiting.Singelton.ElapsedTime = 10.5f;
            SteamConnectWaiting.Singelton.Update(false);
            Assert.Same(OkPopup.Singelton, DetourBase.Gm.CurrentScreen);

            // Its OK (Enter or a click) goes back to the waiting screen with Ok, which exits.
            OkPopup.Singelton.OkButton.Fire(me);
            Assert.True(Exiting);
            // The game's exiting flag is cleared again so the shared game object keeps running for
            // the tests that follow.
            Exiting = false;
        }

        static bool Exiting
        {
            // The flag is the private exiting field of the framework's Game class, read and set
            // through reflection on the shared game object.
            get { return (bool)GameExiting.GetValue(DetourBase.Gm); }
            set { GameExiting.SetValue(DetourBase.Gm, value); }
        }
        /// <summary>
        /// Looked up on the framework's Game class, not the game's own class, because the field is
        /// declared on the base class.
        /// </summary>
        static readonly FieldInfo GameExiting = typeof(Microsoft.Xna.Framework.Game).GetField("exiting", BindingFlags.Instance | BindingFlags.NonPublic);

        [Fact]
        public void AFullLobbyOrOneThatIsGoneIsRefusedAndLeadsToTheMainMenu()
        {
            SteamClient host = Other("Crowded");
            // A lobby with room for one member, which its host already fills, so any join is
            // refused.
            ulong full = HostLobby(host, 1);
            Press(MainMenu.Singelton, 1, me);
            Press(HostOrJoin.Singelton, 0, me);
            // The join is started through the hook itself, not through the join list, and the
            // network session is set as the list would have set it before the failure path runs.
            SteamLinkHook.SteamLink_Matchmaking_JoinLobby(full);
            DetourBase.Gm.TheNetworkSession = new SteamNetworkSession(Microsoft.Xna.Framework.Net.NetworkSessionType.SystemLink);
            // The failure is only handled when the hook's update processes the join result, and it
            // reports the failure in a message box.
            List<string> texts = ClosingMessageBoxes(() => SteamLinkHook.SH.Update());
            // The text carries the response code that Steam gave the join; the test only checks
            // that it appears.
            Assert.Contains(texts, t => t.Contains("Failed to enter lobby. 4"));
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);
            // No host is recorded after a refused join, so nothing waits for a P2P session.
            Assert.Equal(0UL, SteamLinkHook.SteamGameHostID);

            // Once its only member has left, the lobby no longer exists, and joining it fails with
            // a different code.
            host.LeaveLobby(full);
            SteamLinkHook.SteamLink_Matchmaking_JoinLobby(full);
            texts = ClosingMessageBoxes(() => SteamLinkHook.SH.Update());
            Assert.Contains(texts, t => t.Contains("Failed to enter lobby. 2"));
            Assert.Equal(0UL, SteamLinkHook.SteamLobbyID);
        }

        [Fact]
        public void LobbyReadyGameTypeAndStartFollowTheHost()
        {
            SteamClient host = Other("Starter");
            ulong lobby = HostLobby(host, 4);
            JoinFromTheMenus(lobby, host);

            // F: the ready flag is the member's lobby data, which the host reads.
            me.TheGamer.IsReady = true;
            // Setting the flag is enough; the game writes it into this member's data in the lobby,
            // where the host's client reads it under the key isready.
            Assert.True(Until(() => host.GetLobbyMemberData(lobby, SteamLinkHook.SteamLink_User_GetLocalUserSteamID(), "isready") == "true", host));

            // The host's countdown has run out and its game started: this box follows it in.
            host.SetLobbyData(lobby, "gamestarted", "true");
            Assert.True(Until(() => DetourBase.Gm.IsPlaying, host));
            Assert.Same(GameWrapperClient.Singelton, DetourBase.Gm.CurrentScreen);
        }

        [Fact]
        public void TheGameTypePopupOffersEveryTypeAndTheLobbyShowsTheChoice()
        {
            HostFromTheMenus();
            LobbyGameType.Singelton.Popup(me, LobbySystemLink.Singelton);
            // Sorted because the popup may list the types in any order, while the enum's values
            // come in ascending order.
            List<float> offered = new List<float>(LobbyGameType.Singelton.ChooserItem.PossibleValues);
            offered.Sort();
            // Each game type, cast to float to match the chooser's values, must be offered exactly
            // once.
            Assert.Equal(Enum.GetValues(typeof(GameTypeType)).Cast<GameTypeType>().Select(t => (float)t), offered);

            // Picks Merge as if the chooser had been stepped to it, then runs the popup's callback
            // as its confirm button would.
            LobbyGameType.Singelton.ChooserItem.CurrentValue = (float)GameTypeType.Merge;
            LobbyGameType.Singelton.GameTypeCallback(null, me, null);
            Assert.Equal(GameTypeType.Merge, DetourBase.Gm.GameType);
            Assert.Same(LobbySystemLink.Singelton, DetourBase.Gm.CurrentScreen);
            SteamClient bob = Other("Looker");
            bob.RequestLobbyList(3);
            // A fresh user reads the lobby list and must see the mode under the same display
            // string the game uses for Merge.
            Assert.Equal(DetourBase.Gm.GetGameTypeString(GameTypeType.Merge), bob.GetLobbyData(SteamLinkHook.SteamLobbyID, "mode"));
        }

        [Fact]
        public void LeadershipIsHandedOverAndChatReachesTheOthers()
        {
            SteamClient bob = HostWithAMember("Heir");

            // T, a line, Enter: the host relays it to every box.
            ChatInput.Singelton.Popup(true, LobbySystemLink.Singelton, me, false);
            // The text is set directly, and Enter then sends it as the chat screen would.
            ChatInput.Singelton.TheText.SetLabelLitteral("hi heir");
            ChatInput.Singelton.TakeKey(Microsoft.Xna.Framework.Input.Keys.Enter);
            // The member receives the host's chat message under the host-to-client id, which is
            // the chat id shifted by ServerToClientMin.
            Assert.True(Until(() => GotMessage((ushort)(Chat.Id + Communicator.ServerToClientMin)), bob));

            // The leader picks the heir in ChoosePartyLeader.
            Press(LobbySystemLink.Singelton, 5, me);
            Assert.Same(ChoosePartyLeader.Singelton, DetourBase.Gm.CurrentScreen);
            Press(ChoosePartyLeader.Singelton, 0, me);
            ushort leaderChange = (ushort)(PartyLeaderChange.Id + Communicator.ServerToClientMin);
            Assert.True(Until(() => GotMessage(leaderChange), bob));
            // The lobby's once-a-second positions may go out right after the change; they must
            // not name the old leader again.
            LobbySystemLink.Singelton.BroadcastAllPlayerPositions();
            Player heir = DetourBase.Gm.FindPlayerByGamerTag("Heir");
            // Each of the 25 rounds pumps the game and the member once, since the condition holds
            // at once, then sleeps 20 ms, giving late packets about half a second to arrive and be
            // applied before the checks.
            for (int i = 0; i < 25; i++, Thread.Sleep(20))
                Until(() => true, bob);
            Assert.False(me.IsPartyLeader);
            Assert.False(DetourBase.Gm.IsLobbyHost);
            Assert.True(heir.IsPartyLeader);
            // After the hand-over, the game host the hook records is the heir's Steam id.
            Assert.Equal(bob.SteamID, SteamLinkHook.SteamGameHostID);
        }

        [Fact]
        public void AfterTheHandOverTheNewLeadersStartTakesTheLobbyOwnerAlong()
        {
            SteamClient bob = HostWithAMember("Successor");
            ulong lobby = SteamLinkHook.SteamLobbyID;
            Press(LobbySystemLink.Singelton, 5, me);
            Press(ChoosePartyLeader.Singelton, 0, me);
            // Waits until this game marks the successor as leader, so the hand-over is complete
            // before the new leader acts.
            Assert.True(Until(() => DetourBase.Gm.FindPlayerByGamerTag("Successor").IsPartyLeader, bob));

            // Q on the new leader's box: when its countdown runs out its game starts and marks the
            // lobby (SteamNetworkSession.StartGame); this box, the lobby's first owner, follows.
            Assert.True(Until(() => bob.SetLobbyData(lobby, "gamestarted", "true"), bob));
            Assert.True(Until(() => DetourBase.Gm.IsPlaying, bob));
            Assert.Same(GameWrapperClient.Singelton, DetourBase.Gm.CurrentScreen);
        }

        [Fact]
        public void ANewLeaderNamesTheLobbyAfterItIsHandedOver()
        {
            SteamClient owner = Other("Owner");
            ulong lobby = HostLobby(owner, 4);
            JoinFromTheMenus(lobby, owner);

            // The old leader's box hands the lobby over and tells this box it leads now.
            ulong meId = SteamLinkHook.SteamLink_User_GetLocalUserSteamID();
            // The old owner's client gives the Steam lobby to this box first, so the game can
            // write lobby data once it learns that it leads.
            owner.SetLobbyOwner(lobby, meId);
            // Builds the leader-change packet by hand: the host-to-client id as an unsigned 16-bit
            // value, then the new leader's gamer tag as BinaryWriter writes a string.
            MemoryStream packet = new MemoryStream();
            BinaryWriter w = new BinaryWriter(packet);
            w.Write((ushort)(PartyLeaderChange.Id + Communicator.ServerToClientMin));
            w.Write(me.GamerTag);
            owner.SendP2PPacket(meId, packet.ToArray(), (int)packet.Length);
            Assert.True(Until(() => me.IsPartyLeader && DetourBase.Gm.IsLobbyHost, owner));
            // Once this box leads, the lobby's name data must become the local gamer tag, as the
            // old owner's client reads it.
            Assert.True(Until(() => owner.GetLobbyData(lobby, "name") == SteamLinkHook.SH.GetLocalUserGamertag(), owner));
        }

        [Fact]
        public void AComputerKeepsItsDifficultyOnABoxThatJoinsLater()
        {
            // The leader's lobby with a Medium computer (listed first) sends its positions to a member.
            SteamClient late = HostWithAMember("Late");
            Player ai = new Player();
            ai.IsAI = true;
            ai.AISkillLevel = Player.AIDifficultyFlags.Medium;
            // Inserted at the front, so the computer is the first player in the position message.
            DetourBase.Gm.Players.Insert(0, ai);
            // Cleared so that the last matching packet found below is the one from this broadcast.
            received.Clear();
            Communicator.Communicators[LobbyPosition.Id].Broadcast(me);
            ushort id = (ushort)(LobbyPosition.Id + Communicator.ServerToClientMin);
            Assert.True(Until(() => GotMessage(id), late));
            // Keeps the raw bytes of the position message so they can be replayed to this box
            // after it rejoins as a member.
            byte[] positions = received.Last(e => e.Type == SteamEventType.P2PPacket && BitConverter.ToUInt16(e.Data, 0) == id).Data;

            // This box joins later, as a member that has never seen the computer added.
            SteamLinkHook.SH.LeaveLobby();
            DetourBase.Gm.Players.RemoveAll(p => !p.IsLocal || p.IsAI);
            DetourBase.Gm.TheNetworkSession = null;
            me.IsPartyLeader = false;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            ulong lobby = HostLobby(late, 4);
            JoinFromTheMenus(lobby, late);
            // Replays the saved position message from the new host, so the computer player arrives
            // only through that message.
            late.SendP2PPacket(SteamLinkHook.SteamLink_User_GetLocalUserSteamID(), positions, positions.Length);
            Assert.True(Until(() => DetourBase.Gm.Players.Exists(p => p.IsAI), late));
            // The difficulty must come through with the computer, not default when it is created
            // on this box.
            Assert.Equal(Player.AIDifficultyFlags.Medium, DetourBase.Gm.Players.Find(p => p.IsAI).AISkillLevel);
        }

        [Fact]
        public void WhenTheLeaderLeavesTheLobbyAnotherLeads()
        {
            SteamClient owner = Other("Owner");
            ulong lobby = HostLobby(owner, 4);
            JoinFromTheMenus(lobby, owner);
            SteamClient leader = Other("Leader");
            // A third user joins the same lobby; this box must see it as a player before
            // leadership is given to it.
            leader.JoinLobby(lobby);
            othersLobbies.Add(new KeyValuePair<SteamClient, ulong>(leader, lobby));
            Assert.True(Until(() => DetourBase.Gm.FindPlayerByGamerTag("Leader") != null));
            foreach (Player p in DetourBase.Gm.Players)
                p.IsPartyLeader = p.GamerTag == "Leader";
            // One update of the lobby screen with that user as leader before it leaves.
            LobbySystemLink.Singelton.Update(false);

            leader.LeaveLobby(lobby);
            Assert.True(Until(() => DetourBase.Gm.FindPlayerByGamerTag("Leader") == null));
            // Elapsed time is reset before the update that follows the leader's departure; the
            // lobby screen then hands leadership over.
            LobbySystemLink.Singelton.ElapsedTime = 0;
            LobbySystemLink.Singelton.Update(false);
            Assert.True(Until(() => DetourBase.Gm.IsLobbyHost));
            Assert.True(me.IsPartyLeader);
            // This box ends as party leader and lobby host, and records itself as the game host.
            Assert.Equal(SteamLinkHook.SteamLink_User_GetLocalUserSteamID(), SteamLinkHook.SteamGameHostID);
        }

        [Fact]
        public void LeavingTheLobbyAsksFirstAndTheOthersSeeIt()
        {
            SteamClient host = Other("Stayer");
            ulong lobby = HostLobby(host, 4);
            JoinFromTheMenus(lobby, host);

            // Esc asks; cancelling stays, confirming leaves the Steam lobby for the main menu.
            LobbySystemLink.Singelton.SwitchTo(MainMenu.Singelton, ScreenBase.ReasonType.None, me);
            Assert.Same(OkCancelPopup.Singelton, DetourBase.Gm.CurrentScreen);
            OkCancelPopup.Singelton.CancelCallback(null, me, null);
            Assert.Same(LobbySystemLink.Singelton, DetourBase.Gm.CurrentScreen);
            LobbySystemLink.Singelton.SwitchTo(MainMenu.Singelton, ScreenBase.ReasonType.None, me);
            OkCancelPopup.Singelton.OkCallback(null, me, null);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);
            ulong meId = SteamLinkHook.SteamLink_User_GetLocalUserSteamID();
            // The host's client must report a chat update for this box's user id with result 2
            // once it leaves.
            Assert.True(Until(() => received.Exists(e => e.Type == SteamEventType.LobbyChatUpdate && e.User == meId && e.Result == 2), host));
        }

        [Fact]
        public void AKickedMemberLeavesForHostOrJoinAndTheHostKeepsItsLobby()
        {
            // The leader's kick names this box's own player: it leaves the lobby for Host or Join.
            SteamClient host = Other("Kicker");
            JoinFromTheMenus(HostLobby(host, 4), host);
            // The kick travels under the host-to-client id, followed by the gamer tag of the
            // player to remove.
            ushort kick = (ushort)(KickPlayer.Id + Communicator.ServerToClientMin);
            PacketWriter w = new PacketWriter();
            w.Write(kick);
            w.Write(me.GamerTag);
            // PacketWriter writes into a MemoryStream, whose bytes are sent as the P2P packet.
            host.SendP2PPacket(SteamLinkHook.SteamLink_User_GetLocalUserSteamID(), ((MemoryStream)w.BaseStream).ToArray(), (int)w.Length);
            Assert.True(Until(() => DetourBase.Gm.CurrentScreen == HostOrJoin.Singelton, host));
            // The kick is recorded as the reason for the switch, and the lobby id is cleared.
            Assert.Equal(ScreenBase.ReasonType.KickedOut, ScreenBase.TheReason);
            Assert.Equal(0ul, SteamLinkHook.SteamLobbyID);
            // Its lobby screen, still updated as it animates out, does not join the host again.
            Microsoft.Xna.Framework.GameTime gt = global::Detour.Detour.Gt;
            // The shared game clock is set a day ahead for a single update of the lobby screen,
            // which is still updated while it animates out, and then put back; the hook's update
            // afterwards must not have joined a lobby again.
            global::Detour.Detour.Gt = new Microsoft.Xna.Framework.GameTime(TimeSpan.FromDays(1), TimeSpan.Zero, TimeSpan.FromDays(1), TimeSpan.Zero, false);
            LobbySystemLink.Singelton.Update(true);
            global::Detour.Detour.Gt = gt;
            SteamLinkHook.SH.Update();
            Assert.Equal(0ul, SteamLinkHook.SteamLobbyID);

            // This box as the leader kicks a member: it keeps its lobby, less the member.
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            SteamClient bob = HostWithAMember("Kicked");
            ulong lobby = SteamLinkHook.SteamLobbyID;
            // The broadcast is passed the member to kick.
            Communicator.Communicators[KickPlayer.Id].Broadcast(DetourBase.Gm.FindPlayerByGamerTag("Kicked"));
            Assert.True(Until(() => GotMessage(kick) && DetourBase.Gm.FindPlayerByGamerTag("Kicked") == null, bob));
            Assert.Equal(lobby, SteamLinkHook.SteamLobbyID);
            // The member's own client still sees this box as the lobby's owner.
            Assert.Equal(SteamLinkHook.SteamLink_User_GetLocalUserSteamID(), bob.GetLobbyOwner(lobby));
        }

        [Fact]
        public void BackFromAGameAMemberJoinsTheLobbyItsHostOpensAndFollowsItsNextStart()
        {
            SteamClient host = Other("Rematch");
            ulong lobby = HostLobby(host, 4);
            JoinFromTheMenus(lobby, host);
            // This box stays a member, so returning after the game joins the host's lobby rather
            // than making its own.
            me.IsPartyLeader = false;
            host.SetLobbyData(lobby, "gamestarted", "true");
            Assert.True(Until(() => DetourBase.Gm.IsPlaying, host));

            // The game over, Return on the post-game page takes this box back to its lobby screen,
            // which joins the lobby the host opens anew.
            GameWrapperClient.Singelton.SubState = GameWrapper.GamesSubStateType.PostGame;
            me.ButtonLockoutTimer = 0;
            DetourBase.Gm.LastKeyboardState = new Microsoft.Xna.Framework.Input.KeyboardState();
            // The previous state has no keys and the current one has Enter down, so the update
            // sees a fresh press.
            DetourBase.Gm.CurrentKeyboardState = new Microsoft.Xna.Framework.Input.KeyboardState(Microsoft.Xna.Framework.Input.Keys.Enter);
            GameWrapperClient.Singelton.Update(false);
            DetourBase.Gm.CurrentKeyboardState = new Microsoft.Xna.Framework.Input.KeyboardState();
            Assert.Same(LobbySystemLink.Singelton, DetourBase.Gm.CurrentScreen);
            // The host's own game, which would name its player the leader, is not run here.
            LobbyBase.PlayerArrivedOrLeft = false;
            // The host closes the old lobby and opens a new one, as it would when back from a
            // game.
            host.LeaveLobby(lobby);
            ulong next = HostLobby(host, 4);
            ulong meId = SteamLinkHook.SteamLink_User_GetLocalUserSteamID();
            Assert.True(Until(() =>
            {
                // Runs the lobby screen each round, because that screen is what finds and joins
                // the host's new lobby.
                LobbySystemLink.Singelton.Update(false);
                // Only counts a join of the new lobby by this box, not events left in the list
                // from the first lobby.
                return received.Exists(e => e.Type == SteamEventType.LobbyChatUpdate && e.Lobby == next && e.User == meId && e.Result == 1);
            }, host));

            // The host's next start takes this box into the game again.
            host.SetLobbyData(next, "gamestarted", "true");
            Assert.True(Until(() => DetourBase.Gm.CurrentScreen == GameWrapperClient.Singelton, host));
        }

        [Fact]
        public void InGamePauseLeaveTellsTheHostAndChatStillGoes()
        {
            SteamClient host = Other("Gamer");
            ulong lobby = HostLobby(host, 4);
            JoinFromTheMenus(lobby, host);
            host.SetLobbyData(lobby, "gamestarted", "true");
            Assert.True(Until(() => DetourBase.Gm.IsPlaying, host));

            // Y in game: a team line goes to the host.
            ChatInput.Singelton.Popup(false, GameWrapperClient.Singelton, me, false);
            ChatInput.Singelton.TheText.SetLabelLitteral("go");
            ChatInput.Singelton.TakeKey(Microsoft.Xna.Framework.Input.Keys.Enter);
            // A member's in-game chat goes to the host under the chat id without the
            // host-to-client offset.
            Assert.True(Until(() => GotMessage(Chat.Id), host));

            // Esc, then Resume goes back; Leave asks first and then tells the host.
            GameWrapperClient.Singelton.SwitchTo(PausedGame.Singelton, me);
            PausedGame.Singelton.ResumeCallback(null, me, null);
            Assert.Same(GameWrapperClient.Singelton, DetourBase.Gm.CurrentScreen);
            GameWrapperClient.Singelton.SwitchTo(PausedGame.Singelton, me);
            PausedGame.Singelton.LeaveCallback(null, me, null);
            Assert.Same(OkCancelPopup.Singelton, DetourBase.Gm.CurrentScreen);
            OkCancelPopup.Singelton.OkCallback(null, me, null);
            // Confirming the leave sends the host the player-left message, again under its id
            // without the offset.
            Assert.True(Until(() => GotMessage(PlayerLeft.Id), host));
        }
    }
}
