/*
 * Broadcasts a freeze tower shot: the tower's board position, the freeze time and the ids of the
 * trucks it hit. ReceiveImpl puts the tower on a 15 second cannon cooldown and sets FreezeyTime on
 * each truck it can still find by id. It also plays the EMP sound and ripple.
 */
using Detour.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Detour.NetFacade;
using Microsoft.Xna.Framework.Storage;
using Detour.GamePlay;

namespace Detour.Communicators
{
    public class FreezeTowerFired : Communicator
    {

        public override string ToString()
        {
            return "FreezeTowerFired:Communicator";
        }

        static public ushort Id { get { return 56; } }
        public override UInt16 GetClientToServerId()
        {
            return Id;
        }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            // Always true; this communicator defines no TellHostImpl and sends only through
            // Broadcast.
            return true;
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            int bx = (int)args[0];
            int by = (int)args[1];
            float ft = (float)args[2];
            List<Truck> affectedTrucks = (List<Truck>)args[3];
            WriteGamerTag(p);
            ThePacketWriter.Write((byte)bx);
            ThePacketWriter.Write((byte)by);
            ThePacketWriter.Write((float)ft);
            // The truck count goes out as a single byte ahead of the Int32 ids.
            ThePacketWriter.Write((byte)affectedTrucks.Count);
            for (int i = 0; i < affectedTrucks.Count; i++)
            {
                ThePacketWriter.Write(affectedTrucks[i].Id);
            }


        }

        public override void ReceiveImpl(IGamer n)
        {
            // The gamer tag is read only to move the stream forward.
            ThePacketReader.ReadString();
            int bx = ThePacketReader.ReadByte();
            int by = ThePacketReader.ReadByte();
            float ft = ThePacketReader.ReadSingle();
            int count = ThePacketReader.ReadByte();

            List<int> ids = new List<int>(count);
            for (int i = 0; i < count; i++)
            {
                ids.Add(ThePacketReader.ReadInt32());
            }

            // All ids are read before the board check, so the whole packet is consumed even when
            // the position is rejected.
            if (!DetourBase.Sc.IsOnBoard(bx, by))
            {
                return;
            }
            Tile gun = DetourBase.Sc.Board[by][bx];
            DetourBase.Gm.PlayGlobalSfx("action_empexplode");
            gun.CannonCooldownTimer = 15f;
            foreach (int id in ids)
            {
                // A truck that no longer exists comes back null and is skipped.
                Truck t = DetourBase.Gm.TowerAI.FindTruck(id);
                if (t != null)
                {
                    t.FreezeyTime = ft;
                }
            }
            // The ring radius grows with the range level: level 2 gives 70 + 30 times 2 = 130. The
            // ring is centred 475 units above the tower.
            Missile.DoBlastRing(DetourBase.Gm.ALocalGamer, 70 + 30 * gun.TurretUpgradeLevelRange, gun.LocationWorld + new Vector3(0, 475, 0), 0.5f, Graphics.DetourModel.EMPBombRippleModel.ModelId);
        }

    }
}
