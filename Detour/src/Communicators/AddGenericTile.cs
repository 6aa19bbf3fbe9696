/*
 * Carries a player's request to place a tile from client to host and then to every peer; the tile
 * can be a road piece, bridge, tunnel, shop, tower, turret or terrain. On the sending side,
 * ValidateTellHost pre-checks the cell under the player's cone, and TellHostImpl writes the tile
 * id with the cone position and the sender's scroll count. The host's ProcessTellHostImpl reads
 * that packet, rechecks the cell, charges the build cost and calls Broadcast, whose BroadcastImpl
 * repeats the fields plus the new coin total. ReceiveImpl on each peer then sets the coins and
 * places the tile. Every read sequence must mirror its write sequence field for field.
 */
using System;
using Detour.NetFacade;
using Detour.Graphics;
using Microsoft.Xna.Framework;

namespace Detour.Communicators
{
    /// <summary>
    /// Keeps no game state of its own; every method works from the shared DetourBase.Sc board and
    /// DetourBase.Gm game state plus the packet reader and writer inherited from Communicator.
    /// </summary>
    class AddGenericTile : Communicator
    {
        private string recS;

        public override string ToString()
        {
            return "AddGenericTile:Communicator";
        }

        /// <summary>
        /// Fixed message number 50 for this communicator, which GetClientToServerId also reports.
        /// </summary>
        public static ushort Id
        {
            get
            {
                return 50;
            }
        }

        public override UInt16 GetClientToServerId()
        {
            return AddGenericTile.Id;
        }

        /// <summary>
        /// Client-side pre-check on the request. args[0] must be a boxed int tile id, because a
        /// cast from any other boxed type throws. The cell tested is always the player's
        /// ConePointBoard, never a passed position. Ids that match no branch return true, so only
        /// the listed ids can be refused here; the host runs its own checks again in
        /// ProcessTellHostImpl.
        /// </summary>
        public override bool ValidateTellHost(Player p, params object[] args)
        {
            int i = 0;
            int tileId = (int)args[i++];
            
            Point locationInConeBoard = p.ConePointBoard;

            // Bridges need an orientation; when the player holds no blueprint the check uses zero
            // rotation.
            float rotation = 0f;
            if (p.TheBlueprint != null)
            {
                rotation = p.TheBlueprint.Rotation;
            }


            // All road pieces and suburbia share the roadable test through IsRoadModelId.
            if (IsRoadModelId((UInt16)tileId))
            {
                return DetourBase.Sc.IsRoadable(p, locationInConeBoard.X, locationInConeBoard.Y);
            }
            else if (DetourModel.BridgeModel.ModelId == tileId)
            {
                return DetourBase.Sc.IsBridgeable(p, locationInConeBoard.X, locationInConeBoard.Y, rotation);
            }
            else if (DetourModel.TunnelModel.ModelId == tileId)
            {
                return DetourBase.Sc.IsTunnelable(p, locationInConeBoard.X, locationInConeBoard.Y);
            } 
            else if (DetourModel.DonutShopModel.ModelId == tileId)
            {
                return DetourBase.Sc.IsRoadable(p, locationInConeBoard.X, locationInConeBoard.Y);
            }
            else if (DetourModel.ScannerTowerModel.ModelId == tileId)
            {
                // In turret-defense games towers and turrets must go on turret-defense buildable
                // cells; in other games they follow road rules instead.
                if (DetourBase.Gm.IsTurretDefense)
                {
                    return DetourBase.Sc.IsTurretDefenseBuildable(locationInConeBoard.X, locationInConeBoard.Y);
                }
                else
                {
                    return DetourBase.Sc.IsRoadable(p, locationInConeBoard.X, locationInConeBoard.Y);    
                }
                
            }
            else if (DetourModel.TurretAirModel.ModelId == tileId)
            {
                if (DetourBase.Gm.IsTurretDefense)
                {
                    return DetourBase.Sc.IsTurretDefenseBuildable(locationInConeBoard.X, locationInConeBoard.Y);
                }
                else
                {
                    return DetourBase.Sc.IsRoadable(p, locationInConeBoard.X, locationInConeBoard.Y);    
                }  
                
            }
            else if (DetourModel.TurretGroundModel.ModelId == tileId)
            {
                if (DetourBase.Gm.IsTurretDefense)
                {
                    return DetourBase.Sc.IsTurretDefenseBuildable(locationInConeBoard.X, locationInConeBoard.Y);
                }
                else
                {
                    return DetourBase.Sc.IsRoadable(p, locationInConeBoard.X, locationInConeBoard.Y);    
                }  
            }
            else if (DetourModel.MineModel.ModelId == tileId)
            {
                // Mines and terrain pieces always use the turret-defense test, whatever the game
                // mode.
                return DetourBase.Sc.IsTurretDefenseBuildable(locationInConeBoard.X, locationInConeBoard.Y);
            }
            else if (DetourModel.CityModel.ModelId == tileId)
            {
                return DetourBase.Sc.IsTurretDefenseBuildable(locationInConeBoard.X, locationInConeBoard.Y);
            } 
            else if (DetourModel.MountainModel.ModelId == tileId)
            {
                return DetourBase.Sc.IsTurretDefenseBuildable(locationInConeBoard.X, locationInConeBoard.Y);
            } 
            else if (DetourModel.JaggedMountainModel.ModelId == tileId)
            {
                return DetourBase.Sc.IsTurretDefenseBuildable(locationInConeBoard.X, locationInConeBoard.Y);
            }
            else if (DetourModel.WetlandsModel.ModelId == tileId)
            {
                return DetourBase.Sc.IsTurretDefenseBuildable(locationInConeBoard.X, locationInConeBoard.Y);
            }
            return true;
        }

