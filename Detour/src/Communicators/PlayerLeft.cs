/*
 * Handles a player leaving the game. The leaving side sends a gamer tag to the host. The host
 * rebroadcasts it only if the tag matches a known player, and every receiver then acts on the kind
 * of player named. An AI is removed at once, and a remote human is flagged and announced. A local
 * player is flagged, and when no local signed-in players remain, the session is disposed, remote
 * and AI entries are pruned, the Steam hook is rebuilt and the screen changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Communicators
{
    /// <summary>
    /// Tell that a player left the game
    /// </summary>
    public class PlayerLeft : Communicator
    {
        public static ushort Id => 46;

        public override ushort GetClientToServerId()
        {
            return Id;
        }
        

        public override void TellHostImpl(Player p, params object[] args)
        {
            WriteGamerTag(p);
        }

        public override void ProcessTellHostImpl()
        {
            string gamertag = ThePacketReader.ReadString();
            Player p = Gm.FindPlayerByGamerTag(gamertag);
            // An unknown gamer tag is dropped silently, so nothing is rebroadcast for it.
            if (p != null)
            {
                Broadcast(p);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            WriteGamerTag(p);
        }

        public override void ReceiveImpl(NetFacade.IGamer n)
        {
            string gamertag = ThePacketReader.ReadString();
            Player p = Gm.FindPlayerByGamerTag(gamertag);
            if (p == null)
            {
                return;
            }

            if (p.IsAI)
            {
                Gm.RemovePlayer(p);
                return;
            }

            if (p.IsLocal)
            {
                // The flag is set first. It is cleared again only on the branch where no local
                // signed-in players are left, which is the branch that performs the full shutdown.
                p.isLeftGame = true; //delayed etc
                if (Gm.LocalSignedInPlayersCount == 0)
                {
                    p.isLeftGame = false;
                    p.GameEnded();
                    Gm.TheNetworkSession.Dispose();

                    // Decrementing ip after RemoveAt keeps the next entry from being skipped. For
                    // example, removing index 2 shifts the old index 3 into slot 2, and that slot
                    // is checked again.
                    for (int ip = 0; ip < Gm.Players.Count; ip++)
                    {
                        if (Gm.Players[ip].IsRemote || Gm.Players[ip].IsAI)
                        {
                            Gm.Players.RemoveAt(ip);
                            ip--;
                        }
                    }
                    // The game server is destroyed before a fresh SteamLinkHook replaces the
                    // static instance, so later code sees the new object.
                    NetFacade.SteamLinkHook.SH.DestroyGameServer();
                    NetFacade.SteamLinkHook.SH = new NetFacade.SteamLinkHook();
                    if (Gm.IsTutorial)
                    {
                        // Left as a leave, so the game screen reloads the map and drops the challenge's script.
                        Gm.CurrentScreen.SwitchTo(Screens.MainMenu.Singelton, Screens.ScreenBase.ReasonType.LeaveGameNow, p);
                    }
                    else
                    {
                        // Outside a tutorial, the player is sent to the host-or-join screen with
                        // no special reason.
                        Gm.CurrentScreen.SwitchTo(Screens.HostOrJoin.Singelton, Screens.ScreenBase.ReasonType.None, p);
                    }
                }
            }
            else
            {
                p.isLeftGame = true;
                Color col = p.PositionColorColor;
                Gm.Announce("player_left", p.GamerTagSanitized, ref col);
            }
        }

        public override string ToString()
        {
            return "PlayerLeft:Communicator";
        }
    }
}
