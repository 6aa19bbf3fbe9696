/*
 * Direction table for a player whose target is the west edge of the board. Forward is toward
 * smaller board X, the win zone is column 0 and below, and left and right hand off to the south
 * and north processors. Board Y pairs with world Z, so left (board +Y) matches Vector3.Backward
 * (+Z) and right (board -Y) matches Vector3.Forward (-Z).
 */
using Microsoft.Xna.Framework;

namespace Detour {
  public class PlayerDestProcWest : PlayerDestinationProcessor {
    public override bool IsNorthSouth() {
      return false;
    }

    /// <summary>
    /// Column 0 is the target edge, a negative column is past it, and column WidthInTiles - 1 is
    /// the opposite edge.
    /// </summary>
    public override bool IsOnTargetEdge(int bx, int by) {
      return bx == 0;
    }

    public override bool IsOffTargetEdge(int bx, int by) {
      return bx < 0;
    }

    public override bool IsOppositeTargetEdge(int bx, int by) {
      return bx == Sc.WidthInTiles - 1;
    }

    public override Point ForewardPoint() {
      return new Point(-1, 0);
    }

    public override Point LeftPoint() {
      return new Point(0, 1);
    }

    public override Point RightPoint() {
      return new Point(0, -1);
    }

    public override Point BackwardsPoint() {
      return new Point(1, 0);
    }

    public override Vector3 ForewardVector() {
      return Vector3.Left;
    }

    public override Vector3 LeftVector() {
      return Vector3.Backward;
    }

    public override Vector3 RightVector() {
      return Vector3.Forward;
    }

    public override Vector3 BackwardsVector() {
      return Vector3.Right;
    }

    public override int ForewardX() {
      return -1;
    }

    public override int LeftX() {
      return 0;
    }

    public override int RightX() {
      return 0;
    }

    public override int BackwardsX() {
      return 1;
    }

    public override int ForewardY() {
      return 0;
    }

    public override int LeftY() {
      return 1;
    }

    public override int RightY() {
      return -1;
    }

    public override int BackwardsY() {
      return 0;
    }

    public override bool MoreForeward(int ax, int ay, int bx, int by) {
      return ax > bx;
    }

    public override bool IsInWinZone(int x, int y) {
      return x <= 0;
    }

    public override float RotationTowardTargetSide() {
      return Tile.ONEEIGHTY;
    }

    /// <summary>
    /// Angles are measured in this west-facing frame: the target side is zero, then South 90, East
    /// 180 and North 270. Any other value falls back to zero.
    /// </summary>
    public override float RotationToSide(Player.BoardSideType side) {
      switch (side) {
        case Player.BoardSideType.West: return Tile.ZERO;
        case Player.BoardSideType.South: return Tile.NINETY;
        case Player.BoardSideType.East: return Tile.ONEEIGHTY;
        case Player.BoardSideType.North: return Tile.TWOSEVENTY;
      }
      return Tile.ZERO;
    }

    public override string BoardSideToI18NString() {
      return Properties.Resources.board_side_west;
    }

    public override Vector3 TargetSideCenter() {
      return new Vector3(100, 0, Sc.HeightInUnits / 2);
    }

    //left -> south
    public override PlayerDestinationProcessor LeftDirectionProcessor() {
      return SOUTH;
    }

    //right -> north
    public override PlayerDestinationProcessor RightDirectionProcessor() {
      return NORTH;
    }

    public override PlayerDestinationProcessor BackwardsDirectionProcessor() {
      return EAST;
    }

    /// <summary>
    /// Turns board coordinates for the minimap: with HeightInTiles 16, board (3, 4) maps to (11,
    /// 3).
    /// </summary>
    public override Vector2 MinimapRotateBoardCoords(float boardx, float boardy) {
      return new Vector2(Sc.HeightInTiles - boardy - 1, boardx);
    }

    /// <summary>
    /// Grows as X shrinks toward the target: with WidthInTiles 20, X 5 gives 0.75 and X 0 gives 1.
    /// </summary>
    public override float FractionToTarget(Point boardPt) {
      return (1.0f - ((float)boardPt.X) / (float)Sc.WidthInTiles);
    }
  }
}
