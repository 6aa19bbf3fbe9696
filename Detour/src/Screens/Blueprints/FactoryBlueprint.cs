using static Detour.Graphics.DetourModel;
namespace Detour.Screens.Blueprints {
    using System;
    using PalmEngine;

    /// <summary>
    /// The factory blueprint.
    /// </summary>
    public class FactoryBlueprint : Blueprint {
        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryBlueprint"/> class.
        /// </summary>
        /// <param name="owner"> The original owner. </param>
        public FactoryBlueprint(Player owner)
            : base(owner, FactoryModel.ModelId) {
        }

        /// <summary>
        /// Update our the state of our blueprint.
        /// </summary>
        public override void Update() {
            // Gives an edge factory the rotation that faces into the board. The checks run in the
            // order north, south, east, west, so a tile on two edges takes the first match. Off
            // any edge the previous rotation is kept.
            if (Owner.FocusTile.IsOnBoardEdge(Player.BoardSideType.North)) {
                this.Rotation = Tile.NINETY;
            } else if (Owner.FocusTile.IsOnBoardEdge(Player.BoardSideType.South)) {
                this.Rotation = Tile.TWOSEVENTY;
            } else if (Owner.FocusTile.IsOnBoardEdge(Player.BoardSideType.East)) {
                this.Rotation = Tile.ZERO;
            } else if (Owner.FocusTile.IsOnBoardEdge(Player.BoardSideType.West)) {
                this.Rotation = Tile.ONEEIGHTY;
            }

            base.Update();
        }

        public override bool CanBePlaced(int boardx, int boardy, float rotation) {
            // The board is indexed row first, so [boardy][boardx].
            Tile Focus = DetourBase.Sc.Board[boardy][boardx];
            // No factories in corners.
            if ((Focus.BoardX == 0 && Focus.BoardY == 0) ||
                (Focus.BoardX == DetourBase.Sc.WidthInTiles - 1 && Focus.BoardY == 0) ||
                (Focus.BoardX == 0 && Focus.BoardY == DetourBase.Sc.HeightInTiles - 1) ||
                (Focus.BoardX == DetourBase.Sc.WidthInTiles - 1 && Focus.BoardY == DetourBase.Sc.HeightInTiles - 1)) {
                return false;
            }
            // Check if it's on the edge.
            // Here I assume any edge will be ok as long as it's not too near the others.
            if (!DetourBase.Sc.IsOnAnyEdge(Focus.BoardX, Focus.BoardY)) {
                return false;
            }
            // The tile that would hold the other end of the factory must also be clear of other
            // factories, so both tiles are checked.
            if (Focus.IsTooNearAnyFactory() || Focus.OtherFactoryTile.IsTooNearAnyFactory()) {
                return false;
            }

            return true;
        }

        public override void PerformInEditorPlacement() {
            // Factories cannot be placed directly in the editor. Callers must use the
            // colour-selection path instead.
            throw new InvalidOperationException("Factory blueprints are only placed after setting their color.");
        }
    }
}
