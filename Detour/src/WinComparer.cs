/*
 * Orders players with the winner first, found by GamerTag matching Gm.WinnerGamertag, and the rest
 * by TruckWinCount from highest to lowest, so 5 wins sorts before 3.
 */
using System;
using System.Collections.Generic;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.Graphics;
using Detour.Sfx;

namespace Detour
{
	public class WinComparer : IComparer<Player>
	{
		public int Compare(Player x, Player y)
		{
			if (x == y) return 0;

			var sc = Screens.GameWrapperClient.Singelton;

			if (x.GamerTag == Detour.Gm.WinnerGamertag) return -1;
			if (y.GamerTag == Detour.Gm.WinnerGamertag) return 1;

			return y.Stats.TruckWinCount.CompareTo(x.Stats.TruckWinCount);
		}

	}
}
