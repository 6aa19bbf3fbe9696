/*
 * Network message that moves the scrolling board on by one row and sends the result to every
 * machine. BroadcastImpl works out the next segment and row, updates segment counts and scores
 * when a segment is finished, decides whether to speed up, and writes everything to the packet.
 * ReceiveImpl reads the fields back in the same order (gamer tag, speed, offset, segment, row,
 * new-segment flag, then a tag and score pair per player) and applies them to the scenario. The
 * two methods must stay in step field by field, or every later read is misaligned.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Communicators
{
    public class ScrolledBoard : Communicator
    {
        public override string ToString()
        {
            return "ScrolledBoard:Communicator";
        }
        public static ushort Id
        {
            get
            {
                return 48;
            }
        }
        public override ushort GetClientToServerId()
        {
            return Id;
        }
        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return true;
        }
        /// <summary>
        /// Both host-request paths throw, so this message is only ever sent with Broadcast.
        /// </summary>
        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new Exception("Host only command.");
        }
        public override void ProcessTellHostImpl()
        {
            throw new Exception("Host only command.");
        }
        public override void BroadcastImpl(Player p, params object[] args)
        {
            if (DetourBase.Sc != null)
            {
                // get new random segment
                int SegmentIdx = DetourBase.Sc.currentSegmentIdx;
                // Example: in a segment of 8 rows with currentRowIdx 7, RowIdx becomes 8, equal to
                // Length, so it wraps to 0 and a random segment index in 0..Count-1 is chosen,
                // which may be the current one again.
                int RowIdx = DetourBase.Sc.currentRowIdx + 1;
                if (RowIdx >= DetourBase.Sc.Segments[SegmentIdx].Length)
                {
                    RowIdx = 0;
                    SegmentIdx = Detour.Rand.Next(DetourBase.Sc.Segments.Count);
                    DetourBase.Sc.newSegHappened = true;

                    // Each player who has not lost the challenge gets one more segment and 100
                    // points; the equality test awards the achievement only on the increment that
                    // reaches exactly ten.
                    foreach (Player player in DetourBase.Gm.Players)
                    {
                        if (!player.isLostChallenge)
                        {
                            player.Stats.SegsAchieved++;
                            if (player.Stats.SegsAchieved == 10)
                            {
                                if (global::Detour.Achievements.AchievementMgr.Enabled)
                                    DetourBase.AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_27");
                            }
                            player.Stats.Score += 100;
                        }
                    }
                }

                ThePacketWriter.Write(p.GamerTag);

                // A speedup happens once at least two segments have passed since the last one;
                // only the packet carries the rate plus 20, and ReceiveImpl adopts it where it
                // differs from the local rate. The counter is then set to -1.
                if ((DetourBase.Sc.segmentsSinceLastSpeedup >= 2))
                {
                    ThePacketWriter.Write(DetourBase.Sc.ScrollRatePerSecond + 20.0f);
                    DetourBase.Sc.segmentsSinceLastSpeedup = -1;
                }
                else
                {
                    ThePacketWriter.Write(DetourBase.Sc.ScrollRatePerSecond);
                }
                // The offset sent is one TileSpacing less than the current offset.
                ThePacketWriter.Write(DetourBase.Sc.ScrollOffset - Scenario.TileSpacing);
                ThePacketWriter.Write((short)SegmentIdx);
                ThePacketWriter.Write((short)RowIdx);
                ThePacketWriter.Write(DetourBase.Sc.newSegHappened);
                // Cleared right after writing so each new segment is reported in exactly one
                // broadcast.
                DetourBase.Sc.newSegHappened = false;

                // One tag and score pair per player in Players order; ReceiveImpl reads as many
                // pairs as its own Players list holds, so both sides need the same player count.
                foreach (Player apal in DetourBase.Gm.Players)
                {
                    ThePacketWriter.Write(apal.GamerTag);
                    ThePacketWriter.Write(apal.Stats.Score);
                }
            }
        }

        public override void ReceiveImpl(global::Detour.NetFacade.IGamer n)
        {
            string playerName = ThePacketReader.ReadString();
            float scrollSpeed = ThePacketReader.ReadSingle();
            float scrollOffset = ThePacketReader.ReadSingle();

            // Sent as 16-bit values and widened to int here.
            int newSegIdx = ThePacketReader.ReadInt16();
            int newRowIdx = ThePacketReader.ReadInt16();
            bool newSegHappened = ThePacketReader.ReadBoolean();

            // Out-of-range indices would fail in the array access below; the remaining tag and
            // score pairs are still read so the reader ends at the end of the message, and no
            // state changes.
            bool indicesInRange = newSegIdx >= 0 && newSegIdx < DetourBase.Sc.Segments.Count
                && newRowIdx >= 0 && newRowIdx < DetourBase.Sc.Segments[newSegIdx].Length;
            if (!indicesInRange)
            {
                foreach (Player apal in DetourBase.Gm.Players)
                {
                    ThePacketReader.ReadString();
                    ThePacketReader.ReadInt32();
                }
                return;
            }

            // Counts new segments toward the next speedup check done in BroadcastImpl.
            if (newSegHappened)
            {
                DetourBase.Sc.segmentsSinceLastSpeedup++;
            }

            // speedup happened
            if (DetourBase.Sc.ScrollRatePerSecond != scrollSpeed)
            {
                DetourBase.Sc.ScrollRatePerSecond = scrollSpeed;
                DetourBase.Sc.secondsSinceLastSpeedup = 0.0f;
                Microsoft.Xna.Framework.Graphics.Color fasterColor = Microsoft.Xna.Framework.Graphics.Color.HotPink;
                DetourBase.Gm.AnnounceFloatingText("survival_faster", "", ref fasterColor);
                DetourBase.Sc.ScrollPause = 5.0f;
            }

            // track which row, optionally update the board if it's a new row.
            bool isNewRow = (DetourBase.Sc.currentRowIdx != newRowIdx);
            DetourBase.Sc.currentSegmentIdx = newSegIdx;
            DetourBase.Sc.currentRowIdx = newRowIdx;

            // do scroll syncing (update ScrollOffset and secondsSinceLastSegment)
            DetourBase.Sc.ScrollOffset = scrollOffset;
            DetourBase.Sc.secondsSinceLastSegment = 0.0f;
            DetourBase.Sc.OutstandingScrollEvent = false;

            foreach (Player apal in DetourBase.Gm.Players)
            {
                playerName = ThePacketReader.ReadString();
                Player realPlayer = DetourBase.Gm.FindPlayerByGamerTag(playerName);

                int score = ThePacketReader.ReadInt32();

                // The pair is read in every case to keep the reader aligned; scores are only
                // applied on a new row, and unknown gamer tags are skipped.
                if ((isNewRow) && (realPlayer != null))
                {
                    realPlayer.Stats.Score = score;
                }
            }

            // Full scroll sync runs only when the row actually changed.
            if (isNewRow)
            {
                DetourBase.Sc.SyncScrolling();
            }
        }
    }
}
