/*
 * Preview for placing dynamite. In the editor it can go anywhere; in play only on a non-foggy,
 * placeable tile that is neither a factory nor too near an enemy factory.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.GamePlay;
using Detour.Graphics;
using static Detour.Graphics.DetourModel;
using Detour.Sfx;
using Detour.NetFacade;

namespace Detour.Screens.Blueprints {
  public class DynamiteBlueprint : Blueprint {
    public DynamiteBlueprint(Player owner)
      : base(owner, DynamiteModel.ModelId) {
    }

    public override void Update() {
      base.Update();
      // Set after the base update on every call, which holds the preview at a raised offset of 55.
      VertOffset = 55;
    }

    public override bool CanBePlaced(int boardx, int boardy, float rotation) {
      if (InEditor) {
        return true;
      } else {
        var t = Sc.Board[boardy][boardx];
        return
          Owner.IsNotFoggy(t) &&
          Dynamite.IsPlaceableTile(t) &&
          !t.IsTooNearEnemyFactory(Owner.VirtualPosition) &&
          !t.IsFactory;
      }
    }

    public override void PerformInEditorPlacement() {
    }
  }
}
