// Stand-in for XNA 3.1: game pads. No pad is connected here; the state types still combine the
// parts the code builds them from.
namespace Microsoft.Xna.Framework.Input
{
	[System.Flags]
	public enum Buttons
	{
		DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32, LeftStick = 64, RightStick = 128,
		LeftShoulder = 256, RightShoulder = 512, BigButton = 2048, A = 4096, B = 8192, X = 16384, Y = 32768,
		LeftThumbstickLeft = 2097152, RightTrigger = 4194304, LeftTrigger = 8388608, RightThumbstickUp = 16777216,
		RightThumbstickDown = 33554432, RightThumbstickRight = 67108864, RightThumbstickLeft = 134217728,
		LeftThumbstickUp = 268435456, LeftThumbstickDown = 536870912, LeftThumbstickRight = 1073741824
	}

	/// <summary>With no pad no button is ever down, so all button states are alike.</summary>
	public struct GamePadButtons
	{
		/// <summary>
		/// XNA compares which buttons are pressed; here any two button sets compare equal, since
		/// the struct holds no buttons at all.
		/// </summary>
		public static bool operator ==(GamePadButtons a, GamePadButtons b) { return true; }
		public static bool operator !=(GamePadButtons a, GamePadButtons b) { return false; }
		public override bool Equals(object obj) { return obj is GamePadButtons; }
		public override int GetHashCode() { return 0; }
	}

	public struct GamePadDPad
	{
		public GamePadDPad(ButtonState upValue, ButtonState downValue, ButtonState leftValue, ButtonState rightValue)
		{
			Up = upValue;
			Down = downValue;
			Left = leftValue;
			Right = rightValue;
		}

		public ButtonState Up { get; private set; }
		public ButtonState Down { get; private set; }
		public ButtonState Left { get; private set; }
		public ButtonState Right { get; private set; }

		public static bool operator ==(GamePadDPad a, GamePadDPad b)
		{
			return a.Up == b.Up && a.Down == b.Down && a.Left == b.Left && a.Right == b.Right;
		}

		public static bool operator !=(GamePadDPad a, GamePadDPad b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is GamePadDPad other && this == other; }
		public override int GetHashCode() { return (int)Up | (int)Down << 1 | (int)Left << 2 | (int)Right << 3; }
	}

	public struct GamePadThumbSticks
	{
		/// <summary>
		/// Nothing sets these, so both sticks always read zero; XNA's constructor taking the two
		/// sticks is absent here.
		/// </summary>
		public Vector2 Left { get; }
		public Vector2 Right { get; }

		public static bool operator ==(GamePadThumbSticks a, GamePadThumbSticks b) { return a.Left == b.Left && a.Right == b.Right; }
		public static bool operator !=(GamePadThumbSticks a, GamePadThumbSticks b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is GamePadThumbSticks other && this == other; }
		public override int GetHashCode() { return Left.GetHashCode() ^ Right.GetHashCode(); }
	}

	public struct GamePadTriggers
	{
		/// <summary>
		/// Nothing sets these either, so both triggers always read 0; XNA's constructor taking the
		/// two triggers is absent here.
		/// </summary>
		public float Left { get; }
		public float Right { get; }

		public static bool operator ==(GamePadTriggers a, GamePadTriggers b) { return a.Left == b.Left && a.Right == b.Right; }
		public static bool operator !=(GamePadTriggers a, GamePadTriggers b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is GamePadTriggers other && this == other; }
		public override int GetHashCode() { return Left.GetHashCode() ^ Right.GetHashCode(); }
	}

	public struct GamePadState
	{
		public GamePadState(GamePadThumbSticks thumbSticks, GamePadTriggers triggers, GamePadButtons buttons, GamePadDPad dPad)
			: this()
		{
			ThumbSticks = thumbSticks;
			Triggers = triggers;
			Buttons = buttons;
			DPad = dPad;
			IsConnected = true;
		}

		public bool IsConnected { get; private set; }
		public GamePadThumbSticks ThumbSticks { get; private set; }
		public GamePadTriggers Triggers { get; private set; }
		public GamePadButtons Buttons { get; private set; }
		public GamePadDPad DPad { get; private set; }

		/// <summary>With no pad only the directions the code puts in the pad state can be down.</summary>
		public bool IsButtonDown(Buttons button)
		{
			// Unlike XNA, the face, shoulder, stick and trigger buttons never read as down; a
			// combined flag is down only when all of its bits are D-pad bits that are pressed.
			Buttons down = 0;
			if (DPad.Up == ButtonState.Pressed) down |= Input.Buttons.DPadUp;
			if (DPad.Down == ButtonState.Pressed) down |= Input.Buttons.DPadDown;
			if (DPad.Left == ButtonState.Pressed) down |= Input.Buttons.DPadLeft;
			if (DPad.Right == ButtonState.Pressed) down |= Input.Buttons.DPadRight;
			return (down & button) == button;
		}

		public bool IsButtonUp(Buttons button)
		{
			return !IsButtonDown(button);
		}
	}

	public static class GamePad
	{
		/// <summary>No pad is connected: every player gets the blank, disconnected state.</summary>
		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			return new GamePadState();
		}

		public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
		{
			return false;
		}
	}
}
