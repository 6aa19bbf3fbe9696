/*
 * Places air turrets from the map editor and repeats the placement on symmetric tiles according to
 * the local gamer's symmetry level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.Screens;
using Detour.Graphics;
using Detour.GamePlay;
using static Detour.Graphics.DetourModel;

namespace Detour.Screens.Blueprints
{
    public class AirTurretBlueprint : TowerBlueprint
    {
        public AirTurretBlueprint(Player owner)
            : base(owner, TurretAirModel.ModelId)
        {
        }

        public override void Update()
        {
            base.Update();
        }

        public override void PerformInEditorPlacement()
        {
            Tile tile = this.TheTile;
            int symmLvl = DetourBase.Gm.ALocalGamer.SymmetryLevel;

            // Above symmetry level 3, placements go on all 4 corners
            int numPlacesToTry = (symmLvl <= 3) ? 2 : 4;

            int lastSymmDir = 0;
            for (int i = 0; i < numPlacesToTry; ++i)
            {
                // Each pass asks for the tile mirrored in direction lastSymmDir; tiles that
                // already hold this model are left alone, so an overlapping mirror position gets
                // no second turret.
                Tile newTile = GetSymmetricTile(DetourBase.Gm.ALocalGamer.SymmetryLevel, tile, lastSymmDir);

                if (newTile.GroundModelId != ModelId)
                {
                    // When the target is a bridge, the bridge's other end is cleared to grass
                    // before the turret is added.
                    if (newTile.IsBridge)
                    {
                        Tile end2 = newTile.OtherEndOfBridge;
                        if (end2 != null)
                        {
                            DetourBase.Sc.ClearTileToGrass(null, end2.BoardX, end2.BoardY);
                        }
                    }

                    DetourBase.Sc.AddAirTurret(Owner.GamerTag, newTile.BoardX, newTile.BoardY);
                }

                // SymmetryInc advances lastSymmDir by reference; a return of -1 stops the loop
                // before the remaining passes.
                if (SymmetryInc(ref lastSymmDir) == -1)
                    { break;}
            }
        }
    }
}
