/*
 * Carries a large bomb's ground strike to other machines. The sender packs two strike coordinates,
 * a broadcast id and a vehicle id into the packet. The receiver reads the same four fields in turn
 * but acts on only one integer, which it uses to look up a vehicle and have a live missile process
 * its ground strike.
 */
using Detour.GamePlay;

namespace Detour.Communicators
{
    public class LargeBombImpact : Communicator
    {
        public static ushort Id => 42;

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return true;
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new System.NotImplementedException();
        }

        public override void ProcessTellHostImpl()
        {
            throw new System.NotImplementedException();
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            // The args array must hold four boxed ints in this order. Unboxing a value of any
            // other type throws InvalidCastException.
            int strikeX = (int)args[0];
            int strikeY = (int)args[1];
            int broadcastId = (int)args[2];
            int id = (int)args[3];
            // Each coordinate is cut to one byte, so only 0 to 255 survives intact; 300, for
            // example, arrives as 44.
            ThePacketWriter.Write((byte)strikeX);
            ThePacketWriter.Write((byte)strikeY);
            ThePacketWriter.Write(id);
            ThePacketWriter.Write(broadcastId);
        }

        public override void ReceiveImpl(NetFacade.IGamer n)
        {
            // The two coordinate bytes and the first integer are read only to advance the reader
            // past them.
            ThePacketReader.ReadByte(); //strikeX
            ThePacketReader.ReadByte(); //strikeY
            ThePacketReader.ReadInt32(); //broadcastId
            int id = ThePacketReader.ReadInt32();
            Vehicle vehicle = Gm.FindVehicle(id);
            // The `is` test fails on null, so an id with no matching vehicle, or a vehicle that is
            // not a Missile, is ignored. A missile already flagged for removal is not struck
            // again.
            if (vehicle is Missile && !vehicle.NeedsRemoval)
            {
                (vehicle as Missile).ProcessGroundStrike();
            }
        }

        public override string ToString()
        {
            return "LargeBombImpact:Communicator";
        }
    }
}
