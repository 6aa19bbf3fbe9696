// Stand-in for XNA 3.1: the gamers and machines of a network session. No session can be made here
// (see NetworkSession.cs), so none of these is handed out; what needs the network throws
// NetworkNotAvailableException.
using System;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
	public enum SendDataOptions { None = 0, ReliableInOrder = 3 }

	public class NetworkGamer : Gamer
	{
		internal NetworkGamer()
		{
		}

		public bool IsLocal { get; private set; }
		public bool IsMutedByLocalUser { get; private set; }
		public bool IsReady { get; set; }
		public NetworkMachine Machine { get; private set; }
		public TimeSpan RoundtripTime { get; private set; }
	}

	public sealed class LocalNetworkGamer : NetworkGamer
	{
		LocalNetworkGamer()
		{
		}

		public bool IsDataAvailable { get; private set; }
		public bool IsGuest { get; private set; }
		public bool IsTalking { get; private set; }
		public bool HasVoice { get; private set; }

		public void SendData(PacketWriter data, SendDataOptions options)
		{
			throw new NetworkNotAvailableException();
		}

		public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
		{
			throw new NetworkNotAvailableException();
		}

		public int ReceiveData(PacketReader data, out NetworkGamer sender)
		{
			throw new NetworkNotAvailableException();
		}

		public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
		{
			throw new NetworkNotAvailableException();
		}
	}

	public sealed class NetworkMachine
	{
		NetworkMachine()
		{
		}

		public void RemoveFromSession()
		{
			throw new NetworkNotAvailableException();
		}
	}
}
