/*
 * Holds four direction flags for the current and previous frame, so callers can detect edges, such
 * as a direction that is on now but was off before. XferState copies current into last, Clear
 * resets both sets, and AllAreOff and AllWereOff report whether every direction is off now or was
 * off before.
 */
using PalmEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using Detour.ScreenComponents;
using Detour.Graphics;
using Detour.GamePlay;
using Detour.Sfx;
using Detour.Screens;

namespace Detour
{
	//====================================================================
	// StickStates - on and off of simulated thumb sticks
	//====================================================================
	internal class StickStates
	{
		public bool LastLeft = false;
		public bool LastRight = false;
		public bool LastUp = false;
		public bool LastDown = false;

		public bool CurrentLeft = false;
		public bool CurrentRight = false;
		public bool CurrentUp = false;
		public bool CurrentDown = false;

		public void XferState()
		{
			LastLeft = CurrentLeft;
			LastRight = CurrentRight;
			LastUp = CurrentUp;
			LastDown = CurrentDown;
		}
		public void Clear()
		{
			LastDown = LastLeft = LastRight = LastUp = false;
			CurrentDown = CurrentLeft = CurrentRight = CurrentUp = false;
		}
		public bool AllAreOff { get { return !(CurrentDown || CurrentLeft || CurrentRight || CurrentUp); } }
		public bool AllWereOff { get { return !(LastDown || LastLeft || LastRight || LastUp); } }
	}
}