        /// <summary>
        /// Writes the request, with args[0] being the tile id as a boxed int. The position again
        /// comes from the player's cone rather than from args.
        /// </summary>
        public override void TellHostImpl(Player p, params object[] args)
        {
            int i = 0;
            int tileId = (int)args[i++];

            Point cone = p.ConePointBoard;

            WriteGamerTag(p);
            // Coordinates travel as single bytes, so only 0 to 255 survive; larger values wrap
            // modulo 256.
            ThePacketWriter.Write( (byte)cone.X );
            ThePacketWriter.Write((byte)cone.Y);
            ThePacketWriter.Write(p.GetPlacementRotation);
            ThePacketWriter.Write((UInt16)tileId);
            // The sender's scroll count lets the host rebase the row, because each machine's board
            // may have scrolled a different number of rows.
            ThePacketWriter.Write(DetourBase.Sc.TotalRowsScrolled);
        }

        public override void ProcessTellHostImpl()
        {
            // Host side: the fields are read in exactly the order TellHostImpl wrote them.
            string gamerTag = ThePacketReader.ReadString();

            int x = ThePacketReader.ReadByte();
            int sentY = ThePacketReader.ReadByte();
            float rotation = ThePacketReader.ReadSingle();
            UInt16 tileId = ThePacketReader.ReadUInt16();
            int totalRowsScrolledTheirs = ThePacketReader.ReadInt32();
            
            

            Player theP = DetourBase.Gm.FindPlayerByGamerTag(gamerTag);
            // Requests from a gamer tag the host does not know are dropped without any reply.
            if (theP == null) { return; }

            // Rebases the row into the host's scroll frame. If the sender has scrolled 12 rows and
            // the host 10, adjY is 2, so a sent row 5 becomes row 7 here.
            int adjY = totalRowsScrolledTheirs - DetourBase.Sc.TotalRowsScrolled;
            int y = sentY + adjY;
            

            // An id matching no branch below keeps valid true and cost zero, so it passes whenever
            // the player's Coins are not negative.
            float placeCost = 0;
            bool valid = true;
            // Off-board cells are dropped silently, including a row pushed past the edge by the
            // scroll adjustment.
            if (!DetourBase.Sc.IsOnBoard(x, y))
            {
                return;
            }
            
            // Each branch pairs the same placement test the client used with that tile's build
            // cost from the player's BuildCostCalc.
            if ( IsRoadModelId(tileId) )
            {
                valid = DetourBase.Sc.IsRoadable(theP, x, y);
                placeCost = theP.BuildCostCalc.RoadBuildCost(theP);
            }
            else if (DetourModel.BridgeModel.ModelId == tileId)
            {
                valid = DetourBase.Sc.IsBridgeable(theP, x, y, rotation);
                placeCost = theP.BuildCostCalc.RoadBuildBridgeCost(theP);
            }
            else if (DetourModel.TunnelModel.ModelId == tileId)
            {
                valid = DetourBase.Sc.IsTunnelable(theP, x, y);
                placeCost = theP.BuildCostCalc.RoadBuildTunnelCost(theP);
            }
            else if (DetourModel.DonutShopModel.ModelId == tileId)
            {
                valid = DetourBase.Sc.IsRoadable(theP, x, y);
                placeCost = theP.BuildCostCalc.DonutShopCost(theP);
            }
            else if (DetourModel.ScannerTowerModel.ModelId == tileId)
            {
                // The same game-mode switch as in ValidateTellHost picks the placement test.
                valid = DetourBase.Gm.IsTurretDefense ? DetourBase.Sc.IsTurretDefenseBuildable(x, y) : DetourBase.Sc.IsRoadable(theP, x, y);
                placeCost = theP.BuildCostCalc.ScannerTowerCost(theP);
            }
            else if (DetourModel.TurretAirModel.ModelId == tileId)
            {
                valid = DetourBase.Gm.IsTurretDefense ? DetourBase.Sc.IsTurretDefenseBuildable(x, y) : DetourBase.Sc.IsRoadable(theP, x, y);
                placeCost = theP.BuildCostCalc.AirTurretCost(theP);
            }
            else if (DetourModel.TurretGroundModel.ModelId == tileId)
            {
                valid = DetourBase.Gm.IsTurretDefense ? DetourBase.Sc.IsTurretDefenseBuildable(x, y) : DetourBase.Sc.IsRoadable(theP, x, y);
                placeCost = theP.BuildCostCalc.GroundTurretCost(theP);
            }
            else if (DetourModel.CityModel.ModelId == tileId)
            {
                // City and the terrain branches after it price the cell by its coordinates rather
                // than by the player.
                valid = DetourBase.Sc.IsTurretDefenseBuildable(x, y);
                placeCost = theP.BuildCostCalc.PlaceCityCost(x, y);
            }
            else if (DetourModel.GarageModel.ModelId == tileId)
            {
                valid = DetourBase.Sc.IsTurretDefenseBuildable(x, y);
                placeCost = theP.BuildCostCalc.PlaceGarageCost(x, y);
            }
            else if (DetourModel.MineModel.ModelId == tileId)
            {
                valid = DetourBase.Sc.IsTurretDefenseBuildable(x, y);
                placeCost = theP.BuildCostCalc.PlaceGoldMineCost(x, y);
            }
            else if (DetourModel.MountainModel.ModelId == tileId)
            {
                valid = DetourBase.Sc.IsTurretDefenseBuildable(x, y);
                placeCost = theP.BuildCostCalc.PlaceHillCost(x, y);
            }
            else if (DetourModel.JaggedMountainModel.ModelId == tileId)
            {
                valid = DetourBase.Sc.IsTurretDefenseBuildable(x, y);
                placeCost = theP.BuildCostCalc.PlaceJaggedMountainCost(x, y);
            }
            else if (DetourModel.WetlandsModel.ModelId == tileId)
            {
                valid = DetourBase.Sc.IsTurretDefenseBuildable(x, y);
                placeCost = theP.BuildCostCalc.PlaceWetlands(x, y);
            }
            else if (DetourModel.RockyModel.ModelId == tileId)
            {
                valid = DetourBase.Sc.IsTurretDefenseBuildable(x, y);
                placeCost = theP.BuildCostCalc.PlaceWetlands(x, y);
            }

            // Coins are deducted only when the cell is valid and affordable. A cost equal to the
            // balance is allowed and leaves zero. Nothing is sent back on refusal.
            if (valid && placeCost <= theP.Coins)
            {
                theP.Coins -= placeCost;
                // Broadcasts the unadjusted sentY together with the sender's scroll count, so each
                // receiver rebases the row against its own scroll, just as the host did above.
                Broadcast(theP, x, sentY, rotation, tileId, totalRowsScrolledTheirs);
            }
        }

