// Stand-in for XNA 3.1: the game's window, a Windows Forms form. Its key and mouse events feed
// Keyboard and Mouse; it shows the device's back buffer.
using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
	public class GameWindow
	{
		internal readonly GameForm Form;

		internal GameWindow()
		{
			Form = new GameForm();
			Mouse.Window = Form;
		}

		public string Title
		{
			get { return Form.Text; }
			set { Form.Text = value; }
		}

		/// <summary>The client area, in screen coordinates.</summary>
		public Rectangle ClientBounds
		{
			get
			{
				System.Drawing.Point origin = Form.PointToScreen(System.Drawing.Point.Empty);
				return new Rectangle(origin.X, origin.Y, Form.ClientSize.Width, Form.ClientSize.Height);
			}
		}
	}

	internal class GameForm : Form
	{
		internal GraphicsDevice Device;
		internal bool WasClosed;

		public GameForm()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
		}

		/// <summary>Every key goes to the game, none moves focus.</summary>
		protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
		{
			return true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			Keyboard.Press(Keyboard.FromForms(e.KeyCode));
			e.Handled = true;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			Keyboard.Release(Keyboard.FromForms(e.KeyCode));
			e.Handled = true;
		}

		protected override void OnLostFocus(EventArgs e)
		{
			Keyboard.ReleaseAll();
			base.OnLostFocus(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Mouse.Moved(e.X, e.Y);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A click gives the window the keyboard back, as a window manager does after a
			// message box has closed.
			if (!ContainsFocus)
				Focus();
			Mouse.Moved(e.X, e.Y);
			Mouse.Pressed(e.Button);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			Mouse.Moved(e.X, e.Y);
			Mouse.Released(e.Button);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			Mouse.Scrolled(e.Delta);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (Device != null && !Device.IsDisposed)
				Device.PaintTo(e.Graphics, ClientSize);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			WasClosed = true;
			base.OnFormClosed(e);
		}
	}
}
