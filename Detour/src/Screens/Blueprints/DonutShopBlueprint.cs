/*
 * Placement rules and editor placement for a donut shop blueprint. In the editor CanBePlaced
 * accepts any tile. In play it requires an unowned, unbridged tile of suitable terrain next to the
 * owner's roadway and at the required distance from enemy factories. PerformInEditorPlacement
 * writes a donut shop into the chosen tile and its symmetric counterparts.
 */
using static Detour.Graphics.DetourModel;
using Microsoft.Xna.Framework;

using Detour;
using Detour.Properties;



namespace Detour.Screens.Blueprints
{
    public class DonutShopBlueprint : Blueprint
    {
        public bool RotationWasSpecified;

        public DonutShopBlueprint(Player owner) : base(owner, DonutShopModel.ModelId) { }

        public override void Update()
        {
            base.Update();
        }

        public override bool CanBePlaced(int boardx, int boardy, float rotation)
        {
            if (InEditor)
                return true;

            Tile t = Sc.Board[boardy][boardx];
            // && binds tighter than ||, so grass and trees always qualify, while wetlands qualify
            // only when CharityTime is zero or less.
            if (IsCool(Owner.PlayerPosition)
                && (t.IsGrass || t.IsTrees || t.IsWetlands && Sc.CharityTime <= 0)
                && Sc.IsAdjacentToRoadwayAndOwnedBy(new Microsoft.Xna.Framework.Point(boardx, boardy),
                        Owner.VirtualPosition)
                && Sc.IsDistanceFromEnemyFactories(Owner, 5)
                && !Sc.IsBridged(boardx, boardy))
            {
                // Even when every terrain and position test passes, a tile that already has an
                // owner is refused.
                return t.Owner == Player.PlayerPositionType.None;
            }
            else
            {
                return false;
            }
        }

        public override void PerformInEditorPlacement()
        {
            Tile t = TheTile;


            // Visits up to 2 symmetric tiles at symmetry level 3 or below and up to 4 otherwise,
            // and stops early when SymmetryInc returns -1.
            for (int i = 0, rs = 0;
                rs < ((Gm.ALocalGamer.SymmetryLevel <= 3) ? 2 : 4);
                ++rs)
            {
                Tile edit = GetSymmetricTile(Gm.ALocalGamer.SymmetryLevel, t, i);
                // Tiles that already hold this model are skipped, so overlapping symmetric
                // positions are not placed twice.
                if (edit.GroundModelId != ModelId)
                {
                    // Before a bridge tile is replaced, the other end of the bridge is cleared to
                    // grass.
                    if (edit.IsBridge)
                    {
                        Tile bridgeHead = edit.OtherEndOfBridge;
                        if (bridgeHead != null)
                        {
                            Sc.ClearTileToGrass(null,
                                bridgeHead.BoardX, bridgeHead.BoardY);
                        }
                    }

                    Sc.AddDonutShop(Owner.GamerTag, edit.BoardX, edit.BoardY);
                }

                if (SymmetryInc(ref i) == -1)
                    break;
            }
        }
    }
}
