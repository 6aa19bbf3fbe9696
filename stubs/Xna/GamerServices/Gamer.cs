// Stand-in for XNA 3.1: gamers and their profiles. There is no Xbox LIVE here: no gamer is signed
// in or handed out by the stand-in, and what needs LIVE (profiles, friends) throws
// NetworkNotAvailableException.
using System;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Microsoft.Xna.Framework.GamerServices
{
	public enum GamerZone { Unknown, Recreation, Pro, Family, Underground }

	public abstract class Gamer
	{
		public string Gamertag { get; internal set; }

		public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
		{
			throw new NetworkNotAvailableException();
		}

		public GamerProfile EndGetProfile(IAsyncResult result)
		{
			throw new NetworkNotAvailableException();
		}
	}

	public sealed class SignedInGamer : Gamer
	{
		SignedInGamer()
		{
		}

		public PlayerIndex PlayerIndex { get; private set; }
		public GamerPrivileges Privileges { get; private set; }

		public bool IsFriend(Gamer gamer)
		{
			throw new NetworkNotAvailableException();
		}
	}

	public class GamerPrivileges
	{
		GamerPrivileges()
		{
		}

		public bool AllowOnlineSessions { get; private set; }
	}

	public sealed class GamerProfile : IDisposable
	{
		GamerProfile()
		{
		}

		public Texture2D GamerPicture { get; private set; }
		public int GamerScore { get; private set; }
		public GamerZone GamerZone { get; private set; }
		public string Motto { get; private set; }
		public RegionInfo Region { get; private set; }
		public float Reputation { get; private set; }
		public int TitlesPlayed { get; private set; }
		public int TotalAchievements { get; private set; }
		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			IsDisposed = true;
		}
	}
}
