/*
 * Network message that carries a vehicle's new velocity and, for missiles, a new target tile from
 * the game host to every client. BroadcastImpl writes the vehicle id, two target bytes and three
 * velocity floats. ReceiveImpl reads them back in the same order, finds the vehicle by id across
 * all players, and applies the velocity, the EMP timer and, for a missile, the retarget. The
 * client-to-host methods all throw, so the message can only start on the host.
 */
using System;
using Detour.GamePlay;
using Detour.NetFacade;
using Microsoft.Xna.Framework;

namespace Detour.Communicators
{
    public class MissileDeflection : Communicator
    {
        public override string ToString()
        {
            return "MissileDeflection:Communicator";
        }

        /// <summary>
        /// Message identifier 41, also returned by GetClientToServerId, so each side can tell this
        /// message apart from the others.
        /// </summary>
        public static ushort Id
        {
            get { return 41; }
        }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        /// <summary>
        /// Sending this message toward the host is not supported; each of the client-to-host
        /// overrides throws.
        /// </summary>
        public override bool ValidateTellHost(Player p, params object[] args)
        {
            throw new NotImplementedException("MissileDeflection from game host only. Validate");
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new NotImplementedException("MissileDeflection from game host only. TellHost");
        }

        public override void ProcessTellHostImpl()
        {
            throw new NotImplementedException("MissileDeflection from game host only. ProcessTellHost");
        }

        /// <summary>
        /// args[0] must be a Vehicle. Non-missiles still write two zero bytes, so the packet always
        /// has the same layout and ReceiveImpl can read it without knowing the vehicle type.
        /// </summary>
        public override void BroadcastImpl(Player p, params object[] args)
        {
            Vehicle veh = (Vehicle)args[0];
            ThePacketWriter.Write(veh.Id);
            if (veh is Missile)
            {
                Missile m = veh as Missile;
                ThePacketWriter.Write((byte)m.Target.BoardX);
                ThePacketWriter.Write((byte)m.Target.BoardY);
            }
            else
            {
                ThePacketWriter.Write((byte)0);
                ThePacketWriter.Write((byte)0);
            }
            ThePacketWriter.Write(veh.Velocity.X);
            ThePacketWriter.Write(veh.Velocity.Y);
            ThePacketWriter.Write(veh.Velocity.Z);
        }

        public override void ReceiveImpl(IGamer n)
        {
            // The read order must match the write order in BroadcastImpl exactly: id, target X,
            // target Y, then velocity X, Y, Z.
            int id = ThePacketReader.ReadInt32();
            int tx = (int)ThePacketReader.ReadByte();
            int ty = (int)ThePacketReader.ReadByte();
            float vx = ThePacketReader.ReadSingle();
            float vy = ThePacketReader.ReadSingle();
            float vz = ThePacketReader.ReadSingle();

            // Linear search over every player's vehicles; if no vehicle has the id, the packet has
            // no effect.
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                for (int j = 0; j < p.Vehicles.Count; j++)
                {
                    Vehicle veh = p.Vehicles[j];
                    if (veh.Id == id)
                    {
                        veh.Velocity = new Vector3(vx, vy, vz);
                        veh.EMPTimer = 10f;
                        // The method returns only after a missile match. For a non-missile match
                        // the loops keep scanning, so the zero target bytes are never used.
                        if (veh is Missile)
                        {
                            Missile missile = veh as Missile;
                            // An off-board target leaves the missile's previous target unchanged,
                            // but its velocity and timer are still updated.
                            if (!DetourBase.Sc.IsOffBoard(tx, ty))
                            {
                                missile.Target = DetourBase.Sc.Board[ty][tx];
                            }
                            return;
                        }
                    }
                }
            }
        }

    }
}
