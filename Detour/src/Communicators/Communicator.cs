/*
 * Sends game events between boxes as numbered messages and routes incoming packets to the handler
 * registered for each message id. Each communicator is stored in one static table under two ids:
 * its client-to-server id, and that id plus ServerToClientMin for host-to-client messages. A
 * client calls TellHost, which validates, writes the client id and payload, and sends it to the
 * host. The host's ProcessNetworkTraffic reads the id and calls ProcessTellHost, which usually
 * ends in Broadcast: the server id and payload are written and sent to all clients, whose
 * ProcessNetworkTraffic calls Receive. Writers and readers share Gm's packet reader and the
 * inherited ThePacketWriter, so each handler must read its fields in exactly the order its sender
 * wrote them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xna = Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.NetFacade;


namespace Detour.Communicators
{
    /// <summary>
    /// This is the base for a bunch of communicators.  Communicator objects are used to send data across the network.
    /// </summary>
    public abstract class Communicator : DetourBase
    {
        /// <summary>
        /// Offset between the two id ranges, and the dispatch cut-off: client ids must stay below
        /// it, so LaunchPolice id 30 is sent to clients as 530.
        /// </summary>
        public static int ServerToClientMin = 500;
        /// <summary>
        /// Both ids of a communicator point to the same instance, so one object handles both
        /// directions of its message.
        /// </summary>
        public static Dictionary<int, Communicator> Communicators = new Dictionary<int, Communicator>();
        
        public static string exts = "";

        /// <summary>
        /// Optional host-bound payload, written after the client id; the matching
        /// ProcessTellHostImpl must read the same fields in the same order.
        /// </summary>
        public virtual void TellHostImpl(Player p, params object[] args) { }
        public virtual void ProcessTellHostImpl() { }
        /// <summary>
        /// BroadcastImpl and ReceiveImpl form a pair: ReceiveImpl must read back exactly what
        /// BroadcastImpl wrote, field by field.
        /// </summary>
        public abstract void BroadcastImpl(Player p, params object[] args);
        public abstract void ReceiveImpl(IGamer n);

        /// <summary>
        /// creates the communicator ids and some lengthy message parts.
        /// </summary>
        public static void SetupAllCommunicators()
        {
            // Must run before any traffic is processed, since unknown ids are dropped.
            // Registration order does not matter because each key comes from the class's own id.
            AddCommunicator(new AbortGame());
            AddCommunicator(new AddAI());
            AddCommunicator(new AddGenericTile());
            AddCommunicator(new ChallengeTruckLost());
            AddCommunicator(new ChangeMap());
            AddCommunicator(new Charity());

            AddCommunicator(new Chat());
            AddCommunicator(new ColorChange());
            AddCommunicator(new DropNails());
            AddCommunicator(new EmpBomb());
            AddCommunicator(new FreezeTowerFired());            
            AddCommunicator(new GameOptionsChange());
            AddCommunicator(new KickPlayer());
            AddCommunicator(new InterRound());
            AddCommunicator(new LargeBomb());
            AddCommunicator(new LargeBombImpact());
            AddCommunicator(new LaunchPolice());
            AddCommunicator(new LaunchSweeper());
            AddCommunicator(new LaunchTruck());
            AddCommunicator(new LobbyGameType());
            AddCommunicator(new LobbyPosition());
            AddCommunicator(new LobbyStartStatusChange());
            AddCommunicator(new MissileDeflection());
            AddCommunicator(new PartyLeaderChange());
            AddCommunicator(new Ping());
            AddCommunicator(new PlayerLeft());
            AddCommunicator(new RemoveRoadTile());
            AddCommunicator(new ScanTacks());
            AddCommunicator(new ScrolledBoard());
            AddCommunicator(new ShieldTruck());
            AddCommunicator(new SmallBomb());
            AddCommunicator(new ThemeChange());
            AddCommunicator(new TileCommHelper());
            AddCommunicator(new TruckBreaks());
            AddCommunicator(new TruckExploded());           
            AddCommunicator(new TruckFlatTire());
            AddCommunicator(new TruckHit());
            AddCommunicator(new TruckLaunchedTurretMode());
            AddCommunicator(new TruckUnFlatTire());
            AddCommunicator(new TruckWinCount());
            AddCommunicator(new UpdatePolice());            
            AddCommunicator(new UpdateSweeper());
            AddCommunicator(new UpdateTruck());
            AddCommunicator(new UpgradeTruck());
            AddCommunicator(new UpgradeTurrets());
            AddCommunicator(new VehicleDestroyed());
            AddCommunicator(new Winner());
            AddCommunicator(new XmitMap());
        }
        /// <summary>
        /// Adds an individual communicator, used by setup.
        /// </summary>
        /// <param name="c"></param>
        public static void AddCommunicator(Communicator c)
        {
            // Only the client id is checked here; a clash on the server-to-client key makes
            // Dictionary.Add throw an ArgumentException after the first key is already in the
            // table.
            if (Communicators.ContainsKey((int)c.GetClientToServerId()))
            {
                throw new Exception("Duplicate Communicator Id: " + c.GetClientToServerId());
            }
            Communicators.Add((int)c.GetClientToServerId(), c);
            Communicators.Add((int)c.GetServerToClientId(), c);
        }
        /// <summary>
        /// whether messages from a client to the host are sent reliably.
        /// </summary>
        public virtual bool IsReliableClientToServer()
        {
            return true;
        }
        /// <summary>
        /// whether messages from the host to the clients are meant to be sent reliably.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsReliableServerToClient()
        {
            return true;
        }
        

        public override string ToString()
        {
            return "Communicator";
        }

        public static void ProcessNetworkTraffic(IGamer n)
        {
            // Drains every packet waiting for this gamer; one packet can hold several messages
            // back to back, hence the inner loop on reader position.
            while (n != null && n.IsDataAvailable)
            {
                IGamer sender;
                n.ReceiveData(Gm.ThePacketReader, out sender);
                while (Gm.ThePacketReader.Position < Gm.ThePacketReader.Length)
                {
                    var communId = Gm.ThePacketReader.ReadUInt16();
                    Gm.LogMessage("Communicator: " + communId);
                    // The payload length of an unknown id cannot be known, so the rest of this
                    // packet is abandoned and the outer loop moves on to the next packet.
                    if (!Communicators.ContainsKey(communId))
                    {
                        Gm.LogMessage("Bad message id: " + communId);
                        break;
                    }

                   
                    Communicator communicator = Communicators[communId];
                    // A failing handler is logged and the loop goes on reading from wherever that
                    // handler left the reader.
                    try
                    {
                        // Ids of 500 or more are host broadcasts handled by Receive; lower ids are
                        // client requests handled by the host. For example, 530 goes to
                        // LaunchPolice.Receive and 30 to LaunchPolice.ProcessTellHost.
                        if (communId >= ServerToClientMin)
                            communicator.Receive(n);
                        else
                            communicator.ProcessTellHost();
                    }
                    catch (Exception e) { Gm.LogMessage(e); }

                }
            }

        }
        

        public virtual ushort GetServerToClientId()
        {
            // For example, VehicleDestroyed id 44 gives 544.
            return (ushort)(GetClientToServerId() + Communicator.ServerToClientMin);
        }
        public abstract ushort GetClientToServerId();
        /// <summary>
        /// supress this to ignore bad tellhosts
        /// </summary>
       
        public virtual bool ValidateTellHost(Player p, params object[] args)
        {
            // Default accepts every request. When an override returns false, TellHost writes and
            // sends nothing and returns false.
            return true;
        }
        /// <summary>
        /// finishes a send to the host
        /// </summary>
        public void FinishClientToServerSend(Player p)
        {

            if (p != null && p.TheGamer != null)
            {
                // The reliability flag picks between ReliableInOrder and unreliable delivery for
                // the host-bound packet.
                if (IsReliableClientToServer())
                    p.TheGamer.SendDataToServer(this.ThePacketWriter, SendDataOptions.ReliableInOrder, p.TheGamer);
                else
                    p.TheGamer.SendDataToServer(this.ThePacketWriter, SendDataOptions.None, p.TheGamer);
            }
        }
        /// <summary>
        /// finishes a send to all the clients
        /// </summary>
        public void FinishServerToClientSend()
        {
            // Without a session, host or writer, the broadcast quietly does nothing.
            if (Gm.TheNetworkSession == null || Gm.TheNetworkSession.Host == null || Gm.ThePacketWriter == null)
                return;

            Gm.TheNetworkSession.Host.SendDataToAllClients(Gm.ThePacketWriter, SendDataOptions.ReliableInOrder);
        }
        public void WriteClientToServerId()
        {
            // Written as a ushort, matching the ReadUInt16 in ProcessNetworkTraffic.
            ThePacketWriter.Write(GetClientToServerId());
        }
        public void  WriteServerToClientId()
        {
            this.ThePacketWriter.Write(GetServerToClientId());
        }
        /// <summary>
        /// broadcasts a message from the host to the clients.. so the host must also locally simulate it.
        /// if you call this method as a client, nothing is sent
        /// Only if the caller is the leader box
        /// </summary>
        public virtual void Broadcast(Player p, params object[] args)
        {

            // Only the leader box sends; on any other box nothing is written. Order matters: id
            // first, then payload, then send.
            if (Gm.IsLeaderBox == false)
                return;
            Gm.LogMessage("Broadcast: " + GetServerToClientId());
            WriteServerToClientId();
            BroadcastImpl(p, args);
            FinishServerToClientSend();
        }
        /// <summary>
        /// tells the host our game state has changed in a certain way
        /// so that everyone else also gets changed
        /// 
        /// Only if the caller is localPlayer
        /// </summary>
        public virtual bool TellHost(Player p, params object[] args)
        {
            // A request that fails validation writes nothing, so no partial message reaches the
            // host.
            if (ValidateTellHost(p, args))
            {
                Gm.LogMessage("TellHost: " + GetClientToServerId());
                WriteClientToServerId();
                TellHostImpl(p, args);
                FinishClientToServerSend(p);
                return true;
            }
            return false;
        }
        public virtual void ProcessTellHost()
        {
            ProcessTellHostImpl();
        }
        public virtual void Receive(IGamer n)
        {
            ReceiveImpl(n);
        }
        public void WriteGamerTag(Player p)
        {
            // Receivers identify the player by reading this string and passing it to
            // Gm.FindPlayerByGamerTag.
            ThePacketWriter.Write(p.GamerTag);
        }

        /// <summary>
        /// Places dust only for local human players who can see the tile (x, vy) and for whom it is
        /// on the board. A fresh point is made for each player, so any change Sc.IsOnBoard makes
        /// through its ref parameter cannot carry over to the next player.
        /// </summary>
        public static void PlaceConstructionDustForAllPlayersIf(int x, int vy)
        {
            for (int i = 0; i < Gm.Players.Count; ++i)
            {
                Player p = Gm.Players[i];
                Xna.Point tb = new Xna.Point(x, vy);
                if (p.IsLocal && !p.IsAI && p.IsNotFoggy(tb) && Sc.IsOnBoard(ref tb))
                {
                     p.PlaceConstructionDust(tb);
                }
            }
        }
        /// <summary>
        /// Same filter as PlaceConstructionDustForAllPlayersIf, but it places rubble dust.
        /// </summary>
        public static void PlaceRubbleDustForAllPlayersIf(int x, int vy)
        {
            for (int i = 0; i < Gm.Players.Count; ++i)
            {
                Player p = Gm.Players[i];
                Xna.Point tb = new Xna.Point(x, vy);
                if (p.IsLocal && !p.IsAI && p.IsNotFoggy(tb) && Sc.IsOnBoard(ref tb))
                {
                    p.PlaceRubbleDust(tb);
                }
            }
        }
    }
}
