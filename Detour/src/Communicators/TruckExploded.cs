/*
 * Network message the leader box sends when a truck explodes on a tile. It carries the tile, the
 * truck index, a row offset and the sender's coin total. Each receiver copies the coins to its
 * local gamer, maps the row into its scrolled board, plays the effects and counts the hit. It then
 * decides whether the tile's contents are destroyed and, if so, resets the tile's ground model or
 * starts an exploding row.
 */
using System;
using Detour.GamePlay;
using Detour.Graphics;
using Detour.NetFacade;
using Microsoft.Xna.Framework;

namespace Detour.Communicators
{
    public class TruckExploded : Communicator
    {
        public override string ToString()
        {
            return "TruckExploded:Communicator";
        }

        public static ushort Id
        {
            get { return 52; }
        }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        /// <summary>
        /// Validation always passes, but the client-to-host send and processing throw, so this
        /// message only travels outward from the host.
        /// </summary>
        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return true;
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new NotImplementedException();
        }

        public override void ProcessTellHostImpl()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the leader box writes a packet. args must be, in order, x, y, the truck index, the
        /// column offset and a bool; x and y are sent as single bytes.
        /// </summary>
        public override void BroadcastImpl(Player p, params object[] args)
        {
            if (!DetourBase.Gm.IsLeaderBox)
            {
                return;
            }
            int x = (int)args[0];
            int y = (int)args[1];
            int i = (int)args[2];
            int colOffset = (int)args[3];
            bool multiplePlayerResults = (bool)args[4];

            WriteGamerTag(p);
            ThePacketWriter.Write((byte)x);
            ThePacketWriter.Write((byte)y);
            ThePacketWriter.Write(i);
            ThePacketWriter.Write(colOffset);
            ThePacketWriter.Write(multiplePlayerResults);

            // Written last and read back with ReadSingle on the receiving side.
            ThePacketWriter.Write(p.Coins);  //total money held by the player
        }

        public override void ReceiveImpl(IGamer n)
        {
            string tag = ThePacketReader.ReadString();  //gamer tag of the player
            int xstart = (int)ThePacketReader.ReadByte();
            int ystart = (int)ThePacketReader.ReadByte();
            int i = ThePacketReader.ReadInt32();
            int colOffset = ThePacketReader.ReadInt32();
            bool multiplePlayerResults = ThePacketReader.ReadBoolean();

            float coinsEarned = ThePacketReader.ReadSingle();  //total money held by the player
            // The coins are applied before the board check, so they update even when the tile has
            // scrolled off the board.
            DetourBase.Gm.ALocalGamer.Coins = coinsEarned;

            // Converts the sender's row to this board's scrolled row. For example, ystart 5,
            // colOffset 12 and TotalRowsScrolled 15 give row 5 + (12 - 15) = 2.
            if (DetourBase.Sc.IsOffBoard(xstart, ystart + (colOffset - DetourBase.Sc.TotalRowsScrolled)))
            {
                return;
            }

            Tile t = DetourBase.Sc.Board[ystart + (colOffset - DetourBase.Sc.TotalRowsScrolled)][xstart];

            // Column 0 is treated as the truck reaching base, which triggers the announcement.
            if (xstart == 0)  //truck reached base
            {
                DetourBase.Gm.Announce("tower_defense_truck_made_it", "", ref Player.PlayerColorValues[3]);
            }

            DetourBase.Gm.PlayLocalSfx(t, "action_smallexplode");

            DetourBase.Sc.PlaceCloud(DetourBase.Gm.ALocalGamer, new Vector3(DetourBase.BoardToWorld(xstart) + 90f, (float)Tile.DefaultSurfaceHeight, DetourBase.BoardToWorld(ystart)));
            // The hit counter goes up before the checks below, so any tile tested with
            // TimesHitByTruck >= 1 is destroyed by its first hit.
            t.TimesHitByTruck++;           

            //remove truck
            if(!DetourBase.Gm.IsLeaderBox)
                DetourBase.Gm.TowerAI.RemoveTruck(i);

            // Mines, factories and broken factories fall on the first hit. Turrets and roadblocks
            // lose shield instead, and any other tile is never destroyed.
            bool isDestroyed = false;
            if (t.IsAddonMine)
            {
                if (t.TimesHitByTruck >= 1)
                {
                    isDestroyed = true;
                }
            }
            else if (t.IsAnyTurret || t.IsTurretModeRoadblock)
            {
                // Armor scales the damage down. At upgrade level 0 one hit removes 100 shield; at
                // level 3 it removes 100 / 4 = 25.
                t.ShieldValue -= 100f / (1f + t.TurretUpgradeLevelArmor);
                if (t.ShieldValue <= 0f)
                {
                    isDestroyed = true;
                }
            }
            else if (t.IsFactory)
            {
                if (t.TimesHitByTruck >= 1)
                {
                    isDestroyed = true;
                }
            }
            else if (t.IsBrokenFactory)
            {
                if (t.TimesHitByTruck >= 1)
                {
                    isDestroyed = true;
                }
            }

            if (isDestroyed)
            {
                // The counter is reset and the artifact cleared so the tile starts fresh after
                // destruction.
                t.TimesHitByTruck = 0;
                t.Artifact = null;
                if (t.IsCity)
                {
                    t.GroundModelId = DetourModel.RubbleModel.ModelId;
                }
                else if (t.IsFactory)
                {
                    t.GroundModelId = DetourModel.FactoryBrokenModel.ModelId;
                }
                else if (t.IsBrokenFactory)
                {
                    DetourBase.Gm.TowerAI.StartExplodingRow(ystart);
                }
                else
                {
                    // Odd rows are rebuilt as straight road and even rows as grass.
                    if (t.BoardY % 2 == 1)
                    {
                        t.GroundModelId = DetourModel.RoadStraightModel.ModelId;
                    }
                    else
                    {
                        t.GroundModelId = DetourModel.GrassModel.ModelId;
                    }
                }
            }
        }
    }
}
