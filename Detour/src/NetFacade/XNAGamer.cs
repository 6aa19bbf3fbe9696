/*
 * Adapts the XNA gamer types to the game's IGamer interface. An instance may wrap a NetworkGamer,
 * a SignedInGamer or both, set through the constructors or the AddIn methods, and each member
 * reads whichever wrapper it needs. Packets, voice and readiness go through NetGamer, used as a
 * LocalNetworkGamer when sending or receiving. Privileges, the controller index and friend checks
 * go through SigGamer. Members that dereference a wrapper without a null check require that
 * wrapper to be present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Detour;

namespace Detour.NetFacade
{
    public class XNAGamer : DetourBase, IGamer
    {
        public NetworkGamer NetGamer;
        public SignedInGamer SigGamer;

        public bool IsNet { get { return NetGamer != null; } }
        public bool IsSig { get { return SigGamer != null; } }

        /// <summary>
        /// Prefers the network gamer over the signed-in one and gives null when neither is set, so
        /// Gamertag needs at least one wrapper.
        /// </summary>
        public Gamer G { get { if (NetGamer != null) return NetGamer; else if (SigGamer != null) return SigGamer; else return null; } }
        public LocalNetworkGamer LG { get { return NetGamer as LocalNetworkGamer; } }

        public XNAGamer(NetworkGamer ng)
        {
            NetGamer = ng;
        }
        public XNAGamer(SignedInGamer sg)
        {
            SigGamer = sg;
        }

        public void AddInNetGamer(NetworkGamer ng)
        {
            NetGamer = ng;
        }

        public void AddInSigGamer(SignedInGamer sg)
        {
            SigGamer = sg;
        }

        public string Gamertag { get { return G.Gamertag; } }

        bool _isDisposed;
        public bool IsDisposed { get { return _isDisposed; } }

        /// <summary>
        /// Built fresh on each read by scanning every player in the game and keeping those whose
        /// gamer has a signed-in wrapper; 4 is only the initial list capacity.
        /// </summary>
        public System.Collections.Generic.List<IGamer> SignedInGamers
        {
            get
            {
                var ret = new System.Collections.Generic.List<IGamer>(4);
                for (int i = 0; i < DetourBase.Gm.Players.Count(); i++)
                {
                    if(DetourBase.Gm.Players[i].TheGamer.IsSig)
                        ret.Add(DetourBase.Gm.Players[i].TheGamer);
                }
                return ret;
            }
        }

        object _tag;
        public object Tag { get { return _tag; } set { _tag = value; } }

        /// <summary>
        /// Any exception from XNA is swallowed and reported as a null result, so callers have to
        /// check for null; EndGetProfile behaves the same way.
        /// </summary>
        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            try { 
            return ((Gamer)NetGamer).BeginGetProfile(callback, asyncState);
            }
            catch { }
            return null;
        }

        public IGamerProfile EndGetProfile(IAsyncResult result)
        {
            try { 
            return new XNAGamerProfile(((Gamer)NetGamer).EndGetProfile(result));
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The packet goes only to the given gamer's NetGamer; the sending side must wrap a
        /// LocalNetworkGamer for the cast to yield a sender.
        /// </summary>
        public void SendDataToServer(Microsoft.Xna.Framework.Net.PacketWriter ThePacketWriter, Microsoft.Xna.Framework.Net.SendDataOptions sendDataOptions, IGamer iGamer)
        {
            (NetGamer as LocalNetworkGamer).SendData(ThePacketWriter, sendDataOptions, (iGamer as XNAGamer).NetGamer);
        }

        public void SendDataToAllClients(Microsoft.Xna.Framework.Net.PacketWriter packetWriter, Microsoft.Xna.Framework.Net.SendDataOptions sendDataOptions)
        {
            (NetGamer as LocalNetworkGamer).SendData(packetWriter, sendDataOptions);
        }

        public bool IsMutedByLocalUser { get { return NetGamer != null && NetGamer.IsMutedByLocalUser; } }

        public bool IsDataAvailable { get { return LG != null && LG.IsDataAvailable; } }

        /// <summary>
        /// Reads one packet through the local network gamer, then maps the XNA sender back to the
        /// game's IGamer by comparing NetGamer references across all players. If no player wraps
        /// that network gamer, sender is null.
        /// </summary>
        public void ReceiveData(PacketReader packetReader, out IGamer sender)
        {
            NetworkGamer n;
            LG.ReceiveData(packetReader, out n);

            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                var p = DetourBase.Gm.Players[i];
                if ((p.TheGamer as XNAGamer).NetGamer == n)
                {
                    sender = p.TheGamer;
                    return;
                }
            }
            sender = null;
        }

        public void RemoveFromSession()
        {
            NetGamer.Machine.RemoveFromSession();
        }

        public void EnableSendVoice(IGamer iGamer, bool p)
        {
            LG.EnableSendVoice((iGamer as XNAGamer).NetGamer, p);
        }

        public bool AllowOnlineSessions { get { return SigGamer.Privileges.AllowOnlineSessions; } }

        public bool IsTalking { get { return NetGamer != null && LG.IsTalking; } }

        public bool IsGuest { get { return LG.IsGuest; } }

        public bool IsReady { get { return NetGamer != null && NetGamer.IsReady; } set { NetGamer.IsReady = value; } }

        public bool HasVoice { get { return NetGamer != null && LG.HasVoice; } }

        /// <summary>
        /// RoundtripTime is a TimeSpan, so for example 0.045 seconds becomes 45.0.
        /// </summary>
        public float RoundtripTimeMs { get { return (float)NetGamer.RoundtripTime.TotalMilliseconds; } }

        public PlayerIndex PlayerIndex { get { return SigGamer.PlayerIndex; } }

        /// <summary>
        /// A signed-in wrapper always counts as local; otherwise the network gamer decides, so at
        /// least one wrapper must be set.
        /// </summary>
        public bool IsLocal { get { return SigGamer != null || NetGamer.IsLocal; } }

        /// <summary>
        /// Any exception, such as one from a missing signed-in wrapper, is answered with true, so
        /// the other gamer is then treated as a friend.
        /// </summary>
        public bool IsFriend(IGamer iGamer)
        {
            try
            {
                return SigGamer.IsFriend((iGamer as XNAGamer).NetGamer);
            }
            catch { return true; }
        }

        /// <summary>
        /// Releases both wrapper references without calling anything on them.
        /// </summary>
        public void Dispose()
        {
            SigGamer = null;
            NetGamer = null;
        }
    }
}
