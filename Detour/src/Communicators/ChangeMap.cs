using Microsoft.Xna.Framework;
using Detour.NetFacade;


namespace Detour.Communicators
{
    /// <summary>
    /// Client tells the Leader Box the name of a map.
    /// Leader Box broadcasts the map name to all clients.
    /// </summary>
    public class ChangeMap : Communicator
    {
        public override string ToString()
        {
            return "ChangeMap:Communicator";
        }


        /// <summary>
        /// Numeric identifier must be unique.
        /// </summary>
        public static ushort Id
        {
            get { return 09; }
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
            // args[0] must be the map name string; it is the only field in the packet.
            string mapName = (string)args[0];
            ThePacketWriter.Write(mapName);
        }


        /// <summary>
        /// Body of ProcessTellHost
        /// </summary>
        public override void ProcessTellHostImpl()
        {
            // must read in that same order that writer used.
            string mapName = ThePacketReader.ReadString();

            // The host relays the name unchanged to all clients.
            this.Broadcast(null, mapName);
        }

        /// <summary>
        /// Leader Box initiated broadcast.
        /// </summary>
        /// <param name="p"></param>
        public override void BroadcastImpl(Player p, params object[] args)
        {
            string mapName = (string)args[0];
            ThePacketWriter.Write(mapName);
        }

        /// <summary>
        /// ReceiveImpl ignores the sender.
        /// </summary>
        /// <param name="n"></param>
        public override void ReceiveImpl(IGamer n)
        {
            // The name is read so the packet is consumed; nothing else is done with it here.
            string mapName = ThePacketReader.ReadString();
        }

    }
}
