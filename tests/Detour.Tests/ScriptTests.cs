/*
 * Runs the seventh single-player challenge's tutorial script to its end by calling Script.Update
 * in a loop, with an AI player added right after the local gamer. The private fields Idx and
 * Sequence are read by reflection, so the loop can stop when the index reaches the sequence's
 * length. The test plays the human side by clearing each speech line and by naming the local gamer
 * winner once the opponent is released. The finally block restores the shared players, winner and
 * script, since other tests in the "Game" collection use the same game object.
 */
using System;
using System.Collections;
using System.Reflection;
using Detour.Tutorial;
using Xunit;

namespace Detour.Tests
{
    [Collection("Game")]
    public class ScriptTests
    {
        public ScriptTests(GameFixture fixture)
        {
        }

        [Fact]
        public void ChallengeSevenPlaysThroughToItsWin()
        {
            global::Detour.Detour gm = DetourBase.Gm;
            Player p = gm.ALocalGamer;
            // The challenge map brings one computer opponent, right after the local gamer.
            Player ai = new Player();
            ai.IsAI = true;
            // Held on command only at first; the loop below treats the clearing of this flag as
            // the point where the opponent is let loose.
            ai.AIOnCommandOnly = true;
            gm.Players.Add(ai);
            try
            {
                Assert.Same(ai, gm.Players[1]);
                gm.WinnerGamertag = null;
                p.SinglePlayerMaxCompletedNumber = 0;
                DetourBase.Sc.SingleplayerIdx = 7;
                Script.SetupTutorial();
                Script s = DetourBase.Sc.TheScript;
                Assert.IsType<Tutorial7>(s);

                // Idx is the script's position in Sequence; the script counts as finished when Idx
                // equals Sequence's Count.
                FieldInfo idx = typeof(Script).GetField("Idx", BindingFlags.Instance | BindingFlags.NonPublic);
                int count = ((IList)typeof(Script).GetField("Sequence", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s)).Count;
                global::Detour.Detour.DeltaT = global::Detour.Detour.FreezeDeltaT = 0.1f;
                bool spoke = false;
                // The 1000-step cap stops a stalled script from hanging the run; the Assert.Equal
                // on Idx then fails instead.
                for (int i = 0; i < 1000 && (int)idx.GetValue(s) < count; i++)
                {
                    s.Update();
                    // The player reads each line and moves on.
                    if (DetourBase.Sc.TheCrease.SpeechText != null)
                    {
                        spoke = true;
                        DetourBase.Sc.TheCrease.SpeechText = null;
                    }
                    // Once the opponent is let loose, the player's trucks get home first.
                    if (!ai.AIOnCommandOnly)
                        gm.WinnerGamertag = p.GamerTag;
                }

                Assert.Equal(count, (int)idx.GetValue(s));
                Assert.True(spoke);
                Assert.False(ai.AIOnCommandOnly);
                Assert.NotEmpty(ai.Rules);
                Assert.Equal(7, p.SinglePlayerMaxCompletedNumber);
            }
            finally
            {
                gm.Players.Remove(ai);
                gm.WinnerGamertag = null;
                DetourBase.Sc.TheScript = null;
                gm.Thaw();
            }
        }
    }
}
