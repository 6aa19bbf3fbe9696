/*
 * Bulldozes a tile. The client's TellHost sends the coordinates of its focused tile and its scroll
 * count. The host rebases the row, re-checks that the tile may be removed, charges RoadDestroyCost
 * and broadcasts. Each receiver takes the host's coin total, puts the tile on cooldown and clears
 * it by kind. A bridge is cleared at both ends and the middle, a tunnel becomes water with
 * mountain ground, and anything else becomes grass, or a tower-defense lane reset in
 * turret-defense games. Each receiver then places construction dust and refreshes the builder's
 * turret count.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.NetFacade;
using Detour.Screens.Blueprints;
using Detour.Screens;
using static Detour.Graphics.DetourModel;

using Detour.Achievements;
using Detour.GamePlay;

namespace Detour.Communicators
{
    /// <summary>
    /// Remove a road, bridge, tunnel, turret, donut shop, rocks or trees
    /// 
    /// Client *Tells* --> Server
    /// "remove the tile in focus on Server Side"
    /// 
    /// Broadcast <--- Server
    /// </summary>
    class RemoveRoadTile : Communicator
    {
    
        public override String ToString()
        {
            return "RemoveRoadTile:Communicator";
        }

        public static ushort Id
        {
            get
            {
                const ushort CommId = 14;
                return CommId;
            }
        }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            Point Dest = p.FocusCoords;
            Tile Existing = DetourBase.Sc.Board[Dest.Y][Dest.X];

            if (DetourBase.Gm.IsTurretDefense)
            {
                return Existing.IsTowerDefensePlacable;
            }
            else
            {
                // By operator precedence this reads as (owned and one of the five buildable kinds)
                // or rocky or trees. Rocks and trees are therefore removable by any player,
                // whoever owns them.
                return (Existing.Owner == p.PlayerPosition &&
                     (Existing.IsRoadway || Existing.IsBridge || Existing.IsAnyTurret || Existing.IsDonutShop || Existing.IsTunnel) ||
                     Existing.IsRocky || Existing.IsTrees);
            }
        }

        #region Implementations
        public override void TellHostImpl(Player p, params object[] args)
        {
            Point Dest = p.FocusCoords;
            Tile Existing = DetourBase.Sc.Board[Dest.Y][Dest.X];
            WriteGamerTag(p);
            ThePacketWriter.Write((byte)(Dest.X));
            ThePacketWriter.Write((byte)(Dest.Y));
            // The scroll count lets the host map this row onto its own board, which may have
            // scrolled a different amount.
            ThePacketWriter.Write(DetourBase.Sc.TotalRowsScrolled);
        }

        public override void ProcessTellHostImpl()
        {
            string GamerTag = ThePacketReader.ReadString();
            int x = (int)ThePacketReader.ReadByte();
            int y = (int)ThePacketReader.ReadByte();
            int RowsScrolled = ThePacketReader.ReadInt32();

            Player p = DetourBase.Gm.FindPlayerByGamerTag(GamerTag);

            if (null == p) return;


            // For example, if the sender had scrolled 8 rows and the host 6, RowsMine is 2, so y 3
            // refers to host row 5.
            int RowsMine = (RowsScrolled - DetourBase.Sc.TotalRowsScrolled);
            if (DetourBase.Sc.IsOffBoard(x, y + RowsMine))
            {
                return;
            }
            Tile Existing = DetourBase.Sc.Board[y + RowsMine][x];


            // In turret-defense games, a placeable tile with enough coins is charged and broadcast
            // here. If that test fails, control falls through to the normal ownership test below
            // rather than stopping.
            if (DetourBase.Gm.IsTurretDefense && Existing.IsTowerDefensePlacable
                    && p.Coins >= p.BuildCostCalc.RoadDestroyCost(p))
            {
                p.Coins -= p.BuildCostCalc.RoadDestroyCost(p);
                Broadcast(p, new object[] { x, y, RowsScrolled });
              
            }
            else if (Existing.Owner == p.PlayerPosition &&
                     (Existing.IsRoadway || Existing.IsBridge || Existing.IsAnyTurret || Existing.IsDonutShop || Existing.IsTunnel) ||
                     Existing.IsRocky || Existing.IsTrees)
            {
                // A failed coin check drops the request silently, with no broadcast.
                if (p.Coins >= p.BuildCostCalc.RoadDestroyCost(p))
                {
                    p.Coins -= p.BuildCostCalc.RoadDestroyCost(p);
                    Broadcast(p, new object[] { x, y, RowsScrolled });
                }
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            int x = (int)args[0];
            int y = (int)args[1];
            int RowsScrolled = (int)args[2];
            WriteGamerTag(p);
            ThePacketWriter.Write((byte)(x));
            ThePacketWriter.Write((byte)(y));
            ThePacketWriter.Write(RowsScrolled);
            // The coins are written after the host's deduction, so every receiver gets the same
            // total.
            ThePacketWriter.Write(p.Coins);

        }

        
        public override void ReceiveImpl(IGamer n)
        {
            String GamerTag = ThePacketReader.ReadString();
            int x = (int)ThePacketReader.ReadByte();
            int y = (int)ThePacketReader.ReadByte();

            int RowsScrolled = ThePacketReader.ReadInt32();
            float Coins = ThePacketReader.ReadSingle();
            // The same row rebasing as on the host is repeated here, using this machine's scroll
            // count.
            int RowsMine = (RowsScrolled - DetourBase.Sc.TotalRowsScrolled);
            if (DetourBase.Sc.IsOffBoard(x, y + RowsMine))
            {
                return;
            }
            Tile Existing = DetourBase.Sc.Board[y + RowsMine][x];
            Player Builder = DetourBase.Gm.FindPlayerByGamerTag(GamerTag);

            if (null == Builder) return;
            // The host's coin total replaces the local value before the tile changes.
            Builder.Coins = Coins;

            // The cooldown is set before clearing. Segment mode uses a tiny 0.001 so the tile
            // becomes usable almost at once, while normal play uses COOLDOWN_AFTER_BULLDOZE.
            DetourBase.Sc.Board[y + RowsMine][x].Cooldown =
                (DetourBase.Sc.IsSegmentMode ? 0.001f : Tile.COOLDOWN_AFTER_BULLDOZE);

            // Bridges span several tiles, so removing one end also removes the other end found
            // through OtherEndOfBridge.
            if (Existing.IsBridge)
            {
                Tile OtherEnd = Existing.OtherEndOfBridge;

                DetourBase.Sc.ClearTileToRubble(Builder, Existing.BoardX, Existing.BoardY + RowsMine);
                DetourBase.Sc.ClearTileToRubble(Builder, OtherEnd.BoardX, OtherEnd.BoardY + RowsMine);

                // The middle tile is found by integer averaging of the two ends. For example, ends
                // at (3,7) and (5,7) give (4,7).
                Point Center = new Point((Existing.BoardX + OtherEnd.BoardX) / 2, (Existing.BoardY + OtherEnd.BoardY) / 2);

                Tile Mid = DetourBase.Sc.Board[Center.Y][Center.X];

                // The middle is cleared only when it is not water.
                if (!Mid.IsWater)
                {
                    DetourBase.Sc.ClearTileToRubble(Builder, Mid.BoardX, Mid.BoardY + RowsMine);
                }
            }
            else if (Existing.IsTunnel)
            {
                // A tunnel is first cleared to water. Its ground model is then set to the mountain
                // model, and its neighbours are flagged so they update against the changed tile.
                DetourBase.Sc.ClearTileToWater(Builder, x, y + RowsMine);
                Existing.GroundModelId = MountainModel.ModelId;
                Existing.FlagCheckForNeighborsNearAndFar();
                DetourBase.Sc.IsDamagedInEditor = true;
            }
            else if (DetourBase.Gm.IsTurretDefense)
            {
                // On lane positions the tower-defense clear is used, and any other tile becomes
                // grass.
                if (Tile.IsTowerDefenseLanePosition(x, y))
                {
                    DetourBase.Sc.ClearTileTowerDefenseMode(x, y + RowsMine);
                }
                else
                {
                    DetourBase.Sc.ClearTileToGrass(Builder, x, y + RowsMine);
                }
            }
            else
            {
                DetourBase.Sc.ClearTileToGrass(Builder, x, y + RowsMine);
            }

            PlaceConstructionDustForAllPlayersIf(x, y + RowsMine);

            if (null != Builder)
            {
                // The removed tile may have been a turret, so the builder's turret count is
                // recomputed.
                Builder.RefreshTurretCount();
            }
        }
        #endregion
    }
}
