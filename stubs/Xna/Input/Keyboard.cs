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
		static readonly List<Keys> held = new List<Keys>();
		static readonly Queue<KeyValuePair<Keys, bool>> events = new Queue<KeyValuePair<Keys, bool>>();

		/// <summary>
		/// Each poll takes the window's key events up to and including the next press, so every press
		/// reads as down in a poll of its own, in the order pressed, with the keys held with it. A key
		/// let go in this poll is pressed again no sooner than the next.
		/// </summary>
		public static KeyboardState GetState()
		{
			lock (down)
			{
				List<Keys> before = new List<Keys>(down);
				while (events.Count > 0 && !(events.Peek().Value && before.Contains(events.Peek().Key)))
				{
					KeyValuePair<Keys, bool> e = events.Dequeue();
					if (!e.Value)
						down.Remove(e.Key);
					else
					{
						down.Add(e.Key);
						break;
					}
				}
				return new KeyboardState(down.ToArray());
			}
		}

		/// <summary>The window repeats a held key's press; only the first counts.</summary>
		internal static void Press(Keys key)
		{
			lock (down)
			{
				if (held.Contains(key))
					return;
				held.Add(key);
				events.Enqueue(new KeyValuePair<Keys, bool>(key, true));
			}
		}

		internal static void Release(Keys key)
		{
			lock (down)
			{
				held.Remove(key);
				events.Enqueue(new KeyValuePair<Keys, bool>(key, false));
			}
		}

		internal static void ReleaseAll()
		{
			lock (down)
				while (held.Count > 0)
					Release(held[0]);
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
