// Stand-in for XNA 3.1: the game. Run opens the game window, initialises the game, then calls
// Update and Draw at TargetElapsedTime until Exit is called or the window is closed.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	public class Game : IDisposable
	{
		GameWindow window;
		bool exiting, mouseVisible, cursorHidden;
		internal GraphicsDeviceManager GraphicsManager;
		internal bool IsInitialized;

		public Game()
		{
			Services = new GameServiceContainer();
			Components = new GameComponentCollection { Owner = this };
			Content = new ContentManager(Services);
			TargetElapsedTime = TimeSpan.FromTicks(166667);
			IsFixedTimeStep = true;
		}

		public GameServiceContainer Services { get; private set; }
		public GameComponentCollection Components { get; private set; }
		public ContentManager Content { get; set; }
		public TimeSpan TargetElapsedTime { get; set; }
		public bool IsFixedTimeStep { get; set; }

		public GameWindow Window
		{
			get { return window ?? (window = new GameWindow()); }
		}

		public GraphicsDevice GraphicsDevice
		{
			get
			{
				IGraphicsDeviceService service = (IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService));
				return service == null ? null : service.GraphicsDevice;
			}
		}

		/// <summary>True while the game window has the focus.</summary>
		public bool IsActive
		{
			get { return window != null && window.Form.ContainsFocus; }
		}

		/// <summary>As in XNA the pointer is hidden over the game window unless this is set.</summary>
		public bool IsMouseVisible
		{
			get { return mouseVisible; }
			set
			{
				mouseVisible = value;
				ShowCursor();
			}
		}

		void ShowCursor()
		{
			if (window == null || !window.Form.Visible || cursorHidden != mouseVisible)
				return;
			if (mouseVisible)
				Cursor.Show();
			else
				Cursor.Hide();
			cursorHidden = !mouseVisible;
		}

		public void Run()
		{
			if (GraphicsManager != null && GraphicsManager.GraphicsDevice == null)
				GraphicsManager.ApplyChanges();
			Window.Form.Show();
			Window.Form.Activate();
			ShowCursor();
			Initialize();

			Stopwatch clock = Stopwatch.StartNew();
			TimeSpan lastFrame = TimeSpan.Zero, totalGame = TimeSpan.Zero;
			while (!exiting && !Window.Form.WasClosed)
			{
				Application.DoEvents();
				if (exiting || Window.Form.WasClosed)
					break;

				TimeSpan now = clock.Elapsed;
				TimeSpan elapsedReal = now - lastFrame;
				if (elapsedReal < TargetElapsedTime)
				{
					Thread.Sleep(1);
					continue;
				}

				GameTime gameTime = new GameTime { TotalRealTime = now, ElapsedRealTime = elapsedReal };
				if (IsFixedTimeStep)
				{
					// One update per whole step that has passed; a game running behind catches up
					// at most a few steps at a time and reports that it runs slowly.
					long steps = elapsedReal.Ticks / TargetElapsedTime.Ticks;
					gameTime.IsRunningSlowly = steps > 1;
					for (long i = 0; i < Math.Min(steps, 5) && !exiting; i++)
					{
						totalGame += TargetElapsedTime;
						gameTime.ElapsedGameTime = TargetElapsedTime;
						gameTime.TotalGameTime = totalGame;
						Update(gameTime);
					}
					lastFrame = steps > 5 ? now : lastFrame + TimeSpan.FromTicks(steps * TargetElapsedTime.Ticks);
				}
				else
				{
					// Drawing waits for the next frame as with a vertical-retrace wait.
					totalGame += elapsedReal;
					gameTime.ElapsedGameTime = elapsedReal;
					gameTime.TotalGameTime = totalGame;
					Update(gameTime);
					lastFrame = now;
				}

				if (!exiting && BeginDraw())
				{
					Draw(gameTime);
					EndDraw();
				}
			}
			UnloadContent();
			Window.Form.Hide();
		}

		public void Exit()
		{
			exiting = true;
		}

		protected virtual void Initialize()
		{
			foreach (IGameComponent component in Components)
				component.Initialize();
			IsInitialized = true;
			if (GraphicsDevice != null)
				LoadContent();
		}

		protected virtual void LoadContent()
		{
		}

		protected virtual void UnloadContent()
		{
		}

		protected virtual void Update(GameTime gameTime)
		{
			foreach (IGameComponent component in new System.Collections.Generic.List<IGameComponent>(Components))
				if (component is GameComponent updateable)
					updateable.Update(gameTime);
		}

		protected virtual bool BeginDraw()
		{
			return GraphicsDevice != null;
		}

		protected virtual void Draw(GameTime gameTime)
		{
			foreach (IGameComponent component in new System.Collections.Generic.List<IGameComponent>(Components))
				if (component is DrawableGameComponent drawable)
					drawable.Draw(gameTime);
		}

		protected virtual void EndDraw()
		{
			GraphicsDevice.Present();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (GraphicsManager != null)
				GraphicsManager.Dispose();
			if (window != null)
				window.Form.Dispose();
		}
	}
}
