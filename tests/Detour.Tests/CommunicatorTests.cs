/*
 * Sends chat, ping, theme and brake messages through the communicators from start to finish and
 * checks what each one changes. Each test has the local player tell the host through TellHost,
 * then runs ProcessNetworkTraffic for that player's gamer so the relayed message is applied before
 * the asserts. A new instance is built for every test, so the constructor runs each time: it sets
 * the shared game time and makes the local gamer party leader and game server. The "Game"
 * collection keeps these tests from running alongside others that use the same shared game.
 */
using System;
using System.Reflection;
using Detour.Communicators;
using Microsoft.Xna.Framework;
using Xunit;

namespace Detour.Tests
{
    [Collection("Game")]
    public class CommunicatorTests
    {
        readonly Player p;

        public CommunicatorTests(GameFixture fixture)
        {
            // Total real time and total game time are both 100 seconds, which is the value the
            // ping test expects to find stamped on the player.
            global::Detour.Detour.Gt = new GameTime(TimeSpan.FromSeconds(100), TimeSpan.Zero, TimeSpan.FromSeconds(100), TimeSpan.Zero, false);
            p = DetourBase.Gm.ALocalGamer;
            p.IsPartyLeader = true;
            DetourBase.Gm.SetupGameServer(true, true);
        }

        /// <summary>The local gamer tells the host; the host's relay then reaches every machine.</summary>
        void Send(ushort id, params object[] args)
        {
            // TellHost returns false when the message is not accepted, so a refused send fails the
            // test here and not at a later, less clear assert.
            Assert.True(Communicator.Communicators[id].TellHost(p, args));
            Communicator.ProcessNetworkTraffic(p.TheGamer);
        }

        [Fact]
        public void ChatLinesReachEveryoneAndTeamLinesOnlyTheTeam()
        {
            p.PlayerPosition = Player.PlayerPositionType.One;
            p.PlayerTeam = Player.PlayerPositionType.TeamOne;
            // Clearing first means the Contains checks below can only match lines produced by this
            // test.
            DetourBase.Gm.DriftingText.Clear();

            Send(Chat.Id, true, "hello all");
            Send(Chat.Id, false, "hello team");
            // A shown line is the sanitized gamer tag, a colon and a space, then the text; the
            // team line shows because the sender is on its own team.
            Assert.Contains(DetourBase.Gm.DriftingText, a => a.TheText == p.GamerTagSanitized + ": hello all");
            Assert.Contains(DetourBase.Gm.DriftingText, a => a.TheText == p.GamerTagSanitized + ": hello team");

            // A rival's team line, relayed by the host, is not shown here; its line to all is.
            Player rival = new Player();
            rival._gamerTag = "msgs rival";
            rival.PlayerPosition = Player.PlayerPositionType.Two;
            rival.PlayerTeam = Player.PlayerPositionType.TeamTwo;
            // The rival joins the shared Players list only for this block, and the finally removes
            // it so later tests do not see an extra player.
            DetourBase.Gm.Players.Add(rival);
            try
            {
                Communicator.Communicators[Chat.Id].Broadcast(rival, false, "secret");
                Communicator.Communicators[Chat.Id].Broadcast(rival, true, "open");
                Communicator.ProcessNetworkTraffic(p.TheGamer);
            }
            finally
            {
                DetourBase.Gm.Players.Remove(rival);
            }
            // EndsWith is used so the check fails whatever prefix the team line might carry.
            Assert.DoesNotContain(DetourBase.Gm.DriftingText, a => a.TheText.EndsWith("secret"));
            Assert.Contains(DetourBase.Gm.DriftingText, a => a.TheText == "msgs rival: open");
        }

        [Fact]
        public void PingStampsTheSendersLastPingTime()
        {
            // Starting from 0 means the assert can only pass if the ping wrote the 100 seconds set
            // in the constructor.
            p.LastPingTime = 0;
            Send(Ping.Id);
            Assert.Equal(100.0, p.LastPingTime);
        }

        [Fact]
        public void ThemeChangeReachesThePlayer()
        {
            // Starting from Default makes the change to Camo visible.
            p.Theme = Player.PlayerThemeType.Default;
            Send(ThemeChange.Id, Player.PlayerThemeType.Camo);
            Assert.Equal(Player.PlayerThemeType.Camo, p.Theme);
        }

        [Fact]
        public void BrakesGoOnAndOffAndReleaseStartsTheDelay()
        {
            p.TruckBreaksFlag = false;
            p.TruckBreaksDelayCountdown = 0;
            Send(TruckBreaks.Id, true);
            Assert.True(p.TruckBreaksFlag);
            Assert.Equal(0f, p.TruckBreaksDelayCountdown);

            // Releasing the brakes clears the flag and sets a positive countdown, where applying
            // them left it at 0.
            Send(TruckBreaks.Id, false);
            Assert.False(p.TruckBreaksFlag);
            Assert.True(p.TruckBreaksDelayCountdown > 0);
        }
    }
}
