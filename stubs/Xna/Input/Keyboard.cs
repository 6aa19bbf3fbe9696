// Stand-in for XNA 3.1: the keyboard, fed by the game window's key events.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
	public struct KeyboardState
	{
		readonly Keys[] pressed;

		public KeyboardState(params Keys[] keys)
		{
			pressed = (Keys[])keys.Clone();
		}

		public bool IsKeyDown(Keys key)
		{
			return pressed != null && System.Array.IndexOf(pressed, key) >= 0;
		}

		public bool IsKeyUp(Keys key)
		{
			return !IsKeyDown(key);
		}

		public Keys[] GetPressedKeys()
		{
			return pressed == null ? new Keys[0] : (Keys[])pressed.Clone();
		}
	}

	public static class Keyboard
	{
		static readonly List<Keys> down = new List<Keys>();
		static readonly List<Keys> pressedSincePoll = new List<Keys>();

		/// <summary>A key pressed and let go again since the last poll still reads as down once.</summary>
		public static KeyboardState GetState()
		{
			lock (down)
			{
				List<Keys> keys = new List<Keys>(down);
				foreach (Keys key in pressedSincePoll)
					if (!keys.Contains(key))
						keys.Add(key);
				pressedSincePoll.Clear();
				return new KeyboardState(keys.ToArray());
			}
		}

		internal static void Press(Keys key)
		{
			lock (down)
			{
				if (!down.Contains(key))
					down.Add(key);
				if (!pressedSincePoll.Contains(key))
					pressedSincePoll.Add(key);
			}
		}

		internal static void Release(Keys key)
		{
			lock (down)
				down.Remove(key);
		}

		internal static void ReleaseAll()
		{
			lock (down)
				down.Clear();
		}

		/// <summary>
		/// Windows Forms key codes are the same virtual-key codes XNA uses, except that Forms
		/// reports the generic Shift, Control and Alt codes; those count as the left-hand keys.
		/// </summary>
		internal static Keys FromForms(System.Windows.Forms.Keys keyCode)
		{
			switch (keyCode)
			{
				case System.Windows.Forms.Keys.ShiftKey: return Keys.LeftShift;
				case System.Windows.Forms.Keys.ControlKey: return Keys.LeftControl;
				case System.Windows.Forms.Keys.Menu: return Keys.LeftAlt;
				default: return (Keys)(int)keyCode;
			}
		}
	}
}
