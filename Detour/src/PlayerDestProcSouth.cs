/*
 * Supplies the south-bound case of PlayerDestinationProcessor, where a player heads for the
 * board's last row and tile Y grows toward the target. The grid steps, unit vectors and per-axis
 * offsets all describe the same four directions relative to the player, so forward is (0,1) and
 * left is (+1,0) in tile space. The edge tests, win zone, target-side centre and progress fraction
 * all measure against row Sc.HeightInTiles - 1.
 */
using Microsoft.Xna.Framework;
using Detour.Properties;

namespace Detour
{
    public class PlayerDestProcSouth : PlayerDestinationProcessor
    {
        public override bool IsNorthSouth() { return true; }
        /// <summary>
        /// The edge tests look only at by; bx is ignored because the target is a whole row.
        /// </summary>
        public override bool IsOnTargetEdge(int bx, int by) { return by == Detour.Sc.HeightInTiles - 1; }
        public override bool IsOffTargetEdge(int bx, int by) { return by > Detour.Sc.HeightInTiles - 1; }
        public override bool IsOppositeTargetEdge(int bx, int by) { return by == 0; }

        /// <summary>
        /// The Point, Vector3 and X/Y methods must agree: left here is +X in every form, and it
        /// matches LeftDirectionProcessor returning EAST.
        /// </summary>
        public override Point ForewardPoint() { return new Point(0, 1); }
        public override Point LeftPoint() { return new Point(1, 0); }
        public override Point RightPoint() { return new Point(-1, 0); }
        public override Point BackwardsPoint() { return new Point(0, -1); }

        /// <summary>
        /// In XNA, Vector3.Backward is +Z, so board +Y maps to world +Z, and Vector3.Right (+X)
        /// matches LeftPoint.
        /// </summary>
        public override Vector3 ForewardVector() { return Vector3.Backward; }
        public override Vector3 LeftVector() { return Vector3.Right; }
        public override Vector3 RightVector() { return Vector3.Left; }
        public override Vector3 BackwardsVector() { return Vector3.Forward; }
		
		public override int ForewardX() {return 0; }
		public override int LeftX() {return 1; }
		public override int RightX() {return -1; }
		public override int BackwardsX() {return 0; }
		
		public override int ForewardY() {return 1; }
		public override int LeftY() {return 0; }
		public override int RightY() {return 0; }
		public override int BackwardsY() {return -1; }
		
		/// <summary>
		/// True when b lies in a later row than a, that is, closer to the south edge.
		/// </summary>
		public override bool MoreForeward(int ax, int ay, int bx, int by) { return by > ay; }
		

        /// <summary>
        /// Uses &gt;= rather than ==, so rows past the last one also count as winning.
        /// </summary>
        public override bool IsInWinZone(int x, int y) { return y >= Sc.HeightInTiles - 1; }
        public override float RotationTowardTargetSide() { return Tile.TWOSEVENTY; }

        public override float RotationToSide(Player.BoardSideType side)
        {
            switch (side)
            {
                case Player.BoardSideType.South:
                    return Tile.ZERO;
                case Player.BoardSideType.East:
                    return Tile.NINETY;
                case Player.BoardSideType.North:
                    return Tile.ONEEIGHTY;
                case Player.BoardSideType.West:
                    return Tile.TWOSEVENTY;
            }
            // Any side not matched above falls through to the same value as South.
            return Tile.ZERO;
        }
        public override string BoardSideToI18NString() { return Resources.board_side_south; }
        /// <summary>
        /// World-space centre of the target side: half the width across, and 100 units in from the
        /// far Z edge.
        /// </summary>
        public override Vector3 TargetSideCenter() { return new Vector3(Sc.WidthInUnits / 2, 0, Sc.HeightInUnits - 100); }

        public override PlayerDestinationProcessor LeftDirectionProcessor() { return PlayerDestinationProcessor.EAST; }
        public override PlayerDestinationProcessor RightDirectionProcessor() { return PlayerDestinationProcessor.WEST; }
        public override PlayerDestinationProcessor BackwardsDirectionProcessor() { return PlayerDestinationProcessor.NORTH; }

        public override Vector2 MinimapRotateBoardCoords(float boardx, float boardy)
        {
            // Rotates the board by 180 degrees; on a 10 by 10 board, tile (2,3) maps to (7,6).
            return new Vector2(Sc.WidthInTiles - boardx -1 , Sc.HeightInTiles - boardy -1 );
        }
        
        public override float FractionToTarget(Point boardPt) {
            
            // Progress as a row fraction: row 5 on a 20-row board gives 0.25, and the last row
            // gives (H-1)/H rather than 1.
            return (float)boardPt.Y / Sc.HeightInTiles;
        }
    }
}
