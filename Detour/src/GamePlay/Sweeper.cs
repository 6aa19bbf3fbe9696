/*
 * Owner-tinted street-sweeper vehicle. While it is updated, it removes nails from its tile, counts
 * each removal in its owner's stats, and starts driving off when it reaches the owner's target
 * edge. Repath aims it at the owner's factory front tile when it sits on the factory tile, and
 * otherwise at its current tile. Only the leader box computes that path. Each update also poses
 * the model's parts from the cab drag state, including a spinning part.
 */
using Microsoft.Xna.Framework;
using Detour.Graphics;

namespace Detour.GamePlay
{
    public class Sweeper : WaypointVehicle
    {
        public Sweeper(Player owner, Vector3 location, int modelId)
            : base(owner, location, modelId, owner.PositionColorColor)
        {
            EngineSoundCueName = "object_sweeper";
            OwnerTint = Owner.PositionColorColor;
        }

        public Sweeper(Player owner, Point boardLocation)
            : base(owner, DetourBase.BoardToWorld(boardLocation.X, boardLocation.Y), DetourModel.StreetSweeperModel.ModelId, owner.PositionColorColor)
        {
            EngineSoundCueName = "object_sweeper";
            OwnerTint = Owner.PositionColorColor;

        }

        public override void Update()
        {
            // Once a winner exists, even the base vehicle update stops.
            if (DetourBase.Gm.HasWinner)  return;  // Cease to update if you gotta a winna.

            base.Update();

            // With no target side, or once the sweeper is marked for removal, neither edge checks,
            // sweeping nor part posing happen.
            if (Owner.PlayerTarget == Player.BoardSideType.None || NeedsRemoval) return;

            #region drive off edge if on edge
            if (DetourBase.Sc.IsOnBoardEdge(Owner.PlayerTarget, BoardX, BoardY) && !IsDrivingOffBoard)
                MakeDriveOffBoard();
            #endregion

            #region Nails
            int boardX = BoardX;
            int boardY = BoardY;
            NailsOnRoad nail = NailsOnRoad.IsNailedTile(boardX, boardY, IsOnBridge());
            // A tile's nails are removed as a whole on the sweeper's deck level, and NailsSwept
            // goes up by one per tile.
            if (nail != null)
            {
                NailsOnRoad.RemoveTileNails(boardX, boardY, IsOnBridge());
                Owner.Stats.NailsSwept++;
            }
            #endregion

            CabDragState.Update(Interps.XYZ);
            this.Rotation = CabDragState.Angles;
            // Moves the cab by -50 in X, applies the drag matrix, then adds the scroll offset once.
            Matrix correction = Matrix.CreateTranslation(-50f, 0, 0) * CabDragState.Mat * Matrix.CreateTranslation(0, 0, DetourBase.Sc.ScrollOffset);
            Matrix m;
            // Parts 2 and 3 take the correction alone. Part 1 is offset by (14, 60, 0). Part 0 has
            // the same offset and also spins about Y at 6 rad/s, which is about one turn every
            // 1.05 s of game time.
            foreach (DetourAnimatedModel model in TheModel)
            {
                model.World = Matrix.Identity;
                model.SetPartMatrix(3, ref correction);
                model.SetPartMatrix(2, ref correction);
                m = Matrix.CreateRotationY((float)Detour.Gt.TotalGameTime.TotalSeconds * 6f) * Matrix.CreateTranslation(14f, 60f, 0) * correction;
                model.SetPartMatrix(0, ref m);
                m = Matrix.CreateTranslation(14f, 60f, 0) * correction;
                model.SetPartMatrix(1, ref m);
            }

        }

        public override void Repath()
        {
            // Tile move time is set on every call, before the leader check, so non-leader boxes
            // get it too.
            MoveTimePerTile = .4f;
            if (!DetourBase.Gm.IsLeaderBox) return;
            int destX = BoardX;
            int destY = BoardY;
            // The destination defaults to the current tile. Only a sweeper standing on its owner's
            // factory tile is sent to the tile in front of the factory.
            if ((Owner.FactoryTile != null) && (Owner.FactoryTile.LocationBoard == LocationBoard))
            {
                Tile dt = Owner.FactoryInFrontTile;
                destX = dt.BoardX;
                destY = dt.BoardY;
            }

            DetourBase.Sc.FindBestPathActual(Owner.PlayerPosition, destX, destY, 3, WayPoints);
            SetWaypointDuration();
            // The next repath can come just after one tile's move, 0.41 s.
            TimeToNextRepathMinimum = MoveTimePerTile + 0.01f;

            // With no path, a sweeper at the target edge drives off. Elsewhere its removal
            // countdown is capped at 10.
            if (WayPoints.Count == 0)
            {
                if (DetourBase.Sc.IsOnBoardEdge(Owner.PlayerTarget, destX, destY))
                {
                    MakeDriveOffBoard();
                }
                else     // if ... not on board edge.
                {
                    if (TimeToRemoval > 10) TimeToRemoval = 10;
                }
                return;
            }
            WaypointMove();
            if (TheState == VehicleState.InGarage)
                TheState = VehicleState.Moving;
        }
    }
}
