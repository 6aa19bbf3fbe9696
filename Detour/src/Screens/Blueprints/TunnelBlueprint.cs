/*
 * Places tunnel tiles. A new blueprint faces Tile.NINETY when its owner targets north or south,
 * and Tile.ZERO otherwise. Outside the editor, placement needs IsCool at the owner's position and
 * the board's tunnelable check. In the editor, PerformInEditorPlacement turns the chosen tile and
 * its symmetric copies into tunnel tiles.
 */
namespace Detour.Screens.Blueprints {
    public class TunnelBlueprint : Blueprint {
        public bool RotationWasSpecified;
        public TunnelBlueprint(Player owner) : base(owner, Graphics.DetourModel.TunnelModel.ModelId) {
            if (owner.PlayerTarget == Player.BoardSideType.North || owner.PlayerTarget == Player.BoardSideType.South)
                Rotation = Tile.NINETY;
            else
                Rotation = Tile.ZERO;
        }
        public override void Update() {
            base.Update();

        }
        public override bool CanBePlaced(int boardx, int boardy, float rotation) {
            if (InEditor)
                return true;
            return IsCool(Owner.PlayerPosition) && DetourBase.Sc.IsTunnelable(Owner, boardx, boardy);
        }
        
        public override void PerformInEditorPlacement() {
            Tile t = TheTile;
            int symmetryIndex = 0;
            // Symmetry levels below 4 visit 2 tiles and higher levels visit 4. The loop stops
            // early when SymmetryInc returns -1.
            int maxIterations = (DetourBase.Gm.ALocalGamer.SymmetryLevel < 4 ? 2 : 4);
            for(int iterations = 0; iterations < maxIterations; iterations ++) {
                Tile symTile = GetSymmetricTile(DetourBase.Gm.ALocalGamer.SymmetryLevel, t, symmetryIndex);
                // Tiles that already hold the tunnel model are skipped, so a tile reached twice
                // keeps its first rotation.
                if (symTile.GroundModelId != ModelId) {
                    if(symTile.IsBridge) {
                        Tile other = symTile.OtherEndOfBridge;
                        // A bridge tile is first cleared to water, and then overwritten as a
                        // tunnel.
                        DetourBase.Sc.ClearTileToWater(null, symTile.BoardX, symTile.BoardY);
                    }
                    symTile.Artifact = null;
                    symTile.GroundModelId = ModelId;
                    symTile.Owner = Player.PlayerPositionType.None;
                    RotateBySymmetryIndex(symmetryIndex, symTile);
                    symTile.LockRotation = true;
                    symTile.FlagCheckForNeighborsNearAndFar();
                }
                if (SymmetryInc(ref symmetryIndex) == -1)
                    break;
            }
        }
    }
}
