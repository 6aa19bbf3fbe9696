using Microsoft.Xna.Framework;

using Detour;
using Detour.Properties;

namespace Detour
{
    /// <summary>
    /// The target edge is the last column, x = WidthInTiles - 1, and moving forward increases x.
    /// </summary>
    public class PlayerDestProcEast : PlayerDestinationProcessor
    {
        // true for NORTH and SOUTH, false for EAST and WEST.
        // always tells you which AXIS you're going to win on
        public override bool IsNorthSouth() { return false; }

        // returns TRUE if you're on the last 'row' on a squarelike map
        // assumes !IsOnCorner()
        public override bool IsOnTargetEdge(int bx, int by)
        {
            // Depends only on x, so the y argument is ignored.
            return bx == Sc.WidthInTiles - 1;
        }

        // beyond the edge, when moving in the necessary direction
        public override bool IsOffTargetEdge(int bx, int by)
        {
            return bx > Sc.WidthInTiles - 1;
        }

        public override bool IsOppositeTargetEdge(int bx, int by)
        {
            return bx == 0;
        }

        public override Point ForewardPoint() { return new Point(1, 0); }
        public override Point LeftPoint() { return new Point(0, -1); }
        public override Point RightPoint() { return new Point(0, 1); }
        public override Point BackwardsPoint() { return new Point(-1, 0); }

        public override Vector3 ForewardVector() { return Vector3.Right; }
        public override Vector3 LeftVector() { return Vector3.Forward; }
        public override Vector3 RightVector() { return Vector3.Backward; }
        public override Vector3 BackwardsVector() { return Vector3.Left; }

        public override int ForewardX() { return 1; }
        public override int LeftX() { return 0; }
        public override int RightX() { return 0; }
        public override int BackwardsX() { return -1; }

        public override int ForewardY() { return 0; }
        public override int LeftY() { return -1; }
        public override int RightY() { return 1; }
        public override int BackwardsY() { return 0; }



        // is second input more towards side headed
        public override bool MoreForeward(int ax, int ay, int bx, int by)
        {
            return bx > ax;
        }



        public override bool IsInWinZone(int x, int y)
        {
            // Uses >= so that tiles on the edge and tiles past it both count as having won.
            return x >= Sc.WidthInTiles - 1;
        }

        /// <summary>
        /// ZERO matches Vector3.Right, the same as ForewardVector, according to GetRotationVector.
        /// </summary>
        public override float RotationTowardTargetSide() { return Tile.ZERO; }

        // takes directional preference Player.START_SIDE or Player.END_SIDE
        // returns {0,90,180,270} in radians.
        public override float RotationToSide(Player.BoardSideType side)
        {
            switch (side)
            {
                case Player.BoardSideType.East:
                    return Tile.ZERO;
                case Player.BoardSideType.North:
                    return Tile.NINETY;
                case Player.BoardSideType.West:
                    return Tile.ONEEIGHTY;
                case Player.BoardSideType.South:
                    return Tile.TWOSEVENTY;
                default:
                    // Values that are not named fall back to the East rotation.
                    return Tile.ZERO;
            }
        }

        public override string BoardSideToI18NString()
        {
            return Resources.board_side_east;
        }

        public override Vector3 TargetSideCenter()
        {
            // The point is pulled in 100 units from the east wall at half the height, so it stays
            // inside the board.
            return new Vector3(Sc.WidthInUnits - 100,
                0,
                Sc.HeightInUnits / 2);
        }

        public override PlayerDestinationProcessor LeftDirectionProcessor() { return PlayerDestinationProcessor.NORTH; }
        
        public override PlayerDestinationProcessor RightDirectionProcessor() { return PlayerDestinationProcessor.SOUTH; }

        public override PlayerDestinationProcessor BackwardsDirectionProcessor() { return PlayerDestinationProcessor.WEST; }



        public override Vector2 MinimapRotateBoardCoords(float boardx, float boardy)
        {
            int bw = Sc.WidthInTiles;
            // The board is turned so that East points up. x comes from boardy, and y is bw -
            // boardx - 1; with bw = 10, the point (0, 3) maps to (3, 9).
            return new Vector2(boardy, bw - boardx - 1);
        }



        public override float FractionToTarget(Point boardPt)
        {
            // Gives 0 at x = 0. The last column gives (W-1)/W, so the fraction never reaches 1 on
            // the board.
            return (float)boardPt.X / Sc.WidthInTiles;
        }
    }
}