        /// <summary>
        /// True for every road piece and for suburbia, which therefore share the roadable check and
        /// the road build cost.
        /// </summary>
        private static bool IsRoadModelId(UInt16 tileId)
        {
            return DetourModel.RoadLoneModel.ModelId == tileId ||
                DetourModel.RoadEndModel.ModelId == tileId ||
                DetourModel.RoadQuadModel.ModelId == tileId ||
                DetourModel.RoadStraightModel.ModelId == tileId ||
                DetourModel.RoadStraightModel2.ModelId == tileId ||
                DetourModel.RoadTriModel.ModelId == tileId ||
                DetourModel.SuburbiaModel.ModelId == tileId ||
                DetourModel.RoadTurnModel.ModelId == tileId;
        }

        /// <summary>
        /// args arrive in the order Broadcast was called with: x, sentY, rotation, tile id, scroll
        /// count. They must be boxed as exactly int, int, float, UInt16 and int, or the unboxing
        /// casts throw.
        /// </summary>
        public override void BroadcastImpl(Player p, params object[] args)
        {
            int i = 0;
            int x = (int)args[i++];
            int sentY = (int)args[i++];
            float rotation = (float)args[i++];
            UInt16 roadId = (UInt16)args[i++];
            int totalRowsScrolledTheirs = (int)args[i++];

            WriteGamerTag(p);
            ThePacketWriter.Write((byte)x);
            ThePacketWriter.Write((byte)sentY);
            ThePacketWriter.Write(rotation);
            ThePacketWriter.Write(roadId);
            ThePacketWriter.Write(totalRowsScrolledTheirs);
            // Appends the placing player's coin balance after the host's deduction, so every peer
            // can overwrite its copy.
            ThePacketWriter.Write(p.Coins);
        }

