/*
 * Decides where nails may go. The static NailsPlacabilityCheck can be called without a blueprint.
 * It records in PlaceFailTooCloseToTruck whether the last refusal came from a nearby enemy truck,
 * so the reason can be read afterwards.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.GamePlay;
using Detour.Graphics;
using static Detour.Graphics.DetourModel;
using Detour.Sfx;
using Detour.NetFacade;

namespace Detour.Screens.Blueprints {
  public class NailsBlueprint : Blueprint {
    /// <summary>
    /// Manhattan distance in tiles below which a truck blocks placement.
    /// </summary>
    public static int MinPlaceDist = 4;
    public static bool PlaceFailTooCloseToTruck = false;
    public static bool PlaceFailTooCloseToFactory = false;

    public bool high = false;

    public NailsBlueprint(Player owner)
      : base(owner, NailsModel.ModelId) {
    }

    public override void Update() {
      // Setting high lifts the preview to 55 instead of 5; the offset is set before base.Update
      // runs.
      if (high) {
        this.VertOffset = 55;
      } else {
        this.VertOffset = 5;
      }

      base.Update();
    }

    public override bool CanBePlaced(int boardx, int boardy, float rotation) {
      if (InEditor) {
        return true;
      } else {
        return NailsPlacabilityCheck(Owner, boardx, boardy);
      }
    }

    public static bool NailsPlacabilityCheck(Player playerDoingPlace, int boardx, int boardy) {
      bool creaseStyleOverpass = false;

      var t = Sc.Board[boardy][boardx];
      var o = Sc.BridgeOverThis(boardx, boardy);

      // Cleared on each check, so an earlier truck refusal is not reported for a later failure.
      PlaceFailTooCloseToTruck = false;

      if (playerDoingPlace.IsFoggy(t)) return false;

      if (t.IsTooNearAnyFactory()) return false;

      // With no bridge overhead, the tile must be an enemy's roadway or bridge, must not be the
      // spot in front of a factory garage, and must be clear of that owner's trucks.
      if (o == null) {
        // on road
        creaseStyleOverpass = false;

        if (t.VirtualOwner == playerDoingPlace.VirtualPosition) return false;

        if (t.IsInFrontOfFactoryGarage) return false;

        if (TruckTooNear(playerDoingPlace, t.VirtualOwner, t.BoardX, t.BoardY)) {
          PlaceFailTooCloseToTruck = true;
          return false;
        }

        return t.IsRoadway || t.IsBridge;
      } else {
        // on bridge
        if (t.VirtualOwner == playerDoingPlace.VirtualPosition) {
          // With a bridge overhead, two owners matter. If both the ground and the bridge are the
          // placer's, placement is refused. If only one layer is the placer's, the other layer
          // must have an owner, and that owner's trucks must be far enough away.
          if (o.VirtualOwner == playerDoingPlace.VirtualPosition) {
            return false;
          } else {
            if (o.Owner == Player.PlayerPositionType.None) return false;

            creaseStyleOverpass = true;

            if (TruckTooNear(playerDoingPlace, o.VirtualOwner, t.BoardX, t.BoardY)) {
              PlaceFailTooCloseToTruck = true;
              return false;
            }
          }
        } else {
          if (o.VirtualOwner == playerDoingPlace.VirtualPosition) {
            if (t.Owner == Player.PlayerPositionType.None) return false;

            creaseStyleOverpass = false;

            if (TruckTooNear(playerDoingPlace, t.VirtualOwner, t.BoardX, t.BoardY)) {
              PlaceFailTooCloseToTruck = true;
              return false;
            }
          } else {
            if (creaseStyleOverpass) {
              if (TruckTooNear(playerDoingPlace, o.VirtualOwner, t.BoardX, t.BoardY)) {
                PlaceFailTooCloseToTruck = true;
                return false;
              }
            } else {
              if (TruckTooNear(playerDoingPlace, t.VirtualOwner, t.BoardX, t.BoardY)) {
                PlaceFailTooCloseToTruck = true;
                return false;
              }
            }
          }
        }

        return true;
      }
    }

    /// <summary>
    /// Scans every vehicle of opposing players at vpos, ignoring trucks that are exploding, being
    /// removed or driving off the board. Example: a truck at (5, 5) and a target at (7, 6) are 2 +
    /// 1 = 3 apart, which is under 4, so placement fails.
    /// </summary>
    public static bool TruckTooNear(Player playerDoingPlace, Player.PlayerPositionType vpos, int boardx, int boardy) {
      for (int i = 0; i < Gm.Players.Count; i++) {
        var other = Gm.Players[i];
        if (other.OtherTeam(playerDoingPlace)) {
          if (other.VirtualPosition == vpos) {
            for (int j = 0; j < other.Vehicles.Count; j++) {
              var v = other.Vehicles[j];

              if (v is Truck) {
                var t = v as Truck;

                if (!t.IsExploding && !t.IsRemoving && !t.IsDrivingOffBoard) {
                  if (Math.Abs(t.BoardX - boardx) + Math.Abs(t.BoardY - boardy) < MinPlaceDist) {
                    return true;
                  }
                }
              }
            }
          }
        }
      }

      return false;
    }

    public override void PerformInEditorPlacement() {
    }
  }
}
