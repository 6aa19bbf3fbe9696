/*
 * Acts as the IGamer for one Steam user, identified by SteamID, on top of the SteamLinkHook
 * bindings. Outgoing packets are taken from the shared PacketWriter's memory stream and copied
 * into unmanaged memory. They are then sent to every human player or to the current host, or fed
 * straight back in when Gm.IsLoopback is set. Incoming packets wait in
 * SteamLinkHook.SH.IncomingClientData until ReceiveData loads the oldest one into a new
 * Gm.ThePacketReader. Ready state lives in Steam lobby member data, and the avatar texture is
 * fetched with throttled retries and then cached.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;
using System.Linq;
namespace Detour.NetFacade
{
    public class SteamGamer : IGamer
    {
        private string _gamerTag;
        private bool _isDisposed;
        private object _tag;
        private int _playerIndex;
        /// <summary>
        /// Steam user id. IsLocal, IsReady and GetAvatarImage look this user up by it, and
        /// SendDataToAllClients addresses each human player by it.
        /// </summary>
        public UInt64 SteamID;

        public string Gamertag
        {
            get { return this._gamerTag; }
        }

        public void SetGamertag(string gt)
        {
            this._gamerTag = gt;
        }

        public bool IsDisposed
        {
            get { return this._isDisposed ; }
        }

        public bool IsNet
        {
            get { return false; }
        }

        public bool IsSig
        {
            get { return true; }
        }

        public List<IGamer> SignedInGamers
        {
            get
            {

                // Lists the gamer of every player in Gm.Players, AI players included, not only
                // users signed in on this machine.
                List<IGamer> all=new List<IGamer>(4);

                for (int p = 0; p < Detour.Gm.Players.Count(); p++)
                {
                    all.Add(Detour.Gm.Players[p].TheGamer);
                }

                return all;
            }
        }



        public object Tag
        {
            get
            {
                return this._tag;
            }
            set
            {
                this._tag = value;
            }
        }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
    

            return null;
        }

        public IGamerProfile EndGetProfile(IAsyncResult result)
        {

            return null;
        }

        public void SendDataToAllClients(PacketWriter ThePacketWriter, SendDataOptions sendDataOptions)
        {
            ThePacketWriter.Flush();
            // GetBuffer returns the stream's whole backing array, which can be longer than the
            // packet, so only the writer's Length bytes are copied out.
            MemoryStream ms = ThePacketWriter.BaseStream as MemoryStream;

            byte[] data = ms.GetBuffer();

            // The size of a byte is 1, so this allocates exactly Length bytes. The finally block
            // frees them even when a send throws.
            int PacketLength = Marshal.SizeOf(data[0]) * (int) ThePacketWriter.Length;

            IntPtr ptr = Marshal.AllocHGlobal(PacketLength);                

            try
            {
                   
                Marshal.Copy(data, 0, ptr, (int)ThePacketWriter.Length);  

                // AI players are skipped, so each human player, the local one included, is sent
                // the packet once.
                for (int p = 0; p < Detour.Gm.Players.Count(); p++)
                {
                    Player pp = Detour.Gm.Players[p];
                    if (pp.IsAI)
                        continue;

                    SteamGamer g = pp.TheGamer as SteamGamer;


                    // Sends are reliable by default and unreliable only for SendDataOptions.None,
                    // but any packet over 1100 bytes is forced back to reliable; a 1200-byte
                    // packet sent with None still goes reliably. In loopback mode the packet is
                    // handed to the receive callback instead of Steam, once per human player.
                    int useP2P = (int) SendType.Reliable;
                    if (sendDataOptions == SendDataOptions.None)
                        useP2P = (int) SendType.Unreliable;

                    // these should all be reliable but sometimes I get all start tiles when I only expect one?


                    if (ThePacketWriter.Length > 1100)
                        useP2P = (int)SendType.Reliable;

                    // NetSend to self
                    if (Detour.Gm.IsLoopback)
                        SteamLinkHook.SteamLinkCallback_NetPacketReceived((int)ThePacketWriter.Position, data);

                    // other systems use data the same as the code above with X360 it may do stuff with out giving the data back to us
                    // so we can process it later

                    else
                        SteamLinkHook.SteamLink_Networking_SendDataToClient(g.SteamID, (int)ThePacketWriter.Position, ptr, useP2P);
                }
            }

            catch (Exception e)
            {
                // Send errors are not rethrown; their message is put at the front of the Steam
                // message queue.
                SteamLinkHook.SH.SteamMessageQueue.AddFirst("1111111111 " + e.Message);
            }
            finally { Marshal.FreeHGlobal(ptr); }


            // Rewinding both the writer and its stream lets the next message overwrite this buffer
            // from the start.
            ThePacketWriter.Position =  0;
            ms.Position = 0;
        }

        public void SendDataToServer(PacketWriter ThePacketWriter, SendDataOptions sendDataOptions, IGamer iGamer)
        {
            // The message always goes to SteamGameHostID, not to iGamer; iGamer only decides
            // whether it is sent, and one with SteamID 0 sends nothing.
            SteamGamer g=iGamer as SteamGamer;

            if (g.SteamID == 0)
                return;

            ThePacketWriter.Flush();
            MemoryStream ms = ThePacketWriter.BaseStream as MemoryStream;

            byte[] data = ms.GetBuffer();

            int PacketLength = Marshal.SizeOf(data[0]) * (int) ThePacketWriter.Length;

            IntPtr ptr = Marshal.AllocHGlobal(PacketLength);                

            try
            {
                   
                Marshal.Copy(data, 0, ptr, (int)ThePacketWriter.Length);  



                int useP2P = (int)SendType.Reliable;
                if (sendDataOptions == SendDataOptions.None)
                    useP2P = (int)SendType.Unreliable;

                // Same rule as the broadcast: None means unreliable unless the packet is over 1100
                // bytes.
                if (ThePacketWriter.Length > 1100)
                    useP2P = (int)SendType.Reliable;

                    // NetSend to self
                    if (Detour.Gm.IsLoopback)
                        SteamLinkHook.SteamLinkCallback_NetPacketReceived((int)ThePacketWriter.Position, data);
                        // other systems use data the same as the code above with X360 it may do stuff with out giving the data back to us
                        // so we can process it later
                    else
                        SteamLinkHook.SteamLink_Networking_SendDataToClient(SteamLinkHook.SteamGameHostID, (int)ThePacketWriter.Position, ptr, useP2P);

            }

            catch (Exception e)
            {
                SteamLinkHook.SH.SteamMessageQueue.AddFirst("000000000000 " + e.Message);
            }
            finally { Marshal.FreeHGlobal(ptr); }

            ThePacketWriter.Position =  0;
            ms.Position = 0;

        }

        public bool IsMutedByLocalUser
        {
            get { return false; }
        }

        public bool IsDataAvailable
        {
            get { return SteamLinkHook.SH.IncomingClientData.Count() > 0; }
        }

        public void ReceiveData(PacketReader packetReader, out IGamer sender)
        {
            // sender is always this gamer, whoever sent the data, and it is set even when the
            // queue is empty.
            sender = this;
            if (SteamLinkHook.SH.IncomingClientData.Count() > 0)
            {

                // The oldest queued packet is taken first, so packets are read in arrival order.
                byte[] data = SteamLinkHook.SH.IncomingClientData.First();
                SteamLinkHook.SH.IncomingClientData.RemoveFirst();


                // A fresh reader sized to the packet replaces the shared Gm.ThePacketReader, which
                // the communicators read from. The stream is rewound after the write so reading
                // starts at the first byte.
                Detour.Gm.ThePacketReader = new PacketReader(data.Length);
                MemoryStream packetReaderBaseStream = Detour.Gm.ThePacketReader.BaseStream as MemoryStream;
                packetReaderBaseStream.Position = 0;
                packetReaderBaseStream.Write(data, 0, data.Length);
                packetReaderBaseStream.Position = 0;
            }

       
        }

        public void RemoveFromSession()
        {
            // Steam lets no one put another member out of a lobby: only the gamer's own copy leaves.
            if (!IsLocal)
                return;
            SteamLinkHook.SH.LeaveLobby();
            ((SteamNetworkSession)Detour.Gm.TheNetworkSession).TakeSessionEnded();
        }

        public void EnableSendVoice(IGamer iGamer, bool p)
        {
            throw new NotSupportedException();
        }

        public bool AllowOnlineSessions { get { throw new NotSupportedException(); } }
        public bool IsTalking
        {
            get { return false; }
        }

        public bool IsGuest
        {
            get { return false; }
        }

        public bool IsReady
        {
            get 
            {
                // Reads this user's isready member data from the lobby; any value other than the
                // string true counts as not ready.
                return "true" == Detour.StringFromIntPtr(SteamLinkHook.SteamLink_Matchmaking_GetLobbyMemberData(SteamLinkHook.SteamLobbyID, this.SteamID, "isready"));
            }
            set
            {
                string ret = "false";
                if (value)
                    ret = "true";
                // The call takes no SteamID, so it writes the local user's own member data,
                // whichever gamer the setter is called on.
                SteamLinkHook.SteamLink_Matchmaking_SetLobbyMemberData(SteamLinkHook.SteamLobbyID,  "isready",ret   );
            }
        }

        public bool HasVoice
        {
            get { return false; }
        }

        public float RoundtripTimeMs
        {
            get { return 100; }
        }



        public PlayerIndex PlayerIndex
        {
            get { return (PlayerIndex)this._playerIndex; }
        }

        public bool IsLocal
        {
            get { return SteamID == SteamLinkHook.SteamLink_User_GetLocalUserSteamID();  }
        }

        public bool IsFriend(IGamer iGamer)
        {
            return true;
        }

        public void Dispose()
        {
            this._isDisposed = true;
        }

        public int getAvatarImageSkipCount;    // we cannot call this 60 times / second, need to skip this

        private Texture2D AvatarImage; //cache it


        public Texture2D GetAvatarImage()
        {

            // Once built, the texture is returned from the cache with no further Steam calls.
            if (AvatarImage != null)
                return AvatarImage;

            if (Detour.Gm.GraphicsDevice == null)
                return null;



            // Each attempt makes the next 60 calls return null at once, so Steam is asked at most
            // once every 61 calls until an image arrives. A result of -1 also gives null and waits
            // for the next attempt.
            if (getAvatarImageSkipCount  > 0)
            {
                getAvatarImageSkipCount--;
                return null;
            }
      
            getAvatarImageSkipCount  = 60;

            int r= SteamLinkHook.SteamLink_Friends_GetMediumFriendAvatar(this.SteamID);
            if (r == -1)
                return null;

            ulong imageSizeFull = SteamLinkHook.SteamLink_Utils_GetImageSize(r);

            // The size comes packed in one 64-bit value, with width in the low 32 bits and height
            // in the high 32. A 64×64 avatar needs 64*64*4 = 16384 bytes, four per pixel.
            uint imageWidth = (uint)(imageSizeFull & 0xFFFFFFFF);
            uint imageHeight = (uint)((imageSizeFull >> 32) & 0xFFFFFFFF);

            byte[] data=new byte[imageWidth*imageHeight*4];

            SteamLinkHook.SteamLink_Utils_GetImageRGBA(r, data, (int)(imageWidth * imageHeight) * 4);

            // values came in as RGBA - swap red and blue
            for (int p = 0; p < (int)(imageWidth * imageHeight); p++)
            {
                // Pixel p occupies bytes 4p to 4p+3. For pixel 2 that is bytes 8 to 11, of which
                // bytes 8 and 10 are exchanged.
                int bk = p * 4;
                byte b1 = data[bk], b2= data[bk+1], b3 = data[bk+2], b4= data[bk+3];
                data[bk]   = b3;
                data[bk + 1] = b2;
                data[bk + 2] = b1;
                data[bk + 3] = b4;
            }



            // The texture has one mip level and is sized to the avatar; it is kept in AvatarImage
            // for all later calls.
            AvatarImage = new Texture2D(Detour.Gm.GraphicsDevice, (int) imageWidth, (int) imageHeight, 1, TextureUsage.None, SurfaceFormat.Color);
            AvatarImage.SetData( data);

            return AvatarImage;
        }

    }
}