        /// <summary>
        /// Runs on each peer: reads the broadcast, rebases the row with the same arithmetic as the
        /// host, then applies the coin total and the tile.
        /// </summary>
        public override void ReceiveImpl(IGamer n)
        {
            string gamerTag = ThePacketReader.ReadString();
            int x = ThePacketReader.ReadByte();
            int sentY = ThePacketReader.ReadByte();
            float rotation = ThePacketReader.ReadSingle();
            UInt16 tileId = ThePacketReader.ReadUInt16();
            int totalRowsScrolledTheirs = ThePacketReader.ReadInt32();
            float newCoins = (float) ThePacketReader.ReadSingle();

            if (ThePacketReader.Length > 45)
            {
                recS = "sss";
            }

            // Uses this peer's own TotalRowsScrolled, so the same packet can land on different
            // local rows on machines that have scrolled differently.
            int adjY = totalRowsScrolledTheirs - DetourBase.Sc.TotalRowsScrolled;
            int y = sentY + adjY;
            Player player = DetourBase.Gm.FindPlayerByGamerTag(gamerTag);
            // An unknown player or an off-board cell returns before the coin assignment, leaving
            // balances untouched.
            if (player == null) { return; }
            if (!DetourBase.Sc.IsOnBoard(x, y)) 
            {
                return;
            }

            // set player money now mate
            player.Coins = newCoins;
            
            // Coins are already set by this point, so a tile that fails a check below still leaves
            // the new balance in place.
            if ( IsRoadModelId(tileId) )
            {
                DetourBase.Sc.AddRoad(gamerTag, x, y);
            }
            else if (DetourModel.BridgeModel.ModelId == tileId)
            {
                DetourBase.Sc.AddBridge(gamerTag, x, y, rotation);
            }
            else if(DetourModel.TunnelModel.ModelId == tileId)
            {
                DetourBase.Sc.AddTunnel(gamerTag, x, y, rotation);
            }
            else if (DetourModel.DonutShopModel.ModelId == tileId)
            {
                DetourBase.Sc.AddDonutShop(gamerTag, x, y);
            }
            else if (DetourModel.ScannerTowerModel.ModelId == tileId)
            {
                // Outside turret-defense games towers and turrets are placed without a local
                // check; in turret-defense games this peer rechecks the cell itself.
                bool shouldPlace = DetourBase.Gm.IsTurretDefense ? DetourBase.Sc.IsTurretDefenseBuildable(x, y) : true;
                if (shouldPlace)
                {
                    DetourBase.Sc.AddScannerTower(gamerTag, x, y);
                }
            }
            else if (DetourModel.TurretAirModel.ModelId == tileId)
            {
                bool shouldPlace = DetourBase.Gm.IsTurretDefense ? DetourBase.Sc.IsTurretDefenseBuildable(x, y) : true;
                if (shouldPlace)
                {
                    DetourBase.Sc.AddAirTurret(gamerTag, x, y);
                    if (DetourBase.Gm.IsTurretDefense)
                    {
                        // In turret-defense games the new air turret's artifact rotation is reset
                        // to Tile.ZERO. Board is indexed by row then column, and AddAirTurret must
                        // have put an artifact at that cell for this to work.
                        DetourBase.Sc.Board[y][x].Artifact.RotationRads = Tile.ZERO;
                    }
                }
            }
            else if (DetourModel.TurretGroundModel.ModelId == tileId)
            {
                bool shouldPlace = DetourBase.Gm.IsTurretDefense ? DetourBase.Sc.IsTurretDefenseBuildable(x, y) : true;
                if (shouldPlace)
                {
                    DetourBase.Sc.AddGroundTurret(gamerTag, x, y);
                    if (DetourBase.Gm.IsTurretDefense)
                    {
                        // The same rotation reset applies to ground turrets in turret-defense
                        // games.
                        DetourBase.Sc.Board[y][x].Artifact.RotationRads = Tile.ZERO;
                    }
                }
            }
            else if (DetourModel.MineModel.ModelId == tileId)
            {
                // Mines and terrain only change the cell's ground model id, after this peer's own
                // turret-defense buildable check.
                if (DetourBase.Sc.IsTurretDefenseBuildable(x, y))
                {
                    DetourBase.Sc.Board[y][x].GroundModelId = tileId;
                }
            }
            else if (DetourModel.CityModel.ModelId == tileId)
            {
                if (DetourBase.Sc.IsTurretDefenseBuildable(x, y))
                {
                    DetourBase.Sc.Board[y][x].GroundModelId = tileId;
                }
            }
            else if (DetourModel.GarageModel.ModelId == tileId)
            {
                if (DetourBase.Sc.IsTurretDefenseBuildable(x, y))
                {
                    DetourBase.Sc.Board[y][x].GroundModelId = tileId;
                }
            }
            else if (DetourModel.MountainModel.ModelId == tileId)
            {
                if (DetourBase.Sc.IsTurretDefenseBuildable(x, y))
                {
                    DetourBase.Sc.Board[y][x].GroundModelId = tileId;
                }
            }
            else if (DetourModel.JaggedMountainModel.ModelId == tileId)
            {
                if (DetourBase.Sc.IsTurretDefenseBuildable(x, y))
                {
                    DetourBase.Sc.Board[y][x].GroundModelId = tileId;
                }
            } 
            else if (DetourModel.WetlandsModel.ModelId == tileId)
            {
                if (DetourBase.Sc.IsTurretDefenseBuildable(x, y))
                {
                    DetourBase.Sc.Board[y][x].GroundModelId = tileId;
                }
            }
            else if (DetourModel.RockyModel.ModelId == tileId)
            {
                if (DetourBase.Sc.IsTurretDefenseBuildable(x, y))
                {
                    DetourBase.Sc.Board[y][x].GroundModelId = tileId;
                }
            }
            

            // Runs for every tile id that got past the player and board checks, whether or not a
            // branch above placed anything.
            PlaceConstructionDustForAllPlayersIf(x, y);
        }

    }
}
