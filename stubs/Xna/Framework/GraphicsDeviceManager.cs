// Stand-in for XNA 3.1: makes the game's graphics device from the preferred settings, sizes the
// game window to its back buffer, and serves the device to content and components.
using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
	public class GraphicsDeviceInformation
	{
		public GraphicsAdapter Adapter { get; set; }
		public DeviceType DeviceType { get; set; }
		public PresentationParameters PresentationParameters { get; set; }
	}

	public class PreparingDeviceSettingsEventArgs : EventArgs
	{
		public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
		{
			GraphicsDeviceInformation = graphicsDeviceInformation;
		}

		public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
	}

	public class GraphicsDeviceManager : IGraphicsDeviceService, IDisposable
	{
		readonly Game game;

		public GraphicsDeviceManager(Game game)
		{
			this.game = game;
			PreferredBackBufferWidth = 800;
			PreferredBackBufferHeight = 600;
			SynchronizeWithVerticalRetrace = true;
			// Only IGraphicsDeviceService is registered; XNA also registers the manager as
			// IGraphicsDeviceManager.
			game.Services.AddService(typeof(IGraphicsDeviceService), this);
			game.GraphicsManager = this;
		}

		public GraphicsDevice GraphicsDevice { get; private set; }
		public int PreferredBackBufferWidth { get; set; }
		public int PreferredBackBufferHeight { get; set; }
		public bool IsFullScreen { get; set; }
		/// <summary>
		/// ApplyChanges never reads this or SynchronizeWithVerticalRetrace, whereas XNA uses them
		/// to choose the device's multisampling and presentation interval.
		/// </summary>
		public bool PreferMultiSampling { get; set; }
		public bool SynchronizeWithVerticalRetrace { get; set; }

		public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

		/// <summary>Makes the device, or resets it, with the preferred settings.</summary>
		public void ApplyChanges()
		{
			PresentationParameters parameters = GraphicsDevice != null ? GraphicsDevice.PresentationParameters : new PresentationParameters();
			parameters.BackBufferWidth = PreferredBackBufferWidth;
			parameters.BackBufferHeight = PreferredBackBufferHeight;
			parameters.IsFullScreen = IsFullScreen;
			GraphicsDeviceInformation information = new GraphicsDeviceInformation
			{
				Adapter = GraphicsAdapter.DefaultAdapter,
				DeviceType = DeviceType.Hardware,
				PresentationParameters = parameters
			};
			if (PreparingDeviceSettings != null)
				PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(information));

			GameForm form = game.Window.Form;
			// No DeviceCreated or DeviceReset event is raised here, unlike XNA.
			if (GraphicsDevice == null)
			{
				GraphicsDevice = new GraphicsDevice(information.PresentationParameters, form);
				form.Device = GraphicsDevice;
			}
			else
				GraphicsDevice.Reset(information.PresentationParameters);

			// Full screen is a borderless window at the screen's corner, the size of the back buffer.
			parameters = information.PresentationParameters;
			form.FormBorderStyle = parameters.IsFullScreen ? FormBorderStyle.None : FormBorderStyle.FixedSingle;
			if (parameters.IsFullScreen)
			{
				form.StartPosition = FormStartPosition.Manual;
				form.Location = System.Drawing.Point.Empty;
			}
			form.ClientSize = new System.Drawing.Size(parameters.BackBufferWidth, parameters.BackBufferHeight);
		}

		public void ToggleFullScreen()
		{
			IsFullScreen = !IsFullScreen;
			ApplyChanges();
		}

		public void Dispose()
		{
			if (GraphicsDevice != null)
				GraphicsDevice.Dispose();
		}
	}
}
