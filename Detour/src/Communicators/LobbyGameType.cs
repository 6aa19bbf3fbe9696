/*
 * Sends the game type chosen in the lobby to the clients as a single byte, and applies it on
 * receipt. Both host-side hooks throw MissingMethodException.
 */
namespace Detour.Communicators
{
    /// <summary>
    /// Tell the clients the game type chosen in the lobby
    /// </summary>
    public class LobbyGameType : Communicator
    {
        public static ushort Id => 47;

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            throw new System.MissingMethodException("Lobby Game Type is server to client only.");
        }

        public override void ProcessTellHostImpl()
        {
            throw new System.MissingMethodException("Lobby  Game Type is server to client only.");
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            // The enum goes through int to byte, so only values 0 to 255 keep their meaning.
            ThePacketWriter.Write((byte)(int)Gm.GameType);
        }

        public override void ReceiveImpl(NetFacade.IGamer ng)
        {
            int gt = ThePacketReader.ReadByte();
            // The byte is cast straight back to the enum with no range check.
            Gm.GameType = (Detour.GameTypeType)gt;
        }

        public override string ToString()
        {
            return "LobbyGameType:Communicator";
        }
    }
}
