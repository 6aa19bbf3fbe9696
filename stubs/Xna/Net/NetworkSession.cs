// Stand-in for XNA 3.1: network sessions. Xbox LIVE and System Link are not to be had here, so
// creating or finding a session fails the way XNA fails without a network, and no session, gamer
// or machine object is ever handed out; their members only keep the state set on them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// The session's events are never raised: no session exists to raise them.
#pragma warning disable 67

namespace Microsoft.Xna.Framework.Net
{
	public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }

	public enum NetworkSessionState { Lobby, Playing, Ended }

	public class NetworkNotAvailableException : Exception
	{
		public NetworkNotAvailableException()
			: base("The network is not available.")
		{
		}
	}

	public sealed class NetworkSession : IDisposable
	{
		NetworkSession()
		{
		}

		public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
		{
			throw new NetworkNotAvailableException();
		}

		public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
		{
			throw new NetworkNotAvailableException();
		}

		public event EventHandler<GamerJoinedEventArgs> GamerJoined;
		public event EventHandler<GamerLeftEventArgs> GamerLeft;
		public event EventHandler<GameStartedEventArgs> GameStarted;
		public event EventHandler<GameEndedEventArgs> GameEnded;
		public event EventHandler<HostChangedEventArgs> HostChanged;
		public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
		public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

		public NetworkSessionType SessionType { get; private set; }
		public NetworkSessionState SessionState { get; private set; }
		public NetworkSessionProperties SessionProperties { get; private set; }
		public NetworkGamer Host { get; private set; }
		public bool IsHost { get; private set; }
		public bool IsEveryoneReady { get; private set; }
		public bool IsDisposed { get; private set; }
		public bool AllowHostMigration { get; set; }
		public bool AllowJoinInProgress { get; set; }

		public void StartGame()
		{
			SessionState = NetworkSessionState.Playing;
		}

		public void EndGame()
		{
			SessionState = NetworkSessionState.Lobby;
		}

		/// <summary>With no network there is no traffic to pump.</summary>
		public void Update()
		{
		}

		public void Dispose()
		{
			IsDisposed = true;
		}
	}

	/// <summary>Up to eight integer values that describe a session; an unset one is null.</summary>
	public class NetworkSessionProperties
	{
		readonly int?[] values = new int?[8];

		public int? this[int index]
		{
			get { return values[index]; }
			set { values[index] = value; }
		}
	}

	public sealed class AvailableNetworkSession
	{
	}

	public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
	{
		internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
			: base(sessions)
		{
		}
	}

	public class GamerJoinedEventArgs : EventArgs
	{
	}

	public class GamerLeftEventArgs : EventArgs
	{
		internal GamerLeftEventArgs(NetworkGamer gamer)
		{
			Gamer = gamer;
		}

		public NetworkGamer Gamer { get; private set; }
	}

	public class GameStartedEventArgs : EventArgs
	{
	}

	public class GameEndedEventArgs : EventArgs
	{
	}

	public class HostChangedEventArgs : EventArgs
	{
	}

	public class InviteAcceptedEventArgs : EventArgs
	{
	}

	public class NetworkSessionEndedEventArgs : EventArgs
	{
	}
}
