/*
 * Sends the position and removal state of every truck, police car and sweeper from the Leader Box
 * to clients. On clients it creates any vehicle not seen yet and applies the update. Data only
 * flows one way, since both host-bound methods throw. BroadcastImpl writes a scroll counter, then
 * one record per vehicle keyed by owner gamer tag and vehicle id, and ends with an empty string.
 * ReceiveImpl reads the same fields in the same order and loops until it reaches that empty
 * string.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.NetFacade;
using Detour.GamePlay;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Communicators
{
    /// <summary>
    /// Leader Box broadcasts the state of every truck, police car and sweeper.
    /// Client creates vehicles it does not have yet and applies the update.
    /// </summary>
    public class UpdateTruck : Communicator
    {
        public override string ToString()
        {
            return "UpdateTruck:Communicator";
        }

        /// <summary>
        /// Numeric identifier must be unique.
        /// </summary>
        public static ushort Id
        {
            get { return 11; }
        }

        /// <summary>
        /// An integer value that will go into the first part
        /// of a data packet to be sent to the Host.
        /// </summary>
        /// <returns></returns>
        public override ushort GetClientToServerId()
        {
            return Id;
        }


        /// <summary>
        /// Body of TellHost
        /// </summary>
        /// <param name="p"></param>
        /// <param name="args"></param>
        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new System.MissingMethodException("Update vehicle is server to client only.");
        }


        /// <summary>
        /// Body of ProcessTellHost
        /// </summary>
        public override void ProcessTellHostImpl()
        {
            throw new System.MissingMethodException("Update vehicle is server to client only.");
        }


        /// <summary>
        /// Leader Box initiated broadcast.
        /// </summary>
        /// <param name="p"></param>
        public override void BroadcastImpl(Player p, params object[] args)
        {
            // Written once per packet, ahead of all vehicle records; the receiver reads it first
            // and passes it to every TakeUpdate call in that packet.
            ThePacketWriter.Write(Sc.TotalRowsScrolled);
            for ( int i=0; i<Gm.Players.Count; ++i )
            {
                Player player = Gm.Players[i];
                for ( int v=0; v<player.Vehicles.Count; ++v )
                {
                    Vehicle vehicle = player.Vehicles[v];
                    // Other vehicle kinds are skipped entirely and are never synced by this
                    // message.
                    if( vehicle is Truck || vehicle is Police || vehicle is Sweeper)
                    {
                        WaypointVehicle truck = vehicle as WaypointVehicle;
                        ThePacketWriter.Write(player.GamerTag);
                        ThePacketWriter.Write((UInt16)truck.Id);

                        // Type code that the client reads back to pick a constructor: 0 is a
                        // truck, 1 is police and 2 is a sweeper.
                        if ( truck is Truck )
                            ThePacketWriter.Write((byte)0);
                        else if ( truck is Police )
                            ThePacketWriter.Write((byte)1);
                        else if ( truck is Sweeper )
                            ThePacketWriter.Write((byte)2);

                        ThePacketWriter.Write((UInt16)truck.ModelId);
                        // Tint is sent as three bytes with no alpha, and the client rebuilds the
                        // colour from R, G and B.
                        ThePacketWriter.Write(truck.OwnerTint.R);
                        ThePacketWriter.Write(truck.OwnerTint.G);
                        ThePacketWriter.Write(truck.OwnerTint.B);
                        ThePacketWriter.Write(truck.LocationWorld.X);
                        ThePacketWriter.Write(truck.LocationWorld.Y);
                        ThePacketWriter.Write(truck.LocationWorld.Z);
                        // These four removal fields close the record and must stay in this order,
                        // because ReceiveImpl reads them positionally.
                        ThePacketWriter.Write(truck.IsDrivingOffBoard);
                        ThePacketWriter.Write(truck.IsRemoving);
                        ThePacketWriter.Write(truck.TimeToRemoval);
                        ThePacketWriter.Write(truck.Owner.TruckBreaksFlag);
                    }
                }
            }

            // The empty string ends the record list; ReceiveImpl's loop stops when it reads this
            // where a gamer tag would be.
            ThePacketWriter.Write("");
        }

        /// <summary>
        /// ReceiveImpl ignores the sender.
        /// </summary>
        /// <param name="ng"></param>
        public override void ReceiveImpl(IGamer ng)
        {
            int truckIndex = ThePacketReader.ReadInt32();

            string gamertag = null;
            // Each pass consumes one full record, field by field, in the order BroadcastImpl wrote
            // them.
            while ((gamertag = ThePacketReader.ReadString()) != "")
            {
                Player player = Gm.FindPlayerByGamerTag(gamertag);
                int id = ThePacketReader.ReadInt16();
                byte type = ThePacketReader.ReadByte();
                UInt16 modelId = ThePacketReader.ReadUInt16();
                byte r = ThePacketReader.ReadByte();
                byte g = ThePacketReader.ReadByte();
                byte b = ThePacketReader.ReadByte();
                float x = ThePacketReader.ReadSingle();
                float y = ThePacketReader.ReadSingle();
                float z = ThePacketReader.ReadSingle();
                Color c = new Color(r, g, b);
                bool isDrivingOffBoard = ThePacketReader.ReadBoolean();
                bool isRemoving = ThePacketReader.ReadBoolean();
                float timeToRemoval = ThePacketReader.ReadSingle();
                bool breaksFlagCopy = ThePacketReader.ReadBoolean();
                // Every field is read before this check, so a record for an unknown gamer tag is
                // still consumed and the next record stays aligned.
                if (player != null)
                {
                    if (Gm.IsLeaderBox)
                    {
                        Vehicle theTruck = player.FindVehicleById( id );
                        
                        if ( theTruck == null &&
                             ( theTruck is WaypointVehicle) )
                        {
                            ( theTruck as WaypointModel).LastUpdateTimeMs =
                                Detour.Gt.TotalGameTime.TotalMilliseconds;
                        } 
                    }
                    else
                    {
                        // find the truck
                        Vehicle theTruck = player.FindVehicleById( id );
                        // A vehicle the client lacks is built from the record. For example, type 1
                        // creates a Police at (x, y, z) with tint c. A type outside 0 to 2 leaves
                        // theTruck null, so the record is dropped.
                        if ( theTruck == null )
                        {
                            // Trucks created here always use the North board side.
                            if ( type == (byte)0)
                                theTruck = new Truck ( player, new Vector3 ( x, y, z ),
                                    Player.BoardSideType.North, modelId );
                            else if ( type == (byte)1)
                                theTruck = new Police( player, new Vector3( x, y, z ),
                                    modelId, c );
                            else if ( type == (byte)2)
                                theTruck = new Sweeper( player, new Vector3( x, y, z ),
                                    modelId );
                        }
                        
                        if ( theTruck != null && (theTruck is WaypointVehicle ))
                        {
                            WaypointVehicle wp = ( theTruck as WaypointVehicle);
                            // Stamps the vehicle with the local game time of its latest update.
                            wp.LastUpdateTimeMs = Detour.Gt.TotalGameTime.TotalMilliseconds;
                           
                            wp.TimeToRemoval = timeToRemoval;
                            wp.Owner.TruckBreaksFlag = breaksFlagCopy;
                            
                            // A positive removal time resets the explosion timer to zero on each
                            // packet that carries one.
                            if ( wp.TimeToRemoval > 0.0f)
                            {
                                wp.ExplodingTimer = 0.0f;
                            }
                            // MakeDriveOffBoard runs only when the sent flag is true and differs
                            // from the local one, so it starts once rather than on every packet.
                            if ( wp.IsDrivingOffBoard != isDrivingOffBoard )
                            {
                                if ( isDrivingOffBoard)
                                {
                                    wp.MakeDriveOffBoard();
                                }
                            }
                            wp.IsRemoving = isRemoving;
                            // Position and the packet's scroll counter are handed over last, after
                            // the removal state has been set.
                            wp.TakeUpdate( truckIndex,
                                new Vector3(x,y,z) );
                        }
                    }
                }
            }
        }

    }
}
