// Stand-in for the Steam client: the callbacks it queues until the game pumps them (RunCallbacks).
namespace SteamLink
{
    public enum SteamEventType
    {
        LobbyCreated,
        LobbyEntered,
        LobbyChatUpdate,
        LobbyDataUpdate,
        P2PSessionConnected,
        P2PSessionConnectFail,
        P2PPacket,
    }

    public class SteamEvent
    {
        public SteamEventType Type;
        // The lobby of a lobby event (LobbyDataUpdate: the lobby whose data another member changed).
        public ulong Lobby;
        // The member who entered or left (LobbyChatUpdate), or the remote user of a P2P event.
        public ulong User;
        // LobbyCreated: EResult (1 = OK). LobbyEntered: EChatRoomEnterResponse (1 = success,
        // 2 = does not exist, 4 = full). LobbyChatUpdate: EChatMemberStateChange (1 = entered,
        // 2 = left, 4 = disconnected).
        public uint Result;
        // The payload of a P2PPacket.
        public byte[] Data;
    }
}
