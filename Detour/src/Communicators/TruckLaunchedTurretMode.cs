/*
 * Syncs a truck launch in tower defense mode from the server to clients, and rebuilds the truck on
 * each receiving machine that is not the leader box. BroadcastImpl packs the launching player's
 * tag, board offsets, scroll count, speed, shields, theme, scale, truck id and coin total.
 * ReceiveImpl reads those fields back in the same order, so the two methods must change together.
 * The receiver sets the local coin total and maps the row onto its own scrolled board. It drops
 * launches that land off the board; otherwise it builds the truck, notifies every player and
 * queues the truck for the tower AI.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.NetFacade;
using Detour.Screens;
using Detour.GamePlay;

namespace Detour.Communicators
{
    /// <summary>
    /// Server --> Client
    /// to sync launching a truck in tower defense mode
    /// </summary>
    public class TruckLaunchedTurretMode : Communicator
    {

        public override String ToString()
        {
            return "TruckLaunchedTurretMode:Communicator";
        }

        public static ushort Id
        {
            get
            {
                // The same id is returned for the client-to-server direction.
                const ushort CommId = 54;
                return CommId;
            }
        }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override bool ValidateTellHost(Player p, params object[] args) { return true; }

        #region Implementations

        /// <summary>
        /// Only the broadcast direction is implemented; both host-bound methods throw
        /// NotSupportedException.
        /// </summary>
        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new NotSupportedException();
        }
        public override void ProcessTellHostImpl()
        {
            throw new NotSupportedException();
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            // The args indices follow a different order from the write order: 0 x, 1 y, 2 truck
            // id, 3 speed, 4 shields, 5 theme, 6 scale, 7 rows scrolled.
            int xBoardOffset = (int)args[0];
            int yBoardOffset = (int)args[1];
            int RowsScrolled = (int)args[7];
            float speed = (float)args[3];
            float shields = (float)args[4];
            Player.PlayerThemeType thm = (Player.PlayerThemeType) args[5];
            float TheScale = (float) args[6];
            int TruckID = (int)args[2];

            WriteGamerTag(p);
            // The byte casts keep only 0 to 255, so an offset of 300 arrives as 44.
            ThePacketWriter.Write((byte)(xBoardOffset));
            ThePacketWriter.Write((byte)(yBoardOffset));
            ThePacketWriter.Write(RowsScrolled);
            ThePacketWriter.Write(speed);
            ThePacketWriter.Write(shields);
            ThePacketWriter.Write((byte)((int)thm));
            ThePacketWriter.Write(TheScale);
            ThePacketWriter.Write(TruckID);
            ThePacketWriter.Write(p.Coins);
        }

        public override void ReceiveImpl(IGamer n)
        {
            // The gamer tag is read first, as a string.
            String GamerTag = ThePacketReader.ReadString();
            
            int xBoardOffset = (int)ThePacketReader.ReadByte();
            int yBoardOffset = (int)ThePacketReader.ReadByte();
            
            int RowsScrolled = ThePacketReader.ReadInt32();
            float speed = ThePacketReader.ReadSingle();
            float shields = ThePacketReader.ReadSingle();
            Player.PlayerThemeType thm = (Player.PlayerThemeType)ThePacketReader.ReadByte();
            float TheScale = ThePacketReader.ReadSingle();
            int TruckID = ThePacketReader.ReadInt32();

            float Coins = ThePacketReader.ReadSingle();


            // Coins are set before the off-board check, so they update even when the truck is
            // dropped.
            DetourBase.Gm.ALocalGamer.Coins = Coins;

            // The row is shifted by the scroll difference; sender 10 and local 7 move y 3 to row
            // 6.
            int RowsMine = (RowsScrolled - DetourBase.Sc.TotalRowsScrolled);
            if (DetourBase.Sc.IsOffBoard(xBoardOffset, yBoardOffset + RowsMine))
            {
                return;
            }

            Tile StartTile = DetourBase.Sc.Board[yBoardOffset + RowsMine][xBoardOffset];
            
            // On the leader box nothing is built.
            if (!DetourBase.Gm.IsLeaderBox)
            {
                Truck v = new Truck(null, new Point(xBoardOffset, yBoardOffset),
                                    Player.BoardSideType.West, thm);
                v.Rotation.X = 0.0f;
                // The truck is turned half a turn and moves toward negative X at the sent speed.
                v.Rotation.Y = Tile.ONEEIGHTY;
                v.Rotation.Z = 0.0f;
                v.Velocity.X = -speed;
                v.Velocity.Y = 0.0f;
                v.Velocity.Z = 0.0f;
                v.Shields = shields;
                v.LocationWorld.Y -= 20.0f;
                v.Skin = thm;
                v.TheScale = TheScale;
                v.Id = TruckID;

                // Every player is notified before the truck joins the tower AI list.
                foreach (Player p in DetourBase.Gm.Players)
                {
                    p.ScenarioVehicleStateChanged(v);
                }

                DetourBase.Gm.TowerAI.Trucks.Add(v);
            }
            return;
        }
        #endregion
    }
}
