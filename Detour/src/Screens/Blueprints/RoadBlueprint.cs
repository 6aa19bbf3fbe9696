/*
 * Preview for laying road. Outside the editor it can be placed only where the tile and
 * Sc.IsRoadable accept the owner. In the editor it is always placeable, and it stamps its road
 * model onto the focused tile and onto each symmetric copy.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.Graphics;

namespace Detour.Screens.Blueprints
{
    public class RoadBlueprint : Blueprint
    {

        public RoadBlueprint(Player owner)
            : base(owner, DetourModel.RoadStraightModel.ModelId)
        {
            Rotation = Tile.NINETY;
        }

        public RoadBlueprint(Player owner, int modelId, float rotation)
            : base(owner, modelId)
        {
            Rotation = rotation;
        }

        public override void Update()
        {
            base.Update();
        }

        public override bool CanBePlaced(int boardx, int boardy, float rotation)
        {
            if (InEditor) { return true; }
            else return IsCool(Owner.PlayerPosition) && Sc.IsRoadable(Owner, boardx, boardy);
        }

        public override void PerformInEditorPlacement()
        {
            Tile thisTile = TheTile;

            int SymmetryIndex = 0;
            // Levels up to 3 allow two copies, and higher levels allow four. SymmetryInc can end
            // the loop sooner: at level 1 it stops after index 0, so only one tile is edited.
            int numSymmetries = DetourBase.Gm.ALocalGamer.SymmetryLevel <= 3 ? 2 : 4;
            for (int i=0; i<numSymmetries; i++)
            {
                Tile symTile = GetSymmetricTile(DetourBase.Gm.ALocalGamer.SymmetryLevel, thisTile, SymmetryIndex);
                
                // Each target tile is cleared first. A tile whose ground model then differs
                // becomes unowned road with no artifact and is flagged for a neighbour check.
                Sc.ClearTileToGrass(null, symTile.BoardX, symTile.BoardY);

                if (symTile.GroundModelId != ModelId)
                {
                    symTile.Artifact = null;
                    symTile.GroundModelId = ModelId;
                    symTile.Owner = Player.PlayerPositionType.None;
                    symTile.FlagCheckForNeighborsNearAndFar();
                }

                
                if (SymmetryInc(ref SymmetryIndex)==-1)
                {
                    return;
                }
            }
        }
    }
}
