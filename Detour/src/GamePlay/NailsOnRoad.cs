/*
 * Places a nail hazard on a board tile as a vehicle owned by a player, and decides which players
 * can see it. Nails sit at one of three heights: road surface, halfway up on a bridge tile, or on
 * the bridge deck when created as high. Visibility is decided per viewer from removal state, board
 * position, game end, ownership, scanning and the viewer's scanner towers. The static helpers look
 * up or remove nails on a board cell by going through every player's vehicle list and matching the
 * cell and the high/low layer, so road-level and deck-level nails on one tile are handled
 * separately.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Detour.Graphics;
using Detour.ScreenComponents;
using static Detour.Graphics.DetourModel;

namespace Detour.GamePlay
{
    public class NailsOnRoad : Vehicle
    {
        /// <summary>
        /// The tile the nails were placed on; the static lookups do not use it and instead match on
        /// the vehicle's current world position.
        /// </summary>
        public Tile Target;
        /// <summary>
        /// Layer flag: true for nails on the bridge deck. IsNailedTile and RemoveTileNails only
        /// match nails whose flag equals the requested layer.
        /// </summary>
        public bool High;

        /// <summary>
        /// World X is the board column times TileSpacing, world Z comes from BoardToWorld of the
        /// row, and Y starts at the default surface height before the body below may raise it.
        /// </summary>
        public NailsOnRoad(Player owner, Tile target, bool high) :
            base(owner, new Vector3(target.LocationBoard.X * Scenario.TileSpacing,Tile.DefaultSurfaceHeight, 
                                    DetourBase.BoardToWorld(target.LocationBoard.Y)), 
                 NailsModel.ModelId,owner.PositionColorColor)
        {
            DontRemoveOnTileChange = true;

            // High nails go to full bridge height; low nails on a bridge tile sit at half that
            // height, between the road and the deck; any other low nails stay at surface height.
            if (high)
            {
                LocationWorld.Y = Tile.DefaultSurfaceHeight + Tile.DefaultBridgeHeight;
            }
            else
                if (target.IsBridge)
                {
                    LocationWorld.Y = Tile.DefaultSurfaceHeight + Tile.DefaultBridgeHeight/2;
                    DontRemoveOnTileChange = true;
                }
            

            Target = target;
            TimeToRemoval = 180000;
            High = high;
        }

        /// <summary>
        /// Checks run in order: nails flagged for removal are hidden from everyone, then any of the
        /// listed conditions shows them, and otherwise only a working scanner tower nearby can
        /// reveal them.
        /// </summary>
        public override bool IsVisibleToViewer(Player viewingPlayer)
        {
            //Not supposed to be there anymore
            if (NeedsRemoval)
            {                
                return false;
            }

            //Always visible off the board, once there is a winner, to the owner, or while scanning.
            if (Sc.IsOffBoard(BoardX, BoardY) || Gm.HasWinner || (viewingPlayer.VirtualPosition == Owner.VirtualPosition)
                || (viewingPlayer.ScanTimer > -2))
            {
                return true;
            }

            // A tower reveals the nails when its EMP cooldown has run out and it is within 4 cells
            // on both axes, a 9x9 square. For example, a tower at (10,10) reveals nails at (14,6)
            // but not at (15,10).
            for (int i = 0; i < viewingPlayer.ScannerTowers.Count; i++)
            {
                Tile t = viewingPlayer.ScannerTowers[i];

                if ((t.EmpCooldown <= 0) && (Math.Abs(t.BoardX - BoardX) <= 4)
                    && (Math.Abs(t.BoardY - BoardY) <= 4))
                {
                    return true;                    
                }
            }

            return false;
        }

        public override void Update()
        {         
            base.Update();
        }

        #region Static Methods
        /// <summary>
        /// Returns the first nails found on cell (x,y) in the requested layer that are not already
        /// flagged for removal, searching players and then their vehicles in list order. Returns
        /// null for an off-board cell or when nothing matches.
        /// </summary>
        public static NailsOnRoad IsNailedTile(int x, int y, bool high)
        {
            if (!Sc.IsOnBoard(x, y))
            {
                return null;
            }

            Tile t = Sc.Board[y][x];

            for (int pi = 0; pi < Gm.Players.Count; pi++)
            {
                for (int vi = 0; vi < Gm.Players[pi].Vehicles.Count; vi++)
                {
                    Vehicle v = Gm.Players[pi].Vehicles[vi];
                    
                    // The cell is worked out again from the vehicle's world position rather than
                    // taken from Target.
                    Point p = DetourBase.WorldToBoard(ref v.LocationWorld);

                    if (v is NailsOnRoad)
                    {
                        if ((p.X == x) && (p.Y == y)
                             && (!v.NeedsRemoval))
                        {
                            NailsOnRoad target = v as NailsOnRoad;

                            if (high)
                            {
                                if (target.High)
                                    return target;
                            }
                            else if (!target.High)
                                return target;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Flags every nails vehicle on cell (x,y) in the given layer for removal, including ones
        /// already flagged. Off-board cells are ignored.
        /// </summary>
        public static void RemoveTileNails(int x, int y, bool high)
        {
            if (!Sc.IsOnBoard(x, y))
            {
                return;
            }

            Tile t = Sc.Board[y][x];

            for (int pi = 0; pi < Gm.Players.Count; pi++)
            {
                for (int vi = 0; vi < Gm.Players[pi].Vehicles.Count; vi++)
                {
                    Vehicle v = Gm.Players[pi].Vehicles[vi];
                   
                    Point p = DetourBase.WorldToBoard(ref v.LocationWorld);

                    if (v is NailsOnRoad)
                    {
                        if ((p.X == x) && (p.Y == y))
                        {
                            NailsOnRoad target = v as NailsOnRoad;

                            if (target.High == high)
                            {
                                target.NeedsRemoval = true;

                                // For each nails flagged, every local human player whose fog does
                                // not hide the tile gets construction dust at the tile. Two
                                // matching nails therefore produce dust twice.
                                for (int i = 0; i < Gm.Players.Count; i++)
                                {
                                    Player p2 = Gm.Players[i];

                                    if (!p2.IsAI && p2.IsLocal && p2.IsNotFoggy(t))
                                    {
                                        p2.PlaceConstructionDust(t.LocationBoard);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
