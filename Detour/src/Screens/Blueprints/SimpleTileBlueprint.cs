/*
 * Places a single tile's ground model or artifact on the board. In play, placement is allowed only
 * when IsCool accepts the owner's position and the target tile is grass, or is roadable when
 * PlaceAsRoad is set. The editor accepts any tile. Editor placement writes the same change to each
 * symmetric copy of the selected tile that the loop visits, then flags each copy for a neighbour
 * check.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PalmEngine;
using Detour.Constructions;
using static Detour.Graphics.DetourModel;


namespace Detour.Screens.Blueprints
{
    public class SimpleTileBlueprint : Blueprint
    {
        bool NoDisplay;
        /// <summary>
        /// When set, editor placement puts an artifact on a grass tile instead of replacing the
        /// ground model.
        /// </summary>
        bool AsArtifact;
        public bool PlaceAsRoad = false;
        public int MinTruckDistance = 0;

        public SimpleTileBlueprint(Player owner, int modelId)
            : base(owner, modelId)
        {
        }

        public SimpleTileBlueprint(Player owner, int modelId, bool noDisplay, bool asArtifact)
            : base(owner, modelId)
        {
            NoDisplay = noDisplay;
            AsArtifact = asArtifact;
        }

        public override void Update()
        {
            base.Update();
        }

        public override bool CanBePlaced(int boardx, int boardy, float rotation)
        {
            if (InEditor)
            {
                return true;
            }

            if (PlaceAsRoad)
            {
                return IsCool(Owner.PlayerPosition) && DetourBase.Sc.IsRoadable(Owner, boardx, boardy);
            }

            return IsCool(Owner.PlayerPosition) && DetourBase.Sc.Board[boardy][boardx].IsGrass;
        }

        public override void PerformInEditorPlacement()
        {
            var tile = TheTile;
            int rotMult = 0;
            DetourBase.Sc.IsDamagedInEditor = true;
            // Symmetry levels up to 3 visit at most two tiles, and higher levels at most four. The
            // loop also stops early when SymmetryInc returns -1.
            for (int j = 0; j < (DetourBase.Gm.ALocalGamer.SymmetryLevel <= 3 ? 2 : 4); j++)
            {
                var symTile = GetSymmetricTile(DetourBase.Gm.ALocalGamer.SymmetryLevel, tile, rotMult);
                if (AsArtifact)
                {
                    // An existing artifact of the same model is left untouched. Otherwise the tile
                    // becomes unowned grass with zero rotation.
                    if (symTile.Artifact == null || symTile.ArtifactModelId != ModelId)
                    {
                        symTile.Artifact = new Default(symTile);
                        symTile.ArtifactModelId = ModelId;
                        symTile.GroundModelId = GrassModel.ModelId;
                        symTile.Owner = Player.PlayerPositionType.None;
                        symTile.RotationRads = 0;
                        symTile.Artifact.RotationRads = 0;
                    }
                }
                else
                {
                    // Ground placement always removes any artifact. A tile that already has this
                    // ground model keeps its owner and rotation.
                    symTile.Artifact = null;
                    if (symTile.GroundModelId != ModelId)
                    {
                        DetourBase.Sc.ClearTileToGrass(null, symTile.BoardX, symTile.BoardY);
                        symTile.GroundModelId = ModelId;
                        symTile.Owner = Player.PlayerPositionType.None;
                        symTile.RotationRads = Scenario.RandomRotation();
                    }
                }
                symTile.FlagCheckForNeighborsNearAndFar();
                if (SymmetryInc(ref rotMult) == -1) break;
            }
        }
    }
}
