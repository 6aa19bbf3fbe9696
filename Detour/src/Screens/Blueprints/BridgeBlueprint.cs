/*
 * Placement preview and editor placement for bridges. The constructors turn the model toward the
 * owner's target side. CanBePlaced checks a three-tile span in the editor and defers to the
 * board's own bridge rule in play. PerformInEditorPlacement writes the bridge into the symmetric
 * copies of the chosen tile that pass that check.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.GamePlay;
using Detour.Graphics;
using static Detour.Graphics.DetourModel;
using Detour.Sfx;
using Detour.NetFacade;

namespace Detour.Screens.Blueprints {
  public class BridgeBlueprint : Blueprint {
    public BridgeBlueprint(Player owner)
      : base(owner, BridgeModel.ModelId) {
      // Starts at zero, which is kept for any target not listed below, and turns a quarter step
      // per side: North 90, West 180, South 270.
      Rotation = Tile.ZERO;
      if (owner.PlayerTarget == Player.BoardSideType.North) {
        Rotation = Tile.NINETY;
      } else if (owner.PlayerTarget == Player.BoardSideType.West) {
        Rotation = Tile.ONEEIGHTY;
      } else if (owner.PlayerTarget == Player.BoardSideType.South) {
        Rotation = Tile.TWOSEVENTY;
      }
    }

    /// <summary>
    /// Same orientation rule, but uses the damaged bridge model; the flag's value is not read.
    /// </summary>
    public BridgeBlueprint(Player owner,bool useDammagedModel)
      : base(owner, BridgeDamagedModel.ModelId) {
      Rotation = Tile.ZERO;
      if (owner.PlayerTarget == Player.BoardSideType.North) {
        Rotation = Tile.NINETY;
      } else if (owner.PlayerTarget == Player.BoardSideType.West) {
        Rotation = Tile.ONEEIGHTY;
      } else if (owner.PlayerTarget == Player.BoardSideType.South) {
        Rotation = Tile.TWOSEVENTY;
      }
    }

    public override void Update() {
      base.Update();
    }

    public override bool CanBePlaced(int boardx, int boardy, float rotation) {
      if (InEditor) {
        var lsb = Sc.Board[boardy][boardx];

        if (Sc.IsOffBoard(boardx,boardy)) return false;

        if (lsb.IsBridge) return false;

        // The bridge spans three tiles along its rotation: here the start, the middle at boardx +
        // 1 and the far end at boardx + 2. The middle must not lie under a bridge or already be an
        // X-axis bridge, and the far end must be a landing spot that is not already a bridge.
        if (rotation == Tile.ZERO) {
          if (Sc.IsOffBoard(boardx + 2, boardy)) return false;
          if (Sc.Board[boardy][boardx + 2].IsBridge) return false;

          if (Sc.Board[boardy][boardx+1].IsUnderABridge) return false;
          if (Sc.Board[boardy][boardx + 1].IsXBridge) return false;

          var otherTile = Sc.Board[boardy][boardx + 2];

          if (!Sc.IsBridgeLandingSpot(otherTile, Owner)) return false;
        } else if (rotation == Tile.ONEEIGHTY) {
          if (Sc.IsOffBoard(boardx - 2, boardy)) return false;
          if (Sc.Board[boardy][boardx - 2].IsBridge) return false;

          if (Sc.Board[boardy][boardx - 1].IsUnderABridge) return false;
          if (Sc.Board[boardy][boardx - 1].IsXBridge) return false;

          var otherTile = Sc.Board[boardy][boardx - 2];
          if (!Sc.IsBridgeLandingSpot(otherTile, Owner)) return false;
        } else if (rotation == Tile.NINETY) {
          if (Sc.IsOffBoard(boardx, boardy - 2)) return false;
          if (Sc.Board[boardy-2][boardx].IsBridge) return false;

          if (Sc.Board[boardy - 1][boardx].IsUnderABridge) return false;
          if (Sc.Board[boardy - 1][boardx].IsYBridge) return false;

          var otherTile = Sc.Board[boardy-2][boardx];
          if (!Sc.IsBridgeLandingSpot(otherTile, Owner)) return false;
        } else if (rotation == Tile.TWOSEVENTY) {
          if (Sc.IsOffBoard(boardx, boardy + 2)) return false;
          if (Sc.Board[boardy+2][boardx].IsBridge) return false;

          if (Sc.Board[boardy + 1][boardx].IsUnderABridge) return false;
          if (Sc.Board[boardy + 1][boardx].IsYBridge) return false;

          var otherTile = Sc.Board[boardy + 2][boardx];
          if (!Sc.IsBridgeLandingSpot(otherTile, Owner)) return false;
        }

        // Whatever the rotation, the starting tile must also be a landing spot.
        if (!Sc.IsBridgeLandingSpot(lsb, Owner)) return false;

        return true;
      } else {
        return Sc.IsBridgeable(Owner, boardx, boardy, rotation);
      }
    }

    public override void PerformInEditorPlacement() {
      if (!CanBePlaced()) return;

      var rootmt = TheTile;

      int symmInd = 0;

      // Makes two symmetric copies for symmetry levels up to 3 and four above that; SymmetryInc
      // returning -1 ends the loop early.
      for (int i = 0; i < ((Gm.ALocalGamer.SymmetryLevel <= 3) ? 2 : 4); i++) {
        var mt = GetSymmetricTile(Gm.ALocalGamer.SymmetryLevel, rootmt, symmInd);

        // Tiles already holding this model are skipped, and each copy is checked with the rotation
        // mirrored for its symmetry index.
        if (mt.GroundModelId != ModelId && CanBePlaced(mt.BoardX, mt.BoardY, RotateBySymmetryIndex(symmInd, Rotation))) {
          Sc.ClearTileToWater(null, mt.BoardX, mt.BoardY);
          // The tile is rotated before its rotation vector is read, so the far end cleared two
          // tiles along it follows the mirrored direction. With an offset of (1, 0), that far end
          // is BoardX + 2.
          RotateBySymmetryIndex(symmInd, mt);
          var goffset = Tile.GetRotationVector(mt.RotationRads);
          Sc.ClearTileToWater(null, mt.BoardX + goffset.X * 2, mt.BoardY + goffset.Y * 2);

          mt.Artifact = null;
          mt.GroundModelId = this.ModelId;
          mt.Owner = Player.PlayerPositionType.None;

          mt.FlagCheckForNeighborsNearAndFar();

          mt.OtherEndOfRawBridge.IsBridgeFarEndFlag = true;
        }

        if (SymmetryInc(ref symmInd) == -1) break;
      }
    }
  }
}
