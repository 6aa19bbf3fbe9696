// Stand-in for the Steam client: P2P packets between the game processes on this machine, over UDP on
// 127.0.0.1. Each user's port is recorded in its users/<steamid>.user file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace SteamLink
{
    public partial class SteamClient
    {
        // A datagram is: kind (1 byte), sender's steam id (8 bytes), for a Piece the message number (4),
        // piece index (2) and piece count (2), then the payload.
        const byte Whole = 0, Piece = 1, Connect = 2, Accept = 3;
        // Steam carries reliable messages of up to 1 MB; a UDP datagram holds a little under 64 KB.
        const int PieceSize = 60000;
        const int ConnectTimeoutMs = 10000;

        UdpClient udp;
        int port;
        readonly Dictionary<ulong, IPEndPoint> peers = new Dictionary<ulong, IPEndPoint>();
        readonly Dictionary<ulong, Stopwatch> connecting = new Dictionary<ulong, Stopwatch>();
        readonly Dictionary<string, byte[][]> pieces = new Dictionary<string, byte[][]>();
        uint messageNumber;
        bool localServerStarted;

        void OpenSocket()
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            udp.Client.ReceiveBufferSize = 4 << 20;
            IPEndPoint ep = (IPEndPoint)udp.Client.LocalEndPoint;
            port = ep.Port;
            peers[SteamID] = ep;
        }

        public bool IsLocalServerStarted { get { return localServerStarted; } }

        public void StartLocalServer()
        {
            localServerStarted = true;
        }

        public void StopLocalServer()
        {
            localServerStarted = false;
            connecting.Clear();
        }

        /// <summary>
        /// Opens a P2P session with a user (oneself included): connected when that user's client answers;
        /// failed when the user has no record here or no answer comes within 10 seconds.
        /// </summary>
        public void ConnectP2P(ulong remote)
        {
            IPEndPoint ep = Peer(remote, true);
            if (ep == null)
            {
                events.Enqueue(new SteamEvent { Type = SteamEventType.P2PSessionConnectFail, User = remote });
                return;
            }
            connecting[remote] = Stopwatch.StartNew();
            Send(ep, Datagram(Connect));
        }

        public bool SendP2PPacket(ulong remote, byte[] data, int length)
        {
            IPEndPoint ep = Peer(remote, false);
            if (ep == null)
                return false;
            if (length <= PieceSize)
            {
                BinaryWriter w = Datagram(Whole);
                w.Write(data, 0, length);
                Send(ep, w);
                return true;
            }
            ushort count = (ushort)((length + PieceSize - 1) / PieceSize);
            messageNumber++;
            for (ushort i = 0; i < count; i++)
            {
                BinaryWriter w = Datagram(Piece);
                w.Write(messageNumber);
                w.Write(i);
                w.Write(count);
                w.Write(data, i * PieceSize, Math.Min(PieceSize, length - i * PieceSize));
                Send(ep, w);
            }
            return true;
        }

        void ReceivePackets()
        {
            while (udp.Available > 0)
            {
                IPEndPoint from = null;
                byte[] d;
                try { d = udp.Receive(ref from); }
                // Windows reports here that an earlier datagram found no one listening.
                catch (SocketException) { continue; }
                BinaryReader r = new BinaryReader(new MemoryStream(d));
                byte kind = r.ReadByte();
                ulong sender = r.ReadUInt64();
                peers[sender] = from;
                if (kind == Connect)
                {
                    Send(from, Datagram(Accept));
                }
                else if (kind == Accept)
                {
                    if (connecting.Remove(sender))
                        events.Enqueue(new SteamEvent { Type = SteamEventType.P2PSessionConnected, User = sender });
                }
                else if (kind == Whole)
                {
                    events.Enqueue(new SteamEvent { Type = SteamEventType.P2PPacket, User = sender, Data = r.ReadBytes(d.Length - 9) });
                }
                else
                {
                    uint number = r.ReadUInt32();
                    ushort index = r.ReadUInt16();
                    ushort count = r.ReadUInt16();
                    string key = sender + ":" + number;
                    byte[][] parts;
                    if (!pieces.TryGetValue(key, out parts))
                        pieces[key] = parts = new byte[count][];
                    parts[index] = r.ReadBytes(d.Length - 17);
                    if (Array.IndexOf(parts, null) < 0)
                    {
                        pieces.Remove(key);
                        MemoryStream all = new MemoryStream();
                        foreach (byte[] p in parts)
                            all.Write(p, 0, p.Length);
                        events.Enqueue(new SteamEvent { Type = SteamEventType.P2PPacket, User = sender, Data = all.ToArray() });
                    }
                }
            }
        }

        void CheckConnects()
        {
            foreach (KeyValuePair<ulong, Stopwatch> c in new List<KeyValuePair<ulong, Stopwatch>>(connecting))
            {
                if (c.Value.ElapsedMilliseconds > ConnectTimeoutMs)
                {
                    connecting.Remove(c.Key);
                    events.Enqueue(new SteamEvent { Type = SteamEventType.P2PSessionConnectFail, User = c.Key });
                }
            }
        }

        // The address of a user's client, from the users folder (read again when asked to) or from the
        // last datagram it sent.
        IPEndPoint Peer(ulong remote, bool reread)
        {
            IPEndPoint ep;
            if (!reread && peers.TryGetValue(remote, out ep))
                return ep;
            string p;
            if (!ReadPairs(UserFile(remote, ".user")).TryGetValue("port", out p))
                return null;
            ep = new IPEndPoint(IPAddress.Loopback, int.Parse(p));
            peers[remote] = ep;
            return ep;
        }

        BinaryWriter Datagram(byte kind)
        {
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            w.Write(kind);
            w.Write(SteamID);
            return w;
        }

        void Send(IPEndPoint ep, BinaryWriter w)
        {
            MemoryStream ms = (MemoryStream)w.BaseStream;
            udp.Send(ms.GetBuffer(), (int)ms.Length, ep);
        }
    }
}
