/*
 * A tutorial step that adds one AI player when entered. It moves the local gamer off the
 * constructor's colour, creates the AI with its own position, team, colour and tile trackers, and
 * then revalidates factories, garages and mines for the new player count.
 */
using System;

namespace Detour.Tutorial
{
    public class AddAINode : Node
    {
        Player.PlayerColor TheColor;

        public AddAINode(Player.PlayerColor color)
            : base()
        {
            TheColor = color;
        }

        public static void ClearFreeze()
        {
        }

        public override bool Predicate()
        {
            return true;
        }

        public override void OnEnter()
        {
            // Make sure we don't stomp on the player.
            Gm.ALocalGamer.PositionColor = Player.PlayerColor.Yellow;
            // The gamer is set to Yellow first, so this shift only happens when TheColor is
            // Yellow. It moves to the next colour and wraps to Red if that lands on None.
            if (Gm.ALocalGamer.PositionColor == TheColor)
            {
                Gm.ALocalGamer.PositionColor = TheColor + 1;
                if (Gm.ALocalGamer.PositionColor == Player.PlayerColor.None)
                {
                    Gm.ALocalGamer.PositionColor = Player.PlayerColor.Red;
                }
            }

            Player p = new Player();
            p.IsAI = true;
            p.AssignPositionAndTeamAndColorIf(true);
            p.CreateTileTrackers();
            Gm.Players.Add(p);
            // Interplayer communication means Factories must match.
            Sc.ValidateFactoriesListAndMineAndGarageCounts();
            Sc.ValidateGaragesAndMines();
        }

        public override void OnExit()
        {
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
