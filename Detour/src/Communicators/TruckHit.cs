/*
 * Sends truck damage to other gamers and applies it on receipt. BroadcastImpl writes the sender's
 * gamer tag, the truck id and the remaining health in that order, and ReceiveImpl reads them back
 * in the same order. If the truck exists locally, a small explosion sound and a cloud at its
 * ground position play before its hit points are overwritten with the sent value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.Screens;
using Detour.GamePlay;
using Detour.NetFacade;

namespace Detour.Communicators
{
    /// <summary>
    /// Tells the other gamers that a truck was hit and what health it has left.
    /// </summary>
    public class TruckHit : Communicator
    {
        public override string ToString()
        {
            return "TruckHit:Communicator";
        }
        public static ushort Id { get { return 53; } }
        public override ushort GetClientToServerId()
        {
            return Id;
        }


        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return true;
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            int truckId = (int)args[0];
            float health = (float)args[1];

            this.WriteGamerTag(p);
            ThePacketWriter.Write(truckId);
            ThePacketWriter.Write(health);
        }
        public override void ReceiveImpl(IGamer n)
        {
            // The tag is read only to advance the reader to the truck id.
            string playerTag = ThePacketReader.ReadString();

            int truckId = ThePacketReader.ReadInt32();
            float health = ThePacketReader.ReadSingle();

            Truck t = Gm.TowerAI.FindTruck(truckId);
            // Unknown truck ids are ignored, after the whole payload has already been read.
            if (t == null)
                return;

            Gm.PlayLocalSfx(t, "action_smallexplode");
            Sc.PlaceCloud(Gm.ALocalGamer, new Vector3(t.LocationWorld.X, Tile.DefaultSurfaceHeight, t.LocationWorld.Z));

            // Health is set directly rather than reduced, so every receiver ends with the sender's
            // value.
            t.HitPoints = health;
        }
    }
}
