// Stand-in for XNA 3.1: the mouse, fed by the game window's mouse events; positions are in the
// window's client area.
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
	public enum ButtonState { Released, Pressed }

	public struct MouseState
	{
		internal MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton)
		{
			X = x;
			Y = y;
			ScrollWheelValue = scrollWheel;
			LeftButton = leftButton;
			MiddleButton = middleButton;
			RightButton = rightButton;
		}

		public int X { get; private set; }
		public int Y { get; private set; }
		public int ScrollWheelValue { get; private set; }
		public ButtonState LeftButton { get; private set; }
		public ButtonState MiddleButton { get; private set; }
		public ButtonState RightButton { get; private set; }
	}

	public static class Mouse
	{
		static int x, y, wheel;
		static MouseButtons buttons, pressedSincePoll;

		/// <summary>The game window; SetPosition moves the pointer over it.</summary>
		internal static Control Window;

		/// <summary>A button pressed and let go again since the last poll still reads as pressed once.</summary>
		public static MouseState GetState()
		{
			MouseButtons polled = buttons | pressedSincePoll;
			pressedSincePoll = 0;
			return new MouseState(x, y, wheel, State(polled, MouseButtons.Left), State(polled, MouseButtons.Middle), State(polled, MouseButtons.Right));
		}

		public static void SetPosition(int x, int y)
		{
			Mouse.x = x;
			Mouse.y = y;
			if (Window != null && !Window.IsDisposed)
				Cursor.Position = Window.PointToScreen(new System.Drawing.Point(x, y));
		}

		static ButtonState State(MouseButtons polled, MouseButtons button)
		{
			return (polled & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
		}

		internal static void Moved(int x, int y)
		{
			Mouse.x = x;
			Mouse.y = y;
		}

		internal static void Pressed(MouseButtons button)
		{
			buttons |= button;
			pressedSincePoll |= button;
		}

		internal static void Released(MouseButtons button)
		{
			buttons &= ~button;
		}

		internal static void Scrolled(int delta)
		{
			wheel += delta;
		}
	}
}
