/*
 * Describes how a player whose target is the north edge moves across the board. Forward is toward
 * row 0, so the step, vector and per-axis helpers put forward at negative Y (Vector3.Forward in
 * world space), left at negative X and right at positive X. The class also answers edge and
 * win-zone tests against row 0 and the last row, and supplies rotations and the localized side
 * name. It links to the west, east and south processors for relative turns.
 */
using Microsoft.Xna.Framework;
using Detour.Properties;

namespace Detour
{
    public class PlayerDestProcNorth : PlayerDestinationProcessor
    {
        public override bool IsNorthSouth() { return true; }

        /// <summary>
        /// Row 0 is the target edge, negative rows lie past it, and the last row, HeightInTiles -
        /// 1, is the edge opposite it.
        /// </summary>
        public override bool IsOnTargetEdge(int bx, int by) { return by == 0; }
        public override bool IsOffTargetEdge(int bx, int by) { return by < 0; }
        public override bool IsOppositeTargetEdge(int bx, int by) { return by == DetourBase.Sc.HeightInTiles - 1; }

        public override Point ForewardPoint() { return new Point(0, -1); }
        public override Point LeftPoint() { return new Point(-1, 0); }
        public override Point RightPoint() { return new Point(1, 0); }
        public override Point BackwardsPoint() { return new Point(0, 1); }

        public override Vector3 ForewardVector() { return Vector3.Forward; }
        public override Vector3 LeftVector() { return Vector3.Left; }
        public override Vector3 RightVector() { return Vector3.Right; }
        public override Vector3 BackwardsVector() { return Vector3.Backward; }

        public override int ForewardX() { return 0; }
        public override int LeftX() { return -1; }
        public override int RightX() { return 1; }
        public override int BackwardsX() { return 0; }

        public override int ForewardY() { return -1; }
        public override int LeftY() { return 0; }
        public override int RightY() { return 0; }
        public override int BackwardsY() { return 1; }

        public override bool MoreForeward(int ax, int ay, int bx, int by) { return ay > by; }

        /// <summary>
        /// Any y at or beyond row 0 counts as the win zone, including rows past the edge that
        /// IsOffTargetEdge reports.
        /// </summary>
        public override bool IsInWinZone(int x, int y) { return y <= 0; }

        public override float RotationTowardTargetSide() { return Tile.NINETY; }

        /// <summary>
        /// Gives the rotation toward a given board side for this direction; any unlisted value
        /// falls back to zero, the same as North.
        /// </summary>
        public override float RotationToSide(Player.BoardSideType side)
        {
            switch (side)
            {
                case Player.BoardSideType.North: return Tile.ZERO;
                case Player.BoardSideType.West: return Tile.NINETY;
                case Player.BoardSideType.South: return Tile.ONEEIGHTY;
                case Player.BoardSideType.East: return Tile.TWOSEVENTY;
                default: return Tile.ZERO;
            }
        }

        public override string BoardSideToI18NString() { return Resources.board_side_north; }

        /// <summary>
        /// Centre of the north edge in world units: half the board width across, with z fixed at
        /// 100.
        /// </summary>
        public override Vector3 TargetSideCenter() { return new Vector3(DetourBase.Sc.WidthInUnits / 2, 0, 100); }

        public override PlayerDestinationProcessor LeftDirectionProcessor() { return WEST; }

        public override PlayerDestinationProcessor RightDirectionProcessor() { return EAST; }

        public override PlayerDestinationProcessor BackwardsDirectionProcessor() { return SOUTH; }

        /// <summary>
        /// North is the unrotated case, so minimap coordinates pass through unchanged.
        /// </summary>
        public override Vector2 MinimapRotateBoardCoords(float boardx, float boardy) { return new Vector2(boardx, boardy); }

        /// <summary>
        /// Progress rises toward 1 as Y nears row 0; with HeightInTiles 20, a tile at Y 5 gives 1 -
        /// 5/20 = 0.75, and the last row gives 0.05.
        /// </summary>
        public override float FractionToTarget(Point boardPt) { return 1 - (float)boardPt.Y / DetourBase.Sc.HeightInTiles; }
    }
}
