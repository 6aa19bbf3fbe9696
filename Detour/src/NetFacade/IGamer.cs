using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Detour.NetFacade
{
    public interface IGamer
    {
        //
        // Summary:
        //     Begins an asynchronous request to get the gamer's profile data.
        //
        // Parameters:
        //   callback:
        //     Callback function to invoke when the operation is complete.
        //
        //   asyncState:
        //     Application-defined state information that is associated with the asynchronous
        //     operation.
        //
        // Returns:
        //     An IAsyncResult instance that references the asynchronous operation.
        IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState);

        /// <summary>
        /// Completes a BeginGetProfile call; pass the IAsyncResult it returned.
        /// </summary>
        IGamerProfile EndGetProfile(IAsyncResult result);
        
        /// <summary>
        /// Sends what is in the given writer to every client in the session.
        /// </summary>
        void SendDataToAllClients( PacketWriter ThePacketWriter,
            SendDataOptions sendDataOptions );
        
        /// <summary>
        /// Sends to the server, with the given gamer as the sender.
        /// </summary>
        void SendDataToServer(PacketWriter packetWriter,
            SendDataOptions sendDataOptions, IGamer iGamer);
        
        //
        // Gets a value that identifies whether the local gamer has muted this gamer.
        bool IsMutedByLocalUser { get; }

        /// <summary>
        /// True while a packet is waiting for ReceiveData.
        /// </summary>
        bool IsDataAvailable { get; }

        /// <summary>
        /// Reads one packet into the reader and reports which gamer sent it.
        /// </summary>
        void ReceiveData(PacketReader packetReader, out IGamer sender);

        void RemoveFromSession();

        /// <summary>
        /// Turns voice sending to the given gamer on or off.
        /// </summary>
        void EnableSendVoice( IGamer iGamer, bool p );

        //
        // Summary:
        //     Gets the gamer tag for this gamer instance.
        string Gamertag { get; }
        //
        // Gets a value that indicates whether the object is disposed.
        bool IsDisposed { get; }
        //
        // Gets a value that indicates whether the gamer is a local gamer.
        bool IsNet { get; }
        //
        // Gets a value that indicates whether the gamer is a signed-in player.
        bool IsSig { get; }
        //
        // Gets the current list of signed-in gamers.
        List<IGamer> SignedInGamers { get; }
        //
        // Gets or sets application defined data for this object.
        object Tag { get; set; }

        //
        // Summary:
        //     Gets a value that indicates whether this gamer is available to receive invitations.
        bool AllowOnlineSessions { get; }
        //
        // Gets a value that identifies whether the audio transmission is active.
        bool IsTalking { get; }

        /// <summary>
        /// True when the given gamer is on this gamer's friends list.
        /// </summary>
        bool IsFriend(IGamer iGamer);
        //
        // Gets a value that indicates whether the gamer is a guest user of the Xbox 360.
        bool IsGuest { get; }
        //
        // Gets or sets a value that indicates whether this gamer is ready to start the game.
        bool IsReady { get; set; }
        //
        // Gets a value that indicates whether this gamer has a microphone.
        bool HasVoice { get; }
        //
        // Gets the round-trip latency between this machine and a remote gamer.
        float RoundtripTimeMs { get; }
        //
        // Gets the controller that the gamer used to sign in for this gamer instance.
        PlayerIndex PlayerIndex { get; }
        //
        // Gets a value that indicates whether this gamer instance is local.
        bool IsLocal { get; }
        //
        // Summary:
        //     Releases the unmanaged resources that are used by the service.
        void Dispose();
    }
}
