/*
 * Flattens a truck's tire on every machine. The host writes the owner's gamer tag and the truck
 * id, and each receiver finds that player's truck and calls MakeFlat on it. Only where the owner
 * is a local human is the event also announced and a sound played.
 */
using Detour.GamePlay;

namespace Detour.Communicators
{
    public class TruckFlatTire : Communicator
    {
        public static ushort Id => 58;

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new System.NotImplementedException("Server side only.");
        }

        public override void ProcessTellHostImpl()
        {
            throw new System.NotImplementedException("Server side only.");
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            // args[0] must be a boxed int holding the truck id.
            int vehicleID = (int)args[0];
            WriteGamerTag(p);
            ThePacketWriter.Write(vehicleID);
        }

        public override void ReceiveImpl(NetFacade.IGamer n)
        {
            // Fields are read in the same order BroadcastImpl writes them: the gamer tag string
            // first, then the int id.
            string destName = ThePacketReader.ReadString();
            int vId = ThePacketReader.ReadInt32();
            Player p = Gm.FindPlayerByGamerTag(destName);
            if (p == null)
            {
                // An unknown player or an unknown truck id makes the message a silent no-op.
                return;
            }

            Truck sent = p.FindTruckById(vId);
            if (sent != null)
            {
                sent.MakeFlat();
                // AI players and remote owners still get the flat tire, but no announcement or
                // sound.
                if (p.IsLocal && !p.IsAI)
                {
                    Gm.Announce("announce_flattire", sent.Owner.GamerTagSanitized, ref Player.PlayerColorValues[(int)sent.Owner.PositionColor], ref sent.LocationWorld);
                    Gm.PlayGlobalSfxForOwner(sent.Owner.PlayerPosition, "object_truck_stopped");
                }
            }
        }

        public override string ToString()
        {
            return "TruckFlatTire:Communicator";
        }
    }
}
